/*
 * Plain data record tying a mesh to its material, transform and LOD group level.
 */
using UnityEngine;

namespace ZenneDor.SceneOptimizer
{
    public class MeshCombination
    {
        public Mesh mesh;
        public Material material;
        public Transform transform;

        public LODGroup lodGroup;
        public int lodLevel;
    }
}
