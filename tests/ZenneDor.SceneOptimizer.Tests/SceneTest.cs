using System;
using System.IO;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZenneDor.SceneOptimizer;

// The engine stand-in keeps its scenes and objects in static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenneDor.SceneOptimizer.Tests
{
    /// <summary>Each test starts in a new scene saved to a file, and leaves the library's hooks as it found them.</summary>
    public abstract class SceneTest : IDisposable
    {
        protected readonly Scene scene = NewSavedScene(NewSceneMode.Single);

        protected static Scene NewSavedScene(NewSceneMode mode)
        {
            var newScene = EditorSceneManager.NewScene(NewSceneSetup.EmptyScene, mode);
            EditorSceneManager.SaveScene(newScene, Path.Combine(Path.GetTempPath(), $"SceneOptimizerTest{Guid.NewGuid():N}.unity"));
            return newScene;
        }

        public void Dispose()
        {
            PWEvents.DisplayCancelableProgress = null;
            PWEvents.MarkSceneDirty = null;
            Time.captureDeltaTime = 0;
            if (File.Exists(scene.path))
                File.Delete(scene.path);
        }
    }
}
