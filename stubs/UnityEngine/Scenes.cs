// Stand-in for the Unity engine and editor: loaded scenes, the active scene, and the editor's calls
// that make a new scene and save it to a file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    internal class SceneState
    {
        internal string name = "", path = "";
        internal bool loaded = true;
    }

    public struct Scene
    {
        internal readonly SceneState m_state;
        internal Scene(SceneState state) { m_state = state; }

        public string name => m_state.name;
        /// <summary>Empty until the scene is saved.</summary>
        public string path => m_state.path;

        public GameObject[] GetRootGameObjects()
        {
            var state = m_state;
            return EngineLoop.LiveObjects().Where(go => go.transform.parent == null && go.m_scene == state).ToArray();
        }
    }

    public static class SceneManager
    {
        internal static readonly List<SceneState> s_loaded = new List<SceneState> { new SceneState() };
        internal static SceneState s_active = s_loaded[0];

        public static int sceneCount => s_loaded.Count;
        public static Scene GetSceneAt(int index) => new Scene(s_loaded[index]);
        public static Scene GetActiveScene() => new Scene(s_active);

        /// <summary>New objects go to the active scene.</summary>
        public static bool SetActiveScene(Scene scene)
        {
            if (!s_loaded.Contains(scene.m_state))
                return false;
            s_active = scene.m_state;
            return true;
        }
    }
}

namespace UnityEditor.SceneManagement
{
    public enum NewSceneSetup { EmptyScene }
    public enum NewSceneMode { Single, Additive }

    public static class EditorSceneManager
    {
        /// <summary>One new empty scene, made active; Single closes every other scene first.</summary>
        public static Scene NewScene(NewSceneSetup setup, NewSceneMode mode = NewSceneMode.Single)
        {
            if (mode == NewSceneMode.Single)
            {
                foreach (var scene in SceneManager.s_loaded)
                    scene.loaded = false;
                foreach (var gameObject in EngineLoop.s_objects.ToList())
                    gameObject.DestroyNow();
                SceneManager.s_loaded.Clear();
                EngineLoop.s_pendingDestroy.Clear();
                EngineLoop.s_coroutines.Clear();
            }
            var state = new SceneState();
            SceneManager.s_loaded.Add(state);
            SceneManager.s_active = state;
            return new Scene(state);
        }

        /// <summary>Writes the names of the scene's root objects to the file, which becomes the scene's path.</summary>
        public static bool SaveScene(Scene scene, string dstScenePath)
        {
            File.WriteAllLines(dstScenePath, scene.GetRootGameObjects().Select(go => go.name));
            scene.m_state.path = dstScenePath;
            scene.m_state.name = Path.GetFileNameWithoutExtension(dstScenePath);
            return true;
        }
    }
}
