using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZenneDor.SceneOptimizer
{
    /// <summary>
    /// The asset the editor creates: runs the optimisation, records originals and optimized objects
    /// in their scene's SceneData, and finds the culling system.
    /// </summary>
    public class SceneOptimizer : SceneOptimizerInternal
    {
        /// <summary>
        /// useGaia chooses no other path, since IsGaiaTerrainLoadedScene stays false here. With the
        /// tools' SaveToDisk set, each mesh the run made is handed once to PWEvents.SaveMeshToDisk and
        /// what it returns takes that mesh's place. Each scene the run touched is marked dirty.
        /// </summary>
        public override void ProcessSceneOptimization(OptimizeCall optimizeCall, bool useGaia, bool recordUndo)
        {
            IsProcessing = true;
            optimizeCall.combinedMeshes = ProcessSceneOptimization(optimizeCall, recordUndo);
            IsProcessing = false;

            if (SceneOptimizer.SaveToDisk)
            {
                var saved = new Dictionary<Mesh, Mesh>();
                foreach (var combinedMesh in optimizeCall.combinedMeshes.Distinct())
                {
                    foreach (var meshFilter in combinedMesh.GetComponentsInChildren<MeshFilter>(true))
                        meshFilter.sharedMesh = SaveMeshToDisk(saved, meshFilter.gameObject, meshFilter.sharedMesh);
                    foreach (var meshCollider in combinedMesh.GetComponentsInChildren<MeshCollider>(true))
                        meshCollider.sharedMesh = SaveMeshToDisk(saved, meshCollider.gameObject, meshCollider.sharedMesh);
                }
            }

            var scenes = new List<Scene>();
            foreach (var entry in optimizeCall.rootObjects)
            {
                if (entry != null && entry.Enabled && !entry.IsNullScene() && !scenes.Contains(entry.GameObject.scene))
                    scenes.Add(entry.GameObject.scene);
            }

            foreach (var combinedMesh in optimizeCall.combinedMeshes)
            {
                if (!scenes.Contains(combinedMesh.scene))
                    scenes.Add(combinedMesh.scene);
            }

            foreach (var scene in scenes)
            {
                PWEvents.MarkSceneDirty(scene);
            }
        }

        private static Mesh SaveMeshToDisk(Dictionary<Mesh, Mesh> saved, GameObject holder, Mesh mesh)
        {
            if (!saved.TryGetValue(mesh, out var savedMesh))
                saved[mesh] = savedMesh = PWEvents.SaveMeshToDisk(holder.scene, mesh);
            return savedMesh;
        }

        public override void AddOriginal(GameObject gameObject, bool recordUndo = false)
        {
            SceneData.GetSceneData(gameObject.scene).AddOriginal(gameObject);
            if (gameObject.GetComponent<OriginalInternal>() == null)
                gameObject.AddComponent<Original>();
        }

        public override void AddOptimized(GameObject gameObject, bool recordUndo = false)
        {
            SceneData.GetSceneData(gameObject.scene).AddOptimized(gameObject);
            if (gameObject.GetComponent<OptimizedInternal>() == null)
                gameObject.AddComponent<Optimized>();
        }

        /// <summary>
        /// The culling system in the loaded scenes, or null.
        /// </summary>
        public override CullingSystemInternal GetCullingSystem()
        {
            return FindObjectOfType<CullingSystemInternal>(true);
        }
    }
}
