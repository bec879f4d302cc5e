using System;
using System.IO;
using System.Linq;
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

        protected static Material NewMaterial(string name) => new Material(Shader.Find("Standard")) { name = name };

        /// <summary>A primitive with its collider, under a parent.</summary>
        protected static GameObject Primitive(PrimitiveType type, Vector3 position, Material material, GameObject parent, float scale = 1f)
        {
            var gameObject = GameObject.CreatePrimitive(type);
            gameObject.GetComponent<MeshRenderer>().sharedMaterial = material;
            gameObject.transform.position = position;
            gameObject.transform.localScale = Vector3.one * scale;
            gameObject.transform.SetParent(parent.transform);
            return gameObject;
        }

        /// <summary>A tree under the parent: an LOD group of a sphere at level 0 and a cube at level 1.</summary>
        protected static (LODGroup lodGroup, GameObject high, GameObject low) Tree(GameObject parent, Material material)
        {
            var tree = new GameObject("Tree");
            tree.transform.SetParent(parent.transform);
            var high = Primitive(PrimitiveType.Sphere, Vector3.zero, material, tree);
            var low = Primitive(PrimitiveType.Cube, Vector3.zero, material, tree);
            var lodGroup = tree.AddComponent<LODGroup>();
            lodGroup.SetLODs(new[]
            {
                new LOD(0.5f, new Renderer[] { high.GetComponent<MeshRenderer>() }) { fadeTransitionWidth = 0.2f },
                new LOD(0.1f, new Renderer[] { low.GetComponent<MeshRenderer>() }),
            });
            return (lodGroup, high, low);
        }

        /// <summary>The asset as the editor makes it, with its default commands and these roots.</summary>
        protected static SceneOptimizer NewOptimizer(params GameObject[] roots)
        {
            var optimizer = ScriptableObject.CreateInstance<SceneOptimizer>();
            optimizer.SceneOptimizer.ResetToDefaults();
            foreach (var root in roots)
                optimizer.SceneOptimizer.RootGameObjects.Add(new GameObjectEntry(root));
            return optimizer;
        }

        protected static OptimizeCall Optimize(SceneOptimizer optimizer)
        {
            var call = new OptimizeCall { rootObjects = optimizer.SceneOptimizer.GetAllRoots() };
            optimizer.ProcessSceneOptimization(call, false, false);
            return call;
        }

        /// <summary>The combined objects made under the root, by name prefix.</summary>
        protected static GameObject[] Made(GameObject root, string prefix) => root.GetComponentsInChildren<Transform>(true)
            .Select(t => t.gameObject).Where(g => g.name.StartsWith(prefix)).ToArray();

        public void Dispose()
        {
            PWEvents.DisplayCancelableProgress = null;
            PWEvents.MarkSceneDirty = null;
            PWEvents.SaveMeshToDisk = null;
            Time.captureDeltaTime = 0;
            if (File.Exists(scene.path))
                File.Delete(scene.path);
        }
    }
}
