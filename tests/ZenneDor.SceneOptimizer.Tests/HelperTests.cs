/*
 * Pins the behaviour of the helper layer: the PWUtility gathering and lookup methods, the
 * GameObject and Mesh extensions, the PWEvents hooks with their default answers, the PWMath
 * functions and the SpatialHashing grid. Each test builds a few objects in the scene, calls the
 * helpers directly and asserts exact results, many of them worked examples whose numbers are
 * traced below. EngineLoop.RunFrame advances one frame wherever a result only shows later, such as
 * a deferred destroy or the next step of a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using ZenneDor.SceneOptimizer;
using Object = UnityEngine.Object;

namespace ZenneDor.SceneOptimizer.Tests
{
    public class HelperTests : SceneTest
    {
        [Fact]
        public void MeshGatheringTagsLodRenderersAndKeepsEachFilterAndMaterialOnce()
        {
            var root = new GameObject("Root");
            var wood = NewMaterial("Wood");
            var (lodGroup, high, low) = Tree(root, wood);
            var rock = Primitive(PrimitiveType.Cube, new Vector3(3, 0, 0), wood, root);
            // The cube made with 3f falls outside the 0 to 2 band used below, so it never appears
            // in the gathered results.
            Primitive(PrimitiveType.Cube, new Vector3(6, 0, 0), wood, root, 3f);
            var call = new OptimizeCall { root = root };

            // Combinations are flattened from all groups. The LOD renderers come first in level
            // order, then the plain cube. Each is tagged with its level and group, and the cube
            // gets level 0 and no group.
            var gathered = PWUtility.GetUniqueMeshCombinations(call, 0, 2).Values.SelectMany(c => c).ToList();

            Assert.Equal(new[] { high.transform, low.transform, rock.transform }, gathered.Select(c => c.transform));
            Assert.Equal(new[] { 0, 1, 0 }, gathered.Select(c => c.lodLevel));
            Assert.Equal(new[] { lodGroup, lodGroup, null }, gathered.Select(c => c.lodGroup));
            var byLevel = PWUtility.GetMeshCombinationsByLODLevel(gathered);
            Assert.Equal(new[] { 0, 1 }, byLevel.Keys);
            // The call already used for gathering meshes yields no materials a second time. A
            // fresh call over the wider 0 to 10 band returns wood once, although several renderers
            // share it.
            Assert.Empty(PWUtility.GetUniqueMaterials(call, 0, 2));
            Assert.Equal(new[] { wood }, PWUtility.GetUniqueMaterials(new OptimizeCall { root = root }, 0, 10).Values);
            // The root and the group's own object both lead to the same LODGroup, which is counted
            // once.
            Assert.Single(PWUtility.GetUniqueLODGroups(new[] { root, lodGroup.gameObject }));
            var command = new OptimizeCommand { MaxObjectSize = 2 };
            var entries = new[] { new GameObjectEntry(root), new GameObjectEntry(lodGroup.gameObject), null };
            // The group's object also lies under the root, and one entry is null. The result keeps
            // each transform once, skips the null and leaves out the cube larger than
            // MaxObjectSize 2.
            Assert.Equal(new[] { high.transform, low.transform, rock.transform }, PWUtility.GetUniqueTransforms(command, entries).Values);
        }

        [Fact]
        public void SubmeshesAreSplitOutWithTheirOwnVerticesAndMaterials()
        {
            var mesh = new Mesh { vertices = Enumerable.Range(0, 10).Select(i => new Vector3(i, 0, 0)).ToArray() };
            mesh.SetTriangles(new[] { 0, 1, 2 }, 0);
            // Submesh 1 uses vertices 5, 2, 7 and 9, and its two triangles share 2 and 7.
            mesh.SetTriangles(new[] { 5, 2, 7, 2, 7, 9 }, 1);
            mesh.SetTriangles(new[] { 3, 4, 5 }, 2);

            var submesh = mesh.GetSubmesh(1);

            // Vertices are copied in first-use order and the indices renumbered 5→0, 2→1, 7→2,
            // 9→3, so 5,2,7,2,7,9 becomes 0,1,2,1,2,3.
            Assert.Equal(new[] { 5f, 2f, 7f, 9f }, submesh.vertices.Select(v => v.x));
            Assert.Equal(new[] { 0, 1, 2, 1, 2, 3 }, submesh.triangles);
            // Index 3 is past the last of the three submeshes, so null comes back.
            Assert.Null(mesh.GetSubmesh(3));
            var gameObject = new GameObject("Parts");
            gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            Material first = NewMaterial("First"), second = NewMaterial("Second");
            gameObject.AddComponent<MeshRenderer>().sharedMaterials = new[] { first, second };
            // Three submeshes meet two materials, and the third combination gets the first
            // material again.
            Assert.Equal(new[] { first, second, first }, PWUtility.GetMeshCombinations(gameObject.GetComponent<MeshFilter>()).Select(c => c.material));
        }

        [Fact]
        public void SmallHelpersDoAsTheirCommentsSay()
        {
            var lodGroup = new GameObject("LODs").AddComponent<LODGroup>();
            lodGroup.SetLODs(new[] { new LOD(0.6f, new Renderer[0]) { fadeTransitionWidth = 0.5f }, new LOD(0.3f, new Renderer[0]) { fadeTransitionWidth = 0.25f } });
            // The hash of this two-level group is pinned to a fixed value.
            Assert.Equal(9752, lodGroup.GetLODGroupHash());

            var mesh = new Mesh { vertices = new[] { new Vector3(0, 1, 0), new Vector3(1, -2, 0), new Vector3(2, -2, 0) } };
            // The lowest y is -2, shared by two vertices, and the first of them in the array is
            // returned.
            Assert.Equal(new Vector3(1, -2, 0), PWUtility.FindLowestPointOfMesh(mesh));
            // A mesh with no vertices gives Vector3.zero.
            Assert.Equal(Vector3.zero, PWUtility.FindLowestPointOfMesh(new Mesh()));

            var box = GameObject.CreatePrimitive(PrimitiveType.Cube);
            box.transform.localScale = new Vector3(2, 5, 1);
            // The cube's largest bounds extent, 5 on y, is returned.
            Assert.Equal(5f, PWUtility.GetMaxSize(box.GetComponent<Renderer>()), 4);

            var parent = new GameObject("Parent");
            var child = new GameObject("Child");
            var grandchild = new GameObject("Grandchild");
            child.transform.SetParent(parent.transform);
            grandchild.transform.SetParent(child.transform);
            // Only direct children are deactivated. The grandchild keeps activeSelf true, though
            // it is now inactive in the hierarchy.
            parent.DisableChildren();
            Assert.False(child.activeSelf);
            Assert.True(grandchild.activeSelf);
            // The grandchild is returned although its parent is inactive.
            Assert.Equal(new[] { grandchild }, child.GetActiveChildren());
            parent.transform.EnableChildren();
            Assert.Equal(new[] { child }, parent.GetActiveChildren());
            Assert.False(parent.IsTerrain());
            child.AddComponent<Terrain>();
            // Adding a Terrain component is what turns IsTerrain true.
            Assert.True(child.IsTerrain());
        }

        [Fact]
        public void SceneLookUpsFindTheMainCameraTheSunAndThePrimitiveMeshes()
        {
            var disabled = new GameObject("Disabled") { tag = "MainCamera" }.AddComponent<Camera>();
            disabled.enabled = false;
            new GameObject("Other").AddComponent<Camera>();
            // The only tagged camera is disabled, so GetMainCamera gives null and does not take
            // the enabled untagged camera in its place. FindMainCamera still returns the disabled
            // tagged one.
            Assert.Null(PWUtility.GetMainCamera());
            Assert.Same(disabled, PWUtility.FindMainCamera());
            var tagged = new GameObject("Tagged") { tag = "MainCamera" }.AddComponent<Camera>();
            // Given both tagged cameras, the filter prefers the enabled one, and FindMainCamera
            // does the same once that camera exists.
            Assert.Same(tagged, PWUtility.FilterMainCamera(new[] { disabled, tagged }));
            Assert.Same(tagged, PWUtility.FindMainCamera());

            var point = new GameObject("Point").AddComponent<Light>();
            // A light left at its default type is not directional, so nothing is found.
            Assert.Null(PWUtility.FindDirectionalLight());
            var sun = new GameObject("Sun").AddComponent<Light>();
            var moon = new GameObject("Moon").AddComponent<Light>();
            sun.type = moon.type = LightType.Directional;
            // With two directional lights the scene search returns sun, while both list helpers
            // return moon, the first directional entry in the list.
            Assert.Same(sun, PWUtility.FindDirectionalLight());
            Assert.Same(moon, PWUtility.FilterDirectionalLight(new[] { point, moon, sun }));
            Assert.Same(moon, PWUtility.GetDirectionalLight(new[] { point, moon, sun }));

            var tools = new Tools();
            // A new Tools holds no primitive meshes until ResetToDefaults fills them.
            Assert.Null(tools.GetPrimitiveMesh(PrimitiveType.Sphere));
            var sphere = PWUtility.GetPrimitiveMesh(PrimitiveType.Sphere);
            Assert.Equal(1f, sphere.bounds.size.y, 4);
            // GetPrimitiveMesh leaves a temporary Sphere object in the scene that is gone after
            // one frame. The unit sphere mesh it returned, 1 high, is still the one
            // ResetToDefaults ends with.
            Assert.Single(scene.GetRootGameObjects(), g => g.name == "Sphere");
            EngineLoop.RunFrame();
            Assert.DoesNotContain(scene.GetRootGameObjects(), g => g.name == "Sphere");
            tools.ResetToDefaults();
            Assert.Equal(sphere, tools.GetPrimitiveMesh(PrimitiveType.Sphere));
        }

        [Fact]
        public void EditorHooksHaveTheirDefaultsUntilTheHostReplacesThem()
        {
            var host = new GameObject("Host").AddComponent<FPSTesterInternal>();
            var mesh = new Mesh();
            // Without replacements, the hooks give defaults: no cancel, a confirmed dialogue, the
            // same mesh handed back and no GUID. The void hooks just return without throwing.
            Assert.False(PWEvents.DisplayCancelableProgress("Title", "Info", 0.5f));
            Assert.True(PWEvents.ErrorDialogue("Title", "Error", "OK"));
            Assert.Same(mesh, PWEvents.SaveMeshToDisk(scene, mesh));
            Assert.Null(PWEvents.TryGetGUID(mesh));
            PWEvents.MarkSceneDirty(scene);
            PWEvents.RepaintAll();
            PWEvents.DisplayProgress("Title", "Info", 0.5f);
            PWEvents.ClearProgress();

            var copy = PWEvents.Instantiate(host.gameObject);
            // Instantiate names the copy as Unity does and gives it its own component.
            Assert.Equal("Host(Clone)", copy.name);
            Assert.NotSame(host, copy.GetComponent<FPSTesterInternal>());
            PWEvents.Destroy(copy);
            // Destroy is deferred. The copy compares as alive until the frame runs, then equals
            // null through Unity's overloaded equality.
            Assert.True(copy != null);
            EngineLoop.RunFrame();
            Assert.True(copy == null);

            var steps = new List<int>();
            IEnumerator Count() { for (int i = 0; i < 3; i++) { steps.Add(i); yield return null; } }
            PWEvents.StartCoroutine(Count(), host);
            // StartCoroutine runs the first step at once, then one step per frame.
            Assert.Equal(new[] { 0 }, steps);
            EngineLoop.RunFrame();
            Assert.Equal(new[] { 0, 1 }, steps);
            // Stepping the enumerator from RunCoroutine by hand gives true once, then false, and
            // adds nothing to steps.
            var run = PWEvents.RunCoroutine(Count(), host);
            Assert.True(run.MoveNext());
            Assert.False(run.MoveNext());
            Assert.Equal(new[] { 0, 1 }, steps);

            PWEvents.DisplayCancelableProgress = (title, info, progress) => progress > 0.4f;
            Assert.True(PWEvents.DisplayCancelableProgress("Title", "Info", 0.5f));
            // OptimizeCall's own progress method goes through the replaced hook, which answers
            // true here.
            Assert.True(new OptimizeCall().DisplayCancelableProgress("Title", 1, 2));
            PWEvents.DisplayCancelableProgress = null;
            // Setting the hook to null brings back the default answer false rather than failing.
            Assert.False(PWEvents.DisplayCancelableProgress("Title", "Info", 0.5f));
        }

        [Fact]
        public void MathsGiveTheResultsOfTheirExamples()
        {
            var transform = new GameObject("Mesh").transform;
            transform.position = new Vector3(5, 0, 0);
            transform.localScale = new Vector3(2, 1, 1);
            var mesh = new Mesh { vertices = new[] { new Vector3(-1, 0, -1), new Vector3(1, 2, 1) } };
            var bounds = PWMath.GetMeshBounds(mesh, transform);
            // Scaled by 2 on x, the vertices span x -2 to 2, and moved by 5 they span 3 to 7. That
            // gives centre (5, 1, 0) and size (4, 2, 2).
            Assert.Equal((new Vector3(5, 1, 0), new Vector3(4, 2, 2)), (bounds.center, bounds.size));
            // Turning (1, 0, 0) by 90° about y around the origin gives (0, 0, -1).
            Assert.Equal(new Vector3(0, 0, -1).ToString(), PWMath.RotatePointAroundPivot(Vector3.right, Vector3.zero, new Vector3(0, 90, 0)).ToString());
            // With a Quaternion, the offset (1, 0, 0) from pivot (1, 0, 0) turns by -90° to (0, 0,
            // 1), and adding the pivot gives (1, 0, 1).
            Assert.Equal(new Vector3(1, 0, 1).ToString(), PWMath.RotatePointAroundPivot(new Vector3(2, 0, 0), new Vector3(1, 0, 0), Quaternion.Euler(0, -90, 0)).ToString());
            Assert.Equal(new[] { -1, 2 }, new[] { PWMath.CeilToInt(-1.5f), PWMath.CeilToInt(1.2f) });
            Assert.Equal(new[] { -2, 1 }, new[] { PWMath.FloorToInt(-1.5f), PWMath.FloorToInt(1.8f) });
            // RountToInt rounds halves away from zero, so 2.5 gives 3 and -2.5 gives -3.
            Assert.Equal(new[] { 3, -3 }, new[] { PWMath.RountToInt(2.5f), PWMath.RountToInt(-2.5f) });
            Assert.Equal(new[] { true, false }, new[] { PWMath.Math_IsPowerOf2(8), PWMath.Math_IsPowerOf2(6) });
            // Math_Clamp takes the minimum and maximum first and the value last.
            Assert.Equal(new[] { 1f, 0f, 0.5f }, new[] { PWMath.Math_Clamp(0, 1, 1.5f), PWMath.Math_Clamp(0, 1, -1), PWMath.Math_Clamp(0, 1, 0.5f) });
            // With tolerance 0.1, a difference of 0.05 passes and 0.2 fails. The default tolerance
            // rejects even 0.0001.
            Assert.True(PWMath.Math_ApproximatelyEqual(new Vector3(1, 2, 3), new Vector3(1.05f, 2, 3), 0.1f));
            Assert.False(PWMath.Math_ApproximatelyEqual(new Vector3(1, 2, 3), new Vector3(1, 2, 3.2f), 0.1f));
            Assert.False(PWMath.Math_ApproximatelyEqual(new Vector3(1, 2, 3), new Vector3(1, 2, 3.0001f)));
            Assert.True(PWMath.Math_ApproximatelyEqual(1.0, 1.0));
            // Remap extrapolates past the source range, so 15 of 0..10 maps to 250.
            Assert.Equal(new[] { 150f, 250f }, new[] { PWMath.Remap(5, 0, 10, 100, 200), PWMath.Remap(15, 0, 10, 100, 200) });
            // An empty source range divides zero by zero and gives NaN.
            Assert.True(float.IsNaN(PWMath.Remap(0, 0, 0, 100, 200)));
            // Offsets of 0.005 on two components still compare as equal to Vector3.one.
            Assert.Equal(new[] { -1, 1, 0, -1, 1 }, new[]
            {
                Vector3.zero.CompareTo(Vector3.right), Vector3.up.CompareTo(Vector3.zero), Vector3.one.CompareTo(new Vector3(1.005f, 1, 0.995f)),
                new Vector3(1, 1, 0).CompareTo(new Vector3(1, 2, 0)), new Vector3(1, 1, 1).CompareTo(new Vector3(1, 1, 0)),
            });
        }

        [Fact]
        public void SpatialHashingKeysCellsByRoundingFromTheOffset()
        {
            // Cells are 10 wide on each axis and counted from the offset (5, 0, 0).
            var hashing = new SpatialHashing<string>(new Vector3(10, 10, 10), new Vector3(5, 0, 0));

            // (9, 4, -4) gives (0.4, 0.4, -0.4) and so cell 0. (10, 0, 0) gives 0.5, also cell 0.
            // (21, 0, 0) gives 1.6, so cell 2.
            hashing.Insert(new Vector3(9, 4, -4), "a");
            hashing.Insert(new Vector3(10, 0, 0), "b");
            hashing.Insert(new Vector3(21, 0, 0), "c");

            // (10, 5, -5) minus the offset, over 10, is (0.5, 0.5, -0.5), which rounds to 0 on
            // every axis. (25, 0, -15) gives (2, 0, -1.5), and -1.5 rounds to -2, so halves go to
            // the even integer.
            Assert.Equal(new Vector3Int(0, 0, 0), hashing.GetKey(new Vector3(10, 5, -5)));
            Assert.Equal(new Vector3Int(2, 0, -2), hashing.GetKey(new Vector3(25, 0, -15)));
            // (6, 1, 1) falls in cell 0, which holds a then b in insertion order.
            Assert.Equal(new[] { "a", "b" }, hashing.Query(new Vector3(6, 1, 1)));
            // (50, 0, 0) falls in empty cell 4, which gives null rather than an empty list.
            Assert.Null(hashing.Query(new Vector3(50, 0, 0)));
            // Cell (2, 0, 0) maps back to 2 × 10 + 5 = 25 on x.
            Assert.Equal(new Vector3(25, 0, 0), hashing.GetWorldPoint(new Vector3Int(2, 0, 0)));
            var bounds = hashing.GetBounds();
            // Occupied cells 0 and 2 have centres at x 5 and 25. Half a cell either side gives x 0
            // to 30, so centre 15 and size 30, with one cell of 10 on y and z.
            Assert.Equal((new Vector3(15, 0, 0), new Vector3(30, 10, 10)), (bounds.center, bounds.size));
            // The float overload sets every axis, with size 2 and offset 1, so cell zero maps to
            // (1, 1, 1).
            Assert.Equal(new Vector3(2, 2, 2), new SpatialHashing<int>(2f, 1f).GetWorldPoint(new Vector3Int(0, 0, 0)) + Vector3.one);

            // Here the gizmo output is read from standard output, so Console is redirected and
            // restored in finally even if drawing throws.
            var console = Console.Out;
            var drawn = new StringWriter();
            Console.SetOut(drawn);
            try { hashing.DrawGizmos(); }
            finally { Console.SetOut(console); }
            // One blue cube of size 10 is drawn per occupied cell, two in this grid.
            Assert.Equal(2, drawn.ToString().Split('\n').Count(l => l.Contains("size (10.00, 10.00, 10.00)") && l.Contains("RGBA(0.000, 0.000, 1.000")));
        }
    }
}
