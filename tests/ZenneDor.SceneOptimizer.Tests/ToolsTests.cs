/*
 * Unit tests for the Tools settings object and its command entries, each run in a fresh saved
 * scene from SceneTest. One test checks the defaults that ResetToDefaults builds, and another
 * checks how GetAllRoots lists roots and how the entry-list helpers report null, duplicate and
 * unsaved-scene entries. The last test scans one command's materials and then runs a full
 * optimization to show that a disabled material filter entry keeps that material out of only that
 * command's output.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEditor.SceneManagement;
using UnityEngine;
using Xunit;
using ZenneDor.SceneOptimizer;

namespace ZenneDor.SceneOptimizer.Tests
{
    public class ToolsTests : SceneTest
    {
        [Fact]
        public void ResetToDefaultsGivesTheFourSizeBandsAndThePrimitiveMeshes()
        {
            var tools = new Tools();

            tools.ResetToDefaults();

            var commands = tools.OptimizeCommands;
            Assert.Equal(new[] { "Small Objects", "Medium Objects", "Large Objects", "Extra Large Objects" }, commands.Select(c => c.Name));
            Assert.Equal(new[] { 0f, 2f, 64f, 1024f }, commands.Select(c => c.MinObjectSize));
            Assert.Equal(new[] { 2f, 64f, 1024f, 10000f }, commands.Select(c => c.MaxObjectSize));
            Assert.Equal(new[] { 16f, 45f, 128f, 1024f }, commands.Select(c => c.CellSize.x));
            Assert.Equal(new[] { 200f, 250f, 1024f, 0f }, commands.Select(c => c.ObjectlayerCullingDistance));
            Assert.Equal(new[] { 50f, 150f, 400f, 0f }, commands.Select(c => c.ShadowLayerCullingDistance));
            Assert.True(commands[3].UseLargeRanges);
            // A cube mesh has 24 vertices because each of its six faces has its own four corners;
            // the capsule is two units tall and the sphere one unit across.
            Assert.Equal(24, tools.GetPrimitiveMesh(PrimitiveType.Cube).vertexCount);
            Assert.True(tools.GetPrimitiveMesh(PrimitiveType.Capsule).bounds.size.y > 1.99f);
            Assert.Equal(1f, tools.GetPrimitiveMesh(PrimitiveType.Sphere).bounds.size.x, 3);
        }

        [Fact]
        public void RootsAreListedOnceWithTheirTerrainsAndTheirFaultsReported()
        {
            var root = new GameObject("Root");
            var terrain = new GameObject("Terrain");
            terrain.AddComponent<Terrain>();
            terrain.transform.SetParent(root.transform);
            var gone = new GameObject("Gone");
            var tools = new Tools();
            // The root is added twice and the destroyed object once, so the raw list has both a
            // duplicate and a null entry.
            tools.RootGameObjects.AddRange(new[] { new GameObjectEntry(root), new GameObjectEntry(root), new GameObjectEntry(gone) });
            // Destroy is deferred until the end of a frame, so a frame is run before the roots are
            // read.
            Object.Destroy(gone);
            EngineLoop.RunFrame();

            var roots = tools.GetAllRoots();

            // The repeated root is listed once, the destroyed one is dropped, and the terrain
            // under the root comes before the root itself.
            Assert.Equal(new[] { terrain, root }, roots.Select(r => r.GameObject));
            Assert.True(tools.RootGameObjects.HasNullRoots());
            Assert.False(roots.HasNullRoots());
            Assert.True(tools.RootGameObjects.HasDuplicates());
            Assert.True(tools.RootGameObjects.IsDuplicate(tools.RootGameObjects[1]));
            Assert.False(tools.RootGameObjects.IsDuplicate(tools.RootGameObjects[2]));
            Assert.False(roots.HasNullScenes());
            // An object made after an unsaved additive scene is opened is expected to report no
            // scene, as is an entry with no object.
            EditorSceneManager.NewScene(NewSceneSetup.EmptyScene, NewSceneMode.Additive);
            var unsaved = new GameObjectEntry(new GameObject("Unsaved"));
            roots.Add(unsaved);
            Assert.Equal(new[] { unsaved }, roots.GetNullScenes());
            Assert.True(roots.HasNullScenes());
            Assert.True(unsaved.IsNullScene());
            Assert.True(new GameObjectEntry().IsNullScene());
        }

        [Fact]
        public void GetDuplicatesListsEveryEntryOfARepeatedObjectOnce()
        {
            GameObject g1 = new GameObject("g1"), g2 = new GameObject("g2");
            var a = new GameObjectEntry(g1);
            var c = new GameObjectEntry(g1);
            var d = new GameObjectEntry(g1);
            var entries = new List<GameObjectEntry> { a, new GameObjectEntry(g2), c, new GameObjectEntry(), d };

            // Every entry of the repeated object is returned in list order, while the unique
            // object and the empty entry are left out.
            Assert.Equal(new[] { a, c, d }, entries.GetDuplicates());
        }

        [Fact]
        public void TheMaterialFilterListsEachMaterialOnceAndKeepsADisabledOneOut()
        {
            var root = new GameObject("Root");
            var stone = NewMaterial("Stone");
            var wood = NewMaterial("Wood");
            Primitive(PrimitiveType.Cube, Vector3.zero, stone, root);
            Primitive(PrimitiveType.Cube, new Vector3(2, 0, 0), stone, root);
            Primitive(PrimitiveType.Cube, new Vector3(4, 0, 0), wood, root);
            // Scaled by ten, this cube falls outside the first command's 0 to 2 size band, so that
            // command's scan does not list its material.
            Primitive(PrimitiveType.Cube, new Vector3(8, 0, 0), NewMaterial("Large"), root, 10f);
            var optimizer = NewOptimizer(root);
            var command = optimizer.SceneOptimizer.OptimizeCommands[0];

            command.ScanForMaterials(new OptimizeCall { rootObjects = optimizer.SceneOptimizer.GetAllRoots() });
            // Scanning twice shows that a material already in the filter is not added again.
            command.ScanForMaterials(new OptimizeCall { rootObjects = optimizer.SceneOptimizer.GetAllRoots() });

            Assert.Equal(new[] { stone, wood }, command.MaterialFilter.Select(m => m.Material));
            command.MaterialFilter[1].Enabled = false;
            Assert.True(command.IsMaterialActive(stone.GetInstanceID()));
            Assert.False(command.IsMaterialActive(wood.GetInstanceID()));
            command.FilterMaterials = true;
            Optimize(optimizer);
            var made = Made(root, "M").Select(m => m.GetComponent<MeshRenderer>()).Where(r => r != null);
            // Wood is kept out by its disabled entry, while Large comes from another band whose
            // command does not use this filter.
            Assert.Equal(new[] { "Stone", "Large" }, made.Select(r => r.sharedMaterial.name));

            command.AddNewMaterial();
            Assert.Null(command.MaterialFilter[2].Material);
            // A material absent from the filter still counts as active, so only disabled entries
            // exclude anything.
            Assert.True(command.IsMaterialActive(NewMaterial("Unlisted").GetInstanceID()));
            command.RemoveMaterialFilter(0);
            // The out-of-range index is expected to leave the list unchanged rather than throw.
            command.RemoveMaterialFilter(5);
            Assert.Equal(new[] { wood, null }, command.MaterialFilter.Select(m => m.Material));
            command.ClearAllMaterials();
            Assert.Empty(command.MaterialFilter);
        }
    }
}
