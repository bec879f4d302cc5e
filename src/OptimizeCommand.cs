#region

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

#endregion

#pragma warning disable 0219

namespace ZenneDor.SceneOptimizer {
    [Serializable]
    public class OptimizeCommand {
        public const string SP_PREFIX = "SP";
        public const string LG_PREFIX = "LG";
        [SerializeField] IndexFormat m_meshFormat = IndexFormat.UInt16;
        [SerializeField] int m_meshLayer;

        [SerializeField] bool m_addLayerCulling;
        [SerializeField] float m_objectLayerCullingDistance;
        [SerializeField] float m_shadowLayerCullingDistance;

        [SerializeField] bool m_disableRenderers;

        [SerializeField] bool m_addColliders;
        [SerializeField] int m_addColliderLayer;

        [SerializeField] bool m_useLargeRanges;
        [SerializeField] bool m_addLodGroup;
        [SerializeField] float m_minObjectSize;
        [SerializeField] bool m_filterMaterials;

        [SerializeField] bool m_enabled = true;
        [SerializeField] string m_name = "New Optimize Title";
        [SerializeField] bool m_isStatic = true;

        [SerializeField] Color m_objectVisualizationColor = Color.yellow;
        [SerializeField] Color m_shadowVisualizationColor = Color.cyan;
        [SerializeField] bool m_mergeColliders = true;
        [SerializeField] Color m_visualizationColor = Color.blue;

        [SerializeField] float m_lodSizeMultiplier = 1.0f;
        [SerializeField] float m_lodCullPercentage = 1.0f;

        [SerializeField] Vector3 m_cellSize = new Vector3(128, 128, 128);
        [SerializeField] Vector3 m_cellOffset = Vector3.zero;
        [SerializeField] float m_maxObjectSize = 64f;

        [SerializeField] List<MaterialEntry> m_materialFilter = new List<MaterialEntry>();

        public Vector3 CellOffset {
            set {
                m_cellOffset.x = Mathf.Max(value.x, 0f);
                m_cellOffset.y = Mathf.Max(value.y, 0f);
                m_cellOffset.z = Mathf.Max(value.z, 0f);
            }
            get => m_cellOffset;
        }

        public Vector3 CellSize {
            get => m_cellSize;
            set {
                m_cellSize.x = Mathf.Max(value.x, 0f);
                m_cellSize.y = Mathf.Max(value.y, 0f);
                m_cellSize.z = Mathf.Max(value.z, 0f);
            }
        }

        public float LodCullPercentage {
            get => m_lodCullPercentage;
            set => m_lodCullPercentage = value;
        }

        public SpatialHashing<MeshCombination> GetSpatialHashing(Dictionary<int, List<MeshCombination>> uniqueMeshCombinations) {
            SpatialHashing<MeshCombination> spatialHashing = new SpatialHashing<MeshCombination>(m_cellSize, m_cellOffset);
            foreach (KeyValuePair<int, List<MeshCombination>> mesh in uniqueMeshCombinations)
            foreach (MeshCombination meshCombination in mesh.Value) {
                Vector3 position = meshCombination.transform.position;
                spatialHashing.Insert(position, meshCombination);
            }

            return spatialHashing;
        }

        public float MaxObjectSize {
            set => m_maxObjectSize = Mathf.Max(m_minObjectSize, value);
            get => m_maxObjectSize;
        }

        public float MinObjectSize {
            get => m_minObjectSize;
            set => m_minObjectSize = Mathf.Max(0f, value);
        }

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

        private Dictionary<int, List<Mesh>> GetMergedLayerColliders(Tools tools, Transform owner, List<Collider> colliders) {
            Dictionary<int, List<Mesh>> dictionary = new Dictionary<int, List<Mesh>>();
            for (int i = 0; i < 32; i++) {
                Collider[] allColliders = colliders.Where(x => x.gameObject.layer == i).ToArray();
                Dictionary<int, List<CombineInstance>> materialHash = new Dictionary<int, List<CombineInstance>>();
                int vertexOverflowCount = 0;
                int materialId = 0;
                foreach (Collider collider in allColliders) {
                    Mesh colliderMesh = null;
                    Transform transform = collider.transform;
                    Vector3 localScale = transform.localScale;
                    Vector3 position = transform.position;
                    Quaternion rotation = transform.rotation;
                    if (collider is TerrainCollider) continue;
                    switch (collider) {
                        case BoxCollider box: {
                            colliderMesh = tools.GetPrimitiveMesh(PrimitiveType.Cube);
                            localScale = Vector3.Scale(box.size, box.transform.lossyScale);
                            position = collider.bounds.center;
                            break;
                        }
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
                        case SphereCollider sphere: {
                            colliderMesh = tools.GetPrimitiveMesh(PrimitiveType.Sphere);
                            localScale = sphere.bounds.size;
                            position = sphere.bounds.center;
                            break;
                        }
                        case MeshCollider mesh: {
                            colliderMesh = mesh.sharedMesh;
                            localScale = mesh.transform.lossyScale;
                            break;
                        }
                    }

                    if (colliderMesh == null) continue;
                    Matrix4x4 matrix = owner.worldToLocalMatrix * Matrix4x4.TRS(position, rotation, localScale);
                    if (CheckVertexOverflow(vertexOverflowCount, colliderMesh)) {
                        materialId++;
                        vertexOverflowCount = 0;
                    }

                    if (colliderMesh != null) vertexOverflowCount += colliderMesh.vertexCount;
                    if (!materialHash.ContainsKey(materialId)) materialHash.Add(materialId, new List<CombineInstance>());
                    materialHash[materialId].Add(new CombineInstance {
                        mesh = colliderMesh,
                        transform = matrix
                    });
                }

                if (materialHash.Count > 0) {
                    foreach (KeyValuePair<int, List<CombineInstance>> entry in materialHash) {
                        int key = entry.Key;
                        List<CombineInstance> value = entry.Value;
                        Mesh mesh = new Mesh();
                        mesh.indexFormat = m_meshFormat;
                        mesh.CombineMeshes(value.ToArray(), true);
                        if (!dictionary.ContainsKey(i)) dictionary.Add(i, new List<Mesh>());
                        dictionary[i].Add(mesh);
                    }
                }
            }

            return dictionary;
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

        private bool CheckVertexOverflow(int vertexCount, Mesh mesh) {
            bool result = false;
            int num = 0;
            try {
                num = checked(vertexCount + mesh.vertexCount);
            }
            catch (OverflowException) {
                result = true;
            }

            if (m_meshFormat == IndexFormat.UInt16) return num >= 65535;
            return result;
        }

        private List<Renderer> GetCombinedRenderers(int id, OptimizeCall optimizeCall, Material material, List<MeshCombination> hashedMeshCombinations, Transform owner, out float totalLODLevel) {
            int num = 0;
            totalLODLevel = 0.01f;
            List<Renderer> list = new List<Renderer>();
            if (hashedMeshCombinations.Count > 0) {
                MeshCombination meshCombination = hashedMeshCombinations[0];
                Mesh mesh = meshCombination.mesh;
                Transform transform = meshCombination.transform;
                Bounds meshBounds = PWMath.GetMeshBounds(mesh, transform);
                int currentVertexCount = mesh.vertexCount;
                List<MeshCombination> currentMeshCombines = new List<MeshCombination>();
                currentMeshCombines.Add(meshCombination);
                for (int i = 1; i < hashedMeshCombinations.Count; i++) {
                    MeshCombination combine = hashedMeshCombinations[i];
                    Mesh mesh2 = combine.mesh;
                    Transform transform2 = combine.transform;
                    if (CheckVertexOverflow(currentVertexCount, mesh2)) {
                        list.Add(GetCombinedName($"M{id}_{num}", optimizeCall, meshBounds, material, currentMeshCombines, currentVertexCount, owner, out float lOD));
                        num++;
                        totalLODLevel += lOD;
                        currentMeshCombines.Clear();
                        meshBounds = PWMath.GetMeshBounds(mesh2, transform2);
                        currentVertexCount = 0;
                    }

                    currentMeshCombines.Add(combine);
                    currentVertexCount += mesh2.vertexCount;
                    meshBounds.Encapsulate(PWMath.GetMeshBounds(mesh2, transform2));
                }

                if (currentMeshCombines.Count > 0) {
                    list.Add(GetCombinedName($"M{id}_{num}", optimizeCall, meshBounds, material, currentMeshCombines, currentVertexCount, owner, out float lOD));
                    num++;
                    totalLODLevel += lOD;
                    currentMeshCombines.Clear();
                }
            }

            return list;
        }

        private Renderer GetCombinedName(string newName, OptimizeCall optimizeCall, Bounds currentBounds, Material material, List<MeshCombination> hashedMeshCombinations, int vertexCount, Transform owner, out float lodLevel) {
            GameObject gameObject = new GameObject(newName);
            gameObject.layer = MeshLayer;
            gameObject.isStatic = IsStatic;
            Transform transform = gameObject.transform;
            Vector3 center = currentBounds.center;
            center.y -= currentBounds.extents.y;
            transform.localPosition = center;
            int i = 0;
            float sizeDistanceScale = 0f;
            int count = 0;
            List<CombineInstance> list = new List<CombineInstance>();
            CombineInstance[] array = new CombineInstance[hashedMeshCombinations.Count];
            List<Collider> list2 = new List<Collider>();
            for (; i < hashedMeshCombinations.Count; i++) {
                MeshCombination meshCombination = hashedMeshCombinations[i];
                Transform transform2 = meshCombination.transform;
                Matrix4x4 matrix = transform.worldToLocalMatrix * meshCombination.transform.localToWorldMatrix;
                Collider[] components = transform2.GetComponents<Collider>();
                CombineInstance item = new CombineInstance {
                    mesh = meshCombination.mesh,
                    transform = matrix
                };
                if (components.Length == 0) list.Add(item);
                list2.AddRange(components);
                array[i] = item;
                float num = Vector3.Distance(array[i].transform.GetColumn(3), currentBounds.center);
                sizeDistanceScale += num;
                count++;
            }

            float num2 = sizeDistanceScale / count / sizeDistanceScale;
            float num3 = currentBounds.size.y * 0.5f;
            float num4 = num3 * num2;
            lodLevel = num3 + num4;
            MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
            Mesh mesh = new Mesh();
            string meshName = GetMeshName(owner);
            mesh.name = meshName + gameObject.name;
            mesh.indexFormat = MeshFormat;
            mesh.CombineMeshes(array);
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
            mesh.RecalculateTangents();
            mesh.Optimize();
            meshFilter.sharedMesh = mesh;
            MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = material;
            meshRenderer.transform.SetParent(owner);
            if (m_mergeColliders) {
                Dictionary<int, List<Mesh>> mergedLayerColliders = GetMergedLayerColliders(optimizeCall.owner, gameObject.transform, list2);
                if (mergedLayerColliders.Count > 0) {
                    foreach (KeyValuePair<int, List<Mesh>> entry in mergedLayerColliders) {
                        int key = entry.Key;
                        List<Mesh> value = entry.Value;
                        int num5 = 0;
                        foreach (Mesh item2 in value) {
                            GameObject gameObject2 = new GameObject($"CL{key}_{num5}");
                            gameObject2.layer = key;
                            MeshCollider meshCollider = gameObject2.AddComponent<MeshCollider>();
                            item2.name = meshName + gameObject.name + gameObject2.name;
                            meshCollider.sharedMesh = item2;
                            gameObject2.transform.position = gameObject.transform.position;
                            gameObject2.transform.SetParent(gameObject.transform);
                            num5++;
                        }
                    }
                }
                else if (m_addColliders) {
                    GameObject gameObject3 = new GameObject($"CA{m_addColliderLayer}");
                    gameObject3.layer = m_addColliderLayer;
                    MeshCollider meshCollider2 = gameObject3.AddComponent<MeshCollider>();
                    meshCollider2.sharedMesh = meshFilter.sharedMesh;
                    meshCollider2.transform.position = gameObject.transform.position;
                    meshCollider2.transform.SetParent(gameObject.transform);
                }
            }
            else if (m_addColliders) {
                GameObject gameObject4 = new GameObject($"CA{m_addColliderLayer}");
                gameObject4.layer = m_addColliderLayer;
                MeshCollider meshCollider3 = gameObject4.AddComponent<MeshCollider>();
                meshCollider3.sharedMesh = meshFilter.sharedMesh;
                meshCollider3.transform.position = gameObject.transform.position;
                meshCollider3.transform.SetParent(gameObject.transform);
            }

            if (m_addColliders && list.Count > 0) {
                GameObject gameObject5 = new GameObject($"CR{m_addColliderLayer}");
                gameObject5.layer = m_addColliderLayer;
                MeshCollider meshCollider4 = gameObject5.AddComponent<MeshCollider>();
                Mesh mesh2 = new Mesh();
                mesh2.name = meshName + gameObject.name + gameObject5.name;
                mesh2.indexFormat = IndexFormat.UInt32;
                mesh2.CombineMeshes(list.ToArray());
                meshCollider4.sharedMesh = mesh2;
                gameObject5.transform.position = gameObject.transform.position;
                gameObject5.transform.SetParent(gameObject.transform);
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

        public void ScanForMaterials(OptimizeCall optimizeCall) {
            optimizeCall.visitedMeshes = new List<int>();
            foreach (GameObjectEntry rootObject in optimizeCall.rootObjects) {
                GameObject gameObject = rootObject.GameObject;
                if (!(gameObject == null)) {
                    optimizeCall.root = gameObject;
                    MaterialDictionary uniqueMaterials = PWUtility.GetUniqueMaterials(optimizeCall, m_minObjectSize, m_maxObjectSize);
                    ScanForMaterials(uniqueMaterials);
                }
            }
        }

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

        public void RemoveMaterialFilter(int index) {
            if (index < 0 || index >= m_materialFilter.Count) return;
            m_materialFilter.RemoveAt(index);
        }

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

        public UnityEngine.Rendering.IndexFormat MeshFormat {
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

        public bool IsMaterialActive(int id) {
            foreach (MaterialEntry item in m_materialFilter)
                if (item.Material != null && item.Material.GetInstanceID() == id)
                    return item.Enabled;

            return true;
        }

        public List<MaterialEntry> MaterialFilter => m_materialFilter;

        public List<GameObject> ProcessOptimization(SceneOptimizerInternal optimizer, OptimizeCall optimizeCall) {
            List<GameObject> list = new List<GameObject>();
            Dictionary<int, List<MeshCombination>> uniqueMeshCombinations = PWUtility.GetUniqueMeshCombinations(optimizeCall, m_minObjectSize, m_maxObjectSize);
            if (uniqueMeshCombinations.Count == 0 || optimizeCall.cancelled) return list;
            GameObject gameObject = new GameObject(m_name);
            SpatialHashing<MeshCombination> spatialHashing = GetSpatialHashing(uniqueMeshCombinations);
            Bounds bounds = spatialHashing.GetBounds();
            Vector3 center = bounds.center;
            center.y -= bounds.extents.y;
            gameObject.transform.position = center;
            list.Add(gameObject);
            int num = 0;
            int maxProgress = spatialHashing.chunks.Sum(item => item.Value.Count);
            int progress = 0;
            foreach (KeyValuePair<Vector3Int, List<MeshCombination>> spatialChunk in spatialHashing.chunks) {
                if (optimizeCall.cancelled) break;
                Vector3 worldPoint = spatialHashing.GetWorldPoint(spatialChunk.Key);
                worldPoint.y -= spatialHashing.CellSize.y * 0.5f;
                GameObject gameObject2 = new GameObject($"{SP_PREFIX}{num}");
                gameObject2.transform.position = worldPoint;
                gameObject2.transform.SetParent(gameObject.transform);
                Transform transform = gameObject2.transform;
                List<MeshCombination> list2 = spatialChunk.Value;
                Dictionary<int, LODGroup> dictionary = new Dictionary<int, LODGroup>();
                Dictionary<int, List<MeshCombination>> dictionary2 = new Dictionary<int, List<MeshCombination>>();
                List<MeshCombination> list4 = new List<MeshCombination>();
                foreach (MeshCombination item in list2) {
                    progress++;
                    if (optimizeCall.DisplayCancelableProgress("Sorting Groups", progress, maxProgress)) break;
                    LODGroup lodGroup = item.lodGroup;
                    if (lodGroup != null) {
                        int lodGroupHash = lodGroup.GetLODGroupHash();
                        if (!dictionary2.ContainsKey(lodGroupHash)) dictionary2[lodGroupHash] = new List<MeshCombination>();
                        dictionary2[lodGroupHash].Add(item);
                        if (!dictionary.ContainsKey(lodGroupHash)) dictionary[lodGroupHash] = lodGroup;
                    }
                    else {
                        list4.Add(item);
                    }
                }

                int num2 = dictionary2.Sum(item => item.Value.Count);
                int num3 = 0;
                int num4 = 0;
                foreach (KeyValuePair<int, List<MeshCombination>> item2 in dictionary2) {
                    int key = item2.Key;
                    if (optimizeCall.DisplayCancelableProgress("Processing Meshes", num3, num2)) break;
                    Dictionary<Material, List<MeshCombination>> dictionary4 = GetDistinctMaterialMeshChunk(item2.Value);
                    LODGroup lodGroup2 = dictionary[key];
                    LOD[] lODs = lodGroup2.GetLODs();
                    GameObject gameObject3 = new GameObject($"{LG_PREFIX}{num4}");
                    gameObject3.layer = MeshLayer;
                    gameObject3.isStatic = IsStatic;
                    gameObject3.transform.position = worldPoint;
                    gameObject3.transform.SetParent(transform);
                    Dictionary<int, List<Renderer>> dictionary5 = new Dictionary<int, List<Renderer>>();
                    float num5 = 0.01f;
                    int num6 = 0;
                    int num7 = 0;
                    foreach (KeyValuePair<Material, List<MeshCombination>> materialMeshes in dictionary4) {
                        num3++;
                        if (optimizeCall.DisplayCancelableProgress("Processing Meshes", num3, num2)) break;
                        Material material = materialMeshes.Key;
                        Dictionary<int, List<MeshCombination>> meshCombinationsByLODLevel = PWUtility.GetMeshCombinationsByLODLevel(materialMeshes.Value);
                        foreach (KeyValuePair<int, List<MeshCombination>> LODLevel in meshCombinationsByLODLevel) {
                            List<MeshCombination> hashedMeshCombinations = LODLevel.Value;
                            List<Renderer> list5 = GetCombinedRenderers(num7, optimizeCall, material, hashedMeshCombinations, gameObject3.transform, out float totalLODLevel);
                            num7++;
                            if (list5.Count == 0) continue;
                            num5 += totalLODLevel;
                            num6++;
                            int lODLevelIndex = LODLevel.Key;
                            if (!dictionary5.ContainsKey(lODLevelIndex)) dictionary5[lODLevelIndex] = new List<Renderer>();
                            dictionary5[lODLevelIndex].AddRange(list5);
                        }
                    }

                    List<LOD> list6 = new List<LOD>();
                    for (int i = 0; i < lODs.Length; i++) {
                        if (optimizeCall.DisplayCancelableProgress("Processing Meshes", num3, num2)) break;
                        if (dictionary5.ContainsKey(i)) {
                            Renderer[] renderers = dictionary5[i].ToArray();
                            LOD lod = lODs[i];
                            LOD item3 = new LOD {
                                fadeTransitionWidth = lod.fadeTransitionWidth,
                                renderers = renderers,
                                screenRelativeTransitionHeight = m_addLodGroup ? m_lodCullPercentage * 0.01f : lod.screenRelativeTransitionHeight
                            };
                            list6.Add(item3);
                        }
                    }

                    float num8 = num5 / Mathf.Max(num6, 1);
                    LODGroup lODGroup = gameObject3.AddComponent<LODGroup>();
                    lODGroup.enabled = lodGroup2.enabled;
                    lODGroup.fadeMode = lodGroup2.fadeMode;
                    lODGroup.animateCrossFading = lodGroup2.animateCrossFading;
                    lODGroup.localReferencePoint = lodGroup2.localReferencePoint;
                    lODGroup.SetLODs(list6.ToArray());
                    lODGroup.size = num8 * m_lodSizeMultiplier;
                    gameObject3.transform.SetParent(transform);
                    num4++;
                }

                Dictionary<Material, List<MeshCombination>> dictionary6 = GetDistinctMaterialMeshChunk(list4);
                int num9 = 0;
                foreach (KeyValuePair<Material, List<MeshCombination>> item4 in dictionary6) {
                    if (optimizeCall.DisplayCancelableProgress("Processing Meshes", num3, num2)) break;
                    Material material2 = item4.Key;
                    List<MeshCombination> list7 = item4.Value;
                    if (m_addLodGroup) {
                        GameObject gameObject4 = new GameObject($"{LG_PREFIX}{num9}");
                        gameObject4.layer = MeshLayer;
                        gameObject4.isStatic = IsStatic;
                        gameObject4.transform.position = worldPoint;
                        gameObject4.transform.SetParent(transform);
                        List<Renderer> list8 = GetCombinedRenderers(num9, optimizeCall, material2, list7, gameObject4.transform, out float totalLODLevel2);
                        List<LOD> list9 = new List<LOD>();
                        list9.Add(new LOD(m_lodCullPercentage * 0.01f, list8.ToArray()));
                        LODGroup lODGroup2 = gameObject4.AddComponent<LODGroup>();
                        lODGroup2.enabled = true;
                        lODGroup2.fadeMode = LODFadeMode.None;
                        lODGroup2.animateCrossFading = false;
                        lODGroup2.localReferencePoint = worldPoint;
                        lODGroup2.SetLODs(list9.ToArray());
                        lODGroup2.RecalculateBounds();
                        lODGroup2.size = lODGroup2.size * m_lodSizeMultiplier;
                    }
                    else {
                        GetCombinedRenderers(num9, optimizeCall, material2, list7, transform, out float totalLODLevel3);
                    }

                    num9++;
                }

                num++;
            }

            if (m_disableRenderers) {
                Dictionary<int, List<MeshCombination>> dictionary7 = uniqueMeshCombinations;
                foreach (KeyValuePair<int, List<MeshCombination>> item5 in dictionary7)
                foreach (MeshCombination item6 in item5.Value) {
                    MeshRenderer component = item6.transform.GetComponent<MeshRenderer>();
                    if (component != null) component.enabled = false;
                }
            }

            if (m_addLayerCulling) {
                CullingSystemInternal cullingSystem = optimizer.GetCullingSystem();
                if (cullingSystem != null) {
                    cullingSystem.SetObjectCullingDistance(m_meshLayer, m_objectLayerCullingDistance);
                    cullingSystem.SetShadowCullingDistance(m_meshLayer, m_shadowLayerCullingDistance);
                }
            }

            return list;
        }

        public Color ObjectVisualizationColor {
            set => m_objectVisualizationColor = value;
            get => m_objectVisualizationColor;
        }

        public float LodCullPercentageValue => m_lodCullPercentage;

        public UnityEngine.Color VisualizationColor {
            set => m_visualizationColor = value;
            get => m_visualizationColor;
        }

        public UnityEngine.Color ShadowVisualizationColor {
            set => m_shadowVisualizationColor = value;
            get => m_shadowVisualizationColor;
        }

        private Dictionary<UnityEngine.Material, List<MeshCombination>> GetDistinctMaterialMeshChunk(List<MeshCombination> hashedMeshCombinations) {
            Dictionary<UnityEngine.Material, List<MeshCombination>> dictionary = new Dictionary<UnityEngine.Material, List<MeshCombination>>();
            foreach (MeshCombination item in hashedMeshCombinations) {
                UnityEngine.Material material = item.material;
                if (!(material == null)) {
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
