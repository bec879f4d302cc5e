/*
 * Keeps two per-scene lists, original and optimized GameObjects, and switches which of the two
 * sets is active. Objects are registered through AddOriginal and AddOptimized, ShowOriginal and
 * ShowOptimized turn one set on and the other off, and the static helpers find or create one
 * SceneData for each loaded scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ZenneDor.SceneOptimizer
{
    /// <summary>
    /// GetSceneData uses the first instance it finds in a scene, so each scene is served by one
    /// holder.
    /// </summary>
    public class SceneData : MonoBehaviour
    {
        [SerializeField]
        List<GameObject> m_originals = new List<GameObject>();
        [SerializeField]
        List<GameObject> m_optimized = new List<GameObject>();

        public List<GameObject> Originals
        {
            get { return m_originals; }
        }

        public List<GameObject> Optimized
        {
            get { return m_optimized; }
        }

        /// <summary>
        /// Add an original object
        /// </summary>
        /// <param name="originalObject"></param>
        public void AddOriginal(GameObject originalObject)
        {
            if (originalObject == null)
                return;

            // Nulls and duplicates are ignored, so registering the same object twice leaves one
            // entry.
            if (m_originals.Contains(originalObject))
                return;

            m_originals.Add(originalObject);
            // Originals are deactivated as soon as they are registered, so they stay hidden until
            // ShowOriginal runs.
            originalObject.SetActive(false); // shouldn't make objects active but just in case
        }

        /// <summary>
        /// Add an optimized object
        /// </summary>
        /// <param name="optimizedObject"></param>
        public void AddOptimized(GameObject optimizedObject)
        {
            if (optimizedObject == null)
                return;

            if (m_optimized.Contains(optimizedObject))
                return;

            m_optimized.Add(optimizedObject);
        }

        public void ShowOriginal()
        {
            // Both lists are updated so that only one set is active at a time.
            ShowOriginal(true);
            ShowOptimized(false);
        }

        public void ShowOptimized()
        {
            ShowOriginal(false);
            ShowOptimized(true);
        }

        private void ShowOriginal(bool show)
        {
            foreach (var original in m_originals)
            {
                // Unity's null check is also true for destroyed objects, which stay in the list
                // and are skipped here.
                if (original == null)
                    continue;

                original.SetActive(show);
            }
        }

        private void ShowOptimized(bool show)
        {
            foreach (var optimized in m_optimized)
            {
                if (optimized == null)
                    continue;

                optimized.SetActive(show);
            }
        }
        
        /// <summary>
        /// Return the scene data of this scene for the given scene
        /// </summary>
        /// <param name="scene"></param>
        /// <returns></returns>
        public static SceneData GetSceneData(Scene scene)
        {
            var rootGOs = scene.GetRootGameObjects();
            SceneData data = null;
            foreach(var rootGO in rootGOs)
            {
                // GetComponentInChildren also checks the root itself, and without includeInactive
                // it searches only active objects.
                data = rootGO.GetComponentInChildren<SceneData>();
                if (data != null)
                    break;
            }

            if (data != null)
                return data;
            
            // scene has no data component yet, create it and initialize
            var active = SceneManager.GetActiveScene();
            // new GameObject is placed in the active scene, so the target scene is made active
            // briefly and the previous one is restored afterwards.
            SceneManager.SetActiveScene(scene); // needed to create object in that scene
            var sceneDataObject = new GameObject("Scene Optimizer Data: " + scene.name);
            data = sceneDataObject.AddComponent<SceneData>();

            SceneManager.SetActiveScene(active);
            return data;
        }

        /// <summary>
        /// Returns all scene data component from the loaded scenes
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<SceneData> GetActiveSceneData()
        {
            // With two loaded scenes this returns two entries in load order, and it creates a
            // holder in any scene that lacks one.
            var count = SceneManager.sceneCount;
            var sceneDatas = new SceneData[count];
            for (var i = 0; i < count; i++)
            {
                var sceneAt = SceneManager.GetSceneAt(i);
                sceneDatas[i] = GetSceneData(sceneAt);
            }

            return sceneDatas;
        }
    }
}
