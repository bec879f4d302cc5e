// Stand-in for the Unity engine: meshes, renderers, materials, primitives and LOD groups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public struct BoneWeight { }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0], m_normals = new Vector3[0];
        readonly Vector2[][] m_uvs = { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
        Vector4[] m_tangents = new Vector4[0];
        Color32[] m_colors32 = new Color32[0];
        BoneWeight[] m_boneWeights = new BoneWeight[0];
        List<int[]> m_subMeshes = new List<int[]>();

        /// <summary>
        /// This stub never checks the vertex count against the format. Unity refuses more than
        /// 65535 vertices on a UInt16 mesh, while this stub takes any number.
        /// </summary>
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set => m_vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals => (Vector3[])m_normals.Clone();
        public Vector2[] uv => (Vector2[])m_uvs[0].Clone();
        public Vector2[] uv2 => (Vector2[])m_uvs[1].Clone();
        public Vector2[] uv3 => (Vector2[])m_uvs[2].Clone();
        public Vector2[] uv4 => (Vector2[])m_uvs[3].Clone();
        public Vector4[] tangents => (Vector4[])m_tangents.Clone();
        public Color32[] colors32 => (Color32[])m_colors32.Clone();
        public BoneWeight[] boneWeights { get => (BoneWeight[])m_boneWeights.Clone(); set => m_boneWeights = (BoneWeight[])value.Clone(); }

        public int vertexCount => m_vertices.Length;
        public int subMeshCount => m_subMeshes.Count;

        /// <summary>Every submesh's triangles; setting them leaves one submesh.</summary>
        public int[] triangles
        {
            get => m_subMeshes.SelectMany(t => t).ToArray();
            set => m_subMeshes = new List<int[]> { (int[])value.Clone() };
        }

        public int[] GetTriangles(int submesh) => (int[])m_subMeshes[submesh].Clone();
        public void SetTriangles(int[] triangles, int submesh)
        {
            // The list grows to fit any submesh index. Unity instead reports an out-of-bounds
            // submesh index and sets nothing.
            while (m_subMeshes.Count <= submesh)
                m_subMeshes.Add(new int[0]);
            m_subMeshes[submesh] = (int[])triangles.Clone();
        }

        public void SetVertices(List<Vector3> inVertices) => m_vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => m_normals = inNormals.ToArray();
        public void SetTangents(List<Vector4> inTangents) => m_tangents = inTangents.ToArray();
        public void SetColors(List<Color32> inColors) => m_colors32 = inColors.ToArray();
        /// <summary>
        /// Only four uv channels exist here, so channels 4 to 7, which Unity accepts, throw.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) => m_uvs[channel] = uvs.ToArray();

        /// <summary>Always the box of the vertices, so RecalculateBounds has nothing left to do.</summary>
        public Bounds bounds
        {
            get
            {
                if (m_vertices.Length == 0)
                    return new Bounds();
                var result = new Bounds(m_vertices[0], Vector3.zero);
                foreach (var vertex in m_vertices)
                    result.Encapsulate(vertex);
                return result;
            }
        }

        public void RecalculateBounds() { }
        /// <summary>
        /// This is empty in the stub. Unity computes tangents here, while this leaves them as they
        /// were.
        /// </summary>
        public void RecalculateTangents() { }
        /// <summary>
        /// This is also empty in the stub. Unity reorders the mesh's vertices and indices, while
        /// here nothing changes.
        /// </summary>
        public void Optimize() { }

        /// <summary>Each vertex gets the normalized sum of its triangles' area-weighted normals.</summary>
        public void RecalculateNormals()
        {
            var result = new Vector3[m_vertices.Length];
            int[] all = triangles;
            for (int i = 0; i + 2 < all.Length; i += 3)
            {
                Vector3 a = m_vertices[all[i]];
                Vector3 normal = Vector3.Cross(m_vertices[all[i + 1]] - a, m_vertices[all[i + 2]] - a);
                for (int k = 0; k < 3; k++)
                    result[all[i + k]] += normal;
            }
            m_normals = result.Select(n => n.normalized).ToArray();
        }

        /// <summary>
        /// Vertices, normals and uvs of each instance, carried by its matrix; a null mesh is skipped.
        /// Merged, all triangles form one submesh, else each instance gives one.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true)
        {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvs = new List<Vector2>();
            var subMeshes = new List<int[]>();
            // Unity takes each instance's one submesh by index and combines every vertex channel.
            // This stub takes all of a mesh's triangles and only positions, normals and the first
            // uv channel, while tangents, colours and the other uvs keep whatever this mesh held.
            foreach (var instance in combine.Where(c => c.mesh != null))
            {
                Mesh mesh = instance.mesh;
                int offset = vertices.Count;
                vertices.AddRange(mesh.m_vertices.Select(v => instance.transform.MultiplyPoint3x4(v)));
                normals.AddRange(mesh.m_normals.Length == mesh.vertexCount
                    ? mesh.m_normals.Select(n => instance.transform.MultiplyVector(n).normalized)
                    : new Vector3[mesh.vertexCount]);
                uvs.AddRange(mesh.m_uvs[0].Length == mesh.vertexCount ? mesh.m_uvs[0] : new Vector2[mesh.vertexCount]);
                subMeshes.Add(mesh.triangles.Select(index => index + offset).ToArray());
            }
            m_vertices = vertices.ToArray();
            m_normals = normals.ToArray();
            m_uvs[0] = uvs.ToArray();
            m_subMeshes = mergeSubMeshes ? new List<int[]> { subMeshes.SelectMany(t => t).ToArray() } : subMeshes;
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, while Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        /// <summary>
        /// The shader is ignored here, while a Unity material keeps it.
        /// </summary>
        public Material(Shader shader) { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set => m_materials = new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set => m_materials = (Material[])value.Clone();
        }

        /// <summary>The world box of the object's mesh.</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh == null ? new Bounds(transform.position, Vector3.zero) : Bounds.Transform(mesh.bounds, transform.localToWorldMatrix);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public enum PrimitiveType { Sphere, Capsule, Cube }

    /// <summary>The built-in primitive meshes, made once and shared as Unity's are.</summary>
    static class Primitives
    {
        static readonly Dictionary<PrimitiveType, Mesh> s_meshes = new Dictionary<PrimitiveType, Mesh>();
        static Material s_defaultMaterial;

        internal static Material DefaultMaterial => s_defaultMaterial ??= new Material(Shader.Find("Standard")) { name = "Default-Material" };

        internal static Mesh GetMesh(PrimitiveType type)
        {
            if (!s_meshes.TryGetValue(type, out var mesh))
            {
                mesh = type == PrimitiveType.Cube ? Cube() : Round(type == PrimitiveType.Capsule ? 0.5f : 0f);
                mesh.name = type.ToString();
                s_meshes[type] = mesh;
            }
            return mesh;
        }

        /// <summary>A unit cube, four vertices a face.</summary>
        static Mesh Cube()
        {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            for (int axis = 0; axis < 3; axis++)
            for (int sign = -1; sign <= 1; sign += 2)
            {
                var normal = Vector3.zero;
                normal[axis] = sign;
                Vector3 u = Vector3.zero, v = Vector3.zero;
                u[(axis + (sign > 0 ? 1 : 2)) % 3] = 1;
                v[(axis + (sign > 0 ? 2 : 1)) % 3] = 1;
                int start = vertices.Count;
                vertices.Add((normal - u - v) * 0.5f);
                vertices.Add((normal + u - v) * 0.5f);
                vertices.Add((normal + u + v) * 0.5f);
                vertices.Add((normal - u + v) * 0.5f);
                normals.AddRange(Enumerable.Repeat(normal, 4));
                uvs.AddRange(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) });
                triangles.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
            }
            return Build(vertices, normals, uvs, triangles);
        }

        /// <summary>
        /// A sphere of diameter 1; with a half height, its halves move apart by that much each,
        /// which makes a capsule of height 2.
        /// </summary>
        static Mesh Round(float halfHeight)
        {
            // With these counts the sphere has 17 rings of 25 vertices, 425 in all, and 768
            // triangles. Unity's built-in sphere has 515 vertices, so vertex counts printed for
            // merged spheres differ from Unity's.
            const int rings = 16, segments = 24;
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            int ringCount = 0;
            for (int ring = 0; ring <= rings; ring++)
            for (int half = 0; half < (ring == rings / 2 && halfHeight > 0 ? 2 : 1); half++)
            {
                double theta = Math.PI * ring / rings;
                float offset = ring < rings / 2 || (ring == rings / 2 && half == 0) ? halfHeight : -halfHeight;
                for (int segment = 0; segment <= segments; segment++)
                {
                    double phi = 2 * Math.PI * segment / segments;
                    var normal = new Vector3((float)(Math.Sin(theta) * Math.Cos(phi)), (float)Math.Cos(theta), (float)(Math.Sin(theta) * Math.Sin(phi)));
                    vertices.Add(normal * 0.5f + Vector3.up * offset);
                    normals.Add(normal);
                    uvs.Add(new Vector2((float)segment / segments, 1f - (float)ring / rings));
                }
                if (ringCount++ == 0)
                    continue;
                int top = (ringCount - 2) * (segments + 1), bottom = top + segments + 1;
                for (int segment = 0; segment < segments; segment++)
                    triangles.AddRange(new[] { top + segment, top + segment + 1, bottom + segment, top + segment + 1, bottom + segment + 1, bottom + segment });
            }
            return Build(vertices, normals, uvs, triangles);
        }

        static Mesh Build(List<Vector3> vertices, List<Vector3> normals, List<Vector2> uvs, List<int> triangles)
        {
            var mesh = new Mesh();
            mesh.SetVertices(vertices);
            mesh.SetNormals(normals);
            mesh.SetUVs(0, uvs);
            mesh.triangles = triangles.ToArray();
            return mesh;
        }
    }

    public enum LODFadeMode { None }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
            fadeTransitionWidth = 0f;
        }
    }

    public class LODGroup : Component
    {
        LOD[] m_lods = new LOD[0];

        public bool enabled { get; set; } = true;
        public LODFadeMode fadeMode { get; set; }
        public bool animateCrossFading { get; set; }
        public Vector3 localReferencePoint { get; set; }
        public float size { get; set; } = 1f;
        public int lodCount => m_lods.Length;

        public LOD[] GetLODs() => (LOD[])m_lods.Clone();
        public void SetLODs(LOD[] lods) => m_lods = (LOD[])lods.Clone();

        /// <summary>Centres the group on its renderers and sizes it to their largest extent.</summary>
        public void RecalculateBounds()
        {
            var renderers = m_lods.Where(l => l.renderers != null).SelectMany(l => l.renderers).Where(r => r != null).ToList();
            if (renderers.Count == 0)
                return;
            Bounds bounds = renderers[0].bounds;
            foreach (var renderer in renderers)
                bounds.Encapsulate(renderer.bounds);
            localReferencePoint = transform.worldToLocalMatrix.MultiplyPoint3x4(bounds.center);
            size = Math.Max(bounds.size.x, Math.Max(bounds.size.y, bounds.size.z));
        }
    }
}
