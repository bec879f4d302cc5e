// Stand-in for the Unity engine: objects, game objects, components and the frame loop that sends
// MonoBehaviour messages (Awake, OnEnable, Start, Update, OnDisable) in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        int m_id = ++s_nextId;
        string m_name = "";
        internal bool m_destroyed;

        public virtual string name { get => m_name; set => m_name = value; }
        public int GetInstanceID() => m_id;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => m_id;

        /// <summary>Deferred to the end of the frame, as in Unity.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
                EngineLoop.s_pendingDestroy.Add(obj);
        }

        /// <summary>
        /// Only marks the object destroyed. Unity sends OnDisable and OnDestroy to the behaviours
        /// it destroys, but neither here nor in GameObject.DestroyNow is any message sent.
        /// </summary>
        internal virtual void DestroyNow() => m_destroyed = true;

        /// <summary>A copy of a game object and its hierarchy; component fields are copied as they are.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            // Only a GameObject can be cloned here. A component or ScriptableObject passed as the
            // original fails this cast with InvalidCastException, whereas Unity copies those too;
            // for a component, Unity copies its whole game object and returns the matching
            // component.
            var copy = ((GameObject)(Object)original).Clone(null);
            copy.name = original.name + "(Clone)";
            EngineLoop.Refresh(copy);
            return (T)(Object)copy;
        }

        internal Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_id = ++s_nextId;
            return copy;
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object =>
            EngineLoop.LiveObjects().Where(go => includeInactive || go.activeInHierarchy)
                .SelectMany(go => go.m_components).OfType<T>().ToArray();

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object =>
            FindObjectsOfType<T>(includeInactive).FirstOrDefault();
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs here. Unity sends Awake and OnEnable to a new
        /// ScriptableObject, but no message is sent here.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal SceneState m_scene = SceneManager.s_active;
        bool m_active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            EngineLoop.s_objects.Add(this);
        }

        public Transform transform { get; private set; }
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string tag) => this.tag == tag;

        public Scene scene => new Scene(transform.parent != null ? transform.parent.gameObject.scene.m_state : m_scene);

        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            m_active = value;
            EngineLoop.Refresh(this);
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            Attach(component);
            EngineLoop.Refresh(this);
            return component;
        }

        void Attach(Component component)
        {
            component.gameObject = this;
            m_components.Add(component);
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>Depth first, this object first; inactive objects are left out unless asked for.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Hierarchy()
            .Where(go => includeInactive || go.activeInHierarchy).SelectMany(go => go.m_components).OfType<T>().ToArray();

        internal IEnumerable<GameObject> Hierarchy() =>
            new[] { this }.Concat(transform.m_children.SelectMany(child => child.gameObject.Hierarchy()));

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var gameObject = new GameObject(type.ToString());
            gameObject.AddComponent<MeshFilter>().sharedMesh = Primitives.GetMesh(type);
            gameObject.AddComponent<MeshRenderer>().sharedMaterial = Primitives.DefaultMaterial;
            switch (type)
            {
                case PrimitiveType.Cube: gameObject.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: gameObject.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: gameObject.AddComponent<CapsuleCollider>(); break;
            }
            return gameObject;
        }

        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name) { layer = layer, isStatic = isStatic, tag = tag, m_active = m_active };
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (var component in m_components.Where(c => !(c is Transform)))
            {
                // MemberwiseClone leaves the original and the copy sharing the same lists, arrays
                // and other reference fields. Unity's serialized copy gives the clone its own
                // instances of such serialized fields.
                var clone = (Component)component.CloneObject();
                clone.ClearState();
                copy.Attach(clone);
            }
            foreach (var child in transform.m_children.ToList())
                child.gameObject.Clone(copy.transform);
            return copy;
        }

        internal override void DestroyNow()
        {
            foreach (var child in transform.m_children.ToList())
                child.gameObject.DestroyNow();
            transform.SetParent(null, false);
            foreach (var component in m_components.ToList())
                component.DestroyNow();
            EngineLoop.s_objects.Remove(this);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        internal virtual void ClearState() { }

        internal override void DestroyNow()
        {
            gameObject.m_components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                m_enabled = value;
                EngineLoop.Refresh(gameObject);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_onEnabled, m_started;

        internal bool IsLive => enabled && gameObject.activeInHierarchy;

        internal override void ClearState() => m_awoken = m_onEnabled = m_started = false;

        /// <summary>Runs the coroutine to its first yield now, then one step each frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The value each yield returns is ignored, so every yield waits exactly one frame. A
            // WaitForSeconds or a nested coroutine does not wait as it would in Unity, which
            // honours both.
            if (routine.MoveNext())
                EngineLoop.s_coroutines.Add((this, routine));
            return new Coroutine();
        }

        internal void SendMessage(string message)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null)
                    continue;
                try
                {
                    method.Invoke(this, null);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                return;
            }
        }
    }

    public sealed class Coroutine { }

    /// <summary>The stand-in's frame loop: a host (or a test) calls RunFrame to run one frame.</summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<Object> s_pendingDestroy = new List<Object>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> s_coroutines = new List<(MonoBehaviour, IEnumerator)>();
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static double s_lastFrame;

        internal static IEnumerable<GameObject> LiveObjects() => s_objects.Where(go => go.m_scene.loaded).ToList();

        /// <summary>Sends Awake, OnEnable and OnDisable to the behaviours under an object whose state changed.</summary>
        internal static void Refresh(GameObject gameObject)
        {
            if (gameObject == null)
                return;
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (!behaviour.m_awoken && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.m_awoken = true;
                    behaviour.SendMessage("Awake");
                }
                if (behaviour.m_awoken && behaviour.IsLive != behaviour.m_onEnabled)
                {
                    behaviour.m_onEnabled = behaviour.IsLive;
                    behaviour.SendMessage(behaviour.IsLive ? "OnEnable" : "OnDisable");
                }
            }
        }

        public static void RunFrame()
        {
            double now = s_clock.Elapsed.TotalSeconds;
            // Unity scales deltaTime by Time.timeScale and caps it at Time.maximumDeltaTime. Here
            // both values are the same raw interval, and the first frame measures from when the
            // clock started.
            Time.unscaledDeltaTime = Time.deltaTime = Time.captureDeltaTime > 0 ? Time.captureDeltaTime : (float)(now - s_lastFrame);
            s_lastFrame = now;

            var behaviours = Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled).ToList();
            foreach (var behaviour in behaviours.Where(b => !b.m_started))
            {
                behaviour.m_started = true;
                behaviour.SendMessage("Start");
            }
            foreach (var behaviour in behaviours.Where(b => b.IsLive))
                behaviour.SendMessage("Update");
            foreach (var coroutine in s_coroutines.ToList())
            {
                if (coroutine.owner == null || !coroutine.owner.gameObject.activeInHierarchy || !coroutine.routine.MoveNext())
                    s_coroutines.Remove(coroutine);
            }

            foreach (var obj in s_pendingDestroy.ToList())
                if (obj != null)
                    obj.DestroyNow();
            s_pendingDestroy.Clear();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>When above zero, every frame lasts this long instead of the real time between frames.</summary>
        public static float captureDeltaTime { get; set; }
    }
}
