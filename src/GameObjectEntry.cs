/*
 * Holds one serializable record pairing a GameObject with two flags that default to true; Unity
 * serializes the private fields, and public properties read and write them.
 */
using System;
using UnityEngine;

namespace ZenneDor.SceneOptimizer
{
    [Serializable]
    public class GameObjectEntry
    {
        [SerializeField] private bool m_enabled = true;
        public bool Enabled { get => m_enabled; set => m_enabled = value; }

        [SerializeField] private GameObject m_gameObject;
        public GameObject GameObject { get => m_gameObject; set => m_gameObject = value; }
        
        [SerializeField] private bool m_disableChildren = true;
        public bool DisableChildren { get => m_disableChildren; set => m_disableChildren = value; }

        public GameObjectEntry(GameObject gameObject) 
        {
            m_gameObject = gameObject;
        }

        /// <summary>
        /// Leaves GameObject null while both flags keep their true defaults, so the reference stays
        /// empty until assigned.
        /// </summary>
        public GameObjectEntry()
        {
        }
    }
}
