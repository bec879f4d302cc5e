/*
 * Toggles a scene between two groups of objects: those with an OptimizedInternal component and
 * those with an OriginalInternal component. Each switch finds both groups again, enables one
 * group's GameObjects and disables the other's. Start shows the originals.
 */
using UnityEngine;

namespace ZenneDor.SceneOptimizer
{
    /// <summary>
    /// FPSTester is a test script to demo the SceneOptimizer workflow.
    /// </summary>
    public class FPSTesterInternal : MonoBehaviour
    {
        [SerializeField]
        private OriginalInternal[] m_originals;

        [SerializeField]
        private OptimizedInternal[] m_optimized;

        private void Start()
        {
            ShowOriginal();
        }

        public void ShowOptimized()
        {
            SetOptimized(true);
        }

        public void ShowOriginal()
        {
            SetOptimized(false);
        }

        private void SetOptimized(bool showOptimized)
        {
            // Searches again on every switch, so objects added since the last call are included;
            // whatever was in the serialized arrays is overwritten.
            FindAllObjects();
            SetOptimizedActive(showOptimized);
            SetOriginalsActive(!showOptimized);
        }

        private void FindAllObjects()
        {
            // Passing true also finds inactive objects, which is needed because the previous
            // switch disabled one group.
            m_originals = FindObjectsOfType<OriginalInternal>(true);
            m_optimized = FindObjectsOfType<OptimizedInternal>(true);
        }

        private void SetOptimizedActive(bool active)
        {
            foreach (OptimizedInternal optimized in m_optimized)
            {
                // Skips entries that compare equal to null, which in Unity includes destroyed
                // objects.
                if (optimized == null)
                    continue;

                optimized.gameObject.SetActive(active);
            }
        }

        private void SetOriginalsActive(bool active)
        {
            foreach (OriginalInternal original in m_originals)
            {
                if (original == null)
                    continue;

                original.gameObject.SetActive(active);
            }
        }
    }
}
