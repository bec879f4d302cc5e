using UnityEngine;

namespace ZenneDor.SceneOptimizer
{
    /// <summary>
    /// Logging for the library, handed on to Unity's console.
    /// </summary>
    public static class PWDebug
    {
        public static void Log(object message, Object context)
        {
            Debug.Log(message, context);
        }

        public static void LogError(object message, Object context)
        {
            Debug.LogError(message, context);
        }
    }
}
