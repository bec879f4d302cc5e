// Stand-in for the Unity engine: colliders, a ray cast against their world boxes, terrains,
// cameras and lights.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>The collider's box in world space.</summary>
        public abstract Bounds bounds { get; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => Bounds.Transform(new Bounds(center, size), transform.localToWorldMatrix);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        public override Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                float r = radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
                return new Bounds(transform.localToWorldMatrix.MultiplyPoint3x4(center), Vector3.one * (2f * r));
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>The axis of the capsule: 0 for x, 1 for y, 2 for z.</summary>
        public int direction { get; set; } = 1;

        public override Bounds bounds
        {
            get
            {
                Vector3 size = Vector3.one * (2f * radius);
                size[direction] = Math.Max(height, 2f * radius);
                return Bounds.Transform(new Bounds(center, size), transform.localToWorldMatrix);
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds => sharedMesh == null
            ? new Bounds(transform.position, Vector3.zero)
            : Bounds.Transform(sharedMesh.bounds, transform.localToWorldMatrix);
    }

    public class TerrainData : Object
    {
        /// <summary>Width, height range and length of the terrain.</summary>
        public Vector3 size { get; set; }
    }

    /// <summary>The stand-in's terrain is flat, at the height of its transform.</summary>
    public class TerrainCollider : Collider
    {
        public TerrainData terrainData { get; set; }

        public override Bounds bounds
        {
            get
            {
                var size = new Vector3(terrainData.size.x, 0, terrainData.size.z);
                return new Bounds(transform.position + size * 0.5f, size);
            }
        }
    }

    public class Terrain : Behaviour { }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        /// <summary>
        /// Every enabled collider on an active object whose world box the ray enters within
        /// maxDistance; as in Unity, a collider that holds the origin is not hit.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
        {
            direction = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var collider in Object.FindObjectsOfType<Collider>().Where(c => c.enabled))
            {
                // Each collider is tested as its world-space axis-aligned box, so a sphere,
                // capsule, rotated box or mesh can be hit where Unity, which tests the true shape,
                // would miss. Layers are not checked either, so objects on the Ignore Raycast
                // layer, which Unity's default mask leaves out, are hit too.
                Bounds box = collider.bounds;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                int enterAxis = -1;
                for (int axis = 0; axis < 3; axis++)
                {
                    if (direction[axis] == 0)
                    {
                        if (origin[axis] < box.min[axis] || origin[axis] > box.max[axis])
                            exit = float.NegativeInfinity;
                        continue;
                    }
                    float t1 = (box.min[axis] - origin[axis]) / direction[axis];
                    float t2 = (box.max[axis] - origin[axis]) / direction[axis];
                    if (Math.Min(t1, t2) > enter)
                    {
                        enter = Math.Min(t1, t2);
                        enterAxis = axis;
                    }
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (enterAxis < 0 || enter < 0 || enter > exit || enter > maxDistance)
                    continue;
                var normal = Vector3.zero;
                normal[enterAxis] = -Math.Sign(direction[enterAxis]);
                hits.Add(new RaycastHit { point = origin + direction * enter, normal = normal, distance = enter, collider = collider });
            }
            return hits.ToArray();
        }
    }

    public class Camera : Behaviour
    {
        float[] m_layerCullDistances = new float[32];

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public float[] layerCullDistances
        {
            get => (float[])m_layerCullDistances.Clone();
            set => m_layerCullDistances = (float[])value.Clone();
        }
    }

    public enum LightType { Directional, Point }

    public class Light : Behaviour
    {
        float[] m_layerShadowCullDistances = new float[32];

        public LightType type { get; set; } = LightType.Point;

        public float[] layerShadowCullDistances
        {
            get => (float[])m_layerShadowCullDistances.Clone();
            set => m_layerShadowCullDistances = (float[])value.Clone();
        }
    }
}
