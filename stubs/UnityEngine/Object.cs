// Stand-in of the Unity engine (not Unity itself): the object model, the lifecycle calls and the
// frame loop that the game's scripts rely on, and no more.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        internal static int nextId;
        internal int id = ++nextId;
        internal bool destroyed;

        public virtual string name { get; set; }

        /// <summary>Clones the original's GameObject, its components' fields and its children under parent.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = source.CloneUnder(parent == null ? null : parent.gameObject);
            copy.RefreshTree();
            return original is GameObject ? copy as T : (T)(Object)copy.components[source.components.IndexOf((Component)(Object)original)];
        }

        /// <summary>
        /// Destruction here is immediate: OnDisable and OnDestroy run at once and the object
        /// compares equal to null straight away. Unity delays destruction until after the current
        /// Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c && !c.destroyed) { c.Kill(); c.gameObject.components.Remove(c); }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            while (go.parent != null) go = go.parent;
            go.scene = SceneManager.dontDestroyOnLoad;
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();
        }

        /// <summary>Components on active objects, disabled ones included, in creation order.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            // The sortMode argument is ignored, so results always come in creation order. Only
            // components are searched, so asking for GameObject gives an empty array, while
            // Unity's FindObjectsByType also finds GameObjects.
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().OrderBy(o => o.id).ToArray();
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// This returns just the name, while Unity's ToString adds the type, as in "Name
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal readonly List<GameObject> children = new List<GameObject>();
        internal GameObject parent;
        internal Scene scene;
        private bool active = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            scene = SceneManager.building ?? SceneManager.GetActiveScene();
            all.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform => components.OfType<Transform>().First();
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (parent == null || parent.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            RefreshTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            if (component is RectTransform && components.Count > 0 && components[0] is Transform old)
            {
                ((Transform)component).CopyFrom(old);
                components[0] = component;
            }
            else
            {
                components.Add(component);
            }
            Engine.Refresh(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        internal IEnumerable<GameObject> Tree() => new[] { this }.Concat(children.ToList().SelectMany(c => c.Tree()));

        /// <summary>Runs Awake, OnEnable and OnDisable for the components whose state this change touched.</summary>
        internal void RefreshTree()
        {
            foreach (Component c in Tree().SelectMany(g => g.components).OrderBy(c => c.id).ToList()) Engine.Refresh(c);
        }

        internal void SetParent(GameObject newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            RefreshTree();
        }

        internal GameObject CloneUnder(GameObject newParent)
        {
            var copy = new GameObject(name) { active = false };
            copy.components.Clear();
            foreach (Component c in components) copy.components.Add(c.CloneFor(copy));
            copy.parent = newParent;
            newParent?.children.Add(copy);
            foreach (GameObject child in children) child.CloneUnder(copy);
            copy.active = active;
            return copy;
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            foreach (GameObject child in children.ToList()) child.DestroyNow();
            foreach (Component c in components.ToList()) c.Kill();
            destroyed = true;
            all.Remove(this);
            parent?.children.Remove(this);
        }
    }

    public class Component : Object
    {
        internal bool awoken, live, started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        public T GetComponentInParent<T>()
        {
            for (GameObject g = gameObject; g != null; g = g.parent)
            {
                T found = g.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        internal virtual bool Enabled => true;

        internal Component CloneFor(GameObject owner)
        {
            // MemberwiseClone copies fields shallowly. References to objects inside the cloned
            // hierarchy, and list fields, therefore still point at the originals. Unity's
            // Instantiate instead redirects in-hierarchy references to the copies and duplicates
            // serialized collections.
            var copy = (Component)MemberwiseClone();
            copy.id = ++nextId;
            copy.gameObject = owner;
            copy.awoken = copy.live = copy.started = false;
            return copy;
        }

        internal void Kill()
        {
            if (live) { live = false; Engine.Call(this, "OnDisable"); }
            if (awoken) Engine.Call(this, "OnDestroy");
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set { isEnabled = value; if (gameObject != null) Engine.Refresh(this); }
        }

        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;
        internal override bool Enabled => isEnabled;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            coroutine.Step();
            if (!coroutine.done) Engine.coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }
    }

    public class Transform : Component
    {
        /// <summary>
        /// The position is a plain stored value and is never combined with the parent's. In Unity,
        /// a child's world position follows its parent and is backed by localPosition.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent => gameObject.parent?.transform;
        public int childCount => gameObject.children.Count;
        public Transform GetChild(int index) => gameObject.children[index].transform;
        public void SetParent(Transform newParent) => gameObject.SetParent(newParent?.gameObject);

        internal void CopyFrom(Transform other)
        {
            position = other.position;
            localScale = other.localScale;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        /// <summary>
        /// The rect always assumes a centered pivot and ignores anchors. Unity derives rect from
        /// pivot, anchors and sizeDelta.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable runs on the new instance here, while Unity calls both on a
        /// ScriptableObject it creates.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public sealed class Coroutine
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private readonly MonoBehaviour owner;
        private object waitingFor;
        internal int frame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>Runs the routine to its next yield, unless what it waits for is not done yet.</summary>
        internal void Step()
        {
            frame = Engine.frameCount;
            if (owner.destroyed || !owner.gameObject.activeInHierarchy) done = true;
            if (done || waitingFor is AsyncOperation op && !op.isDone || waitingFor is Coroutine c && !c.done) return;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                waitingFor = top.Current;
                if (waitingFor is IEnumerator nested) { stack.Push(nested); continue; }
                return;
            }
            done = true;
        }
    }

    /// <summary>
    /// Stand-in only: what Unity's player loop does. The example (and the tests) call RunFrame for
    /// each frame, and Reset between runs.
    /// </summary>
    public static class Engine
    {
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frameCount;

        /// <summary>One frame: pending scene loads, Start, Update, then the coroutines.</summary>
        public static void RunFrame(float deltaTime)
        {
            frameCount++;
            Time.deltaTime = deltaTime;
            SceneManager.ProcessPending();
            List<Component> current;
            while ((current = Live().Where(c => !c.started).ToList()).Count > 0)
            {
                foreach (Component c in current.Where(c => c.live && !c.started)) { c.started = true; Call(c, "Start"); }
            }
            // Only Update is called, in creation order. Unity also calls LateUpdate and
            // FixedUpdate, and it does not promise any order between scripts.
            foreach (Component c in Live()) if (c.live && c.started) Call(c, "Update");
            foreach (Coroutine c in coroutines.ToList()) if (c.frame < frameCount) c.Step();
            coroutines.RemoveAll(c => c.done);
            Input.released.Clear();
        }

        /// <summary>Destroys every object and scene, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (GameObject g in GameObject.all.Where(g => g.parent == null).ToList()) g.DestroyNow();
            coroutines.Clear();
            SceneManager.Clear();
        }

        private static List<Component> Live() => GameObject.all.SelectMany(g => g.components).Where(c => c.live).OrderBy(c => c.id).ToList();

        internal static void Refresh(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy)
            {
                if (c.live) { c.live = false; Call(c, "OnDisable"); }
                return;
            }
            if (!c.awoken) { c.awoken = true; Call(c, "Awake"); }
            bool want = !c.destroyed && c.Enabled && c.gameObject.activeInHierarchy;
            if (want != c.live) { c.live = want; Call(c, want ? "OnEnable" : "OnDisable"); }
        }

        /// <summary>Calls a lifecycle method found by name, private ones and base classes' included.</summary>
        internal static void Call(Component c, string name)
        {
            Type type = c.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(type, name)] = method;
            }
            try
            {
                method?.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
