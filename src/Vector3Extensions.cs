/*
 * Orders vectors by x, then y, then z. Components within 0.01 of each other count as equal, so
 * small float differences do not change the order.
 */
using UnityEngine;
using System;
namespace ZenneDor.SceneOptimizer
{
	public static class Vector3Extensions
	{
		public static int CompareTo(this Vector3 lhs, Vector3 other)
		{
			if (Math.Abs(lhs.x - other.x) > 0.01f)
				return lhs.x < other.x ? -1 : 1;
			if (Math.Abs(lhs.y - other.y) > 0.01f)
				return lhs.y < other.y ? -1 : 1;
			if (Math.Abs(lhs.z - other.z) > 0.01f)
				return lhs.z < other.z ? -1 : 1;
			return 0;
		}
	}
}
