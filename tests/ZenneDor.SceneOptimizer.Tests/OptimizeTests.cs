/*
 * Runs the whole optimization on small scenes and checks what it leaves behind. Each test parents
 * primitives under a root, builds an optimizer for that root, runs Optimize and inspects the
 * returned OptimizeCall and the objects made for it. The checks cover one combined mesh per
 * material and cell, size bands, LOD groups, merged and added colliders, layers and culling
 * distances. PWEvents hooks are replaced where a test must see or steer the editor side: marking
 * scenes dirty, cancelling progress or saving meshes. The originals end deactivated and recorded
 * in the scene's SceneData.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZenneDor.SceneOptimizer;

namespace ZenneDor.SceneOptimizer.Tests
{
    public class OptimizeTests : SceneTest
    {
        [Fact]
        public void OptimizingCombinesEachMaterialOfACellAndHidesTheOriginals()
        {
            var root = new GameObject("Root");
            var stone = NewMaterial("Stone");
            var wood = NewMaterial("Wood");
            var rock = Primitive(PrimitiveType.Cube, new Vector3(1, 0.5f, 1), stone, root);
            var crate = Primitive(PrimitiveType.Cube, new Vector3(3, 0.5f, 2), wood, root);
            // The crate is turned so the comparison below proves its rotation is baked into the
            // combined vertices.
            crate.transform.eulerAngles = new Vector3(0, 45, 0);
            var optimizer = NewOptimizer(root);
            var dirty = new List<Scene>();
            // Each scene marked dirty is recorded, which shows the run marks its scene exactly
            // once.
            PWEvents.MarkSceneDirty = dirty.Add;

            var call = Optimize(optimizer);

            Assert.Equal(new[] { scene }, dirty);
            Assert.False(optimizer.IsProcessing);

            // Everything under the root becomes a single Optimized object carrying the Optimized
            // component.
            var optimized = Assert.Single(call.combinedMeshes);
            Assert.Equal("Optimized", optimized.name);
            Assert.NotNull(optimized.GetComponent<Optimized>());
            var combined = Made(optimized, "M");
            // Two materials in one cell give two made meshes.
            Assert.Equal(2, combined.Length);
            foreach (var (original, material) in new[] { (rock, stone), (crate, wood) })
            {
                var made = Assert.Single(combined, c => c.GetComponent<MeshRenderer>().sharedMaterial == material);
                // Original and combined vertices are compared in world space and in the same
                // order, as text to absorb float noise.
                var expected = original.GetComponent<MeshFilter>().sharedMesh.vertices.Select(v => original.transform.localToWorldMatrix.MultiplyPoint3x4(v));
                var actual = made.GetComponent<MeshFilter>().sharedMesh.vertices.Select(v => made.transform.localToWorldMatrix.MultiplyPoint3x4(v));
                Assert.Equal(expected.Select(v => v.ToString()), actual.Select(v => v.ToString()));
                // Each original is deactivated and marked with an Original component.
                Assert.False(original.activeSelf);
                Assert.NotNull(original.GetComponent<Original>());
            }
            var data = SceneData.GetSceneData(scene);
            // SceneData lists the originals in hierarchy order, along with the one optimized root.
            Assert.Equal(new[] { rock, crate }, data.Originals);
            Assert.Equal(new[] { optimized }, data.Optimized);
        }

        [Fact]
        public void TheSizeBandTakesItsMinimumButNotItsMaximum()
        {
            var root = new GameObject("Root");
            var stone = NewMaterial("Stone");
            Primitive(PrimitiveType.Cube, Vector3.zero, stone, root, 1.99f);
            Primitive(PrimitiveType.Cube, new Vector3(4, 0, 0), stone, root, 2f);

            Optimize(NewOptimizer(root));

            // A cube of size 1.99 goes to Small Objects and one of exactly 2 goes to Medium
            // Objects, so a band includes its lower bound and excludes its upper one. The renderer
            // widths confirm which cube went where.
            var small = Made(root, "Small Objects").Single();
            var medium = Made(root, "Medium Objects").Single();
            Assert.Equal(1.99f, Made(small, "M0_").Single().GetComponent<MeshRenderer>().bounds.size.x, 3);
            Assert.Equal(2f, Made(medium, "M0_").Single().GetComponent<MeshRenderer>().bounds.size.x, 3);
        }

        [Fact]
        public void AnLodGroupIsCombinedPerLevelIntoOneLodEach()
        {
            var root = new GameObject("Root");
            var (_, high, _) = Tree(root, NewMaterial("Wood"));

            Optimize(NewOptimizer(root));

            // The group's levels are combined into one LG object whose LODGroup has two levels,
            // with transition heights 0.5 and 0.1.
            var lods = Made(root, "LG").Single().GetComponent<LODGroup>().GetLODs();
            Assert.Equal(new[] { 0.5f, 0.1f }, lods.Select(l => l.screenRelativeTransitionHeight));
            Assert.Equal(0.2f, lods[0].fadeTransitionWidth);
            // Level 0 holds one renderer with as many vertices as the high mesh, and level 1 holds
            // one with 24.
            Assert.Equal(high.GetComponent<MeshFilter>().sharedMesh.vertexCount, lods[0].renderers.Single().GetComponent<MeshFilter>().sharedMesh.vertexCount);
            Assert.Equal(24, lods[1].renderers.Single().GetComponent<MeshFilter>().sharedMesh.vertexCount);
        }

        [Fact]
        public void CollidersAreMergedPerLayerOrAdded()
        {
            var root = new GameObject("Root");
            var stone = NewMaterial("Stone");
            var box = Primitive(PrimitiveType.Cube, new Vector3(0, 0.5f, 0), stone, root);
            box.transform.eulerAngles = new Vector3(0, 30, 0);
            var sphere = Primitive(PrimitiveType.Sphere, new Vector3(2, 0.5f, 0), stone, root);
            var capsule = Primitive(PrimitiveType.Capsule, new Vector3(0, 0.5f, 2), stone, root);
            // Direction 0 lays the capsule along x and the half scale shrinks it, so the merged
            // mesh must follow both.
            capsule.GetComponent<CapsuleCollider>().direction = 0;
            capsule.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            var mesh = new GameObject("Mesh");
            mesh.AddComponent<MeshFilter>().sharedMesh = PWUtility.GetPrimitiveMesh(PrimitiveType.Cube);
            mesh.AddComponent<MeshRenderer>().sharedMaterial = stone;
            mesh.AddComponent<MeshCollider>().sharedMesh = PWUtility.GetPrimitiveMesh(PrimitiveType.Cube);
            mesh.transform.position = new Vector3(2, 0.5f, 2);
            mesh.transform.localScale = new Vector3(1.5f, 1, 1);
            mesh.transform.SetParent(root.transform);
            var bare = Primitive(PrimitiveType.Cube, new Vector3(1, 0.5f, 1), stone, root);
            // Object.Destroy takes effect only when the frame runs, so a frame is run before the
            // colliders are read and before optimizing.
            Object.Destroy(bare.GetComponent<Collider>());
            EngineLoop.RunFrame();
            var colliders = new Collider[] { box.GetComponent<Collider>(), sphere.GetComponent<Collider>(), capsule.GetComponent<Collider>(), mesh.GetComponent<Collider>() };
            // Each collider gets its own layer, 1 to 4, so each is merged on its own.
            for (int i = 0; i < colliders.Length; i++)
                colliders[i].gameObject.layer = i + 1;
            var optimizer = NewOptimizer(root);
            optimizer.SceneOptimizer.OptimizeCommands[0].AddColliders = true;
            optimizer.SceneOptimizer.OptimizeCommands[0].AddColliderLayer = 9;

            Optimize(optimizer);

            for (int i = 0; i < colliders.Length; i++)
            {
                // There is one merged MeshCollider per layer, with the same world bounds as the
                // original collider on that layer.
                var merged = Made(root, $"CL{i + 1}_0").Single();
                Assert.Equal(i + 1, merged.layer);
                Assert.Equal(colliders[i].bounds.ToString(), merged.GetComponent<MeshCollider>().bounds.ToString());
            }
            // The cube without a collider gets an added MeshCollider on AddColliderLayer 9, sized
            // to its renderer's bounds.
            var added = Made(root, "CR9").Single();
            Assert.Equal(9, added.layer);
            Assert.Equal(bare.GetComponent<MeshRenderer>().bounds.ToString(), added.GetComponent<MeshCollider>().bounds.ToString());
        }

        [Fact]
        public void ACommandCanDisableTheOriginalRenderersAndSetLayerCulling()
        {
            var root = new GameObject("Root");
            var rock = Primitive(PrimitiveType.Cube, Vector3.zero, NewMaterial("Stone"), root);
            var culling = new GameObject("Culling").AddComponent<CullingSystem>();
            var optimizer = NewOptimizer(root);
            var command = optimizer.SceneOptimizer.OptimizeCommands[0];
            command.DisableRenderers = true;
            command.AddLayerCulling = true;
            command.MeshLayer = 8;

            Optimize(optimizer);

            // DisableRenderers turns off the original renderer, and the made mesh goes on
            // MeshLayer 8.
            Assert.False(rock.GetComponent<MeshRenderer>().enabled);
            Assert.Equal(8, Made(root, "M").Single().layer);
            // AddLayerCulling writes distances for layer 8 into the scene's CullingSystem: 200 for
            // objects and 50 for shadows.
            Assert.Equal(200f, culling.ObjectLayerCullingDistances[8]);
            Assert.Equal(50f, culling.ShadowLayerCullingDistances[8]);
        }

        [Fact]
        public void DisabledCommandsAndRootsAndUnsavedScenesAreSkipped()
        {
            var stone = NewMaterial("Stone");
            var root = new GameObject("Root");
            var rock = Primitive(PrimitiveType.Cube, Vector3.zero, stone, root);
            var skippedRoot = new GameObject("Skipped");
            var skipped = Primitive(PrimitiveType.Cube, Vector3.zero, stone, skippedRoot);
            // The new additive scene is never saved, so the objects under the third root live in
            // an unsaved scene.
            EditorSceneManager.NewScene(NewSceneSetup.EmptyScene, NewSceneMode.Additive);
            var unsavedRoot = new GameObject("Unsaved");
            var unsaved = Primitive(PrimitiveType.Cube, Vector3.zero, stone, unsavedRoot);
            var optimizer = NewOptimizer(root, skippedRoot, unsavedRoot);
            optimizer.SceneOptimizer.OptimizeCommands[0].Enabled = false;
            // The call is built by hand from GetAllRoots so that the second root, the skipped one,
            // can be disabled before the run.
            var call = new OptimizeCall { rootObjects = optimizer.SceneOptimizer.GetAllRoots() };
            call.rootObjects[1].Enabled = false;

            optimizer.ProcessSceneOptimization(call, false, false);

            // No combined mesh is made, and the skipped and unsaved roots keep their objects
            // active.
            Assert.Empty(call.combinedMeshes);
            Assert.Empty(Made(root, "M"));
            Assert.False(rock.activeSelf);
            Assert.True(skipped.activeSelf);
            Assert.True(unsaved.activeSelf);
        }

        [Fact]
        public void ACancelledProgressStopsTheRun()
        {
            var root = new GameObject("Root");
            Primitive(PrimitiveType.Cube, Vector3.zero, NewMaterial("Stone"), root);
            var optimizer = NewOptimizer(root);
            // Answering true to every progress prompt cancels the run before anything is combined.
            PWEvents.DisplayCancelableProgress = (title, info, progress) => true;

            var call = Optimize(optimizer);

            Assert.True(call.cancelled);
            Assert.Empty(call.combinedMeshes);
            Assert.Empty(Made(root, "M"));

            var later = new GameObject("Later");
            Primitive(PrimitiveType.Cube, Vector3.zero, NewMaterial("Stone"), later);
            Primitive(PrimitiveType.Cube, new Vector3(40, 0, 0), NewMaterial("Wood"), later);
            int answers = 0;
            // This time only the first prompt whose title contains Processing Meshes cancels. The
            // run still ends cancelled with no M object, while one SP object exists.
            PWEvents.DisplayCancelableProgress = (title, info, progress) => title.Contains("Processing Meshes") && answers++ == 0;
            Assert.True(Optimize(NewOptimizer(later)).cancelled);
            Assert.Empty(Made(later, "M"));
            Assert.Single(Made(later, "SP"));
        }

        [Fact]
        public void WithSaveToDiskEachMadeMeshIsHandedOnceAndReplacedByWhatTheHookReturns()
        {
            var root = new GameObject("Root");
            var stone = NewMaterial("Stone");
            Primitive(PrimitiveType.Cube, Vector3.zero, stone, root);
            // The size 4 cube loses its collider, with a frame run so the destroy takes effect, so
            // AddColliders on command 1 has a cube to add one for.
            var bare = Primitive(PrimitiveType.Cube, new Vector3(20, 0, 0), stone, root, 4f);
            Object.Destroy(bare.GetComponent<Collider>());
            EngineLoop.RunFrame();
            var handed = new List<(Scene scene, Mesh mesh)>();
            var returned = new List<Mesh>();
            // The hook records each mesh with its scene and returns a new mesh, which the run must
            // then use in place of the one it handed over.
            PWEvents.SaveMeshToDisk = (meshScene, mesh) =>
            {
                handed.Add((meshScene, mesh));
                returned.Add(new Mesh());
                return returned[^1];
            };
            var optimizer = NewOptimizer(root);
            optimizer.SceneOptimizer.OptimizeCommands[1].AddColliders = true;

            var optimized = Optimize(optimizer).combinedMeshes.Single();

            // Both CL and CA objects are made, so merged and added collider meshes pass through
            // the hook as well as the combined ones.
            Assert.NotEmpty(Made(optimized, "CL"));
            Assert.NotEmpty(Made(optimized, "CA"));
            var held = optimized.GetComponentsInChildren<MeshFilter>(true).Select(f => f.sharedMesh)
                .Concat(optimized.GetComponentsInChildren<MeshCollider>(true).Select(c => c.sharedMesh));
            // Every mesh held by a filter or a MeshCollider is one the hook returned. No mesh was
            // handed twice, and all came with this test's scene.
            Assert.All(held, mesh => Assert.Contains(mesh, returned));
            Assert.Equal(handed.Count, handed.Select(h => h.mesh).Distinct().Count());
            Assert.All(handed, h => Assert.Equal(scene, h.scene));

            handed.Clear();
            var unsavedRoot = new GameObject("Not Saved");
            Primitive(PrimitiveType.Cube, Vector3.zero, stone, unsavedRoot);
            var notSaving = NewOptimizer(unsavedRoot);
            // With SaveToDisk off the hook is never called, and the run still makes its one
            // optimized object.
            notSaving.SceneOptimizer.SaveToDisk = false;
            Assert.Single(Optimize(notSaving).combinedMeshes);
            Assert.Empty(handed);
        }

        [Fact]
        public void TheFpsTesterShowsTheOriginalsOrTheOptimizedObjects()
        {
            var root = new GameObject("Root");
            var rock = Primitive(PrimitiveType.Cube, Vector3.zero, NewMaterial("Stone"), root);
            var optimized = Optimize(NewOptimizer(root)).combinedMeshes.Single();
            var tester = new GameObject("Tester").AddComponent<FPSTesterInternal>();

            // The run leaves the originals hidden. After one frame with the tester present, the
            // originals show and the optimized object is hidden.
            EngineLoop.RunFrame();
            Assert.True(rock.activeSelf);
            Assert.False(optimized.activeSelf);

            tester.ShowOptimized();
            Assert.False(rock.activeSelf);
            Assert.True(optimized.activeSelf);

            tester.ShowOriginal();
            Assert.True(rock.activeSelf);
            Assert.False(optimized.activeSelf);
        }
    }
}
