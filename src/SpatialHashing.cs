/*
 * Sorts values of type T into grid cells keyed by integer coordinates, so items near the same
 * position share one list. GetKey turns a position into a key by removing the offset, dividing by
 * the cell size and rounding. GetWorldPoint turns a key back into the centre of its cell, which
 * GetBounds and DrawGizmos use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenneDor.SceneOptimizer
{
	[Serializable]
	public class SpatialHashing<T>
	{
		public Dictionary<Vector3Int, List<T>> chunks = new Dictionary<Vector3Int, List<T>>();
		private Vector3 cellSize = Vector3.one;
		private Vector3 offset = Vector3.zero;

		public Vector3 CellSize { get { return cellSize; } }
		public Vector3 Offset { get { return offset; } }

		public SpatialHashing(Vector3 cellSize, Vector3? offset = null)
		{
			this.cellSize = cellSize;
			this.offset = offset ?? Vector3.zero;
		}

		public SpatialHashing(float cellSize, float? offset = null)
		{
			this.cellSize = new Vector3(cellSize, cellSize, cellSize);
			var t = offset ?? 0;
			this.offset = new Vector3(t, t, t);
		}

		/// <summary>
		/// Rounding to the nearest integer centres each cell on key times cellSize plus offset, so
		/// a cell reaches half a cell each way. With cell size 2 and offset 0, x=0.9 gives key 0
		/// and x=1.1 gives key 1.
		/// </summary>
		public Vector3Int GetKey(Vector3 pos)
		{
			pos -= this.offset;
			return new Vector3Int()
			{
				x = Mathf.RoundToInt(pos.x / this.cellSize.x),
				y = Mathf.RoundToInt(pos.y / this.cellSize.y),
				z = Mathf.RoundToInt(pos.z / this.cellSize.z)
			};
		}

		public void Insert(Vector3 pos, T value)
		{
			var key = GetKey(pos);
			if (!chunks.ContainsKey(key))
			{
				chunks[key] = new List<T>();
			}
			chunks[key].Add(value);
		}

		public Bounds GetBounds()
		{
			var bounds = new Bounds(Vector3.zero, Vector3.zero);
			foreach (var item in chunks)
			{
				var pos = GetWorldPoint(item.Key);
				var b = new Bounds(pos, this.cellSize);
				// A zero size means no cell has been added yet, so the first cell replaces the box
				// instead of stretching it to the origin. An empty map returns a zero box at the
				// origin.
				if (bounds.size == Vector3.zero)
				{
					bounds = b;
				} else
				{
					bounds.Encapsulate(b);
				}
			}
			return bounds;
		}

		public List<T> Query(Vector3 pos)
		{
			var key = GetKey(pos);
			if (!chunks.ContainsKey(key))
			{
				// An unused cell gives null rather than an empty list, so callers must check for
				// it.
				return null;
			}
			// This is the stored list itself, so changing it also changes the map.
			return chunks[key];
		}

		public Vector3 GetWorldPoint(Vector3Int key)
		{
			var pos = Vector3.Scale(key, this.cellSize);
			return pos + offset;
		}

		public void DrawGizmos()
		{
			Gizmos.color = Color.blue;
			foreach (var chunk in chunks)
			{
				var key = chunk.Key;
				Gizmos.DrawWireCube(GetWorldPoint(key), this.cellSize);
			}
		}
	}
}
