/*
 * Concrete serializable dictionary from primitive shape type to mesh.
 */
using System;
using UnityEngine;

namespace ZenneDor.SceneOptimizer
{
    [Serializable]
    public class PrimitiveDictionary : SerializableDictionary<PrimitiveType, Mesh>
    {
    }
}
