using System.Linq;
using UnityEngine;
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
            crate.transform.eulerAngles = new Vector3(0, 45, 0);
            var optimizer = NewOptimizer(root);

            var call = Optimize(optimizer);

            var optimized = Assert.Single(call.combinedMeshes);
            Assert.Equal("Optimized", optimized.name);
            Assert.NotNull(optimized.GetComponent<Optimized>());
            var combined = Made(optimized, "M");
            Assert.Equal(2, combined.Length);
            foreach (var (original, material) in new[] { (rock, stone), (crate, wood) })
            {
                var made = Assert.Single(combined, c => c.GetComponent<MeshRenderer>().sharedMaterial == material);
                var expected = original.GetComponent<MeshFilter>().sharedMesh.vertices.Select(v => original.transform.localToWorldMatrix.MultiplyPoint3x4(v));
                var actual = made.GetComponent<MeshFilter>().sharedMesh.vertices.Select(v => made.transform.localToWorldMatrix.MultiplyPoint3x4(v));
                Assert.Equal(expected.Select(v => v.ToString()), actual.Select(v => v.ToString()));
                Assert.False(original.activeSelf);
                Assert.NotNull(original.GetComponent<Original>());
            }
            var data = SceneData.GetSceneData(scene);
            Assert.Equal(new[] { rock, crate }, data.Originals);
            Assert.Equal(new[] { optimized }, data.Optimized);
        }

        [Fact]
        public void TheFpsTesterShowsTheOriginalsOrTheOptimizedObjects()
        {
            var root = new GameObject("Root");
            var rock = Primitive(PrimitiveType.Cube, Vector3.zero, NewMaterial("Stone"), root);
            var optimized = Optimize(NewOptimizer(root)).combinedMeshes.Single();
            var tester = new GameObject("Tester").AddComponent<FPSTesterInternal>();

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
