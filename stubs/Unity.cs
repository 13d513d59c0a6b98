// Stand-in for the Unity engine core (UnityEngine): objects, components, messages, frame loop, input, prefs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string _name;

        public virtual string name { get { return _name; } set { _name = value; } }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            Component comp = original as Component;
            GameObject source = comp != null ? comp.gameObject : original as GameObject;
            // Only GameObjects and Components can be copied in this stub; Unity's Instantiate also
            // clones other objects, such as sprites and other assets.
            if (source == null) throw new ArgumentException("Instantiate needs a GameObject or a Component");
            GameObject copy = Engine.Clone(source, parent);
            if (comp == null) return copy as T;
            return copy.components[source.components.IndexOf(comp)] as T;
        }

        /// <summary>
        /// Takes effect at once here: the object is detached and compares equal to null
        /// immediately, and no OnDestroy message is sent. Unity defers destruction until the end of
        /// the current frame and sends OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject) Engine.DestroyObject((GameObject)obj);
            else if (obj is Component) Engine.DestroyComponent((Component)obj);
            else if (!ReferenceEquals(obj, null)) obj.destroyed = true;
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which keeps the object alive when a new scene
        /// is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }

        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool _active = true;

        /// <summary>
        /// The default name here is GameObject, whereas Unity names a new object New Game Object.
        /// Every object here also gets a RectTransform, where Unity gives a plain Transform.
        /// </summary>
        public GameObject(string name = "GameObject")
        {
            this.name = name;
            RectTransform t = new RectTransform();
            t.go = this;
            components.Add(t);
            Engine.objects.Add(this);
        }

        public RectTransform transform { get { return (RectTransform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _active; } internal set { _active = value; } }

        public bool activeInHierarchy
        {
            get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool before = activeInHierarchy;
            _active = value;
            Engine.ActiveChanged(this, before);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) Engine.behaviours.Add(mb);
            Engine.Fill(c);
            if (Engine.playing && activeInHierarchy) Engine.ProcessObject(this);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T) return (T)(object)c;
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            foreach (GameObject g in Engine.Subtree(this))
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                foreach (Component c in g.components) if (c is T) found.Add((T)(object)c);
            }
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public RectTransform transform { get { return go.transform; } }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour) Engine.EnabledChanged((MonoBehaviour)this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnabled;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Engine.coroutines) if (c.owner == this) c.done = true;
        }
    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;

        public Transform parent { get { return parentT; } set { SetParent(value); } }

        /// <summary>
        /// Positions are only summed up the parent chain, with no rotation or scale applied. In
        /// Unity, world position goes through each parent's full transform.
        /// </summary>
        public Vector3 position
        {
            get { return parentT == null ? localPosition : parentT.position + localPosition; }
            set { localPosition = parentT == null ? value : value - parentT.position; }
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            bool before = gameObject.activeInHierarchy;
            Vector3 pos = position;
            if (parentT != null) parentT.children.Remove(this);
            parentT = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays) position = pos;
            Engine.ActiveChanged(gameObject, before);
        }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place and always reports sibling index 0 in this stub,
            // unlike Unity, which orders root objects within their scene.
            if (parentT == null) return;
            parentT.children.Remove(this);
            parentT.children.Insert(Math.Max(0, Math.Min(index, parentT.children.Count)), this);
        }

        public int GetSiblingIndex() { return parentT == null ? 0 : parentT.children.IndexOf(this); }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Maps straight onto localPosition, ignoring anchors and pivot, unlike Unity, where
        /// anchoredPosition is measured from the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        internal int waitFrame;
    }

    public sealed class WaitForEndOfFrame { }

    public class Sprite : Object
    {
        public Sprite() { name = "Sprite"; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        /// <summary>
        /// Only records the value and drives no animation, unlike Unity's Animator, where the
        /// parameter feeds the controller's state machine.
        /// </summary>
        public void SetBool(string name, bool value) { bools[name] = value; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public void Set(float newX, float newY) { x = newX; y = newY; }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.x * f, a.y * f); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin { get { return x; } }
        public float xMax { get { return x + width; } }
        public float yMin { get { return y; } }
        public float yMax { get { return y + height; } }
        public bool Contains(Vector2 p) { return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax; }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
        public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
        public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();
        public static float value { get { return (float)rng.NextDouble(); } }
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }

    public static class Time
    {
        /// <summary>
        /// Set only by Engine.RunFrame from its argument, one second per frame by default, unlike
        /// Unity, which measures the real duration of the last frame.
        /// </summary>
        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1080 by 1920 in this stub, unlike Unity, which reports the current window or
        /// display size.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static bool mouseUp;
        public static bool multiTouchEnabled { get; set; }
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKeyUp(KeyCode key) { return keys.Contains(key); }
        /// <summary>
        /// Only button 0 can report a release here, and only during the RunFrame that follows
        /// Engine.Tap. Unity reads the real device for any button.
        /// </summary>
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
    }

    public static class Application
    {
        /// <summary>
        /// A writable field pointing into the temp folder, unlike Unity's read-only property with a
        /// per-platform location.
        /// </summary>
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin-data");
        public static readonly List<string> openedURLs = new List<string>();
        /// <summary>
        /// Only records the URL in openedURLs, unlike Unity, which hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { openedURLs.Add(url); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> data;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, string> Data
        {
            get
            {
                string path = FilePath;
                if (data != null && path == loadedFrom) return data;
                loadedFrom = path;
                data = File.Exists(path)
                    ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();
                return data;
            }
        }

        internal static void Forget() { data = null; loadedFrom = null; }

        static string Get(string key, char kind)
        {
            string v;
            return Data.TryGetValue(key, out v) && v.Length > 1 && v[0] == kind ? v.Substring(2) : null;
        }

        /// <summary>
        /// Writes the whole store to a JSON file on every set, unlike Unity, which keeps changes in
        /// memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, char kind, string value) { Data[key] = kind + ":" + value; Save(); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string v = Get(key, 'i');
            return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            string v = Get(key, 'f');
            return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string v = Get(key, 's');
            return v == null ? defaultValue : v;
        }

        public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, 's', value ?? ""); }
        public static bool HasKey(string key) { return Data.ContainsKey(key); }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(Data));
        }
    }

    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Type> chain = new List<Type>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static bool tapPending, inCoroutineStep;
        static Vector2 tapPoint;
        internal static bool playing;

        public static int frame { get; private set; }

        public static void Reset()
        {
            foreach (GameObject g in objects) { g.destroyed = true; foreach (Component c in g.components) c.destroyed = true; }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingStart.Clear();
            chain.Clear();
            pressed.Clear();
            Input.keys.Clear();
            Input.mouseUp = tapPending = false;
            Input.mousePosition = Vector3.zero;
            Application.openedURLs.Clear();
            playing = false;
            frame = 0;
            Time.deltaTime = 0;
            PlayerPrefs.Forget();
            DG.Tweening.TweenRunner.Clear();
        }

        public static void PressKey(KeyCode key) { pressed.Add(key); }

        public static void Tap(Vector2 screenPoint) { tapPending = true; tapPoint = screenPoint; }

        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.awoken && !mb.destroyed) Call(mb, "OnApplicationPause", paused);
        }

        public static void RunFrame(float deltaTime = 1f)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Input.keys.UnionWith(pressed);
            pressed.Clear();
            if (tapPending) { Input.mouseUp = true; Input.mousePosition = tapPoint; tapPending = false; }
            try
            {
                if (!playing)
                {
                    playing = true;
                    foreach (GameObject g in objects.ToArray()) ProcessObject(g);
                }
                RunStarts();
                // Only Update is sent each frame; LateUpdate and FixedUpdate never run here. An
                // exception from any message or coroutine also leaves RunFrame, unlike Unity,
                // which logs it and carries on with the frame.
                foreach (MonoBehaviour mb in behaviours.ToArray())
                    if (mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "Update");
                StepCoroutines();
                DG.Tweening.TweenRunner.Step(deltaTime);
            }
            finally
            {
                Input.keys.Clear();
                Input.mouseUp = false;
                inCoroutineStep = false;
            }
        }

        static void RunStarts()
        {
            bool progress = true;
            while (progress)
            {
                progress = false;
                foreach (MonoBehaviour mb in pendingStart.ToArray())
                {
                    if (mb.destroyed) { pendingStart.Remove(mb); continue; }
                    if (mb.started || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                    pendingStart.Remove(mb);
                    mb.started = true;
                    progress = true;
                    IEnumerator routine = Call(mb, "Start") as IEnumerator;
                    if (routine != null) mb.StartCoroutine(routine);
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { routine = routine, owner = owner };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch { c.done = true; throw; }
            if (!more) { c.done = true; return; }
            object y = c.routine.Current;
            c.waitFrame = frame + 1;
            // WaitForEndOfFrame resumes in the same frame only when it is yielded outside the
            // coroutine pass, such as on the first step of StartCoroutine. Yielded from inside the
            // pass, it waits for the next frame, unlike Unity, which resumes it at the end of the
            // current frame.
            if (y is WaitForEndOfFrame && !inCoroutineStep) c.waitFrame = frame;
        }

        static void StepCoroutines()
        {
            inCoroutineStep = true;
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed) { c.done = true; continue; }
                if (frame >= c.waitFrame) Advance(c);
            }
            inCoroutineStep = false;
            coroutines.RemoveAll(c => c.done);
        }

        static MethodInfo Find(Type type, string name, int args)
        {
            (Type, string) key = (type, name);
            MethodInfo found;
            if (messages.TryGetValue(key, out found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == args) { found = m; break; }
            messages[key] = found;
            return found;
        }

        static object Call(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = Find(mb.GetType(), name, args.Length);
            return m == null ? null : m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            List<GameObject> list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
                foreach (Transform t in list[i].transform.children) list.Add(t.gameObject);
            return list;
        }

        internal static void ProcessObject(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed) continue;
                if (g.destroyed || !g.activeInHierarchy) return;
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    pendingStart.Add(mb);
                    Call(mb, "Awake");
                }
                if (mb.enabled && !mb.onEnabled && !mb.destroyed && g.activeInHierarchy)
                {
                    // Only marks the behaviour as enabled; OnEnable is never invoked in this stub.
                    // Unity calls OnEnable right after Awake and whenever the behaviour or its
                    // object becomes enabled.
                    mb.onEnabled = true;
                }
            }
        }

        static void Disable(GameObject root, bool stopCoroutines)
        {
            foreach (GameObject g in Subtree(root))
                foreach (Component c in g.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null) continue;
                    if (stopCoroutines) mb.StopAllCoroutines();
                    if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
                }
        }

        internal static void ActiveChanged(GameObject g, bool before)
        {
            if (!playing || g.destroyed || g.activeInHierarchy == before) return;
            if (before) Disable(g, true);
            else foreach (GameObject o in Subtree(g)) ProcessObject(o);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!playing || !mb.awoken || mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) ProcessObject(mb.gameObject);
            else if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
        }

        internal static void DestroyObject(GameObject g)
        {
            if (ReferenceEquals(g, null) || g.destroyed) return;
            if (playing && g.activeInHierarchy) Disable(g, false);
            foreach (GameObject o in Subtree(g))
            {
                foreach (Component c in o.components) Forget(c);
                o.destroyed = true;
                objects.Remove(o);
            }
            if (g.transform.parentT != null) g.transform.parentT.children.Remove(g.transform);
            g.transform.parentT = null;
        }

        internal static void DestroyComponent(Component c)
        {
            if (ReferenceEquals(c, null) || c.destroyed || c is Transform) return;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
            Forget(c);
            c.gameObject.components.Remove(c);
        }

        static void Forget(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                mb.StopAllCoroutines();
                behaviours.Remove(mb);
                pendingStart.Remove(mb);
            }
            c.destroyed = true;
        }

        static bool Serialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                && !f.IsDefined(typeof(NonSerializedAttribute), false);
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f)) yield return f;
        }

        internal static void Fill(Component comp)
        {
            chain.Add(comp.GetType());
            try
            {
                foreach (FieldInfo f in Fields(comp.GetType()))
                {
                    Type ft = f.FieldType;
                    // Null serialized GameObject or Component fields get newly made child objects
                    // here, unlike Unity, where an unassigned reference simply stays null.
                    if (f.GetValue(comp) != null || f.IsDefined(typeof(HideInInspector), false)) continue;
                    if (ft != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract || ft.ContainsGenericParameters)) continue;
                    if (chain.Contains(ft)) continue;
                    GameObject child = new GameObject(f.Name);
                    child.transform.SetParent(comp.transform, false);
                    if (ft == typeof(GameObject)) f.SetValue(comp, child);
                    else f.SetValue(comp, child.AddComponent(ft));
                }
            }
            finally { chain.RemoveAt(chain.Count - 1); }
        }

        internal static GameObject Clone(GameObject source, Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<Component> made = new List<Component>();
            GameObject copy = CloneTree(source, map, made);
            copy.name = source.name + "(Clone)";
            for (int i = 0; i < made.Count; i += 2)
                foreach (FieldInfo f in Fields(made[i].GetType())) CopyField(f, made[i], made[i + 1], map);
            if (parent != null) { copy.transform.parentT = parent; parent.children.Add(copy.transform); }
            if (playing) foreach (GameObject o in Subtree(copy)) ProcessObject(o);
            return copy;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<Component> made)
        {
            GameObject g = new GameObject(source.name);
            g.activeSelf = source.activeSelf;
            g.transform.localPosition = source.transform.localPosition;
            map[source] = g;
            map[source.transform] = g.transform;
            for (int i = 1; i < source.components.Count; i++)
            {
                Component c = (Component)Activator.CreateInstance(source.components[i].GetType(), true);
                c.go = g;
                g.components.Add(c);
                if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
                map[source.components[i]] = c;
                made.Add(source.components[i]);
                made.Add(c);
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cc = CloneTree(child.gameObject, map, made);
                cc.transform.parentT = g.transform;
                g.transform.children.Add(cc.transform);
            }
            return g;
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            Object o = v as Object;
            Object to;
            return o != null && map.TryGetValue(o, out to) ? to : v;
        }

        static void CopyField(FieldInfo f, Component from, Component to, Dictionary<Object, Object> map)
        {
            Type ft = f.FieldType;
            object v = f.GetValue(from);
            // Fields holding plain serializable classes, rather than arrays or lists, are left at
            // their default in the copy, unlike Unity, which copies them into the clone.
            if (ft.IsValueType || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft)) f.SetValue(to, Remap(v, map));
            else if (v is Array)
            {
                Array a = (Array)((Array)v).Clone();
                for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map), i);
                f.SetValue(to, a);
            }
            else if (v != null && ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(ft);
                foreach (object item in (IList)v) list.Add(Remap(item, map));
                f.SetValue(to, list);
            }
        }
    }
}
