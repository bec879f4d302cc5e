/*
 * A serializable set of editor shortcut keys for snapping, aligning, raising, lowering and
 * optimizing, stored inside the asset that owns it. Each public property reads and writes its
 * field through a matching internal property, so both routes see the same value.
 */
using System;
using UnityEngine;

namespace ZenneDor.SceneOptimizer
{
    [Serializable]
    public class KeyBindings
    {
        /// <summary>
        /// The initializer only applies to a new instance. When Unity loads saved data, the
        /// serialized value replaces it.
        /// </summary>
        [SerializeField] private KeyCode m_snapToGroundKey = KeyCode.X;

        public KeyCode SnapToGroundKey
        {
            get => InternalSnapToGroundKey;
            set => InternalSnapToGroundKey = value;
        }

        [SerializeField] private KeyCode m_alignToGroundKey = KeyCode.C;

        public KeyCode AlignToGroundKey
        {
            get => InternalAlignToGroundKey;
            set => InternalAlignToGroundKey = value;
        }

        [SerializeField] private KeyCode m_alignAndSnapToGroundKey = KeyCode.E;

        public KeyCode AlignAndSnapToGroundKey
        {
            get => InternalAlignAndSnapToGroundKey;
            set => InternalAlignAndSnapToGroundKey = value;
        }

        [SerializeField] private KeyCode m_raiseFromGroundKey = KeyCode.Equals;

        public KeyCode RaiseFromGroundKey
        {
            get => InternalRaiseFromGroundKey;
            set => InternalRaiseFromGroundKey = value;
        }

        [SerializeField] private KeyCode m_lowerInGroundKey = KeyCode.Minus;

        public KeyCode LowerInGroundKey
        {
            get => InternalLowerInGroundKey;
            set => InternalLowerInGroundKey = value;
        }

        [SerializeField] private KeyCode m_optimizeKey = KeyCode.R;

        public KeyCode OptimizeKey
        {
            get => InternalOptimizeKey;
            set => InternalOptimizeKey = value;
        }

        /// <summary>
        /// These internal properties are the only members that touch the backing fields; the public
        /// properties forward here.
        /// </summary>
        internal KeyCode InternalSnapToGroundKey
        {
            get => m_snapToGroundKey;
            set => m_snapToGroundKey = value;
        }

        internal KeyCode InternalAlignToGroundKey
        {
            get => m_alignToGroundKey;
            set => m_alignToGroundKey = value;
        }

        internal KeyCode InternalAlignAndSnapToGroundKey
        {
            get => m_alignAndSnapToGroundKey;
            set => m_alignAndSnapToGroundKey = value;
        }

        internal KeyCode InternalRaiseFromGroundKey
        {
            get => m_raiseFromGroundKey;
            set => m_raiseFromGroundKey = value;
        }

        internal KeyCode InternalLowerInGroundKey
        {
            get => m_lowerInGroundKey;
            set => m_lowerInGroundKey = value;
        }

        internal KeyCode InternalOptimizeKey
        {
            get => m_optimizeKey;
            set => m_optimizeKey = value;
        }
    }
}
