/*
 * Base asset for the optimizer, holding serialized settings, key bindings and the Tools instance,
 * plus a runtime busy flag. Subclasses supply the optimization pass, the registration of original
 * and optimized objects, and the culling system. The overload taking only recordUndo hands a run
 * to Tools unless it has no roots or was already cancelled. The ground tools cast a ray down
 * through each object and then move or rotate it onto the nearest accepted surface, or step it up
 * or down by a set amount.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZenneDor.SceneOptimizer
{
    public abstract class SceneOptimizerInternal : ScriptableObject
    {
        [SerializeField] private Settings m_settings = new Settings();
        internal Settings InternalSettings => m_settings;
        [SerializeField] private KeyBindings m_keyBindings = new KeyBindings();
        internal KeyBindings InternalKeyBindings => m_keyBindings;
        [SerializeField] private Tools m_sceneOptimizerTools = new Tools();
        internal Tools InternalTools => m_sceneOptimizerTools;
        
        /// <summary>
        /// Unity does not serialize static fields, so this value lives only in memory and is shared
        /// by all instances.
        /// </summary>
        public static KeyCode m_firstKey = KeyCode.LeftControl;
        /// <summary>
        /// NonSerialized, so the busy state is never saved and starts false after a reload.
        /// </summary>
        [System.NonSerialized] private bool m_isProcessing;
        internal bool InternalIsProcessing
        {
            get => m_isProcessing;
            set => m_isProcessing = value;
        }

        public Settings Settings => InternalSettings;
        public KeyBindings KeyBindings => InternalKeyBindings;
        public Tools SceneOptimizer => InternalTools;
        public bool IsProcessing
        {
            get => InternalIsProcessing;
            set => InternalIsProcessing = value;
        }

        public abstract void ProcessSceneOptimization(OptimizeCall optimizeCall, bool useGaia, bool recordUndo);
        public abstract void AddOriginal(GameObject gameObject, bool recordUndo = false);
        public abstract void AddOptimized(GameObject gameObject, bool recordUndo = false);
        public abstract CullingSystemInternal GetCullingSystem();
        public virtual bool IsGaiaTerrainLoadedScene() { return false; }

        /// <summary>
        /// The flag blocks a nested call while the loop runs; an empty selection leaves the flag
        /// untouched.
        /// </summary>
        public void ProcessSelectedObjects(GameObject[] selectedObjects)
        {
            if (selectedObjects.Length == 0 || InternalIsProcessing)
                return;

            InternalIsProcessing = true;

            foreach (GameObject selectedObject in selectedObjects)
            {
                AlignSnapToGroundSlope(selectedObject);
            }

            InternalIsProcessing = false;
        }

        public List<GameObject> ProcessSceneOptimization(OptimizeCall optimizeCall, bool recordUndo)
        {
            List<GameObject> result = new List<GameObject>();

            // Returns an empty list rather than null, so callers can use the result without
            // checking.
            if (optimizeCall.rootObjects.Count == 0 || optimizeCall.cancelled)
                return result;

            result.AddRange(InternalTools.ProcessSceneOptimization(this, optimizeCall, recordUndo));

            return result;
        }

        #region Snap To Ground / Align to Ground / Align and Snap to Ground

        /// <summary>
        /// Casts down from InternalSettings.OffsetCheck above the object over
        /// InternalSettings.DistanceCheck, ignoring the object and its children. RaycastAll returns
        /// hits in no set order, so they are sorted nearest first.
        /// </summary>
        public void AlignSnapToGroundSlope(GameObject gameObject)
        {
            if (gameObject == null) return;

            Transform transform = gameObject.transform;
            Vector3 rayPosition = transform.position;
            // Raising the origin lets the ray catch ground above the pivot, such as when the
            // object is partly sunk into a slope.
            rayPosition.y += InternalSettings.OffsetCheck;

            RaycastHit[] hitArray = Physics.RaycastAll(rayPosition, Vector3.down, InternalSettings.DistanceCheck);
            if (hitArray.Length == 0)
                return;
            System.Array.Sort(hitArray, (a, b) => a.distance.CompareTo(b.distance));

            Vector3 point = Vector3.zero;
            Vector3 normal = Vector3.zero;
            bool foundPoint = false;

            foreach (RaycastHit hit in hitArray)
            {
                // Skipping the object and its children keeps it from landing on its own colliders.
                if (hit.transform == null || hit.transform == transform)
                    continue;

                if (hit.transform.IsChildOf(transform))
                    continue;

                if (InternalSettings.SnapMode == Constants.SnapMode.Terrain)
                {
                    // In Terrain mode a non-terrain hit leaves foundPoint false, so the loop goes
                    // on to the next, farther hit.
                    if (hit.transform.GetComponent<Terrain>() != null)
                    {
                        point = hit.point;
                        normal = hit.normal;
                        foundPoint = true;
                    }
                }
                else
                {
                    point = hit.point;
                    normal = hit.normal;
                    foundPoint = true;
                }

                // Every path through here breaks, so only the nearest accepted hit is ever used.
                if (foundPoint)
                {
                    // With MoveUp and MoveDown both false, SnapToGround snaps the height
                    // and AlignToGround aligns the rotation.
                    if (!InternalSettings.MoveUp && !InternalSettings.MoveDown)
                    {
                        if (InternalSettings.SnapToGround)
                            SnapToGroundPosition(gameObject, point.y);

                        // With both SnapToGround and AlignToGround false, nothing on the object
                        // changes for this hit.
                        if (InternalSettings.AlignToGround)
                        {
                            AlignToGroundRotation(gameObject, normal);
                            break;
                        }
                    }
                    else
                    {
                        // Offsets from the hit, not from the object, and leaves rotation alone.
                        // Example: hit at y 2 with RaiseAndLowerAmount 0.5 gives 2.5 when MoveUp
                        // is set, else 1.5.
                        float yPos = point.y;
                        yPos += (InternalSettings.MoveUp ? InternalSettings.RaiseAndLowerAmount : -InternalSettings.RaiseAndLowerAmount);
                        SnapToGroundPosition(gameObject, yPos);
                        break;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// No raycast: moves from the current height. Example: y 10 with RaiseAndLowerAmount 0.5 gives 10.5
        /// or 9.5.
        /// </summary>
        public void RaiseOrLower(GameObject[] selectedObjects)
        {
            // When MoveUp is false the object is always lowered, whatever MoveDown says.
            foreach (GameObject selectedObject in selectedObjects)
            {
                float yPos = selectedObject.transform.position.y;
                yPos += (InternalSettings.MoveUp ? InternalSettings.RaiseAndLowerAmount : -InternalSettings.RaiseAndLowerAmount);
                SnapToGroundPosition(selectedObject, yPos);
            }
        }

        /// <summary>
        /// Only the world Y changes; X and Z are written back as they were.
        /// </summary>
        public void SnapToGroundPosition(GameObject selectedObject, float yPosition)
        {
            selectedObject.transform.position = new Vector3(
                selectedObject.transform.position.x,
                yPosition,
                selectedObject.transform.position.z
            );
        }

        /// <summary>
        /// The look rotation faces forward along the normal, and the 90 degree turn about X tips
        /// the local up onto the normal. The final turn spins about that up by the old Euler Y plus
        /// 90, carrying the previous heading over.
        /// </summary>
        public void AlignToGroundRotation(GameObject selectedObject, Vector3 normal)
        {
            Transform transform = selectedObject.transform;

            Vector3 oldYRotation = transform.eulerAngles;
            transform.eulerAngles =
                (Quaternion.LookRotation(normal, Vector3.right) *
                 Quaternion.AngleAxis(90f, Vector3.right) *
                 Quaternion.AngleAxis(90 + oldYRotation.y, Vector3.up)).eulerAngles;
        }

        #endregion
    }
}
