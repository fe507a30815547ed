// Stand-in for the engine's object model (UnityEngine): objects, game objects, components,
// behaviours with their Awake/Start/Update and coroutines, transforms, time, and the frame loop
// that the host runs. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        // Every live object, in creation order, so that finds walk them in a stable order. A
        // destroyed object leaves this list, and a destroyed component its object's list.
        internal static readonly List<Object> live = new List<Object>();
        static readonly List<Object> doomed = new List<Object>();
        internal bool destroyed;
        internal bool keep;
        string ownName;

        public Object() { live.Add(this); }

        public virtual string name { get => ownName; set => ownName = value; }

        // A destroyed object compares equal to null and converts to false, as the engine does.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        /// <summary>Gone at the end of the frame, with its children and components.</summary>
        public static void Destroy(Object o) { if (o != null) doomed.Add(o); }

        public static void DontDestroyOnLoad(Object o)
        {
            if (o is Component c) c.transform.root.gameObject.keep = true;
            else if (o is GameObject g) g.transform.root.gameObject.keep = true;
        }

        /// <summary>Live components on active objects.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
            => live.OfType<T>().Where(o => !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();

        internal static void FlushDestroyed()
        {
            var now = doomed.ToArray();
            doomed.Clear();
            foreach (var o in now) o.Kill();
        }

        internal virtual void Kill()
        {
            destroyed = true;
            live.Remove(this);
        }

        /// <summary>Loading a scene: every root object not kept by DontDestroyOnLoad is gone.</summary>
        internal static void UnloadScene()
        {
            foreach (var g in live.OfType<GameObject>().Where(g => g.transform.parent == null && !g.keep).ToArray()) g.Kill();
        }
    }

    public static class Resources
    {
        /// <summary>Every live object of the type, inactive ones and assets included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool activeSelf = true;
        public int layer;
        public Transform transform { get; }

        public GameObject(string name = "GameObject", params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (var t in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(t);
        }

        public GameObject gameObject => this;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only flips the flag: unlike Unity, no OnEnable or OnDisable runs.
        /// </summary>
        public void SetActive(bool on) => activeSelf = on;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t);
            Attach(c);
            // Awake runs at once even on an inactive object; Unity waits until the object is first
            // active.
            if (c is MonoBehaviour b) b.Call("Awake");
            return c;
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach (var child in t.children.ToArray()) Collect(child, includeInactive, found);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T c) return c;
            return default;
        }

        internal override void Kill()
        {
            foreach (var child in transform.children.ToArray()) child.gameObject.Kill();
            foreach (var c in components.ToArray()) c.Kill();
            transform.parent?.children.Remove(transform);
            base.Kill();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal override void Kill()
        {
            gameObject.components.Remove(this);
            base.Kill();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal float wakeAt;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        readonly List<Coroutine> routines = new List<Coroutine>();
        bool started;

        /// <summary>Runs the routine up to its first yield now, and on from there each frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { routine = routine };
            if (Step(c)) routines.Add(c);
            return c;
        }

        static bool Step(Coroutine c)
        {
            if (!c.routine.MoveNext()) return false;
            // Only WaitForSeconds delays; any other yielded value, a nested coroutine or
            // IEnumerator included, resumes the next frame, where Unity would wait for it to
            // finish.
            c.wakeAt = c.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
            return true;
        }

        internal void Call(string message)
        {
            var key = (GetType(), message);
            if (!messages.TryGetValue(key, out var m))
            {
                for (var t = GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            try { m?.Invoke(this, null); }
            catch (TargetInvocationException e) { Console.WriteLine($"[Error  : Engine] {GetType().Name}.{message}: {e.InnerException}"); }
        }

        internal void RunFrame()
        {
            if (destroyed || !enabled || !gameObject.activeInHierarchy) return;
            if (!started) { started = true; Call("Start"); }
            Call("Update");
        }

        internal void RunCoroutines()
        {
            // An inactive object's coroutines are only paused and resume when it is active again;
            // Unity stops them when the object is deactivated.
            if (destroyed || !gameObject.activeInHierarchy) return;
            foreach (var c in routines.ToArray())
                if (Time.time >= c.wakeAt && !Step(c)) routines.Remove(c);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }

        public Vector3 position
        {
            // World position is the parent's position plus the local offset: parent scale and
            // rotation are ignored, unlike Unity.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public Transform root => parent == null ? this : parent.root;

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            var at = position;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            if (worldPositionStays) position = at;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, sizeDelta, anchoredPosition, offsetMin, offsetMax;
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = unscaledDeltaTime = dt;
            time += dt;
            unscaledTime += dt;
        }
    }

    /// <summary>The host's side of the engine: one call runs one frame.</summary>
    public static class Engine
    {
        /// <summary>
        /// Advances time by dt, calls Start and Update on every active behaviour, steps the
        /// coroutines, then removes what was destroyed.
        /// </summary>
        public static void Frame(float dt)
        {
            Time.Advance(dt);
            var behaviours = Object.live.OfType<MonoBehaviour>().ToArray();
            foreach (var b in behaviours) b.RunFrame();
            foreach (var b in behaviours) b.RunCoroutines();
            Object.FlushDestroyed();
        }

        /// <summary>Runs frames of 1/60 s for the given game time.</summary>
        public static void Run(float seconds)
        {
            for (int i = 0, n = Mathf.RoundToInt(seconds * 60f); i < n; i++) Frame(1f / 60f);
        }
    }
}
