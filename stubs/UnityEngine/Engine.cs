// Stand-in for the Unity engine: attributes, serialization hooks, key codes, logging, gizmos,
// resources (none: there is no asset database) and the UI text component.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute { }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public enum KeyCode
    {
        Minus = 45,
        Equals = 61,
        C = 99,
        E = 101,
        R = 114,
        X = 120,
        LeftControl = 306,
    }

    public static class Debug
    {
        public static void Log(object message, Object context = null) => Console.WriteLine(message);
        public static void LogError(object message, Object context = null) => Console.Error.WriteLine(message);
    }

    /// <summary>Draws by writing each shape to the console.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireCube(Vector3 center, Vector3 size) =>
            Console.WriteLine($"Gizmos.DrawWireCube center {center} size {size} color {color}");
    }

    public static class Resources
    {
        /// <summary>The stand-in holds no assets, so nothing is found.</summary>
        public static T Load<T>(string path) where T : Object => null;
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }
}
