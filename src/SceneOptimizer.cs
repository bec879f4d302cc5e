using System.Collections.Generic;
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
        /// useGaia chooses no other path, since IsGaiaTerrainLoadedScene stays false here. Each scene
        /// the run touched is marked dirty.
        /// </summary>
        public override void ProcessSceneOptimization(OptimizeCall optimizeCall, bool useGaia, bool recordUndo)
        {
            IsProcessing = true;
            optimizeCall.combinedMeshes = ProcessSceneOptimization(optimizeCall, recordUndo);
            IsProcessing = false;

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
