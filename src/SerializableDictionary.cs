/*
 * Before serialization the pairs are copied into the lists index by index, and after
 * deserialization the dictionary is cleared and rebuilt from them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenneDor.SceneOptimizer
{
    /// <summary>
    /// A dictionary that Unity can serialize: its pairs are kept in two serialized lists.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<TKey> m_keys = new List<TKey>();
        [SerializeField] private List<TValue> m_values = new List<TValue>();

        public void OnBeforeSerialize()
        {
            m_keys.Clear();
            m_values.Clear();
            foreach (var pair in this)
            {
                m_keys.Add(pair.Key);
                m_values.Add(pair.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            Clear();
            // Pairs are read only up to the shorter list, so unmatched trailing entries are
            // dropped, and a repeated key keeps its last value.
            for (var i = 0; i < m_keys.Count && i < m_values.Count; i++)
            {
                this[m_keys[i]] = m_values[i];
            }
        }
    }
}
