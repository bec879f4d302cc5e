using System.Linq;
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
            Assert.Equal(24, tools.GetPrimitiveMesh(PrimitiveType.Cube).vertexCount);
            Assert.True(tools.GetPrimitiveMesh(PrimitiveType.Capsule).bounds.size.y > 1.99f);
            Assert.Equal(1f, tools.GetPrimitiveMesh(PrimitiveType.Sphere).bounds.size.x, 3);
        }
    }
}
