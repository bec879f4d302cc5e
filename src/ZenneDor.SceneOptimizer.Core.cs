using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using static ZenneDor.SceneOptimizer.Constants;

namespace ZenneDor.SceneOptimizer
{
    public static class PWUtility
    {
        public static Dictionary<int, LODGroup> GetUniqueLODGroups(GameObject[] selectedObjects)
        {
            var uniqueLODGroups = new Dictionary<int, LODGroup>();
            foreach (var gameObject in selectedObjects)
            {
                // GetComponentsInChildren includes the object itself. Nested selections return the
                // same group more than once, hence the ID check.
                var lodGroups = gameObject.GetComponentsInChildren<LODGroup>();
                foreach (var lodGroup in lodGroups)
                {
                    var lodGroupId = lodGroup.GetInstanceID();
                    if (!uniqueLODGroups.ContainsKey(lodGroupId))
                    {
                        uniqueLODGroups.Add(lodGroupId, lodGroup);
                    }
                }
            }
            return uniqueLODGroups;
        }

        /// <summary>
        /// It's possible for a <see cref="MeshFilter"/> to have a <see cref="Mesh"/> with multiple submeshes, each
        /// with a different <see cref="Material"/>, so we 'flatten' each submesh into a single <see cref="MeshCombination"/>,
        /// using its matching material from the <see cref="MeshRenderer"/>.
        /// </summary>
        public static List<MeshCombination> GetMeshCombinations(MeshFilter meshFilter, LODGroup lodGroup = null, int? lodLevel = null)
        {
            var meshCombinations = new List<MeshCombination>();
            var meshRenderer = meshFilter.GetComponent<MeshRenderer>();

            if (meshRenderer == null)
            {
                return meshCombinations;
            }

            var mesh = meshFilter.sharedMesh;

            if (mesh == null)
            {
                return meshCombinations;
            }

            // Some meshes contain multiple parts, each with its own material
            // we have to iterate over each submesh and create a unique MeshCombination
            for (var i = 0; i < mesh.subMeshCount; i++)
            {
                var submesh = mesh.GetSubmesh(i);
                // This is the fallback when the renderer has fewer materials than the mesh has
                // submeshes. With 3 submeshes and 2 materials, submesh 2 uses sharedMaterial,
                // which is the renderer's first material.
                var material = meshRenderer.sharedMaterial;

                if (meshRenderer != null)
                {
                    var materials = meshRenderer.sharedMaterials;

                    if (i >= 0 && i < materials.Length)
                    {
                        material = materials[i];
                    }
                }

                // Submeshes without a material are dropped, so the returned list can be shorter
                // than subMeshCount, or empty.
                if (material == null)
                {
                    continue;
                }

                var meshCombination = new MeshCombination
                {
                    mesh = submesh,
                    transform = meshFilter.transform,
                    material = material,
                    lodGroup = lodGroup,
                    lodLevel = lodLevel ?? 0
                };

                meshCombinations.Add(meshCombination);
            }

            return meshCombinations;
        }

        /// <summary>
        /// Returns a dictionary, with the keys being unique instance IDs of transforms and the values
        /// being unique transforms of those gameobjects.
        /// This is useful in ensuring no 2 identical MeshRenderers are added to our gathered Mesh list
        /// </summary>
        /// <param name="command"></param>
        /// <param name="entries"></param>
        /// <returns></returns>
        public static Dictionary<int, Transform> GetUniqueTransforms(OptimizeCommand command, IEnumerable<GameObjectEntry> entries)
        {
            var minFilterSize = command.MinObjectSize;
            var maxFilterSize = command.MaxObjectSize;
            var uniqueTransforms = new Dictionary<int, Transform>();

            foreach (var entry in entries)
            {
                if (entry == null)
                {
                    continue;
                }

                var gameObject = entry.GameObject;

                if (gameObject == null)
                {
                    continue;
                }

                // Ignore renderer if its size doesnt fit the filter
                var renderers = gameObject.GetComponentsInChildren<MeshRenderer>();

                foreach (var renderer in renderers)
                {
                    var size = GetMaxSize(renderer);

                    // Same rule as the mesh gathering: min is inclusive and max is exclusive.
                    // Entries whose hierarchies overlap give the same renderer twice, and the ID
                    // check keeps one copy.
                    if (size < minFilterSize || size >= maxFilterSize)
                    {
                        continue;
                    }

                    var t = renderer.transform;
                    var id = t.GetInstanceID();

                    if (!uniqueTransforms.ContainsKey(id))
                    {
                        uniqueTransforms.Add(id, t);
                    }
                }
            }

            return uniqueTransforms;
        }

        /// <summary>
        /// Returns the largest possible size of a <see cref="Renderer"/>'s <see cref="Bounds"/>.
        /// </summary>
        public static float GetMaxSize(Renderer renderer)
        {
            // renderer.bounds is the world-space axis-aligned box, so rotation and scale change
            // it. A size of (2, 5, 1) gives 5.
            var bounds = renderer.bounds;
            var size = bounds.size;
            return Mathf.Max(size.x, Mathf.Max(size.y, size.z));
        }

        /// <summary>
        /// Returns a dictionary of all filtered, unique meshes as MeshCombinations.
        /// This is very important, because any identical mesh transform will have an
        /// identical mesh, so they're shared.
        /// The meshes are grouped by their MeshFilter instance id, with the dictionary
        /// keys being the instance id, and the values being all the meshes using the key
        /// instance id, as a list.
        /// </summary>
        public static Dictionary<int, List<MeshCombination>> GetUniqueMeshCombinations(OptimizeCall optimizeCall, float minSize, float maxSize)
        {
            var root = optimizeCall.root;
            var uniqueCombinations = new Dictionary<int, List<MeshCombination>>();

            if (root == null)
            {
                return uniqueCombinations;
            }

            var lods = root.GetComponentsInChildren<LODGroup>();
            var renderers = root.GetComponentsInChildren<Renderer>();
            // Both loops count against one total. For example, 2 LOD groups and 8 renderers give a
            // total of 10, and the renderer pass continues from 3 to 10.
            var total = lods.Length + renderers.Length;
            var progress = 0;

            foreach (var lodGroup in lods)
            {
                progress++;

                // Cancelled, break out
                if (optimizeCall.DisplayCancelableProgress("Gathering Meshes", progress, total))
                {
                    break;
                }

                var lodLevels = lodGroup.GetLODs();

                for (var i = 0; i < lodLevels.Length; i++)
                {
                    var lod = lodLevels[i];

                    foreach (var renderer in lod.renderers)
                    {
                        if (renderer == null)
                        {
                            continue;
                        }

                        var size = GetMaxSize(renderer);

                        // The lower limit is inclusive and the upper one exclusive. With minSize 1
                        // and maxSize 10, a renderer of size 1 is kept and one of size 10 is
                        // skipped.
                        if (size < minSize || size >= maxSize)
                        {
                            continue;
                        }

                        var meshFilter = renderer.GetComponent<MeshFilter>();

                        if (meshFilter == null)
                        {
                            continue;
                        }

                        // Ignore this 'MeshFilter', since we've already visited it
                        var meshId = meshFilter.GetInstanceID();
                        // Renderers inside LOD groups are gathered first, so their filters get
                        // tagged with their LOD group and level and land in visitedMeshes. The
                        // plain renderer pass below then skips them instead of adding them a
                        // second time as untagged LOD 0. Because visitedMeshes lives on
                        // optimizeCall and is never cleared here, filters gathered by an earlier
                        // call on the same optimizeCall are skipped as well.
                        if (optimizeCall.visitedMeshes.Contains(meshId))
                        {
                            continue;
                        }

                        if (!uniqueCombinations.ContainsKey(meshId))
                        {
                            var meshCombinations = GetMeshCombinations(meshFilter, lodGroup, i);
                            uniqueCombinations.Add(meshId, meshCombinations);
                            optimizeCall.visitedMeshes.Add(meshId);
                        }
                    }
                }
            }

            foreach (var renderer in renderers)
            {
                progress++;

                // Cancelled, break out
                if (optimizeCall.DisplayCancelableProgress("Gathering Meshes", progress, total))
                {
                    break;
                }

                var size = GetMaxSize(renderer);

                if (size < minSize || size >= maxSize)
                {
                    continue;
                }

                var meshFilter = renderer.GetComponent<MeshFilter>();

                if (meshFilter == null)
                {
                    continue;
                }

                // Ignore this 'MeshFilter', since we've already visited it
                var meshId = meshFilter.GetInstanceID();
                // Filters already taken by the LOD pass, or by an earlier call, are skipped here,
                // so each MeshFilter appears under only one key.
                if (optimizeCall.visitedMeshes.Contains(meshId))
                {
                    continue;
                }

                if (!uniqueCombinations.ContainsKey(meshId))
                {
                    var meshCombinations = GetMeshCombinations(meshFilter);
                    uniqueCombinations.Add(meshId, meshCombinations);
                    optimizeCall.visitedMeshes.Add(meshId);
                }
            }

            return uniqueCombinations;
        }

        /// <summary>
        /// Gets materials from unique mesh combinations.
        /// </summary>
        /// <param name="optimizeCall"></param>
        /// <param name="minSize"></param>
        /// <param name="maxSize"></param>
        /// <returns></returns>
        public static MaterialDictionary GetUniqueMaterials(OptimizeCall optimizeCall, float minSize, float maxSize)
        {
            var uniqueMaterials = new MaterialDictionary();
            // This call adds every gathered filter to optimizeCall.visitedMeshes as a side effect.
            var uniqueMeshCombinations = GetUniqueMeshCombinations(optimizeCall, minSize, maxSize);

            foreach (var kvp in uniqueMeshCombinations)
            {
                var meshCombinations = kvp.Value;

                foreach (var meshCombination in meshCombinations)
                {
                    var material = meshCombination.material;

                    // If this material doesn't exist, we can't bake it
                    if (material == null)
                    {
                        continue;
                    }

                    var materialId = material.GetInstanceID();

                    // A material shared by several meshes or submeshes is kept only once, keyed by
                    // its instance ID.
                    if (!uniqueMaterials.ContainsKey(materialId))
                    {
                        uniqueMaterials.Add(materialId, material);
                    }
                }
            }

            return uniqueMaterials;
        }

        /// <summary>
        /// Given a list of <see cref="MeshCombination"/>s, returns a Dictionary with
        /// the keys being the list of unique LOD levels, and the values being
        /// List of MeshCombinations, containing every <see cref="MeshCombination"/>
        /// for that LOD level.
        /// </summary>
        public static Dictionary<int, List<MeshCombination>> GetMeshCombinationsByLODLevel(List<MeshCombination> meshCombinations)
        {
            var uniqueLODGroups = new Dictionary<int, List<MeshCombination>>();

            foreach (var meshCombination in meshCombinations)
            {
                // Combinations not owned by an LOD group are left out of the result entirely.
                // Levels from different LOD groups share the same key, so level 1 of every group
                // ends up in one list.
                if (meshCombination.lodGroup == null)
                {
                    continue;
                }

                var lodLevel = meshCombination.lodLevel;

                if (!uniqueLODGroups.ContainsKey(lodLevel))
                {
                    uniqueLODGroups[lodLevel] = new List<MeshCombination>();
                }

                uniqueLODGroups[meshCombination.lodLevel].Add(meshCombination);
            }

            return uniqueLODGroups;
        }

        /// <summary>
        /// Finds the lowest point of the mesh in its local coordinate space
        /// </summary>
        public static Vector3 FindLowestPointOfMesh(Mesh sharedMesh)
        {
            Vector3 lowestPoint = Vector3.zero;
            Vector3[] vertices = sharedMesh.vertices;
            float min = float.MaxValue;

            foreach (Vector3 vertex in vertices)
            {
                // The comparison is strict, so when several vertices share the lowest y, the first
                // one found is returned. A mesh with no vertices returns Vector3.zero.
                if (vertex.y < min)
                {
                    min = vertex.y;
                    lowestPoint = vertex;
                }
            }

            return lowestPoint;
        }

        /// <summary>
        /// Like Camera.main but will find the main camera in the scene/hierarchy when it's null.
        /// </summary>
        public static Camera FindMainCamera()
        {
            var main = Camera.main;

            if (main == null)
            {
                // FindObjectsOfType returns only active objects, so a camera on an inactive object
                // is not found.
                main = FilterMainCamera(UnityEngine.Object.FindObjectsOfType<Camera>());
            }

            return main;
        }

        /// <summary>
        /// Returns Camera.main.
        /// </summary>
        public static Camera GetMainCamera()
        {
            return Camera.main;
        }

        public static Camera FilterMainCamera(IEnumerable<Camera> cameras)
        {
            Camera main = null;

            // Every tagged camera overwrites the previous one, so the last match in enumeration
            // order wins. The result is null if none is tagged.
            foreach (var camera in cameras) {
                if (camera.CompareTag("MainCamera")) {
                    main = camera;
                }
            }

            return main;
        }

        public static Light FilterDirectionalLight(IEnumerable<Light> lights)
        {
            // The first directional light in enumeration order is returned, or null if there is
            // none.
            foreach (var light in lights)
            {
                if (light.type == LightType.Directional)
                {
                    return light;
                }
            }

            return null;
        }

        public static Light FindDirectionalLight()
        {
            return FilterDirectionalLight(UnityEngine.Object.FindObjectsOfType<Light>());
        }

        public static Light GetDirectionalLight(IEnumerable<Light> lights)
        {
            foreach (var light in lights)
            {
                if (light.type == LightType.Directional)
                {
                    return light;
                }
            }

            return null;
        }

        public static Mesh GetPrimitiveMesh(PrimitiveType primitiveType)
        {
            Mesh mesh = null;
            // CreatePrimitive adds a temporary object to the scene. Only its shared mesh is kept,
            // and the object is removed through the replaceable Destroy hook. The default hook's
            // Object.Destroy is deferred, so the object lingers until the end of the frame.
            var primitive = GameObject.CreatePrimitive(primitiveType);
            var meshFilter = primitive.GetComponent<MeshFilter>();

            if (meshFilter != null)
            {
                mesh = meshFilter.sharedMesh;
            }

            PWEvents.Destroy(primitive);

            return mesh;
        }
    }

    public static class Constants
    {
        // The name of the snap mode 
        public enum SnapMode
        {
            Mesh,
            Terrain
        }
    }

    public static class PWEvents
    {
        private static Action<Scene> markSceneDirty;
        private static Action repaintAll;
        private static Action<UnityEngine.Object> destroy;
        private static Action<IEnumerator, MonoBehaviour> startCoroutine;
        private static Func<UnityEngine.Object, string> tryGetGUID;
        private static Func<GameObject, GameObject> instantiate;
        private static Func<IEnumerator, object, IEnumerator> runCoroutine;
        private static Action<string, string, float> displayProgress;
        private static Func<string, string, float, bool> displayCancelableProgress;
        private static Action clearProgress;
        private static Func<string, string, string, bool> errorDialogue;
        private static Func<Scene, Mesh, Mesh> saveMeshToDisk;

        /// <summary>
        /// Indicates this scene has been made dirty (Editor Only)
        /// </summary>
        public static Action<Scene> MarkSceneDirty
        {
            get
            {
                // Each hook falls back to its default on first read. Assigning null restores the
                // default on the next read.
                if (markSceneDirty == null)
                {
                    markSceneDirty = DefaultMarkSceneDirty;
                }
                return markSceneDirty;
            }
            set { markSceneDirty = value; }
        }

        /// <summary>
        /// Repaints all editor windows and custom editors. (Editor Only)
        /// </summary>
        public static Action RepaintAll
        {
            get
            {
                if (repaintAll == null)
                {
                    repaintAll = DefaultRepaintAll;
                }
                return repaintAll;
            }
            set { repaintAll = value; }
        }

        public static Func<UnityEngine.Object, string> TryGetGUID
        {
            get
            {
                if (tryGetGUID == null)
                {
                    tryGetGUID = DefaultTryGetGUID;
                }
                return tryGetGUID;
            }
            set { tryGetGUID = value; }
        }

        public static Func<GameObject, GameObject> Instantiate
        {
            get
            {
                if (instantiate == null)
                {
                    instantiate = DefaultInstantiate;
                }
                return instantiate;
            }
            set { instantiate = value; }
        }

        public static Action<UnityEngine.Object> Destroy
        {
            get
            {
                if (destroy == null)
                {
                    destroy = DefaultDestroy;
                }
                return destroy;
            }
            set { destroy = value; }
        }

        public static Func<IEnumerator, object, IEnumerator> RunCoroutine
        {
            get
            {
                if (runCoroutine == null)
                {
                    runCoroutine = DefaultRunCoroutine;
                }
                return runCoroutine;
            }
            set { runCoroutine = value; }
        }

        /// <summary>
        /// Runs a coroutine on a MonoBehaviour
        /// </summary>
        public static Action<IEnumerator, MonoBehaviour> StartCoroutine
        {
            get
            {
                if (startCoroutine == null)
                {
                    startCoroutine = DefaultStartCoroutine;
                }
                return startCoroutine;
            }
            set { startCoroutine = value; }
        }

        public static Func<string, string, string, bool> ErrorDialogue
        {
            get
            {
                if (errorDialogue == null)
                {
                    errorDialogue = DefaultErrorDialogue;
                }
                return errorDialogue;
            }
            set { errorDialogue = value; }
        }

        public static Action<string, string, float> DisplayProgress
        {
            get
            {
                if (displayProgress == null)
                {
                    displayProgress = DefaultDisplayProgress;
                }
                return displayProgress;
            }
            set { displayProgress = value; }
        }

        public static Func<string, string, float, bool> DisplayCancelableProgress
        {
            get
            {
                if (displayCancelableProgress == null)
                {
                    displayCancelableProgress = DefaultDisplayCancelableProgress;
                }
                return displayCancelableProgress;
            }
            set { displayCancelableProgress = value; }
        }

        public static Action ClearProgress
        {
            get
            {
                if (clearProgress == null)
                {
                    clearProgress = DefaultClearProgress;
                }
                return clearProgress;
            }
            set { clearProgress = value; }
        }

        public static Func<Scene, Mesh, Mesh> SaveMeshToDisk
        {
            get
            {
                if (saveMeshToDisk == null)
                {
                    saveMeshToDisk = DefaultSaveMeshToDisk;
                }
                return saveMeshToDisk;
            }
            set { saveMeshToDisk = value; }
        }

        private static void DefaultMarkSceneDirty(Scene scene)
        {
            // Editor Only
        }

        private static void DefaultRepaintAll()
        {
            // Editor Only
        }

        private static string DefaultTryGetGUID(UnityEngine.Object obj)
        {
            // Editor Only
            return null;
        }

        private static GameObject DefaultInstantiate(GameObject gameObject)
        {
            return UnityEngine.Object.Instantiate(gameObject);
        }

        private static void DefaultDestroy(UnityEngine.Object obj)
        {
            UnityEngine.Object.Destroy(obj);
        }

        /// <summary>
        /// The default logs once and yields a single null. The given enumerator is never stepped.
        /// </summary>
        private static IEnumerator DefaultRunCoroutine(IEnumerator iEnumerator, object host)
        {
            PWDebug.Log("This function does not work at runtime", null);
            yield return null;
        }

        private static void DefaultStartCoroutine(IEnumerator iEnumerator, MonoBehaviour host)
        {
            // host must not be null. The coroutine runs on that MonoBehaviour and stops with it.
            host.StartCoroutine(iEnumerator);
        }

        private static bool DefaultErrorDialogue(string title, string error, string ok)
        {
            PWDebug.LogError(title + " " + error, null);
            // The default only logs and always reports the dialogue as accepted.
            return true;
        }

        private static void DefaultDisplayProgress(string title, string info, float progress)
        {
            PWDebug.Log(string.Format("{0} {1} {2}", title, info, progress), null);
        }

        private static bool DefaultDisplayCancelableProgress(string title, string info, float progress)
        {
            PWDebug.Log(string.Format("{0} {1} {2}", title, info, progress), null);
            // The default never reports cancellation, so gathering always runs to the end unless a
            // host supplies its own hook.
            return false;
        }

        private static void DefaultClearProgress()
        {
        }

        private static Mesh DefaultSaveMeshToDisk(Scene scene, Mesh mesh)
        {
            // The default stores nothing and hands back the same mesh.
            return mesh;
        }
    }

    public static class PWMath
    {
        /// <summary>
        /// Gets the bounds of our mesh (mostly useful for <see cref="SkinnedMeshRenderer"/>, but can be
        /// used for <see cref="MeshRenderer"/> and <see cref="MeshFilter"/>)
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="transform"></param>
        /// <returns><see cref="Bounds"/> object</returns>
        public static Bounds GetMeshBounds(Mesh mesh, Transform transform)
        {
            Bounds meshBounds = mesh.bounds;
            // Only position and local scale are applied, and rotation is not. Bounds with center
            // (0,1,0) and size (2,2,2), at position (5,0,0) with localScale (2,1,1), give center
            // (5,1,0) and size (4,2,2).
            Vector3 center = meshBounds.center + transform.position;
            Vector3 size = Vector3.Scale(meshBounds.size, transform.localScale);
            return new Bounds(center, size);
        }

        public static Bounds GetMeshColliderBounds(MeshCollider meshCollider)
        {
            return GetMeshBounds(meshCollider.sharedMesh, meshCollider.transform);
        }

        /// <summary>
        /// Rotates a position vector around a pivot position by using the angle in a Vector3
        /// </summary>
        /// <param name="point"></param>
        /// <param name="pivot"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angle)
        {
            return RotatePointAroundPivot(point, pivot, Quaternion.Euler(angle));
        }

        /// <summary>
        /// Rotates a position vector around a pivot position by using a Quaternion
        /// </summary>
        /// <param name="point"></param>
        /// <param name="pivot"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Quaternion angle)
        {
            // The offset from the pivot is rotated, then moved back. Point (1,0,0) around pivot
            // (0,0,0) with Euler (0,90,0) gives (0,0,-1).
            Vector3 dir = point - pivot;
            dir = angle * dir;
            point = dir + pivot;
            return point;
        }

        /// <summary>
        /// Returns the smallest integer greater to or equal to value. 
        /// </summary>
        public static int CeilToInt(float value)
        {
            // Rounds toward positive infinity. -1.5 gives -1 and 1.2 gives 2.
            return (int)Math.Ceiling(value);
        }
        
        /// <summary>
        /// Returns the largest integer less than or equal to value. 
        /// </summary>
        public static int FloorToInt(float value)
        {
            // Rounds toward negative infinity. -1.5 gives -2 and 1.8 gives 1.
            return (int)Math.Floor(value);
        }

        /// <summary>
        /// Returns a float rounded to the nearest whole integer, with midpoints rounded away from zero.
        /// </summary>
        public static int RountToInt(float value)
        {
            // Midpoints go away from zero rather than to even. 2.5 gives 3 and -2.5 gives -3.
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Simple check for x == 2^n
        /// </summary>
        public static bool Math_IsPowerOf2(int value)
        {
            // A power of two is positive and has a single set bit, so subtracting 1 clears it and
            // sets only lower bits. For example, 8 & 7 is 0, while 6 & 5 is 4.
            return value > 0 && (value & (value -1)) == 0;
        }

        /// <summary>
        /// Clamps a float
        /// </summary>
        public static float Math_Clamp(float min, float max, float value)
        {
            // The order is min, max, then value. Math_Clamp(0, 1, 1.5f) returns 1.
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        /// <summary>
        /// Compares two Vector3s using a threshold to allow for floating point inaccuracy.
        /// </summary>
        public static bool Math_ApproximatelyEqual(Vector3 a, Vector3 b, float threshold)
        {
            if (!Math_ApproximatelyEqual(a.x, b.x, threshold)) return false;
            if (!Math_ApproximatelyEqual(a.y, b.y, threshold)) return false;
            if (!Math_ApproximatelyEqual(a.z, b.z, threshold)) return false;
            return true;
        }

        /// <summary>
        /// Compares two Vector3s using Float.Epsilon for absolute accuracy.
        /// </summary>
        public static bool Math_ApproximatelyEqual(Vector3 a, Vector3 b)
        {
            return Math_ApproximatelyEqual(a.x, b.x, float.Epsilon) &&
                   Math_ApproximatelyEqual(a.y, b.y, float.Epsilon) &&
                   Math_ApproximatelyEqual(a.z, b.z, float.Epsilon);
        }

        /// <summary>
        /// Compares two numbers using a double.Epsilon threshold for absolute accuracy.
        /// </summary>
        public static bool Math_ApproximatelyEqual(double a, double b, double threshold = double.Epsilon)
        {
            // The comparison is strict. With the default threshold, only an exact match passes.
            return Math.Abs(a - b) < threshold;
        }

        /// <summary>
        /// Compares two numbers using a float.Epsilon threshold for absolute accuracy.
        /// </summary>
        public static bool Math_ApproximatelyEqual(float a, float b, float threshold = float.Epsilon)
        {
            // The comparison is strict. With the default threshold, the only difference below
            // float.Epsilon is zero, so this amounts to exact equality.
            return Mathf.Abs(a - b) < threshold;
        }

        public static float Remap (float value, float from1, float to1, float from2, float to2) {
            // This maps linearly with no clamping. A value of 5 in 0..10 mapped to 100..200 gives
            // 150, and 15 gives 250. When from1 equals to1, the float division yields infinity or
            // NaN instead of throwing.
            return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }
    }
}
