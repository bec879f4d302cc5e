/*
 * Checks ground snapping against a fixed scene. The constructor builds a terrain and a raised box,
 * and each test drops tilted crates above them, runs a SceneOptimizer method and reads back the
 * crate's position or orientation. xUnit makes a new instance of the class for every test, so each
 * test gets its own optimizer with default settings, and the settings one test changes never reach
 * another.
 */
using UnityEngine;
using Xunit;
using ZenneDor.SceneOptimizer;

namespace ZenneDor.SceneOptimizer.Tests
{
    public class GroundTests : SceneTest
    {
        readonly SceneOptimizer optimizer = ScriptableObject.CreateInstance<SceneOptimizer>();

        /// <summary>A flat terrain at height 2 from (0, 0) to (100, 100), and a box on (200, 0, 200) whose top is at 3.</summary>
        public GroundTests()
        {
            var terrain = new GameObject("Terrain");
            terrain.AddComponent<Terrain>();
            // A size of 100 on x and z makes the terrain cover (0, 0) to (100, 100), so crates at
            // x = z = 50 are over it and crates at 200 are not.
            terrain.AddComponent<TerrainCollider>().terrainData = new TerrainData { size = new Vector3(100, 10, 100) };
            terrain.transform.position = new Vector3(0, 2, 0);
            var box = GameObject.CreatePrimitive(PrimitiveType.Cube);
            box.transform.position = new Vector3(200, 1.5f, 200);
            // The unit cube, scaled to 3 high and centred at 1.5, spans y 0 to 3, and that top is
            // where Mesh mode must land.
            box.transform.localScale = new Vector3(10, 3, 10);
        }

        static GameObject Crate(float x, float y, float z)
        {
            var crate = GameObject.CreatePrimitive(PrimitiveType.Cube);
            crate.transform.position = new Vector3(x, y, z);
            // Aligning to a flat normal must remove the 30° tilt, while the 45° turn about y must
            // survive.
            crate.transform.eulerAngles = new Vector3(30, 45, 0);
            return crate;
        }

        [Fact]
        public void SnapAndAlignPutsTheObjectOnTheTerrainWithItsUpAxisOnTheNormal()
        {
            var crate = Crate(50, 40, 50);
            optimizer.Settings.AlignToGround = true;

            optimizer.ProcessSelectedObjects(new[] { crate });

            // The crate's pivot lands on the hit point at the terrain height, not lifted by half
            // its size. Vectors are compared as text so that float noise below the printed
            // decimals does not fail the test.
            Assert.Equal(new Vector3(50, 2, 50).ToString(), crate.transform.position.ToString());
            Assert.Equal(Vector3.up.ToString(), crate.transform.up.ToString());
            Assert.Equal(45f, crate.transform.eulerAngles.y, 3);
        }

        [Fact]
        public void TerrainModeTakesOnlyTerrainHitsAndMeshModeAnyCollider()
        {
            var overBox = Crate(200, 40, 200);
            var overTerrain = Crate(50, 40, 50);

            optimizer.ProcessSelectedObjects(new[] { overBox, overTerrain });
            // The default snap mode leaves the crate over the box at 40, because the box is not a
            // terrain, while the crate over the terrain drops to 2.
            Assert.Equal(40f, overBox.transform.position.y);
            Assert.Equal(2f, overTerrain.transform.position.y);

            // In Mesh mode any collider counts, so the crate lands on the box top at 3.
            optimizer.Settings.SnapMode = Constants.SnapMode.Mesh;
            optimizer.ProcessSelectedObjects(new[] { overBox });
            Assert.Equal(3f, overBox.transform.position.y, 3);

            // A unit cube at y 10 spans 9.5 to 10.5 and lies between the crate and the terrain, so
            // Mesh mode stops on its top at 10.5 instead of the terrain at 2. The crate is lifted
            // back to 40 first because the earlier call left it on the terrain.
            var bridge = GameObject.CreatePrimitive(PrimitiveType.Cube);
            bridge.transform.position = new Vector3(50, 10, 50);
            overTerrain.transform.position = new Vector3(50, 40, 50);
            optimizer.ProcessSelectedObjects(new[] { overTerrain });
            Assert.Equal(10.5f, overTerrain.transform.position.y, 3);
        }

        [Fact]
        public void MoveUpAndMoveDownOffsetFromTheHit()
        {
            var crate = Crate(50, 40, 50);
            optimizer.Settings.RaiseAndLowerAmount = 0.5f;

            optimizer.Settings.MoveUp = true;
            optimizer.AlignSnapToGroundSlope(crate);
            // The snapped height 2 plus the amount 0.5 gives 2.5.
            Assert.Equal(2.5f, crate.transform.position.y);

            optimizer.Settings.MoveUp = false;
            optimizer.Settings.MoveDown = true;
            optimizer.AlignSnapToGroundSlope(crate);
            // The crate starts from 2.5 yet ends at 2 − 0.5 = 1.5, so the offset is taken from the
            // new hit and not from the current height.
            Assert.Equal(1.5f, crate.transform.position.y);
        }

        [Fact]
        public void SettingsKeepTheirLowerLimits()
        {
            var settings = optimizer.Settings;
            // Each setter raises a value that is below its floor: OffsetCheck to 0, DistanceCheck
            // to 5 and RaiseAndLowerAmount to 0.001.
            settings.OffsetCheck = -1;
            settings.DistanceCheck = 1;
            settings.RaiseAndLowerAmount = 0;

            Assert.Equal(new[] { 0f, 5f, 0.001f }, new[] { settings.OffsetCheck, settings.DistanceCheck, settings.RaiseAndLowerAmount });
        }

        [Fact]
        public void RaiseOrLowerMovesFromTheCurrentHeight()
        {
            var crate = Crate(50, 10, 50);

            optimizer.Settings.MoveUp = true;
            optimizer.RaiseOrLower(new[] { crate });
            // One call moves the crate up 0.05 from 10 without snapping it to the terrain below.
            Assert.Equal(new Vector3(50, 10.05f, 50).ToString(), crate.transform.position.ToString());

            optimizer.Settings.MoveUp = false;
            // The crate is listed twice and is lowered once per entry: 10.05 − 2 × 0.05 = 9.95.
            optimizer.RaiseOrLower(new[] { crate, crate });
            Assert.Equal(9.95f, crate.transform.position.y, 4);
        }
    }
}
