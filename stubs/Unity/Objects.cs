// Stand-in for UnityEngine's object model: Object with Unity's null rules, GameObject, Component, Behaviour,
// MonoBehaviour with coroutines, ScriptableObject, and the frame loop (Frames) that a real engine would run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        internal bool destroyed;
        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public Object() { Live.Add(this); }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public int GetInstanceID() => base.GetHashCode();
        public override string ToString() => name ?? GetType().Name;

        /// <summary>
        /// Destroy acts at once in this stub, the same as DestroyImmediate, whereas Unity only
        /// marks the object and removes it after the current frame's update loop, so code later in
        /// the same frame sees a difference.
        /// </summary>
        public static void Destroy(Object target) => DestroyImmediate(target);
        public static void DestroyImmediate(Object target)
        {
            if (ReferenceEquals(target, null) || target.destroyed) return;
            if (target is GameObject gameObject) gameObject.Destroyed();
            else if (target is Transform) return;
            else if (target is Component component) component.gameObject.Remove(component);
            target.destroyed = true;
            Live.Remove(target);
        }
        /// <summary>
        /// Does nothing in this stub, whereas Unity moves the root object into a scene that
        /// survives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        /// <summary>
        /// GameObjects are left out here, whereas Unity's FindObjectsOfType&lt;GameObject&gt;()
        /// returns the active ones.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Live.OfType<T>().Where(found => !found.destroyed && (found is not Component component || component.gameObject.activeInHierarchy)
                && found is not GameObject).ToArray();
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs here, whereas Unity's CreateInstance also sends Awake and
        /// OnEnable to the new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().Where(found => !found.destroyed).ToArray();
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private bool active = true;
        public int layer { get; set; }
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            bool rect = types.Any(type => typeof(RectTransform).IsAssignableFrom(type) || typeof(UI.Graphic).IsAssignableFrom(type));
            transform = rect ? new RectTransform() : new Transform();
            transform.Attach(this);
            components.Add(transform);
            foreach (Type type in types)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            var before = Behaviours().Where(behaviour => behaviour.isActiveAndEnabled).ToList();
            active = value;
            var after = Behaviours().Where(behaviour => behaviour.isActiveAndEnabled).ToList();
            foreach (Behaviour behaviour in before.Except(after)) Messages.Send(behaviour, "OnDisable");
            foreach (Behaviour behaviour in after.Except(before)) behaviour.Enabled();
        }

        private IEnumerable<Behaviour> Behaviours() =>
            GetComponentsInChildren<Behaviour>(true);

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform)) return transform;
            Component component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            components.Add(component);
            if (component is Behaviour behaviour && activeInHierarchy) behaviour.Enabled();
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(component => type.IsInstanceOfType(component) && !component.destroyed);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => components.Where(component => component is T && !component.destroyed).Cast<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, found, includeInactive);
            return found.ToArray();
        }
        private static void Collect<T>(Transform at, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !at.gameObject.activeInHierarchy) return;
            found.AddRange(at.gameObject.GetComponents<T>());
            foreach (Transform child in at.Children.ToList()) Collect(child, found, includeInactive);
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform at = transform; at != null; at = at.parent)
            {
                if (!includeInactive && !at.gameObject.activeInHierarchy) continue;
                T found = at.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public static GameObject Find(string name) =>
            Live.OfType<GameObject>().FirstOrDefault(gameObject => gameObject.name == name && gameObject.activeInHierarchy);

        internal void Remove(Component component)
        {
            if (component is Behaviour behaviour && behaviour.isActiveAndEnabled) Messages.Send(behaviour, "OnDisable");
            // OnDestroy is sent here even to a component whose object was never active, whereas
            // Unity sends it only on objects that have been active before.
            Messages.Send(component, "OnDestroy");
            components.Remove(component);
            component.destroyed = true;
            Live.Remove(component);
        }

        internal void Destroyed()
        {
            foreach (Transform child in transform.Children.ToList()) DestroyImmediate(child.gameObject);
            foreach (Component component in components.ToList()) if (component != transform) Remove(component);
            transform.SetParent(null);
            transform.destroyed = true;
            Live.Remove(transform);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; private set; }
        public Transform transform => gameObject.transform;
        internal virtual void Attach(GameObject owner) { gameObject = owner; name = owner.name; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool enabledSelf = true;
        internal bool awoken, started;
        public bool enabled
        {
            get => enabledSelf;
            set
            {
                if (enabledSelf == value) return;
                bool was = isActiveAndEnabled;
                enabledSelf = value;
                if (was && !isActiveAndEnabled) Messages.Send(this, "OnDisable");
                else if (!was && isActiveAndEnabled) Enabled();
            }
        }
        public bool isActiveAndEnabled => enabledSelf && !destroyed && gameObject != null && gameObject.activeInHierarchy;

        internal void Enabled()
        {
            if (!awoken) { awoken = true; Messages.Send(this, "Awake"); }
            if (isActiveAndEnabled) Messages.Send(this, "OnEnable");
        }
    }

    public class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> Steps = new Stack<IEnumerator>();
        internal object Waiting;
        internal bool Done;
        internal MonoBehaviour Owner;
    }

    public class YieldInstruction { }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// On an inactive object this stub logs nothing and returns a coroutine that is already
        /// finished, whereas Unity logs an error and starts nothing.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { Owner = this };
            coroutine.Steps.Push(routine);
            Frames.Coroutines.Add(coroutine);
            Frames.Advance(coroutine);
            return coroutine;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.Done = true; Frames.Coroutines.Remove(routine); } }
    }

    /// <summary>Calls Unity's messages (Awake, Update, ...) by name, as the engine does.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Found = new Dictionary<(Type, string), MethodInfo>();
        private static MethodInfo Method(Type type, string message)
        {
            if (Found.TryGetValue((type, message), out MethodInfo method)) return method;
            for (Type at = type; at != null && method == null; at = at.BaseType)
                method = at.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return Found[(type, message)] = method;
        }
        internal static void Send(Object target, string message)
        {
            MethodInfo method = Method(target.GetType(), message);
            if (method == null) return;
            try { method.Invoke(target, null); }
            catch (TargetInvocationException error) { Debug.LogException(error.InnerException); }
        }
    }

    /// <summary>
    /// The stand-in engine's frame loop, which the host runs: each frame moves Time one fixed step, calls Start, Update
    /// and LateUpdate on the active behaviours, and runs the coroutines.
    /// </summary>
    public static class Frames
    {
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        public const float Step = 1f / 60f;

        public static void Run(int count = 1)
        {
            for (int frame = 0; frame < count; frame++) One();
        }

        public static void RunSeconds(float seconds) => Run(Mathf.Max(1, Mathf.CeilToInt(seconds / Step)));

        private static void One()
        {
            Time.Advance(Step);
            InputSystem.InputSystem.BeginFrame();
            var behaviours = Object.Live.OfType<MonoBehaviour>().Where(behaviour => behaviour.isActiveAndEnabled).ToList();
            foreach (MonoBehaviour behaviour in behaviours)
                if (!behaviour.started && behaviour.isActiveAndEnabled) { behaviour.started = true; Messages.Send(behaviour, "Start"); }
            // Only Start, Update and LateUpdate are sent each frame, so FixedUpdate, which Unity
            // also calls, never runs in this stub.
            foreach (MonoBehaviour behaviour in behaviours) if (behaviour.isActiveAndEnabled) Messages.Send(behaviour, "Update");
            foreach (Coroutine coroutine in Coroutines.ToList()) Advance(coroutine);
            foreach (MonoBehaviour behaviour in behaviours) if (behaviour.isActiveAndEnabled) Messages.Send(behaviour, "LateUpdate");
            InputSystem.InputSystem.EndFrame();
        }

        internal static void Advance(Coroutine coroutine)
        {
            while (!coroutine.Done)
            {
                if (coroutine.Owner == null || !coroutine.Owner.gameObject.activeInHierarchy) { Finish(coroutine); return; }
                switch (coroutine.Waiting)
                {
                    case CustomYieldInstruction custom when custom.keepWaiting: return;
                    case Coroutine inner when !inner.Done: return;
                }
                coroutine.Waiting = null;
                IEnumerator top = coroutine.Steps.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception error) { Debug.LogException(error); Finish(coroutine); return; }
                if (!more)
                {
                    coroutine.Steps.Pop();
                    if (coroutine.Steps.Count == 0) { Finish(coroutine); return; }
                    continue;
                }
                object yielded = top.Current;
                switch (yielded)
                {
                    case CustomYieldInstruction custom: coroutine.Waiting = custom; if (custom.keepWaiting) return; break;
                    case Coroutine inner: coroutine.Waiting = inner; if (!inner.Done) return; break;
                    case IEnumerator nested: coroutine.Steps.Push(nested); break;
                    default: return; // null: the next frame
                }
            }
        }

        private static void Finish(Coroutine coroutine)
        {
            coroutine.Done = true;
            Coroutines.Remove(coroutine);
        }

        /// <summary>Clears the whole scene and the clock, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in Object.Live.OfType<GameObject>().ToList()) Object.DestroyImmediate(gameObject);
            foreach (Object each in Object.Live.ToList()) each.destroyed = true;
            Object.Live.Clear();
            Coroutines.Clear();
            Time.Reset();
            InputSystem.InputSystem.Reset();
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// realtimeSinceStartup moves by the fixed step each frame instead of by the wall clock as
        /// in Unity, so WaitForSecondsRealtime here counts frames.
        /// </summary>
        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            unscaledTime += step;
            time += deltaTime;
            realtimeSinceStartup += step;
        }
        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = 0;
            unscaledTime = realtimeSinceStartup = 1000f;   // a session that has been running a while
        }
        static Time() { Reset(); }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable and fixed here, whereas Unity's Screen.width and Screen.height are read-only
        /// and follow the real window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Application
    {
        /// <summary>
        /// Settable here, whereas Unity's Application.isFocused is read-only and follows the player
        /// window.
        /// </summary>
        public static bool isFocused { get; set; } = true;
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with a fixed value, so each run gives the same sequence, whereas Unity seeds its
        /// generator differently each run.
        /// </summary>
        internal static System.Random Source = new System.Random(1);
        public static int Range(int min, int max) => max <= min ? min : Source.Next(min, max);
        /// <summary>
        /// max is never returned here, whereas Unity's float Range includes max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)Source.NextDouble() * (max - min);
    }

    public static class Debug
    {
        public static void LogException(Exception error) => Console.WriteLine("Exception: " + error);
    }
}
