/*
 * Extension helpers for the optimizer: a numeric key for an LODGroup, copying one submesh into its
 * own Mesh, switching and listing direct children, and checks over lists of GameObjectEntry for
 * missing objects, repeated objects and objects whose scene file is absent. GetSubmesh relies on
 * the private MeshCombiner, which keeps a mesh's per-vertex data as parallel lists so that single
 * vertices can be copied out with every channel kept aligned. The GameObject child helpers forward
 * to the Transform versions, and the list checks build on GetDuplicates and GetNullScenes.
 */
namespace ZenneDor.SceneOptimizer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;
    using UnityEngine.Rendering;

    public static class ExtensionMethods
    {
        /// <summary>
        /// Adds the LOD count to the ceiling of a thousand times the sum of all fade widths and of
        /// each transition height rounded to tenths (scaled by 10). Example: two LODs with heights
        /// 0.6 and 0.12 and zero fade widths give 6 + 1 = 7, then 7000, plus 2 = 7002. Because the
        /// parts are summed, different groups can give equal values, and heights that round to the
        /// same tenth are not told apart.
        /// </summary>
        public static int GetLODGroupHash(this LODGroup lodGroup)
        {
            int result = 0;

            result += lodGroup.lodCount;

            LOD[] lods = lodGroup.GetLODs();

            float fval = 0;
            foreach (LOD obj in lods)
            {
                fval += obj.fadeTransitionWidth;
                fval += Mathf.Round(obj.screenRelativeTransitionHeight * 10f);
            }

            result += Mathf.CeilToInt(fval * 1000f);

            return result;
        }

        /// <summary>
        /// Returns null for an index outside 0..subMeshCount-1. Otherwise it builds a new Mesh
        /// holding only the vertices that this submesh references, renumbered in order of first
        /// use. Example: triangles 5,7,9,5,9,8 copy vertices 5,7,9,8 into slots 0..3 and become
        /// indices 0,1,2,0,2,3.
        /// </summary>
        public static Mesh GetSubmesh(this Mesh mesh, int aSubMeshIndex)
        {
            if (aSubMeshIndex < 0 || aSubMeshIndex >= mesh.subMeshCount)
                return null;
            int[] triangles = mesh.GetTriangles(aSubMeshIndex);
            MeshCombiner source = new MeshCombiner(mesh);
            MeshCombiner target = new MeshCombiner();
            // Maps a source vertex index to its slot in the target, so a vertex shared by several
            // triangles is copied only once.
            Dictionary<int, int> vertMapping = new Dictionary<int, int>();
            int[] indices = new int[triangles.Length];
            for (int i = 0; i < triangles.Length; i++)
            {
                int index = triangles[i];
                if (!vertMapping.TryGetValue(index, out var newIndex))
                {
                    // Add returns the target's vertex count before the copy, which is the new
                    // vertex's index.
                    newIndex = target.Add(source, index);
                    vertMapping.Add(index, newIndex);
                }

                indices[i] = newIndex;
            }

            Mesh submesh = new Mesh();
            // Must run before the triangles are set, so that a widened index format is already in
            // place when indices above 65535 arrive.
            target.AssignTo(submesh);
            submesh.triangles = indices;
            return submesh;
        }

        /// <summary>
        /// Enumerating a Transform yields only its direct children, so grandchildren keep their own
        /// active state.
        /// </summary>
        public static void SetActiveChildren(this Transform transform, bool isActive)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(isActive);
            }
        }

        /// <summary>
        /// Checks activeSelf, so a child that is switched on but sits under an inactive parent
        /// still counts.
        /// </summary>
        public static List<Transform> GetActiveChildren(this Transform transform)
        {
            List<Transform> result = new List<Transform>();

            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                {
                    result.Add(child);
                }
            }

            return result;
        }

        public static List<GameObject> GetActiveChildren(this GameObject gameObject)
        {
            List<GameObject> result = new List<GameObject>();

            foreach (Transform child in gameObject.transform.GetActiveChildren())
            {
                result.Add(child.gameObject);
            }

            return result;
        }

        public static void SetActiveChildren(this GameObject gameObject, bool isActive)
        {
            gameObject.transform.SetActiveChildren(isActive);
        }

        public static void DisableChildren(this Transform transform)
        {
            transform.SetActiveChildren(false);
        }

        public static void EnableChildren(this Transform transform)
        {
            transform.SetActiveChildren(true);
        }

        public static void DisableChildren(this GameObject gameObject)
        {
            gameObject.SetActiveChildren(false);
        }

        public static void EnableChildren(this GameObject gameObject)
        {
            gameObject.SetActiveChildren(true);
        }

        public static bool IsTerrain(this GameObject gameObject)
        {
            Terrain terrain = gameObject.GetComponent<Terrain>();
            return terrain != null;
        }

        /// <summary>
        /// Unity's overloaded == also treats destroyed objects as null, so entries whose object was
        /// deleted count too. An empty list gives false.
        /// </summary>
        public static bool HasNullRoots(this List<GameObjectEntry> entries)
        {
            foreach (GameObjectEntry entry in entries)
            {
                GameObject gameObject = entry.GameObject;
                if (gameObject == null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the whole duplicate list on every call.
        /// </summary>
        public static bool IsDuplicate(this List<GameObjectEntry> entries, GameObjectEntry entry)
        {
            return entries.GetDuplicates().Contains(entry);
        }


        /// <summary>
        /// Returns every entry whose GameObject appears in more than one entry, including the first
        /// occurrence, each added once. Entries with a null object are skipped. Example: entries
        /// A1, B, A2, A3, where the A entries share one object, give A1, A2, A3.
        /// </summary>
        public static List<GameObjectEntry> GetDuplicates(this List<GameObjectEntry> entries)
        {
            List<GameObjectEntry> result = new List<GameObjectEntry>();

            Dictionary<GameObject, GameObjectEntry> entryDictionary = new Dictionary<GameObject, GameObjectEntry>();
            foreach (GameObjectEntry entry in entries)
            {
                GameObject gameObject = entry.GameObject;
                if (gameObject == null)
                    continue;

                if (entryDictionary.ContainsKey(gameObject))
                {
                    GameObjectEntry value = entryDictionary[gameObject];

                    if (!result.Contains(value))
                        result.Add(value);

                    if (!result.Contains(entry))
                        result.Add(entry);
                }
                else
                    entryDictionary.Add(gameObject, entry);
            }

            return result;
        }

        public static bool HasDuplicates(this List<GameObjectEntry> entries)
        {
            List<GameObjectEntry> duplicates = entries.GetDuplicates();

            return duplicates.Count > 0;
        }

        public static bool HasNullScenes(this List<GameObjectEntry> entries)
        {
            return entries.GetNullScenes().Count > 0;
        }

        /// <summary>
        /// A null object counts as a missing scene. Otherwise the result is true when no file
        /// exists at the scene's path. File.Exists resolves a relative path against the process's
        /// current directory.
        /// </summary>
        public static bool IsNullScene(this GameObjectEntry entry)
        {
            GameObject gameObject = entry.GameObject;
            if (gameObject == null)
                return true;

            string path = gameObject.scene.path;

            return !File.Exists(path);
        }

        /// <summary>
        /// Skips null objects even though IsNullScene would report them. The result, and with it
        /// HasNullScenes, therefore holds only live objects whose scene file is missing; null
        /// objects are found by HasNullRoots.
        /// </summary>
        public static List<GameObjectEntry> GetNullScenes(this List<GameObjectEntry> entries)
        {
            List<GameObjectEntry> result = new List<GameObjectEntry>();

            foreach (GameObjectEntry entry in entries)
            {
                GameObject gameObject = entry.GameObject;
                if (gameObject == null)
                    continue;

                if (IsNullScene(entry))
                    result.Add(entry);
            }

            return result;
        }

        /// <summary>
        /// Keeps one list per vertex channel, all indexed by vertex. A channel whose source array
        /// is empty stays null and is neither copied nor assigned, so the new mesh only receives
        /// channels that the source has.
        /// </summary>
        private class MeshCombiner
        {
            private List<Vector3> verts;
            private List<Vector2> uvs;
            private List<Vector2> uv2s;
            private List<Vector2> uv3s;
            private List<Vector2> uv4s;
            private List<Vector3> normals;
            private List<Vector4> tangents;
            private List<Color32> colors32;
            private List<BoneWeight> boneWeights;


            /// <summary>
            /// Starts with only a vertex list. Each other channel is created by the first Add that
            /// finds that channel in the source.
            /// </summary>
            public MeshCombiner()
            {
                verts = new List<Vector3>();
            }


            public MeshCombiner(Mesh aMesh)
            {
                verts = ToList(aMesh.vertices);
                uvs = ToList(aMesh.uv);
                uv2s = ToList(aMesh.uv2);
                uv3s = ToList(aMesh.uv3);
                uv4s = ToList(aMesh.uv4);
                normals = ToList(aMesh.normals);
                tangents = ToList(aMesh.tangents);
                colors32 = ToList(aMesh.colors32);
                boneWeights = ToList(aMesh.boneWeights);
            }


            /// <summary>
            /// Copies vertex aIndex of aOther into every channel it has, keeping each present
            /// channel the same length as verts.
            /// </summary>
            public int Add(MeshCombiner aOther, int aIndex)
            {
                int start = verts.Count;

                Add<Vector3>(ref verts, aOther.verts, aIndex);
                Add<Vector2>(ref uvs, aOther.uvs, aIndex);
                Add<Vector2>(ref uv2s, aOther.uv2s, aIndex);
                Add<Vector2>(ref uv3s, aOther.uv3s, aIndex);
                Add<Vector2>(ref uv4s, aOther.uv4s, aIndex);
                Add<Vector3>(ref normals, aOther.normals, aIndex);
                Add<Vector4>(ref tangents, aOther.tangents, aIndex);
                Add<Color32>(ref colors32, aOther.colors32, aIndex);
                Add<BoneWeight>(ref boneWeights, aOther.boneWeights, aIndex);

                return start;
            }


            /// <summary>
            /// Takes the target by ref so that a list created here is stored back into the field.
            /// </summary>
            private void Add<T>(ref List<T> aTarget, List<T> aLocal, int aIndex)
            {
                if (aLocal == null)
                    return;
                if (aTarget == null)
                    aTarget = new List<T>();
                aTarget.Add(aLocal[aIndex]);
            }


            public void AssignTo(Mesh aTarget)
            {
                // A 16-bit index buffer cannot address more than 65536 vertices, so the format is
                // widened before the data goes in.
                if (verts.Count > UInt16.MaxValue)
                    aTarget.indexFormat = IndexFormat.UInt32;

                aTarget.SetVertices(verts);
                if (uvs != null)
                    aTarget.SetUVs(0, uvs);
                if (uv2s != null)
                    aTarget.SetUVs(1, uv2s);
                if (uv3s != null)
                    aTarget.SetUVs(2, uv3s);
                if (uv4s != null)
                    aTarget.SetUVs(3, uv4s);
                if (normals != null)
                    aTarget.SetNormals(normals);
                if (tangents != null)
                    aTarget.SetTangents(tangents);
                if (colors32 != null)
                    aTarget.SetColors(colors32);
                if (boneWeights != null)
                    aTarget.boneWeights = boneWeights.ToArray();
            }


            private List<T> ToList<T>(T[] aArray)
            {
                if (aArray == null || aArray.Length == 0)
                    return null;
                return new List<T>(aArray);
            }
        }
    }
}
