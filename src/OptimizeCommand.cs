/*
 * Holds the serialized settings of one optimization pass and runs it. ProcessOptimization gathers
 * mesh combinations within the size range, buckets them into a grid by transform position, and
 * rebuilds each cell as combined-mesh objects under one root. Within a cell, items from a source
 * LODGroup are rebuilt per group, material and LOD level into a new LODGroup, and the remaining
 * items are combined per material. GetCombinedRenderers splits each list into vertex-limited
 * parts, and GetCombinedRenderer builds each part's mesh object and colliders. The
 * m_materialFilter list is filled by the scan and edit methods and is read by IsMaterialActive
 * when FilterMaterials is on.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

#endregion

namespace ZenneDor.SceneOptimizer {
    /// <summary>
    /// Serializable, so the m_ fields are stored with the object that holds the command. The public
    /// properties mostly pass straight through to these fields; a few clamp the value on set.
    /// </summary>
    [Serializable]
    public class OptimizeCommand {
        /// <summary>
        /// Cell objects are named SP plus the cell index. GetMeshName treats a parent whose name
        /// starts with this prefix as part of the mesh path.
        /// </summary>
        public const string SP_PREFIX = "SP";
        /// <summary>
        /// LOD group objects are named LG plus an index. GetMeshName also includes a parent whose
        /// name starts with this prefix.
        /// </summary>
        public const string LG_PREFIX = "LG";
        /// <summary>
        /// Index format for combined render meshes and merged collider meshes. With UInt16,
        /// CheckVertexOverflow starts a new part once a part would reach 65535 vertices.
        /// </summary>
        [SerializeField] IndexFormat m_meshFormat = IndexFormat.UInt16;
        /// <summary>
        /// Layer given to every combined object and LG object. It is also the layer whose culling
        /// distances are set when m_addLayerCulling is on.
        /// </summary>
        [SerializeField] int m_meshLayer;

        /// <summary>
        /// When true, ProcessOptimization ends by setting these two distances for m_meshLayer on
        /// the optimizer's culling system, if it has one.
        /// </summary>
        [SerializeField] bool m_addLayerCulling;
        [SerializeField] float m_objectLayerCullingDistance;
        [SerializeField] float m_shadowLayerCullingDistance;

        /// <summary>
        /// When true, the MeshRenderer on each source combination's transform is disabled after
        /// combining.
        /// </summary>
        [SerializeField] bool m_disableRenderers;

        /// <summary>
        /// Enables the CA and CR mesh colliders built in GetCombinedRenderer, placed on
        /// m_addColliderLayer.
        /// </summary>
        [SerializeField] bool m_addColliders;
        [SerializeField] int m_addColliderLayer;

        [SerializeField] bool m_useLargeRanges;
        /// <summary>
        /// For ungrouped items, wraps each material's renderers in a one-level LODGroup. For source
        /// LOD groups, replaces every level's transition height with m_lodCullPercentage.
        /// </summary>
        [SerializeField] bool m_addLodGroup;
        /// <summary>
        /// Lower bound of the object size range passed to PWUtility. MaxObjectSize cannot be set
        /// below it.
        /// </summary>
        [SerializeField] float m_minObjectSize;
        /// <summary>
        /// When true, GetDistinctMaterialMeshChunk drops items whose material has a disabled entry
        /// in m_materialFilter. Materials with no entry are kept.
        /// </summary>
        [SerializeField] bool m_filterMaterials;

        [SerializeField] bool m_enabled = true;
        /// <summary>
        /// Names the root object of a run and starts every mesh name built by GetMeshName.
        /// </summary>
        [SerializeField] string m_name = "New Optimize Title";
        /// <summary>
        /// Copied to isStatic on each combined object and each LG object.
        /// </summary>
        [SerializeField] bool m_isStatic = true;

        [SerializeField] Color m_objectVisualizationColor = Color.yellow;
        [SerializeField] Color m_shadowVisualizationColor = Color.cyan;
        /// <summary>
        /// When true, the source objects' colliders are rebuilt as merged mesh colliders, grouped
        /// per layer, under each combined object.
        /// </summary>
        [SerializeField] bool m_mergeColliders = true;
        [SerializeField] Color m_visualizationColor = Color.blue;

        /// <summary>
        /// Scales the size of every new LODGroup.
        /// </summary>
        [SerializeField] float m_lodSizeMultiplier = 1.0f;
        /// <summary>
        /// A percentage: it is multiplied by 0.01, so the default of 1 gives a screen relative
        /// transition height of 0.01.
        /// </summary>
        [SerializeField] float m_lodCullPercentage = 1.0f;

        /// <summary>
        /// Grid cell size and origin offset handed to SpatialHashing. Each combination lands in the
        /// cell that holds its transform position.
        /// </summary>
        [SerializeField] Vector3 m_cellSize = new Vector3(128, 128, 128);
        [SerializeField] Vector3 m_cellOffset = Vector3.zero;
        /// <summary>
        /// Upper bound of the object size range passed to PWUtility.
        /// </summary>
        [SerializeField] float m_maxObjectSize = 64f;

        /// <summary>
        /// Per-material enabled flags, consulted through IsMaterialActive.
        /// </summary>
        [SerializeField] List<MaterialEntry> m_materialFilter = new List<MaterialEntry>();

        /// <summary>
        /// The setter clamps each component to zero or more, so (-5, 3, 2) is stored as (0, 3, 2).
        /// </summary>
        public Vector3 CellOffset {
            set {
                m_cellOffset.x = Mathf.Max(value.x, 0f);
                m_cellOffset.y = Mathf.Max(value.y, 0f);
                m_cellOffset.z = Mathf.Max(value.z, 0f);
            }
            get => m_cellOffset;
        }

        /// <summary>
        /// Clamped the same way as CellOffset; a zero component is accepted.
        /// </summary>
        public Vector3 CellSize {
            get => m_cellSize;
            set {
                m_cellSize.x = Mathf.Max(value.x, 0f);
                m_cellSize.y = Mathf.Max(value.y, 0f);
                m_cellSize.z = Mathf.Max(value.z, 0f);
            }
        }

        /// <summary>
        /// Stored as given, with no clamping, and read elsewhere as a percentage.
        /// </summary>
        public float LodCullPercentage {
            get => m_lodCullPercentage;
            set => m_lodCullPercentage = value;
        }

        /// <summary>
        /// Flattens all lists into one grid, ignoring their int keys, and keys each combination by
        /// its transform position. A mesh that spans several cells still goes only into the cell
        /// holding its pivot.
        /// </summary>
        public SpatialHashing<MeshCombination> GetSpatialHashing(Dictionary<int, List<MeshCombination>> uniqueMeshCombinations) {
            SpatialHashing<MeshCombination> spatialHashing = new SpatialHashing<MeshCombination>(m_cellSize, m_cellOffset);
            foreach (KeyValuePair<int, List<MeshCombination>> mesh in uniqueMeshCombinations)
            foreach (MeshCombination meshCombination in mesh.Value) {
                Vector3 position = meshCombination.transform.position;
                spatialHashing.Insert(position, meshCombination);
            }

            return spatialHashing;
        }

        /// <summary>
        /// A value below m_minObjectSize is raised to it: with a minimum of 2, setting 1 stores 2.
        /// </summary>
        public float MaxObjectSize {
            set => m_maxObjectSize = Mathf.Max(m_minObjectSize, value);
            get => m_maxObjectSize;
        }

        /// <summary>
        /// Negative values become 0; m_maxObjectSize is not adjusted here.
        /// </summary>
        public float MinObjectSize {
            get => m_minObjectSize;
            set => m_minObjectSize = Mathf.Max(0f, value);
        }

        /// <summary>
        /// Builds "&lt;m_name&gt;/", then "&lt;parent&gt;/" if the parent's name starts with SP or
        /// LG, then "&lt;name&gt;/". With a root called Rocks, owner SP3 gives "Rocks/SP3/" and LG0
        /// under SP3 gives "Rocks/SP3/LG0/". A null transform gives "Rocks/".
        /// </summary>
        private string GetMeshName(Transform currentObject) {
            string text = m_name + "/";
            if (currentObject != null) {
                if (currentObject.parent != null) {
                    string name = currentObject.parent.name;
                    if (name.StartsWith(SP_PREFIX) || name.StartsWith(LG_PREFIX)) text = text + currentObject.parent.name + "/";
                }

                text = text + currentObject.name + "/";
            }

            return text;
        }

        public bool AddLayerCulling {
            set => m_addLayerCulling = value;
            get => m_addLayerCulling;
        }

        public float ShadowLayerCullingDistance {
            get => m_shadowLayerCullingDistance;
            set => m_shadowLayerCullingDistance = value;
        }

        /// <summary>
        /// For each layer 0 to 31, turns every supported collider on that layer into a mesh placed
        /// relative to owner. It packs those meshes into vertex-limited chunks and combines each
        /// chunk into one mesh. The result maps each layer to its meshes; layers with no usable
        /// collider get no key, so an empty dictionary means nothing could be merged.
        /// </summary>
        private Dictionary<int, List<Mesh>> GetMergedLayerColliders(Tools tools, Transform owner, List<Collider> colliders) {
            Dictionary<int, List<Mesh>> layerMeshes = new Dictionary<int, List<Mesh>>();
            for (int i = 0; i < 32; i++) {
                Collider[] layerColliders = colliders.Where(x => x.gameObject.layer == i).ToArray();
                Dictionary<int, List<CombineInstance>> combineChunks = new Dictionary<int, List<CombineInstance>>();
                int chunkVertexCount = 0;
                int chunkIndex = 0;
                foreach (Collider collider in layerColliders) {
                    Mesh colliderMesh = null;
                    Transform transform = collider.transform;
                    // Starts from the collider's world pose; each case below replaces the parts
                    // its shape needs.
                    Vector3 localScale = transform.localScale;
                    Vector3 position = transform.position;
                    Quaternion rotation = transform.rotation;
                    // Terrain colliders are skipped before any mesh is chosen, so terrain never
                    // appears in merged colliders.
                    if (collider is TerrainCollider) continue;
                    switch (collider) {
                        // A cube mesh scaled by the box size times the lossy scale. It is centred
                        // on the world bounds centre, which also accounts for the box's center
                        // offset.
                        case BoxCollider box: {
                            colliderMesh = tools.GetPrimitiveMesh(PrimitiveType.Cube);
                            localScale = Vector3.Scale(box.size, box.transform.lossyScale);
                            position = collider.bounds.center;
                            break;
                        }
                        // The radius scales with the larger absolute lossy scale of the two axes
                        // across the capsule. For example, direction 1 with lossy scale (2, 3, 1),
                        // radius 0.5 and height 2 gives newScale 2, an x and z scale of 2 and a y
                        // scale of 3. The 2 and 0.5 factors fit a primitive capsule one unit wide
                        // and two units tall.
                        case CapsuleCollider capsule: {
                            colliderMesh = tools.GetPrimitiveMesh(PrimitiveType.Capsule);
                            float newScale = 0.0f;
                            Vector3 lossyScale = capsule.transform.lossyScale;
                            for (int idx = 0; idx < 3; idx++)
                                if (idx != capsule.direction)
                                    newScale = Mathf.Max(newScale, Mathf.Abs(lossyScale[idx]));

                            for (int idy = 0; idy < 3; idy++)
                                if (idy != capsule.direction)
                                    lossyScale[idy] = Mathf.Sign(lossyScale[idy]) * newScale;

                            localScale.y = 0.5f * capsule.height * Mathf.Abs(lossyScale[capsule.direction]);
                            localScale.x = 2f * capsule.radius * newScale;
                            localScale.z = 2f * capsule.radius * newScale;
                            position = capsule.bounds.center;
                            // The primitive capsule runs along Y. An X-axis capsule is turned 90
                            // degrees about Z and a Z-axis capsule 90 degrees about X; direction 1
                            // needs no turn.
                            switch (capsule.direction) {
                                case 0:
                                    rotation *= Quaternion.Euler(0.0f, 0.0f, 90f);
                                    break;
                                case 2:
                                    rotation *= Quaternion.Euler(90f, 0.0f, 0.0f);
                                    break;
                            }

                            break;
                        }
                        // Scaled to the world bounds size, which for a sphere collider is its
                        // world diameter on each axis, and centred on the bounds.
                        case SphereCollider sphere: {
                            colliderMesh = tools.GetPrimitiveMesh(PrimitiveType.Sphere);
                            localScale = sphere.bounds.size;
                            position = sphere.bounds.center;
                            break;
                        }
                        // Uses the collider's own mesh at the transform's lossy scale and world
                        // pose. A missing sharedMesh is skipped below.
                        case MeshCollider meshCollider: {
                            colliderMesh = meshCollider.sharedMesh;
                            localScale = meshCollider.transform.lossyScale;
                            break;
                        }
                    }

                    // Also skips collider types not handled above, since they leave colliderMesh
                    // null.
                    if (colliderMesh == null) continue;
                    // Moves the world-space shape into owner's local space, so the merged mesh
                    // lines up when placed under owner.
                    Matrix4x4 matrix = owner.worldToLocalMatrix * Matrix4x4.TRS(position, rotation, localScale);
                    // Starts a new chunk when this mesh would push the current one past the index
                    // format's limit.
                    if (CheckVertexOverflow(chunkVertexCount, colliderMesh)) {
                        chunkIndex++;
                        chunkVertexCount = 0;
                    }

                    chunkVertexCount += colliderMesh.vertexCount;
                    // Chunks are created on first use, so if the first mesh alone overflows, chunk
                    // 0 never exists.
                    if (!combineChunks.ContainsKey(chunkIndex)) combineChunks.Add(chunkIndex, new List<CombineInstance>());
                    combineChunks[chunkIndex].Add(new CombineInstance {
                        mesh = colliderMesh,
                        transform = matrix
                    });
                }

                if (combineChunks.Count > 0) {
                    foreach (List<CombineInstance> combines in combineChunks.Values) {
                        // Each chunk becomes one single-submesh mesh in m_meshFormat, because
                        // mergeSubMeshes is true.
                        Mesh mesh = new Mesh();
                        mesh.indexFormat = m_meshFormat;
                        mesh.CombineMeshes(combines.ToArray(), true);
                        if (!layerMeshes.ContainsKey(i)) layerMeshes.Add(i, new List<Mesh>());
                        layerMeshes[i].Add(mesh);
                    }
                }
            }

            return layerMeshes;
        }

        public bool MergeColliders {
            set => m_mergeColliders = value;
            get => m_mergeColliders;
        }

        public string Name {
            set => m_name = value;
            get => m_name;
        }

        public float LodSizeMultiplier {
            set => m_lodSizeMultiplier = value;
            get => m_lodSizeMultiplier;
        }

        /// <summary>
        /// With UInt16, returns true once the sum reaches 65535, for example 60000 plus 5535. With
        /// UInt32, it returns true only when the int sum itself overflows.
        /// </summary>
        private bool CheckVertexOverflow(int vertexCount, Mesh mesh) {
            bool result = false;
            int total = 0;
            try {
                total = checked(vertexCount + mesh.vertexCount);
            }
            catch (OverflowException) {
                result = true;
            }

            if (m_meshFormat == IndexFormat.UInt16) return total >= UInt16.MaxValue;
            return result;
        }

        /// <summary>
        /// Walks the list in order, adding meshes and growing the world bounds until the next mesh
        /// would overflow. It then emits part "M&lt;id&gt;_&lt;part&gt;" and starts a new part with
        /// that mesh. With UInt16 and three 30000-vertex meshes, 60000 fits but 90000 does not, so
        /// M5_0 holds two meshes and M5_1 holds one. totalLodSize starts at 0.01 and adds each
        /// part's lodSize; an empty list returns no renderers and 0.01.
        /// </summary>
        private List<Renderer> GetCombinedRenderers(int id, OptimizeCall optimizeCall, Material material, List<MeshCombination> hashedMeshCombinations, Transform owner, out float totalLodSize) {
            int partIndex = 0;
            totalLodSize = 0.01f;
            List<Renderer> renderers = new List<Renderer>();
            if (hashedMeshCombinations.Count > 0) {
                // The first mesh seeds the bounds and vertex count, so the loop starts at index 1.
                MeshCombination meshCombination = hashedMeshCombinations[0];
                Mesh mesh = meshCombination.mesh;
                Transform transform = meshCombination.transform;
                Bounds meshBounds = PWMath.GetMeshBounds(mesh, transform);
                int currentVertexCount = mesh.vertexCount;
                List<MeshCombination> currentMeshCombines = new List<MeshCombination>();
                currentMeshCombines.Add(meshCombination);
                for (int i = 1; i < hashedMeshCombinations.Count; i++) {
                    MeshCombination combine = hashedMeshCombinations[i];
                    Mesh combineMesh = combine.mesh;
                    Transform combineTransform = combine.transform;
                    if (CheckVertexOverflow(currentVertexCount, combineMesh)) {
                        renderers.Add(GetCombinedRenderer($"M{id}_{partIndex}", optimizeCall, meshBounds, material, currentMeshCombines, currentVertexCount, owner, out float lodSize));
                        partIndex++;
                        totalLodSize += lodSize;
                        currentMeshCombines.Clear();
                        meshBounds = PWMath.GetMeshBounds(combineMesh, combineTransform);
                        currentVertexCount = 0;
                    }

                    currentMeshCombines.Add(combine);
                    currentVertexCount += combineMesh.vertexCount;
                    meshBounds.Encapsulate(PWMath.GetMeshBounds(combineMesh, combineTransform));
                }

                // Emits the last part, which always holds at least the mesh that began it.
                if (currentMeshCombines.Count > 0) {
                    renderers.Add(GetCombinedRenderer($"M{id}_{partIndex}", optimizeCall, meshBounds, material, currentMeshCombines, currentVertexCount, owner, out float lodSize));
                    partIndex++;
                    totalLodSize += lodSize;
                    currentMeshCombines.Clear();
                }
            }

            return renderers;
        }

        /// <summary>
        /// Creates one object named newName at the bottom centre of currentBounds and combines all
        /// meshes into one mesh under it, keeping their current world placement. It assigns the
        /// material, parents the object to owner, and adds colliders according to the settings. It
        /// also reports lodSize for the caller's LODGroup size.
        /// </summary>
        private Renderer GetCombinedRenderer(string newName, OptimizeCall optimizeCall, Bounds currentBounds, Material material, List<MeshCombination> hashedMeshCombinations, int vertexCount, Transform owner, out float lodSize) {
            GameObject gameObject = new GameObject(newName);
            gameObject.layer = MeshLayer;
            gameObject.isStatic = IsStatic;
            Transform transform = gameObject.transform;
            Vector3 center = currentBounds.center;
            center.y -= currentBounds.extents.y;
            // The object has no parent yet, so this is a world position; the SetParent call below
            // keeps it.
            transform.localPosition = center;
            int i = 0;
            float sizeDistanceScale = 0f;
            int count = 0;
            List<CombineInstance> combinesWithoutColliders = new List<CombineInstance>();
            CombineInstance[] combines = new CombineInstance[hashedMeshCombinations.Count];
            List<Collider> colliders = new List<Collider>();
            for (; i < hashedMeshCombinations.Count; i++) {
                MeshCombination meshCombination = hashedMeshCombinations[i];
                Transform meshTransform = meshCombination.transform;
                // Maps each source mesh from its world pose into the new object's space, so the
                // combined mesh appears where the sources were.
                Matrix4x4 matrix = transform.worldToLocalMatrix * meshCombination.transform.localToWorldMatrix;
                Collider[] components = meshTransform.GetComponents<Collider>();
                CombineInstance item = new CombineInstance {
                    mesh = meshCombination.mesh,
                    transform = matrix
                };
                // Meshes whose object carries no collider are kept for the CR collider below.
                if (components.Length == 0) combinesWithoutColliders.Add(item);
                colliders.AddRange(components);
                combines[i] = item;
                float distance = Vector3.Distance(combines[i].transform.GetColumn(3), currentBounds.center);
                sizeDistanceScale += distance;
                count++;
            }

            // sum / count / sum reduces to 1 / count when the sum is nonzero. lodSize is therefore
            // half the bounds height times (1 + 1 / count): a height of 10 with four meshes gives
            // 5 + 1.25 = 6.25.
            float distanceRatio = sizeDistanceScale / count / sizeDistanceScale;
            float halfHeight = currentBounds.size.y * 0.5f;
            float scaledHalfHeight = halfHeight * distanceRatio;
            lodSize = halfHeight + scaledHalfHeight;
            MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
            Mesh mesh = new Mesh();
            string meshName = GetMeshName(owner);
            mesh.name = meshName + gameObject.name;
            mesh.indexFormat = MeshFormat;
            // mergeSubMeshes defaults to true, so the result is one submesh drawn with the single
            // material.
            mesh.CombineMeshes(combines);
            mesh.RecalculateBounds();
            // Normals and tangents are recomputed from the combined geometry instead of being kept
            // from the sources.
            mesh.RecalculateNormals();
            mesh.RecalculateTangents();
            mesh.Optimize();
            meshFilter.sharedMesh = mesh;
            MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = material;
            // Parenting after the mesh is built keeps the world position set above.
            meshRenderer.transform.SetParent(owner);
            if (m_mergeColliders) {
                // Collider shapes are built relative to this object, and each CL child is moved to
                // its position, so the shapes line up. The Tools argument here is
                // optimizeCall.owner.
                Dictionary<int, List<Mesh>> mergedLayerColliders = GetMergedLayerColliders(optimizeCall.owner, gameObject.transform, colliders);
                if (mergedLayerColliders.Count > 0) {
                    foreach (KeyValuePair<int, List<Mesh>> entry in mergedLayerColliders) {
                        int layer = entry.Key;
                        List<Mesh> value = entry.Value;
                        int colliderIndex = 0;
                        foreach (Mesh colliderMesh in value) {
                            // One CL<layer>_<index> child per merged chunk, placed on the same
                            // layer as its source colliders.
                            GameObject mergedColliderObject = new GameObject($"CL{layer}_{colliderIndex}");
                            mergedColliderObject.layer = layer;
                            MeshCollider meshCollider = mergedColliderObject.AddComponent<MeshCollider>();
                            colliderMesh.name = meshName + gameObject.name + mergedColliderObject.name;
                            meshCollider.sharedMesh = colliderMesh;
                            mergedColliderObject.transform.position = gameObject.transform.position;
                            mergedColliderObject.transform.SetParent(gameObject.transform);
                            colliderIndex++;
                        }
                    }
                }
                else if (m_addColliders) {
                    GameObject addedColliderObject = new GameObject($"CA{m_addColliderLayer}");
                    addedColliderObject.layer = m_addColliderLayer;
                    MeshCollider addedCollider = addedColliderObject.AddComponent<MeshCollider>();
                    addedCollider.sharedMesh = meshFilter.sharedMesh;
                    addedCollider.transform.position = gameObject.transform.position;
                    addedCollider.transform.SetParent(gameObject.transform);
                }
            }
            else if (m_addColliders) {
                GameObject addedColliderObject = new GameObject($"CA{m_addColliderLayer}");
                addedColliderObject.layer = m_addColliderLayer;
                MeshCollider addedCollider = addedColliderObject.AddComponent<MeshCollider>();
                addedCollider.sharedMesh = meshFilter.sharedMesh;
                addedCollider.transform.position = gameObject.transform.position;
                addedCollider.transform.SetParent(gameObject.transform);
            }

            // Independently of the branch above, meshes whose sources had no collider get their
            // own CR collider with 32-bit indices. A CA and a CR collider can therefore both
            // exist.
            if (m_addColliders && combinesWithoutColliders.Count > 0) {
                GameObject newColliderObject = new GameObject($"CR{m_addColliderLayer}");
                newColliderObject.layer = m_addColliderLayer;
                MeshCollider newCollider = newColliderObject.AddComponent<MeshCollider>();
                Mesh newColliderMesh = new Mesh();
                newColliderMesh.name = meshName + gameObject.name + newColliderObject.name;
                newColliderMesh.indexFormat = IndexFormat.UInt32;
                newColliderMesh.CombineMeshes(combinesWithoutColliders.ToArray());
                newCollider.sharedMesh = newColliderMesh;
                newColliderObject.transform.position = gameObject.transform.position;
                newColliderObject.transform.SetParent(gameObject.transform);
            }

            return meshRenderer;
        }

        public bool IsStatic {
            get => m_isStatic;
            set => m_isStatic = value;
        }

        public bool AddColliders {
            set => m_addColliders = value;
            get => m_addColliders;
        }

        public int AddColliderLayer {
            get => m_addColliderLayer;
            set => m_addColliderLayer = value;
        }

        public bool FilterMaterials {
            set => m_filterMaterials = value;
            get => m_filterMaterials;
        }

        public bool AddLodGroup {
            set => m_addLodGroup = value;
            get => m_addLodGroup;
        }

        /// <summary>
        /// Resets optimizeCall.visitedMeshes, then sets each non-null root as optimizeCall.root in
        /// turn. For each root it collects the unique materials within the size range and appends
        /// new ones to the filter. optimizeCall.root is left at the last non-null root.
        /// </summary>
        public void ScanForMaterials(OptimizeCall optimizeCall) {
            optimizeCall.visitedMeshes = new List<int>();
            foreach (GameObjectEntry rootObject in optimizeCall.rootObjects) {
                GameObject gameObject = rootObject.GameObject;
                if (gameObject != null) {
                    optimizeCall.root = gameObject;
                    MaterialDictionary uniqueMaterials = PWUtility.GetUniqueMaterials(optimizeCall, m_minObjectSize, m_maxObjectSize);
                    ScanForMaterials(uniqueMaterials);
                }
            }
        }

        /// <summary>
        /// Adds an entry for each material whose instance ID has no entry yet. Existing entries
        /// keep their Enabled flag, and entries without a material never match.
        /// </summary>
        public void ScanForMaterials(MaterialDictionary materials) {
            foreach (KeyValuePair<int, Material> item in materials) {
                int id = item.Key;
                Material value = item.Value;
                if (!m_materialFilter.Exists(_ => _.Material != null && _.Material.GetInstanceID() == id)) m_materialFilter.Add(new MaterialEntry(value));
            }
        }

        public void ClearAllMaterials() {
            m_materialFilter.Clear();
        }

        /// <summary>
        /// Out-of-range indices are ignored.
        /// </summary>
        public void RemoveMaterialFilter(int index) {
            if (index < 0 || index >= m_materialFilter.Count) return;
            m_materialFilter.RemoveAt(index);
        }

        /// <summary>
        /// The new entry has no material, so it matches nothing until one is assigned.
        /// </summary>
        public void AddNewMaterial() {
            m_materialFilter.Add(new MaterialEntry());
        }

        public bool DisableRenderers {
            set => m_disableRenderers = value;
            get => m_disableRenderers;
        }

        public float ObjectlayerCullingDistance {
            set => m_objectLayerCullingDistance = value;
            get => m_objectLayerCullingDistance;
        }

        public bool UseLargeRanges {
            set => m_useLargeRanges = value;
            get => m_useLargeRanges;
        }

        public IndexFormat MeshFormat {
            set => m_meshFormat = value;
            get => m_meshFormat;
        }

        public int MeshLayer {
            set => m_meshLayer = value;
            get => m_meshLayer;
        }

        public bool Enabled {
            set => m_enabled = value;
            get => m_enabled;
        }

        /// <summary>
        /// The first entry with this instance ID decides, and later duplicates are ignored. A
        /// material with no entry counts as active, so the filter only excludes materials with
        /// disabled entries.
        /// </summary>
        public bool IsMaterialActive(int id) {
            foreach (MaterialEntry item in m_materialFilter)
                if (item.Material != null && item.Material.GetInstanceID() == id)
                    return item.Enabled;

            return true;
        }

        public List<MaterialEntry> MaterialFilter => m_materialFilter;

        /// <summary>
        /// Returns only the root object; cells, LG objects and combined meshes all hang beneath it.
        /// An empty list means nothing matched the size range or the call was already cancelled.
        /// </summary>
        public List<GameObject> ProcessOptimization(SceneOptimizerInternal optimizer, OptimizeCall optimizeCall) {
            List<GameObject> result = new List<GameObject>();
            Dictionary<int, List<MeshCombination>> uniqueMeshCombinations = PWUtility.GetUniqueMeshCombinations(optimizeCall, m_minObjectSize, m_maxObjectSize);
            if (uniqueMeshCombinations.Count == 0 || optimizeCall.cancelled) return result;
            GameObject commandObject = new GameObject(m_name);
            SpatialHashing<MeshCombination> spatialHashing = GetSpatialHashing(uniqueMeshCombinations);
            // The root sits at the bottom centre of the grid's bounds, in the same way as the
            // combined objects.
            Bounds bounds = spatialHashing.GetBounds();
            Vector3 center = bounds.center;
            center.y -= bounds.extents.y;
            commandObject.transform.position = center;
            result.Add(commandObject);
            int cellIndex = 0;
            // The progress total is the number of combinations across all cells.
            int maxProgress = spatialHashing.chunks.Sum(item => item.Value.Count);
            int progress = 0;
            foreach (KeyValuePair<Vector3Int, List<MeshCombination>> spatialChunk in spatialHashing.chunks) {
                // Cells already finished are kept, and the renderer and culling steps after the
                // loop still run.
                if (optimizeCall.cancelled) break;
                Vector3 worldPoint = spatialHashing.GetWorldPoint(spatialChunk.Key);
                // Each cell object is lowered by half the cell height from the cell's world point.
                worldPoint.y -= spatialHashing.CellSize.y * 0.5f;
                GameObject cellObject = new GameObject($"{SP_PREFIX}{cellIndex}");
                cellObject.transform.position = worldPoint;
                cellObject.transform.SetParent(commandObject.transform);
                Transform cellTransform = cellObject.transform;
                List<MeshCombination> cellMeshCombinations = spatialChunk.Value;
                Dictionary<int, LODGroup> lodGroups = new Dictionary<int, LODGroup>();
                Dictionary<int, List<MeshCombination>> lodGroupMeshCombinations = new Dictionary<int, List<MeshCombination>>();
                List<MeshCombination> ungroupedMeshCombinations = new List<MeshCombination>();
                // Items that share a LOD group hash end up in one rebuilt group. The first
                // LODGroup seen for a hash supplies the settings and LOD levels.
                foreach (MeshCombination item in cellMeshCombinations) {
                    progress++;
                    // A true result stops sorting this cell, but the items sorted so far are still
                    // combined.
                    if (optimizeCall.DisplayCancelableProgress("Sorting Groups", progress, maxProgress)) break;
                    LODGroup lodGroup = item.lodGroup;
                    if (lodGroup != null) {
                        int lodGroupHash = lodGroup.GetLODGroupHash();
                        if (!lodGroupMeshCombinations.ContainsKey(lodGroupHash)) lodGroupMeshCombinations[lodGroupHash] = new List<MeshCombination>();
                        lodGroupMeshCombinations[lodGroupHash].Add(item);
                        if (!lodGroups.ContainsKey(lodGroupHash)) lodGroups[lodGroupHash] = lodGroup;
                    }
                    else {
                        ungroupedMeshCombinations.Add(item);
                    }
                }

                // This stage counts one step per material chunk against a total counted in
                // combinations.
                int lodProgressTotal = lodGroupMeshCombinations.Sum(item => item.Value.Count);
                int lodProgress = 0;
                int lodGroupIndex = 0;
                foreach (KeyValuePair<int, List<MeshCombination>> lodGroupEntry in lodGroupMeshCombinations) {
                    int lodGroupHash = lodGroupEntry.Key;
                    if (optimizeCall.DisplayCancelableProgress("Processing Meshes", lodProgress, lodProgressTotal)) break;
                    // For each source group, items are split by material, then by LOD level, and
                    // each pair is combined separately. meshIndex rises per pair, so renderer
                    // names M<meshIndex>_<part> stay distinct within one LG object.
                    Dictionary<Material, List<MeshCombination>> materialMeshChunks = GetDistinctMaterialMeshChunk(lodGroupEntry.Value);
                    LODGroup sourceLodGroup = lodGroups[lodGroupHash];
                    LOD[] lods = sourceLodGroup.GetLODs();
                    GameObject lodGroupObject = new GameObject($"{LG_PREFIX}{lodGroupIndex}");
                    lodGroupObject.layer = MeshLayer;
                    lodGroupObject.isStatic = IsStatic;
                    lodGroupObject.transform.position = worldPoint;
                    lodGroupObject.transform.SetParent(cellTransform);
                    Dictionary<int, List<Renderer>> lodLevelRenderers = new Dictionary<int, List<Renderer>>();
                    float totalLodSize = 0.01f;
                    int lodSizeCount = 0;
                    int meshIndex = 0;
                    foreach (KeyValuePair<Material, List<MeshCombination>> materialMeshes in materialMeshChunks) {
                        lodProgress++;
                        if (optimizeCall.DisplayCancelableProgress("Processing Meshes", lodProgress, lodProgressTotal)) break;
                        Material material = materialMeshes.Key;
                        Dictionary<int, List<MeshCombination>> meshCombinationsByLODLevel = PWUtility.GetMeshCombinationsByLODLevel(materialMeshes.Value);
                        foreach (KeyValuePair<int, List<MeshCombination>> lodLevel in meshCombinationsByLODLevel) {
                            List<MeshCombination> hashedMeshCombinations = lodLevel.Value;
                            List<Renderer> combinedRenderers = GetCombinedRenderers(meshIndex, optimizeCall, material, hashedMeshCombinations, lodGroupObject.transform, out float levelLodSize);
                            meshIndex++;
                            // Pairs that yielded no renderers add nothing to the size average.
                            if (combinedRenderers.Count == 0) continue;
                            totalLodSize += levelLodSize;
                            lodSizeCount++;
                            int lodLevelIndex = lodLevel.Key;
                            if (!lodLevelRenderers.ContainsKey(lodLevelIndex)) lodLevelRenderers[lodLevelIndex] = new List<Renderer>();
                            lodLevelRenderers[lodLevelIndex].AddRange(combinedRenderers);
                        }
                    }

                    // Only source levels that received renderers are kept, in order, so levels 0,
                    // 1 and 2 with nothing at level 1 become a two-level group. The transition
                    // height comes from m_lodCullPercentage when m_addLodGroup is on, and from the
                    // source level otherwise.
                    List<LOD> newLods = new List<LOD>();
                    for (int i = 0; i < lods.Length; i++) {
                        if (optimizeCall.DisplayCancelableProgress("Processing Meshes", lodProgress, lodProgressTotal)) break;
                        if (lodLevelRenderers.ContainsKey(i)) {
                            Renderer[] levelRenderers = lodLevelRenderers[i].ToArray();
                            LOD lod = lods[i];
                            LOD newLod = new LOD {
                                fadeTransitionWidth = lod.fadeTransitionWidth,
                                renderers = levelRenderers,
                                screenRelativeTransitionHeight = m_addLodGroup ? m_lodCullPercentage * 0.01f : lod.screenRelativeTransitionHeight
                            };
                            newLods.Add(newLod);
                        }
                    }

                    // totalLodSize starts at 0.01, and each level's sum also carries its own 0.01.
                    // Levels of 6.26 and 4.01 give (0.01 + 6.26 + 4.01) / 2 = 5.14 before
                    // m_lodSizeMultiplier is applied. Max guards against a zero count.
                    float averageLodSize = totalLodSize / Mathf.Max(lodSizeCount, 1);
                    LODGroup newLodGroup = lodGroupObject.AddComponent<LODGroup>();
                    // Copies the remaining settings from the source group.
                    newLodGroup.enabled = sourceLodGroup.enabled;
                    newLodGroup.fadeMode = sourceLodGroup.fadeMode;
                    newLodGroup.animateCrossFading = sourceLodGroup.animateCrossFading;
                    newLodGroup.localReferencePoint = sourceLodGroup.localReferencePoint;
                    newLodGroup.SetLODs(newLods.ToArray());
                    newLodGroup.size = averageLodSize * m_lodSizeMultiplier;
                    lodGroupObject.transform.SetParent(cellTransform);
                    lodGroupIndex++;
                }

                // Ungrouped items are combined per material. LG numbering here restarts at 0,
                // separate from lodGroupIndex, so an LG name can occur twice in one cell.
                Dictionary<Material, List<MeshCombination>> ungroupedMaterialMeshChunks = GetDistinctMaterialMeshChunk(ungroupedMeshCombinations);
                int materialIndex = 0;
                foreach (KeyValuePair<Material, List<MeshCombination>> materialMeshes in ungroupedMaterialMeshChunks) {
                    if (optimizeCall.DisplayCancelableProgress("Processing Meshes", lodProgress, lodProgressTotal)) break;
                    Material material = materialMeshes.Key;
                    List<MeshCombination> meshCombinations = materialMeshes.Value;
                    // With m_addLodGroup, each material gets its own LG object with a single
                    // level, culled below m_lodCullPercentage percent of screen height.
                    if (m_addLodGroup) {
                        GameObject lodGroupObject = new GameObject($"{LG_PREFIX}{materialIndex}");
                        lodGroupObject.layer = MeshLayer;
                        lodGroupObject.isStatic = IsStatic;
                        lodGroupObject.transform.position = worldPoint;
                        lodGroupObject.transform.SetParent(cellTransform);
                        List<Renderer> combinedRenderers = GetCombinedRenderers(materialIndex, optimizeCall, material, meshCombinations, lodGroupObject.transform, out _);
                        List<LOD> newLods = new List<LOD>();
                        newLods.Add(new LOD(m_lodCullPercentage * 0.01f, combinedRenderers.ToArray()));
                        LODGroup newLodGroup = lodGroupObject.AddComponent<LODGroup>();
                        newLodGroup.enabled = true;
                        newLodGroup.fadeMode = LODFadeMode.None;
                        newLodGroup.animateCrossFading = false;
                        newLodGroup.localReferencePoint = worldPoint;
                        newLodGroup.SetLODs(newLods.ToArray());
                        // Bounds are recalculated from the renderers before the size is scaled.
                        newLodGroup.RecalculateBounds();
                        newLodGroup.size = newLodGroup.size * m_lodSizeMultiplier;
                    }
                    else {
                        // Without a LODGroup, the combined objects are parented straight to the
                        // cell.
                        GetCombinedRenderers(materialIndex, optimizeCall, material, meshCombinations, cellTransform, out _);
                    }

                    materialIndex++;
                }

                cellIndex++;
            }

            // Walks every gathered combination, so items dropped by the material filter or left in
            // an unprocessed cell are disabled too. Only a MeshRenderer on the combination's own
            // transform is touched.
            if (m_disableRenderers) {
                foreach (KeyValuePair<int, List<MeshCombination>> entry in uniqueMeshCombinations)
                foreach (MeshCombination meshCombination in entry.Value) {
                    MeshRenderer meshRenderer = meshCombination.transform.GetComponent<MeshRenderer>();
                    if (meshRenderer != null) meshRenderer.enabled = false;
                }
            }

            // The distances apply only to m_meshLayer, and are skipped if the optimizer has no
            // culling system.
            if (m_addLayerCulling) {
                CullingSystemInternal cullingSystem = optimizer.GetCullingSystem();
                if (cullingSystem != null) {
                    cullingSystem.SetObjectCullingDistance(m_meshLayer, m_objectLayerCullingDistance);
                    cullingSystem.SetShadowCullingDistance(m_meshLayer, m_shadowLayerCullingDistance);
                }
            }

            return result;
        }

        public Color ObjectVisualizationColor {
            set => m_objectVisualizationColor = value;
            get => m_objectVisualizationColor;
        }

        /// <summary>
        /// Read-only view of the same value that LodCullPercentage returns.
        /// </summary>
        public float LodCullPercentageValue => m_lodCullPercentage;

        public Color VisualizationColor {
            set => m_visualizationColor = value;
            get => m_visualizationColor;
        }

        public Color ShadowVisualizationColor {
            set => m_shadowVisualizationColor = value;
            get => m_shadowVisualizationColor;
        }

        /// <summary>
        /// Groups items by Material reference, keeping list order within each group. Items with a
        /// null material are dropped, as are items with disabled materials when m_filterMaterials
        /// is on.
        /// </summary>
        private Dictionary<Material, List<MeshCombination>> GetDistinctMaterialMeshChunk(List<MeshCombination> hashedMeshCombinations) {
            Dictionary<Material, List<MeshCombination>> dictionary = new Dictionary<Material, List<MeshCombination>>();
            foreach (MeshCombination item in hashedMeshCombinations) {
                Material material = item.material;
                if (material != null) {
                    if (m_filterMaterials) {
                        int instanceID = material.GetInstanceID();
                        if (!IsMaterialActive(instanceID)) continue;
                    }

                    if (!dictionary.ContainsKey(material)) dictionary[material] = new List<MeshCombination>();
                    dictionary[material].Add(item);
                }
            }

            return dictionary;
        }
    }
}
