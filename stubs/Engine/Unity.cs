// Stand-in for the Unity engine (UnityEngine): game objects, components, transforms, frames and coroutines.
// One step of EngineLoop is one frame: time advances, every enabled component of every active object gets
// its Update, and coroutines resume.
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public class Object : Il2CppSystem.Object
    {
        bool destroyed;
        string objectName;
        public Object() { }
        public Object(IntPtr pointer) : base(pointer) { }

        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        /// <summary>
        /// Destruction is immediate here: the object reads as false and drops out of
        /// FindObjectsOfType at once. Unity delays actual destruction until after the current
        /// Update loop.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is null) return;
            o.destroyed = true;
            if (o is GameObject go)
            {
                go.SetActive(false);
                GameObject.All.Remove(go);
                foreach (var part in go.components) part.destroyed = true;
                foreach (var child in go.transform.children.ToList()) Destroy(child.gameObject);
            }
            if (o is Component c) c.gameObject.components.Remove(c);
        }

        /// <summary>
        /// Returns at most one T per game object, the first one found. Unity returns every
        /// component of type T on active objects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Component =>
            GameObject.All.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).Where(c => c != null).ToArray();

        /// <summary>
        /// Here the copy gets the original's components by type only, with default field values, no
        /// "(Clone)" suffix on its name, and no Awake call on any component. It is always active,
        /// even when the original, like a loaded bundle asset, is inactive. Unity copies serialized
        /// field values and the active state.
        /// </summary>
        public static GameObject Instantiate(GameObject original) => original.Clone(null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => original switch
        {
            GameObject go => (T)(Object)go.Clone(parent),
            Component c => (T)(Object)Awake(c.gameObject.Clone(parent).components[c.gameObject.components.IndexOf(c)]),
            _ => throw new NotSupportedException()
        };

        /// <summary>An instantiated component wakes (its Awake runs), as in the engine.</summary>
        static Component Awake(Component c)
        {
            c.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(c, null);
            return c;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new();
        internal readonly List<Component> components = new();
        bool active = true;
        public int layer;

        public GameObject() : this("GameObject") { }
        public GameObject(string name)
        {
            this.name = name;
            All.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// Awake does not run when a component is added here, unlike Unity, which calls it at once
        /// on an active object.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)(type.GetConstructor(new[] { typeof(IntPtr) }) is { } injected
                ? injected.Invoke(new object[] { IntPtr.Zero })
                : Activator.CreateInstance(type, true));
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>Calls the named method on every component that has it.</summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (var c in components.ToList())
                c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, new[] { value });
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in transform.children)
            {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is { } found) return found;
            return default;
        }

        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name) { layer = layer };
            copy.transform.parent = parent;
            copy.transform.position = transform.position;
            foreach (var c in components.Skip(1)) copy.AddComponent(c.GetType());
            foreach (var child in transform.children.ToList()) child.gameObject.Clone(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public Component() { }
        public Component(IntPtr pointer) : base(pointer) { }
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        public Behaviour() { }
        public Behaviour(IntPtr pointer) : base(pointer) { }
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr pointer) : base(pointer) { }
        internal bool started;
        /// <summary>
        /// The coroutine keeps running after this object is deactivated or destroyed, whereas Unity
        /// stops a coroutine in those cases.
        /// </summary>
        public Coroutine StartCoroutine(Il2CppSystem.Collections.IEnumerator routine) => EngineLoop.Start(routine.Managed);
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new();
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        /// <summary>
        /// Ignores the parent's rotation and scale, which Unity applies when converting between
        /// local and world position.
        /// </summary>
        public Vector3 localPosition { get => parent == null ? position : position - parent.position; set => position = parent == null ? value : parent.position + value; }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform FindChild(string childName) => children.FirstOrDefault(c => c.name == childName);
    }

    public class Coroutine : Object
    {
        internal readonly Stack<IEnumerator> frames = new();
        internal float resumeAt;
    }

    public class WaitForSeconds
    {
        public readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>
    /// The frame loop of the stand-in engine: the host calls Step (or Run) to let game time pass.
    /// </summary>
    public static class EngineLoop
    {
        static readonly List<Coroutine> running = new();
        static readonly Dictionary<Type, (MethodInfo start, MethodInfo update)> methods = new();
        /// <summary>Called once a frame after the components, as the game's own systems run.</summary>
        public static event System.Action OnFrame;

        public static Coroutine Start(IEnumerator routine)
        {
            var coroutine = new Coroutine();
            coroutine.frames.Push(routine);
            running.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        static void Advance(Coroutine c)
        {
            while (c.frames.Count > 0 && c.resumeAt <= Time.time)
            {
                var top = c.frames.Peek();
                if (!top.MoveNext()) { c.frames.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds wait: c.resumeAt = Time.time + wait.seconds; return;
                    case IEnumerator nested: c.frames.Push(nested); continue;
                    case Il2CppSystem.Collections.IEnumerator nested: c.frames.Push(nested.Managed); continue;
                    default: return; // null or anything else: wait one frame
                }
            }
            if (c.frames.Count == 0) running.Remove(c);
        }

        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (var go in GameObject.All.ToList())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var component in go.components.ToList())
                {
                    if (component is not Behaviour { enabled: true } behaviour) continue;
                    var (start, update) = MethodsOf(component.GetType());
                    if (behaviour is MonoBehaviour { started: false } mono)
                    {
                        mono.started = true;
                        start?.Invoke(mono, null);
                    }
                    update?.Invoke(behaviour, null);
                }
            }
            foreach (var c in running.ToList()) Advance(c);
            OnFrame?.Invoke();
            Input.held.Clear();
        }

        /// <summary>Runs frames of 0.1 s until the given game time has passed.</summary>
        public static void Run(float seconds)
        {
            for (float passed = 0; passed < seconds - 0.0001f; passed += 0.1f) Step(0.1f);
        }

        static (MethodInfo, MethodInfo) MethodsOf(Type type)
        {
            if (!methods.TryGetValue(type, out var found))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                methods[type] = found = (type.GetMethod("Start", flags, Type.EmptyTypes), type.GetMethod("Update", flags, Type.EmptyTypes));
            }
            return found;
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public enum KeyCode { Alpha9 = 57 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new();
        /// <summary>Holds a key down for the next frame.</summary>
        public static void Press(KeyCode key) => held.Add(key);
        public static bool GetKeyInt(KeyCode key) => held.Contains(key);
    }

    public static class Random
    {
        static readonly System.Random random = new();
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
        public static Vector3 onUnitSphere
        {
            get
            {
                var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                var m = v.magnitude;
                return m < 1e-4f ? Vector3.forward : v * (1f / m);
            }
        }
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 zeroVector => default;
        public static Vector3 forward => new(0, 0, 1);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public bool Equals(Vector3 other) => this == other;
        public override bool Equals(object obj) => obj is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new(0, 0, 0, 1);

        public static Quaternion Euler(Vector3 euler)
        {
            const float rad = MathF.PI / 360f;
            float cx = MathF.Cos(euler.x * rad), sx = MathF.Sin(euler.x * rad);
            float cy = MathF.Cos(euler.y * rad), sy = MathF.Sin(euler.y * rad);
            float cz = MathF.Cos(euler.z * rad), sz = MathF.Sin(euler.z * rad);
            // Unity's order: z, then x, then y.
            return new(cy * sx * cz + sy * cx * sz, sy * cx * cz - cy * sx * sz, cy * cx * sz - sy * sx * cz, cy * cx * cz + sy * sx * sz);
        }

        public Vector3 eulerAngles
        {
            get
            {
                const float deg = 180f / MathF.PI;
                float sx = Math.Clamp(2f * (w * x - y * z), -1f, 1f);
                float ex = MathF.Asin(sx) * deg;
                float ey = MathF.Atan2(2f * (w * y + x * z), 1f - 2f * (x * x + y * y)) * deg;
                float ez = MathF.Atan2(2f * (w * z + x * y), 1f - 2f * (x * x + z * z)) * deg;
                return new((ex + 360f) % 360f, (ey + 360f) % 360f, (ez + 360f) % 360f);
            }
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color black => new(0, 0, 0);
        public static Color green => new(0, 1, 0);
        public static Color yellow => new(1, 0.92156863f, 0.015686275f);
        public static Color blue => new(0, 0, 1);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public class Texture2D : Object
    {
        readonly Color[] pixels;
        readonly int width;
        public Texture2D(int width, int height) { this.width = width; pixels = new Color[width * height]; }
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        /// <summary>
        /// Does nothing here; in Unity it uploads the pixels set so far to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Material : Object
    {
        public readonly HashSet<string> enabledKeywords = new();
        public void SetKeywordEnabled(string keyword, bool value)
        {
            if (value) enabledKeywords.Add(keyword); else enabledKeywords.Remove(keyword);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new();
    }

    public class MeshRenderer : Renderer { }

    public class Rigidbody : Component { }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Collision
    {
        public ContactPoint[] contacts;
    }
}
