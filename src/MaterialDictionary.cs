/*
 * Concrete serializable dictionary from int keys to materials.
 */
using System;
using UnityEngine;

namespace ZenneDor.SceneOptimizer
{
    [Serializable]
    public class MaterialDictionary : SerializableDictionary<int, Material>
    {
    }
}
