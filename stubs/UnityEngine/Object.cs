// Stand-in for Unity's object model (Object, GameObject, Component, Behaviour, MonoBehaviour, coroutines):
// Unity's null semantics for destroyed objects, the Awake/OnEnable/OnDisable/OnDestroy messages, Destroy at the
// end of the frame and Instantiate as a deep copy. Engine.Frame runs one frame for the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;
        private string _name = string.Empty;

        public virtual string name { get => _name; set => _name = value ?? string.Empty; }

        private static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;
        // A destroyed object equals null; ReferenceEquals still sees it.
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object o) => o is Object other ? this == other : o is null && !Alive(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        /// <summary>Takes effect at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            if (Alive(obj) && !Engine.s_destroyQueue.Contains(obj)) Engine.s_destroyQueue.Add(obj);
        }

        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        /// <summary>A deep copy of the hierarchy with its components; references inside the copied hierarchy point
        /// at the copies. Only worldPositionStays false is supported: local values are kept.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, map);
            foreach (Object clone in map.Values)
                if (clone is Component component) Remap(component, map);
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            Engine.Refresh(copy);
            return copy;
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(bare: true) { name = source.name };
            copy.m_activeSelf = source.m_activeSelf;
            map[source] = copy;
            foreach (Component c in source.m_components)
            {
                // MemberwiseClone copies every field, private and non-serialized ones too, and the
                // copy shares any list, array or other non-Object reference with the original.
                // Unity's Instantiate copies only serialized fields, gives the copy new
                // collections, and leaves the other fields at their initial values.
                var clone = (Component)c.MemberwiseClone();
                clone.m_gameObject = copy;
                clone.ResetCopy();
                copy.m_components.Add(clone);
                map[c] = clone;
                if (clone is MonoBehaviour b) Engine.s_behaviours.Add(b);
                if (clone is Transform t)
                    foreach (Transform child in source.transform.m_children)
                    {
                        GameObject childCopy = CopyTree(child.gameObject, map);
                        childCopy.transform.m_parent = t;
                        t.m_children.Add(childCopy.transform);
                    }
            }
            return copy;
        }

        private static void Remap(Component clone, Dictionary<Object, Object> map)
        {
            for (Type t = clone.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(clone) is Object value &&
                        map.TryGetValue(value, out Object mapped))
                        f.SetValue(clone, mapped);
        }

        /// <summary>Components of type T on scene objects, not on bundle assets.</summary>
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Component =>
            Engine.s_gameObjects.Where(g => !g.m_asset && (includeInactive || g.activeInHierarchy))
                .SelectMany(g => g.m_components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_asset;

        internal GameObject(bool bare) { Engine.s_gameObjects.Add(this); }

        public GameObject(string name, params Type[] components) : this(bare: true)
        {
            this.name = name;
            bool rect = components.Contains(typeof(RectTransform));
            AddComponent(rect ? typeof(RectTransform) : typeof(Transform));
            foreach (Type type in components) if (type != typeof(RectTransform)) AddComponent(type);
        }

        public Transform transform => (Transform)m_components[0];
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => !m_destroyed && m_activeSelf &&
            (transform.m_parent == null || transform.m_parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// No RequireComponent or DisallowMultipleComponent checks are made, and a second Transform
        /// can be added. Unity adds the required components itself and refuses the others with an
        /// error.
        /// </summary>
        public Component AddComponent(Type type)
        {
            Engine.s_constructing = this;
            Component component;
            try { component = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { Engine.s_constructing = null; }
            if (component is MonoBehaviour b) { Engine.s_behaviours.Add(b); Engine.UpdateState(b); }
            return component;
        }

        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_components.FirstOrDefault(c => !c.m_destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() where T : Component => m_components.Where(c => !c.m_destroyed).OfType<T>().ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component => transform.GetComponentsInChildren<T>(includeInactive);
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        protected Component()
        {
            m_gameObject = Engine.s_constructing;
            m_gameObject?.m_components.Add(this);
        }

        internal virtual void ResetCopy() { }

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }
        public T GetComponent<T>() where T : Component => m_gameObject.GetComponent<T>();

        /// <summary>
        /// This walk also returns components on inactive objects. Unity's GetComponentInParent
        /// without includeInactive skips inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform t = transform; t != null; t = t.m_parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            var found = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                found.AddRange(t.gameObject.m_components.Where(c => !c.m_destroyed).OfType<T>());
                foreach (Transform child in t.m_children) Walk(child);
            }
            Walk(transform);
            return found.ToArray();
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; if (this is MonoBehaviour b) Engine.UpdateState(b); }
        }
        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_running;

        internal override void ResetCopy() { m_awoken = false; m_running = false; }

        public new bool isActiveAndEnabled => m_running;

        /// <summary>
        /// The routine starts and runs to its first yield even when the behaviour is inactive.
        /// Unity refuses to start a coroutine on an inactive GameObject and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { m_owner = this, m_routine = routine };
            Engine.s_coroutines.Add(coroutine);
            Engine.Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine) { if (coroutine != null) coroutine.m_done = true; }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal float m_resumeAt;
        internal int m_resumeFrame;
        internal bool m_done;
    }

    public class WaitForSecondsRealtime
    {
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public float waitTime { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrderAttribute : Attribute
    {
        public DefaultExecutionOrderAttribute(int order) { this.order = order; }
        public int order { get; }
    }

    /// <summary>The host's side of the engine: one call runs a frame.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<Object> s_destroyQueue = new List<Object>();
        internal static GameObject s_constructing;
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Advances the clocks, then runs Update, the coroutines, LateUpdate and OnGUI, then destroys what
        /// Destroy queued.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            // No Start or FixedUpdate messages are sent, and OnGUI runs once per frame. Unity
            // calls Start before a behaviour's first Update and calls OnGUI once per GUI event.
            Time.Advance(deltaTime);
            Broadcast("Update");
            foreach (Coroutine c in s_coroutines.ToArray())
                if (!c.m_done && c.m_owner.m_running && Time.frameCount >= c.m_resumeFrame && Time.unscaledTime >= c.m_resumeAt)
                    Step(c);
            s_coroutines.RemoveAll(c => c.m_done);
            Broadcast("LateUpdate");
            GUI.BeginFrame();
            Broadcast("OnGUI");
            // What OnDestroy destroys in turn goes too.
            while (s_destroyQueue.Count > 0)
            {
                Object[] batch = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            Input.EndFrame();
        }

        /// <summary>Unloads every bundle, destroys every scene object and clears the engine's state, as a fresh start
        /// does.</summary>
        public static void Reset()
        {
            AssetBundle.UnloadAllAssetBundles(true);
            foreach (GameObject go in s_gameObjects.Where(g => g.transform.m_parent == null).ToArray()) DestroyNow(go);
            s_gameObjects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_destroyQueue.Clear();
            Time.Reset();
            Input.Reset();
            GUI.BeginFrame();
            Screen.width = 1920;
            Screen.height = 1080;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            SystemInfo.graphicsDeviceType = Rendering.GraphicsDeviceType.Vulkan;
        }

        private static int Order(MonoBehaviour b) => b.GetType().GetCustomAttribute<DefaultExecutionOrderAttribute>()?.order ?? 0;

        private static void Broadcast(string message)
        {
            s_behaviours.RemoveAll(b => b.m_destroyed);
            foreach (MonoBehaviour b in s_behaviours.OrderBy(Order).ToArray())
                if (b.m_running && !b.m_destroyed) Send(b, message);
        }

        internal static void Send(MonoBehaviour b, string message)
        {
            Type type = b.GetType();
            if (!s_messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_messages[(type, message)] = method;
            }
            if (method == null) return;
            try { method.Invoke(b, null); }
            catch (TargetInvocationException e) { System.Console.WriteLine("[Error:Unity] " + e.InnerException); }
        }

        internal static void Step(Coroutine c)
        {
            bool more;
            try { more = c.m_routine.MoveNext(); }
            catch (Exception e) { System.Console.WriteLine("[Error:Unity] " + e); more = false; }
            if (!more) { c.m_done = true; return; }
            object current = c.m_routine.Current;
            // Any yielded value other than WaitForSecondsRealtime waits exactly one frame. So
            // yielding an IEnumerator or a Coroutine resumes on the next frame instead of waiting
            // for it to finish, as Unity does.
            c.m_resumeAt = current is WaitForSecondsRealtime wait ? Time.unscaledTime + wait.waitTime : 0f;
            c.m_resumeFrame = Time.frameCount + 1;
        }

        /// <summary>Sends Awake, OnEnable or OnDisable to the behaviours under root whose state changed.</summary>
        internal static void Refresh(GameObject root)
        {
            foreach (MonoBehaviour b in root.GetComponentsInChildren<MonoBehaviour>(true)) UpdateState(b);
        }

        internal static void UpdateState(MonoBehaviour b)
        {
            if (b.m_destroyed || b.gameObject.m_asset) return;
            bool active = b.gameObject.activeInHierarchy;
            if (active && !b.m_awoken) { b.m_awoken = true; Send(b, "Awake"); }
            bool running = active && b.enabled && !b.m_destroyed;
            if (running == b.m_running) return;
            b.m_running = running;
            Send(b, running ? "OnEnable" : "OnDisable");
            // Coroutines stop when their object is deactivated, not when the behaviour is disabled.
            if (!active) foreach (Coroutine c in s_coroutines) if (c.m_owner == b) c.m_done = true;
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_destroyed) return;
            if (!(obj is GameObject) && !(obj is Component)) { obj.m_destroyed = true; return; }
            GameObject go = obj as GameObject;
            // Given a Transform on its own, this flags and removes just that component. Unity
            // refuses to destroy a Transform and logs an error.
            Component[] components = go is object ? go.GetComponentsInChildren<Component>(true) : new[] { (Component)obj };
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().Where(b => b.m_running))
            {
                b.m_running = false;
                Send(b, "OnDisable");
            }
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().Where(b => b.m_awoken)) Send(b, "OnDestroy");
            foreach (Component c in components)
            {
                c.m_destroyed = true;
                c.gameObject.m_destroyed |= go is object;
                if (go is object) s_gameObjects.Remove(c.gameObject);
            }
            foreach (Coroutine c in s_coroutines) if (components.Contains(c.m_owner)) c.m_done = true;
            if (go is object) go.transform.m_parent?.m_children.Remove(go.transform);
            else ((Component)obj).gameObject.m_components.Remove((Component)obj);
        }
    }
}
