// Plays the host's part: builds a small scene, optimizes it with the library and prints the result.
using System;
using System.IO;
using System.Linq;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using ZenneDor.SceneOptimizer;
using Object = UnityEngine.Object;

// 1. A new scene, saved to a file, with a root of objects, a camera, a light and a culling system.
var scene = EditorSceneManager.NewScene(NewSceneSetup.EmptyScene, NewSceneMode.Single);
// The scene file is written while the scene is still empty, and this program does not save it
// again.
EditorSceneManager.SaveScene(scene, Path.Combine(Path.GetTempPath(), "SceneOptimizerExample.unity"));

// Each primitive below gets one of these two materials, and Print reports a merged mesh's material
// by its name.
var stone = new Material(Shader.Find("Standard")) { name = "Stone" };
var wood = new Material(Shader.Find("Standard")) { name = "Wood" };
var root = new GameObject("Environment");

var terrain = new GameObject("Terrain");
terrain.AddComponent<Terrain>();
// At (-50, 0, -50) with size 100 by 20 by 100, the terrain spans x and z from -50 to 50, which
// takes in the crate placed at (30, 12, 30) in step 6.
terrain.AddComponent<TerrainCollider>().terrainData = new TerrainData { size = new Vector3(100, 20, 100) };
terrain.transform.position = new Vector3(-50, 0, -50);
terrain.transform.SetParent(root.transform);

// Makes a named primitive under root. When collider is false, its collider is destroyed, and Unity
// carries that out only when the frame ends.
GameObject Add(string name, PrimitiveType type, Vector3 position, float scale, Material material, bool collider)
{
    var gameObject = GameObject.CreatePrimitive(type);
    gameObject.name = name;
    gameObject.GetComponent<MeshRenderer>().sharedMaterial = material;
    if (!collider)
        Object.Destroy(gameObject.GetComponent<Collider>());
    // These are world values because they are set before parenting: SetParent keeps the world
    // position by default, and root stays at the origin with unit scale.
    gameObject.transform.position = position;
    gameObject.transform.localScale = Vector3.one * scale;
    gameObject.transform.SetParent(root.transform);
    return gameObject;
}

// Stone goes to Rock A, Rock B and Wall, and wood goes to every other primitive. Crate A, Wall and
// both tree LODs lose their colliders.
Add("Rock A", PrimitiveType.Cube, new Vector3(1, 0.5f, 1), 1, stone, true);
Add("Rock B", PrimitiveType.Sphere, new Vector3(3, 0.5f, 2), 1, stone, true);
Add("Crate A", PrimitiveType.Cube, new Vector3(2, 0.5f, 4), 1, wood, false);
Add("Barrel", PrimitiveType.Capsule, new Vector3(4, 1, 4), 1, wood, true);
Add("House", PrimitiveType.Cube, new Vector3(20, 2, 20), 4, wood, true);
Add("Wall", PrimitiveType.Cube, new Vector3(26, 2, 20), 4, stone, false);

var tree = new GameObject("Tree");
tree.transform.position = new Vector3(6, 0, 6);
tree.transform.SetParent(root.transform);
var treeHigh = Add("Tree LOD0", PrimitiveType.Sphere, new Vector3(6, 0.5f, 6), 1, wood, false);
var treeLow = Add("Tree LOD1", PrimitiveType.Cube, new Vector3(6, 0.5f, 6), 1, wood, false);
treeHigh.transform.SetParent(tree.transform);
treeLow.transform.SetParent(tree.transform);
// LOD0 shows while the tree fills at least half the screen height, and LOD1 shows down to a tenth
// of it; below that, neither shows.
tree.AddComponent<LODGroup>().SetLODs(new[]
{
    new LOD(0.5f, new Renderer[] { treeHigh.GetComponent<MeshRenderer>() }),
    new LOD(0.1f, new Renderer[] { treeLow.GetComponent<MeshRenderer>() }),
});

var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
var light = new GameObject("Sun").AddComponent<Light>();
light.type = LightType.Directional;
new GameObject("Culling System").AddComponent<CullingSystem>();
// The editor's frame ends: what was destroyed is gone.
EngineLoop.RunFrame();

// 2. The asset, its default commands, the root, layer culling on the small objects, and the run.
var optimizer = ScriptableObject.CreateInstance<SceneOptimizer>();
var tools = optimizer.SceneOptimizer;
tools.ResetToDefaults();
tools.RootGameObjects.Add(new GameObjectEntry(root));
// Only the first command gets layer culling, and its distances reach the camera and the light in
// step 4.
tools.OptimizeCommands[0].AddLayerCulling = true;
// The editor shows a progress bar here; this host shows none and never cancels.
PWEvents.DisplayCancelableProgress = (title, info, progress) => false;
// The editor stores each combined mesh as an asset beside its scene; this host prints it and hands it back.
PWEvents.SaveMeshToDisk = (meshScene, mesh) => { Console.WriteLine($"Saved mesh {mesh.name} in scene {meshScene.name}"); return mesh; };
var call = new OptimizeCall { rootObjects = tools.GetAllRoots() };
// Both flags are false. useGaia changes nothing here, recordUndo is handed on, and afterwards each
// scene holding an enabled root or a combined mesh is marked dirty.
optimizer.ProcessSceneOptimization(call, false, false);

// 3. What came out.
Console.WriteLine("== Hierarchy after the optimisation ==");
void Print(Transform transform, string indent)
{
    var gameObject = transform.gameObject;
    var line = $"{indent}{gameObject.name} {(gameObject.activeSelf ? "" : "[hidden] ")}at {transform.position}";
    var mesh = gameObject.GetComponent<MeshFilter>()?.sharedMesh;
    // None of the names given above starts with M, so mesh details print only for objects named
    // otherwise.
    if (mesh != null && gameObject.name.StartsWith("M"))
        line += $", {mesh.vertexCount} vertices, {mesh.triangles.Length / 3} triangles, material {gameObject.GetComponent<MeshRenderer>().sharedMaterial.name}";
    var lodGroup = gameObject.GetComponent<LODGroup>();
    if (lodGroup != null)
        line += ", LODs: " + string.Join(" | ", lodGroup.GetLODs().Select(l => string.Join(",", l.renderers.Select(r => r.name))));
    var colliders = gameObject.GetComponents<Collider>();
    if (colliders.Length > 0)
        line += ", colliders: " + string.Join(",", colliders.Select(c => c.GetType().Name + (c is MeshCollider m ? $"({m.sharedMesh.vertexCount} vertices)" : "")));
    Console.WriteLine(line);
    // Enumerating a Transform yields its direct children, and each is printed two spaces deeper.
    foreach (Transform child in transform)
        Print(child, indent + "  ");
}
// Only the root's tree is printed, so the camera, the light and the culling system are left out.
Print(root.transform, "");
// FindOriginals includes inactive objects, and only those whose activeSelf is false are listed.
Console.WriteLine("Originals recorded and hidden: " + string.Join(", ", FindOriginals().Where(o => !o.activeSelf).Select(o => o.name)));

// 4. One frame: the culling system puts the distances on the camera and the light.
EngineLoop.RunFrame();
Console.WriteLine("== Layer culling after one frame ==");
// Index 0 is Unity's Default layer, and every object built here stays on it because none is given
// another layer.
Console.WriteLine($"Camera layer 0 distance: {camera.layerCullDistances[0]}, light layer 0 shadow distance: {light.layerShadowCullDistances[0]}");

// 5. The FPS counter and tester.
var fpsObject = new GameObject("FPS");
var counter = fpsObject.AddComponent<FPSCounterInternal>();
counter.fpsDisplay = fpsObject.AddComponent<Text>();
counter.averageFPSDisplay = fpsObject.AddComponent<Text>();
counter.minFPSDisplay = fpsObject.AddComponent<Text>();
counter.maxFPSDisplay = fpsObject.AddComponent<Text>();
counter.percentDeltaDisplay = fpsObject.AddComponent<Text>();
counter.frameDeltaDisplay = fpsObject.AddComponent<Text>();
var tester = fpsObject.AddComponent<FPSTesterInternal>();
// Each frame now advances time by exactly 1/60 s, so 130 frames cover about 2.17 s.
Time.captureDeltaTime = 1f / 60f;
for (int frame = 0; frame < 130; frame++)
    EngineLoop.RunFrame();
Console.WriteLine("== FPS counter after 130 frames of 1/60 s ==");
// GetComponents returns the six Text components in the order they were added, from current FPS to
// frame delta.
Console.WriteLine(string.Join(" / ", fpsObject.GetComponents<Text>().Select(t => t.text)));
tester.ShowOptimized();
// Active lists originals first, then optimized objects, keeping only those that are themselves
// active.
Console.WriteLine("After ShowOptimized, active: " + Active());
tester.ShowOriginal();
Console.WriteLine("After ShowOriginal, active: " + Active());

// 6. Snap an object above the terrain to the ground.
var crate = GameObject.CreatePrimitive(PrimitiveType.Cube);
crate.name = "Dropped Crate";
crate.transform.position = new Vector3(30, 12, 30);
Console.WriteLine("== Snap to ground ==");
Console.WriteLine($"{crate.name} height before: {crate.transform.position.y}");
// The crate was made after the run and outside the root, so only this call acts on it.
optimizer.ProcessSelectedObjects(new[] { crate });
Console.WriteLine($"{crate.name} height after: {crate.transform.position.y}");

static GameObject[] FindOriginals() => Object.FindObjectsOfType<Original>(true).Select(o => o.gameObject).ToArray();

static string Active() => string.Join(", ", Object.FindObjectsOfType<Original>(true).Select(o => o.gameObject)
    .Concat(Object.FindObjectsOfType<Optimized>(true).Select(o => o.gameObject)).Where(g => g.activeSelf).Select(g => g.name));
