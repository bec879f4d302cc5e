/*
 * Empty abstract MonoBehaviour base with no fields or behaviour of its own.
 */
using UnityEngine;

namespace ZenneDor.SceneOptimizer
{
    public abstract class OptimizedInternal : MonoBehaviour
    {
        
    }
}
