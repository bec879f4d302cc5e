/*
 * Holds the state for one optimization run: its owner and roots, the output objects and mesh ids
 * already visited, a cancel flag and step counters. The progress methods report through
 * PWEvents.DisplayCancelableProgress and fold its answer into cancelled.
 */
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace ZenneDor.SceneOptimizer
{
    using UnityEngine;

    public class OptimizeCall
    {
        public Tools owner;
        public GameObject root;
        public List<GameObjectEntry> rootObjects = new List<GameObjectEntry>();
        public GameObject optimizedParent;
        public List<int> visitedMeshes = new List<int>();
        public List<GameObject> combinedMeshes = new List<GameObject>();
        public bool cancelled;

        public float currentStepCount;
        public float totalStepCount;

        /// <summary>
        /// Uses float division, so a zero totalStepCount gives NaN or infinity rather than an
        /// exception.
        /// </summary>
        public float stepProgress => currentStepCount / totalStepCount;

        public bool DisplayCancelableProgress(string progressTitle, float count, float total)
        {
            float progress = count / total;
            // Example: at step 2 of 5, a call with "Meshes", 3 and 10 shows "Optimizing - Step 2
            // of 5, Meshes 3 of 10".
            string displayTitle = $"{ProgressTitle}, {progressTitle} {count} of {total}";
            // An earlier true is kept, so once cancelled every later call answers true.
            cancelled |= PWEvents.DisplayCancelableProgress.Invoke(displayTitle, "Now Optimizing...", progress);
            return cancelled;
        }

        public bool DisplayStepCountProgress()
        {
            float progress = currentStepCount / totalStepCount;
            cancelled |= PWEvents.DisplayCancelableProgress.Invoke(ProgressTitle, "Now Optimizing...", progress);
            return cancelled;
        }

        public bool DisplayCancelableProgress(string progressTitle, int count, int total)
        {
            return DisplayCancelableProgress(progressTitle, (float)count, (float)total);
        }

        public string ProgressTitle => $"Optimizing - Step {currentStepCount} of {totalStepCount}";
    }
}
