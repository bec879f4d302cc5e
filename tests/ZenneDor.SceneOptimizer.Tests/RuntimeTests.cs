/*
 * Checks the runtime components. CullingSystem finds the main camera and a directional light and
 * writes its per-layer distances onto them. FPSCounterInternal fills its text fields from the
 * frame times. SceneData keeps one object per scene that switches between originals and optimized
 * objects. Frames are advanced with EngineLoop.RunFrame, and Time.captureDeltaTime fixes the frame
 * length wherever the figures depend on it.
 */
using System.Linq;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZenneDor.SceneOptimizer;

namespace ZenneDor.SceneOptimizer.Tests
{
    public class RuntimeTests : SceneTest
    {
        Camera camera;
        Light sun;

        /// <summary>
        /// Builds a tagged camera, a non-directional lamp that the sun search must skip, the
        /// directional sun, and a culling system with layer 3 set to 100 for objects and 40 for
        /// shadows.
        /// </summary>
        CullingSystem NewCullingSystem()
        {
            camera = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            new GameObject("Lamp").AddComponent<Light>();
            sun = new GameObject("Sun").AddComponent<Light>();
            sun.type = LightType.Directional;
            var culling = new GameObject("Culling").AddComponent<CullingSystem>();
            culling.SetObjectCullingDistance(3, 100);
            culling.SetShadowCullingDistance(3, 40);
            return culling;
        }

        [Fact]
        public void TheCullingSystemPutsItsLayerDistancesOnTheCameraAndTheSun()
        {
            var culling = NewCullingSystem();
            culling.AdditionalCullingDistance = 10;

            EngineLoop.RunFrame();

            Assert.Same(camera, culling.MainCamera);
            Assert.Same(sun, culling.SunLight);
            // The additional distance is added to both: 100 + 10 = 110 and 40 + 10 = 50.
            Assert.Equal(110f, camera.layerCullDistances[3]);
            Assert.Equal(50f, sun.layerShadowCullDistances[3]);

            // A camera assigned by hand is kept across disabling and re-enabling the component,
            // though it is untagged, and it gets the same distances.
            var assigned = new GameObject("Assigned").AddComponent<Camera>();
            culling.MainCamera = assigned;
            culling.enabled = false;
            culling.enabled = true;
            EngineLoop.RunFrame();
            Assert.Same(assigned, culling.MainCamera);
            Assert.Equal(110f, assigned.layerCullDistances[3]);
        }

        [Fact]
        public void CullingClampsALoweredDistanceKeepsZerosAndClearsWhenOff()
        {
            var culling = NewCullingSystem();
            culling.AdditionalCullingDistance = -1000;

            EngineLoop.RunFrame();
            // 100 − 1000 and 40 − 1000 are negative and are raised to 0.01, while layer 4, never
            // set, stays 0.
            Assert.Equal(0.01f, camera.layerCullDistances[3]);
            Assert.Equal(0.01f, sun.layerShadowCullDistances[3]);
            Assert.Equal(0f, camera.layerCullDistances[4]);

            // Turning layer culling off writes 0 to every layer on both the camera and the sun.
            culling.EnableLayerCulling = false;
            EngineLoop.RunFrame();
            Assert.All(camera.layerCullDistances.Concat(sun.layerShadowCullDistances), d => Assert.Equal(0f, d));
        }

        [Fact]
        public void TheFpsCounterWritesItsFiguresEachUpdateDelay()
        {
            var counter = new GameObject("FPS").AddComponent<FPSCounterInternal>();
            var texts = Enumerable.Range(0, 6).Select(i => counter.gameObject.AddComponent<Text>()).ToArray();
            counter.fpsDisplay = texts[0];
            counter.averageFPSDisplay = texts[1];
            counter.minFPSDisplay = texts[2];
            counter.maxFPSDisplay = texts[3];
            counter.percentDeltaDisplay = texts[4];
            counter.frameDeltaDisplay = texts[5];
            // Each frame lasts 1/64 s, so the counter sees 64 FPS.
            Time.captureDeltaTime = 1f / 64;

            for (int i = 0; i < 63; i++)
                EngineLoop.RunFrame();
            // 63 frames stay just under one second, and nothing has been written yet.
            Assert.Equal("", texts[0].text);
            for (int i = 0; i < 129; i++)
                EngineLoop.RunFrame();
            // After 192 frames, three seconds, every figure reads 64. The comparison fields stay
            // empty until a snapshot exists.
            Assert.Equal(new[] { "FPS: 64", "FPS: 64", "Min: 64", "Max: 64", "", "" }, texts.Select(t => t.text));

            // The snapshot fixes 64 as the base. At 1/128 s the rate is 128, which is an
            // improvement of (128 − 64) / 64 = 100 % and 64 frames gained, shown in green.
            counter.Snapshot();
            Time.captureDeltaTime = 1f / 128;
            for (int i = 0; i < 128; i++)
                EngineLoop.RunFrame();
            // The average also reads 128, so frames from before the snapshot no longer count in
            // it.
            Assert.Equal(new[] { "FPS: 128", "FPS: 128", "% Improvement: 100", "Frames Gained: 64" }, texts.Where((t, i) => i != 2 && i != 3).Select(t => t.text));
            Assert.Equal(Color.green, texts[4].color);
        }

        [Fact]
        public void EachSceneHasOneDataObjectThatTogglesOriginalsAndOptimized()
        {
            var original = new GameObject("Original");
            var optimized = new GameObject("Optimized");
            var data = SceneData.GetSceneData(scene);
            // Adding the same original twice keeps one entry, and adding it deactivates it.
            data.AddOriginal(original);
            data.AddOriginal(original);
            data.AddOptimized(optimized);
            Assert.False(original.activeSelf);
            var second = NewSavedScene(NewSceneMode.Additive);
            SceneManager.SetActiveScene(scene);

            // There is one data object per loaded scene, in scene order. The second scene has one
            // although nothing was added to it, and GetSceneData returns that same object.
            var all = SceneData.GetActiveSceneData().ToArray();

            Assert.Equal(2, all.Length);
            Assert.Same(data, all[0]);
            Assert.Equal(second.name, all[1].gameObject.scene.name);
            Assert.Same(all[1], SceneData.GetSceneData(second));
            Assert.Equal(new[] { original }, data.Originals);
            data.ShowOriginal();
            Assert.True(original.activeSelf);
            Assert.False(optimized.activeSelf);
            data.ShowOptimized();
            Assert.False(original.activeSelf);
            Assert.True(optimized.activeSelf);
        }
    }
}
