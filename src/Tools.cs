/*
 * Holds the scene optimizer's serialized settings: root objects, an ordered list of optimize
 * commands and a cache of primitive meshes. It also runs an optimization pass over them.
 * ResetToDefaults fills in four size-banded commands and the cube, capsule and sphere meshes.
 * ProcessSceneOptimization visits each enabled root and runs every enabled command on it. It
 * gathers the produced objects under an "Optimized" group, then registers and disables the root's
 * active children. It can then move each group under its root, and finally reactivates the roots.
 * GetAllRoots builds a deduplicated root list in which terrains found under a root become roots of
 * their own.
 */
using System.Collections.Generic;
using Object = UnityEngine.Object;
using UnityEngine;

namespace ZenneDor.SceneOptimizer
{
	[System.Serializable]
	public class Tools
	{
		[SerializeField]
		private GameObject m_fpsTesterPrefab;
		public GameObject FpsTesterPrefab
		{
			get
			{
				// Loads the prefab from Resources on first read; if the load returns null, the
				// load is tried again on every later access.
				if (m_fpsTesterPrefab == null)
				{
					m_fpsTesterPrefab = Resources.Load<GameObject>("Prefabs/FPS Tester");
				}
				return m_fpsTesterPrefab;
			}
		}

		[SerializeField]
		private bool m_saveToDisk = true;
		public bool SaveToDisk
		{
			get => m_saveToDisk;
			set => m_saveToDisk = value;
		}

		[SerializeField]
		private bool m_childUnderRoots = true;
		public bool ChildUnderRoots
		{
			get => m_childUnderRoots;
			set => m_childUnderRoots = value;
		}

		[SerializeField]
		private bool m_debugPerformance = true;
		public bool DebugPerformance
		{
			get => m_debugPerformance;
			set => m_debugPerformance = value;
		}

		[SerializeField]
		private bool m_showWarning = true;
		public bool ShowWarning
		{
			get => m_showWarning;
			set => m_showWarning = value;
		}

		[SerializeField]
		private List<GameObjectEntry> m_rootGameObjects = new List<GameObjectEntry>();
		public List<GameObjectEntry> RootGameObjects
		{
			get => m_rootGameObjects;
			internal set => m_rootGameObjects = value;
		}

		[SerializeField]
		private List<OptimizeCommand> m_optimizeCommands = new List<OptimizeCommand>();
		public List<OptimizeCommand> OptimizeCommands => m_optimizeCommands;

		[SerializeField]
		PrimitiveDictionary m_primitiveMeshes = new PrimitiveDictionary();
		public PrimitiveDictionary PrimitiveMeshes
		{
			get => m_primitiveMeshes;
			internal set => m_primitiveMeshes = value;
		}

		/// <summary>
		/// Restores values to factory defaults.
		/// </summary>
		public void ResetToDefaults()
		{
			RootGameObjects.Clear();

			OptimizeCommands.Clear();
			// The four size bands meet end to end (0–2, 2–64, 64–1024, 1024–10000), with each
			// MinObjectSize equal to the previous MaxObjectSize, and cell size grows with each
			// band.
			OptimizeCommands.Add(new OptimizeCommand
			{
				Enabled = true,
				Name = "Small Objects",
				CellSize = new Vector3(16, 16, 16),
				VisualizationColor = Color.red,
				MaxObjectSize = 2f,
				MinObjectSize = 0f,
				ObjectlayerCullingDistance = 200f,
				ShadowLayerCullingDistance = 50f,
			});
			OptimizeCommands.Add(new OptimizeCommand
			{
				Enabled = true,
				Name = "Medium Objects",
				CellSize = new Vector3(45, 45, 45),
				VisualizationColor = Color.green,
				MaxObjectSize = 64f,
				MinObjectSize = 2f,
				ObjectlayerCullingDistance = 250f,
				ShadowLayerCullingDistance = 150f,
			});
			OptimizeCommands.Add(new OptimizeCommand
			{
				Enabled = true,
				Name = "Large Objects",
				CellSize = new Vector3(128, 128, 128),
				VisualizationColor = Color.blue,
				MaxObjectSize = 1024f,
				MinObjectSize = 64f,
				ObjectlayerCullingDistance = 1024f,
				ShadowLayerCullingDistance = 400f,
			});
			// This band sets UseLargeRanges and sets neither culling distance.
			OptimizeCommands.Add(new OptimizeCommand
			{
				Enabled = true,
				Name = "Extra Large Objects",
				CellSize = new Vector3(1024, 1024, 1024),
				VisualizationColor = Color.red,
				UseLargeRanges = true,
				MaxObjectSize = 10000f,
				MinObjectSize = 1024f,
			});

			SaveToDisk = true;
			ChildUnderRoots = true;
			DebugPerformance = false;
			ShowWarning = true;

			PrimitiveMeshes.Clear();
			// A fresh dictionary is filled and assigned, replacing the one just cleared.
			PrimitiveDictionary primitiveDictionary = new PrimitiveDictionary();
			primitiveDictionary.Add(PrimitiveType.Cube, PWUtility.GetPrimitiveMesh(PrimitiveType.Cube));
			primitiveDictionary.Add(PrimitiveType.Capsule, PWUtility.GetPrimitiveMesh(PrimitiveType.Capsule));
			primitiveDictionary.Add(PrimitiveType.Sphere, PWUtility.GetPrimitiveMesh(PrimitiveType.Sphere));
			PrimitiveMeshes = primitiveDictionary;
		}

		/// <summary>
		/// Returns the list of root objects along with all their parent transforms recursively.
		/// </summary>
		public List<GameObjectEntry> GetAllRoots(List<GameObjectEntry> gameObjectEntries)
		{
			List<GameObjectEntry> allRoots = new List<GameObjectEntry>();
			foreach (var rootGameObject in gameObjectEntries)
			{
				var rgo = rootGameObject.GameObject;
				if (rgo == null)
					continue;

				// Skips a root already present, whether listed earlier or already added as a
				// terrain found under another root.
				if (allRoots.Exists(match => match.GameObject == rgo))
					continue;

				// Account for multiple terrains
				var terrains = rgo.GetComponentsInChildren<Terrain>();
				// Terrains are added before their root, one entry each. For example, root A with
				// terrain children T1 and T2 yields [T1, T2, A].
				if (terrains.Length > 0)
				{
					foreach (var terrain in terrains)
					{
						allRoots.Add(new GameObjectEntry { Enabled = true, DisableChildren = true, GameObject = terrain.gameObject });
					}
				}

				// If the root itself carries a Terrain it was added by the loop above, so this
				// check keeps it from appearing twice.
				if (!allRoots.Exists(match => match.GameObject == rgo))
					allRoots.Add(new GameObjectEntry { Enabled = true, DisableChildren = true, GameObject = rgo });
			}
			return allRoots;
		}

		public List<GameObjectEntry> GetAllRoots()
		{
			return GetAllRoots(RootGameObjects);
		}
		/// <summary>Returns a Mesh of the specified PrimitiveType</summary>
		/// <param name="primitiveType">PrimitiveType to search for</param>
		public Mesh GetPrimitiveMesh(PrimitiveType primitiveType)
		{
			// Returns null for any type not cached, such as a plane after ResetToDefaults.
			return PrimitiveMeshes.ContainsKey(primitiveType) ? PrimitiveMeshes[primitiveType] : null;
		}

		public List<GameObject> ProcessSceneOptimization(SceneOptimizerInternal optimizer, OptimizeCall optimizeCall, bool recordUndo)
		{
			// The owner is set even when the call is already cancelled.
			optimizeCall.owner = this;

			var newObjects = new List<GameObject>();
			// If cancelled, immediately return
			if (optimizeCall.cancelled)
			{
				return newObjects;
			}

			var allRoots = optimizeCall.rootObjects;

			// We use a roughly accurate step total to reduce the time in calculating
			optimizeCall.totalStepCount = allRoots.Count * OptimizeCommands.Count;
			optimizeCall.currentStepCount = 0;

			// Find the optimized group and parent
			GameObject optimizedParent = optimizeCall.optimizedParent;

			// Calculate the optimized objects roots
			Dictionary<Transform, Transform> optimizedCache = new Dictionary<Transform, Transform>();
			foreach (var entry in allRoots)
			{
				if (entry == null)
					continue;
				if (!entry.Enabled)
					continue;

				var root = entry.GameObject;
				if (root == null)
					continue;
				if (entry.IsNullScene())
					continue;

				optimizeCall.root = root;
				var rootTrans = root.transform;

				// Resetting the parent per root gives each root its own group. Otherwise one
				// group, possibly supplied by the call, is shared by all roots.
				if (ChildUnderRoots || DebugPerformance)
					optimizedParent = null;

				foreach (var optimizeCommand in OptimizeCommands)
				{
					if (!optimizeCommand.Enabled)
						continue;

					optimizeCall.currentStepCount++;
					// A true result stops the remaining commands for this root only; its children
					// are still registered and disabled below.
					if (optimizeCall.DisplayStepCountProgress())
						break;

					var optimizedObjects = optimizeCommand.ProcessOptimization(optimizer, optimizeCall);
					foreach (var optimizedObject in optimizedObjects)
					{
						// The group is created lazily, so a root whose commands produce nothing
						// gets no group.
						if (optimizedParent == null)
							optimizedParent = new GameObject("Optimized");

						optimizedObject.transform.SetParent(optimizedParent.transform);
					}
				}

				// Switch off all top level original
				var childrenObjects = root.GetActiveChildren();

				foreach (var obj in childrenObjects)
				{
					// Leave scene terrains on
					if (obj.IsTerrain())
						continue;

					// Every gathered child except terrains is registered before DisableChildren
					// runs on the root.
					optimizer.AddOriginal(obj, recordUndo);
				}

				root.DisableChildren();

				// A shared group is registered only once, so optimizedCache maps just the first
				// root that filled it.
				if (optimizedParent != null && !newObjects.Contains(optimizedParent))
				{
					optimizedCache.Add(rootTrans, optimizedParent.transform);
					optimizer.AddOptimized(optimizedParent, recordUndo);
					newObjects.Add(optimizedParent);
				}

				// If cancelled, stop any more optimizing
				if (optimizeCall.cancelled)
				{
					// Later roots are skipped, but the parenting and reactivation passes below
					// still run.
					break;
				}

			}

			// Parent each optimized group under its original root
			if (ChildUnderRoots || DebugPerformance)
			{
				// Each cached group becomes a child of the root it was built for.
				foreach (KeyValuePair<Transform, Transform> item in optimizedCache)
				{
					Transform rootTrans = item.Key;
					item.Value.SetParent(rootTrans);
				}
			}

			// Reactivates every enabled, non-null root, including those skipped for a null scene
			// or left unprocessed after a cancel.
			foreach (var entry in allRoots)
			{
				if (entry == null)
					continue;
				if (!entry.Enabled)
					continue;

				var root = entry.GameObject;
				if (root == null)
					continue;

				// Make sure the original is on
				root.SetActive(true);
			}

			// Progress is cleared after a full or cancelled pass, but not on the early return at
			// the top.
			PWEvents.ClearProgress.Invoke();
			return newObjects;
		}
	}
}
