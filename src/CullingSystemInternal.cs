/*
 * Drives Unity's per-layer culling: stored object and shadow layer distances are shifted by one
 * shared additional distance and sent to the camera's layerCullDistances and the sun light's
 * layerShadowCullDistances. OnEnable and Reset fill in a missing camera or light through
 * PWUtility. Update then rebuilds and assigns both arrays, or writes zeros when layer culling is
 * off. The public setters change only the stored base values, and those take effect at the next
 * Update.
 */
using UnityEngine;

namespace ZenneDor.SceneOptimizer
{
    /// <summary>
    /// ExecuteAlways makes Update run in edit mode too, so distance changes show in the Scene view
    /// without entering Play mode.
    /// </summary>
    [ExecuteAlways]
    public abstract class CullingSystemInternal : MonoBehaviour
    {
        [SerializeField]
        private Camera m_mainCamera;
        internal Camera InternalMainCamera { get { return m_mainCamera; } set { m_mainCamera = value; } }
        [SerializeField]
        private Light m_sunLight;
        internal Light InternalSunLight { get { return m_sunLight; } set { m_sunLight = value; } }
        [SerializeField]
        private bool m_enableLayerCulling = true;
        internal bool InternalEnableLayerCulling { get { return m_enableLayerCulling; } set { m_enableLayerCulling = value; } }


        /// <summary>
        /// Shared offset added to every non-zero layer distance; a negative value shrinks them
        /// instead, down to a floor of 0.01.
        /// </summary>
        [SerializeField]
        private float m_additionalCullingDistance = 0;
        internal float InternalAdditionalCullingDistance { get { return m_additionalCullingDistance; } set { m_additionalCullingDistance = value; } }



#pragma warning disable CS0414
        /// <summary>
        /// One entry per Unity layer, 32 in all; a zero entry keeps the camera's default, which is
        /// the far clip plane.
        /// </summary>
        [SerializeField]
        float[] m_objectLayerCullingDistances = new float[32];
        internal float[] InternalObjectLayerCullingDistances { get { return m_objectLayerCullingDistances; } set { m_objectLayerCullingDistances = value; } }
#pragma warning disable CS0414
        /// <summary>
        /// Shadow counterpart of the object array, also indexed by layer; a zero entry leaves the
        /// light's default shadow distance.
        /// </summary>
        [SerializeField]
        float[] m_shadowLayerCullingDistances = new float[32];
        internal float[] InternalShadowLayerCullingDistances { get { return m_shadowLayerCullingDistances; } set { m_shadowLayerCullingDistances = value; } }

        public Camera MainCamera { get { return InternalMainCamera; } set { InternalMainCamera = value; } }
        public Light SunLight { get { return InternalSunLight; } set { InternalSunLight = value; } }
        public bool EnableLayerCulling { get { return InternalEnableLayerCulling; } set { InternalEnableLayerCulling = value; } }
        public float AdditionalCullingDistance { get { return InternalAdditionalCullingDistance; } set { InternalAdditionalCullingDistance = value; } }
        public float[] ObjectLayerCullingDistances { get { return InternalObjectLayerCullingDistances; } set { InternalObjectLayerCullingDistances = value; } }
        public float[] ShadowLayerCullingDistances { get { return InternalShadowLayerCullingDistances; } set { InternalShadowLayerCullingDistances = value; } }

        /// <summary>
        /// Only null references are filled, so a camera or light assigned in the Inspector is never
        /// replaced.
        /// </summary>
        protected void FindReferences()
        {
            if (m_mainCamera == null) m_mainCamera = PWUtility.FindMainCamera();
            if (m_sunLight == null) m_sunLight = PWUtility.FindDirectionalLight();
        }
        protected void OnEnable()
        {
            FindReferences();
        }
        protected void Reset()
        {
            FindReferences();
        }

        /// <summary>
        /// Without a camera or a full 32-entry object array, nothing is assigned and the engine
        /// keeps its current distances.
        /// </summary>
        protected void Update()
        {
            if (m_mainCamera == null)
            {
                return;
            }

            if (m_objectLayerCullingDistances == null || m_objectLayerCullingDistances.Length != 32)
            {
                return;
            }

            if (m_enableLayerCulling == true)
            {
                // A fresh array is built each frame from the base values, so the offset is applied
                // once and never builds up in the serialized data.
                float[] adjustedObjectLayerCullingDistances = new float[32];
                for (int i = 0; i < adjustedObjectLayerCullingDistances.Length; i++)
                {
                    adjustedObjectLayerCullingDistances[i] = m_objectLayerCullingDistances[i];
                    if (adjustedObjectLayerCullingDistances[i] != 0)
                    {
                        if (m_additionalCullingDistance >= 0)
                        {
                            adjustedObjectLayerCullingDistances[i] += m_additionalCullingDistance;
                        }
                        else
                        {
                            adjustedObjectLayerCullingDistances[i] -= Mathf.Abs(m_additionalCullingDistance);
                            // The 0.01 floor stops a shrunk non-zero entry from reaching zero,
                            // which would mean the default distance; for example, base 50 with
                            // offset -60 gives -10, clamped to 0.01, while offset 20 gives 70.
                            adjustedObjectLayerCullingDistances[i] = Mathf.Clamp(adjustedObjectLayerCullingDistances[i], 0.01f, float.PositiveInfinity);
                        }
                    }
                }
                if (m_mainCamera != null)
                {
                    m_mainCamera.layerCullDistances = adjustedObjectLayerCullingDistances;

                }
                
                // Shadow distances follow the same offset and floor rules, but they are assigned
                // only when a sun light is present.
                float[] adjustedShadowLayerCullingDistances = new float[32];
                for (int i = 0; i < adjustedShadowLayerCullingDistances.Length; i++)
                {
                    adjustedShadowLayerCullingDistances[i] = m_shadowLayerCullingDistances[i];
                    if (adjustedShadowLayerCullingDistances[i] != 0)
                    {
                        if (m_additionalCullingDistance >= 0)
                        {
                            adjustedShadowLayerCullingDistances[i] += m_additionalCullingDistance;
                        }
                        else
                        {
                            adjustedShadowLayerCullingDistances[i] -= Mathf.Abs(m_additionalCullingDistance);
                            adjustedShadowLayerCullingDistances[i] = Mathf.Clamp(adjustedShadowLayerCullingDistances[i], 0.01f, float.PositiveInfinity);
                        }
                    }
                }
                if (m_sunLight != null)
                {
                    m_sunLight.layerShadowCullDistances = adjustedShadowLayerCullingDistances;
                }
            }
            else
            {
                // All zeros return the camera and light to their default distances, so turning
                // culling off undoes earlier assignments.
                float[] reset = new float[32];
                for (int i = 0; i < reset.Length; i++)
                {
                    reset[i] = 0;
                }
                if (m_mainCamera != null)
                {
                    m_mainCamera.layerCullDistances = reset;
                }
                if (m_sunLight != null)
                {
                    m_sunLight.layerShadowCullDistances = reset;
                }
            }
        }

        /// <summary>
        /// Out-of-range layers are ignored without error; the stored value takes effect at the next
        /// Update, with the offset applied then.
        /// </summary>
        public void SetObjectCullingDistance(int layer, float distance)
        {
            if (layer < 0 || layer >= m_objectLayerCullingDistances.Length)
            {
                return;
            }
            m_objectLayerCullingDistances[layer] = distance;
        }

        public void SetShadowCullingDistance(int layer, float distance)
        {
            if (layer < 0 || layer >= m_shadowLayerCullingDistances.Length)
            {
                return;
            }
            m_shadowLayerCullingDistances[layer] = distance;
        }
    }
}
