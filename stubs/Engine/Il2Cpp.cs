// Stand-in for Il2CppInterop and Il2CppSystem: the interop layer the game's IL2CPP build is reached through.
// Objects are plain managed objects here; a pointer is a unique number per object.
using System.Collections;
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        static long nextPointer = 1;

        [Newtonsoft.Json.JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        public IntPtr Pointer { get; }

        public Il2CppObjectBase() => Pointer = new IntPtr(Interlocked.Increment(ref nextPointer));
        public Il2CppObjectBase(IntPtr pointer) => Pointer = pointer == IntPtr.Zero ? new IntPtr(Interlocked.Increment(ref nextPointer)) : pointer;

        /// <summary>
        /// This is a plain managed type test here. Il2CppInterop instead checks the object's IL2CPP
        /// class and returns a new T wrapper over the same pointer.
        /// </summary>
        public T Cast<T>() where T : class => this as T ?? throw new InvalidCastException($"{GetType().Name} is not a {typeof(T).Name}");
        public T TryCast<T>() where T : class => this as T;
    }

    /// <summary>Marks the game's interfaces, which the interop layer casts like objects.</summary>
    public interface IIl2CppInterface { }
}

/// <summary>Cast and TryCast on the game's interfaces, as the interop layer offers them.</summary>
public static class Il2CppInterfaceCasts
{
    public static T Cast<T>(this IIl2CppInterface value) where T : class => value as T ?? throw new InvalidCastException($"{value?.GetType().Name} is not a {typeof(T).Name}");
    public static T TryCast<T>(this IIl2CppInterface value) where T : class => value as T;
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    /// <summary>
    /// This is a growable List here, while Il2CppInterop's arrays have a fixed length set when they
    /// are created.
    /// </summary>
    public class Il2CppStructArray<T> : List<T> where T : struct
    {
        public Il2CppStructArray(params T[] items) : base(items) { }
        public int Length => Count;
    }

    public class Il2CppReferenceArray<T> : List<T> where T : class
    {
        public Il2CppReferenceArray(params T[] items) : base(items) { }
        public int Length => Count;
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    /// <summary>Records the types registered with the IL2CPP domain.</summary>
    public static class ClassInjector
    {
        public static readonly List<Type> RegisteredTypes = new();
        /// <summary>
        /// Only records the type here; Il2CppInterop builds an IL2CPP class for it so that game
        /// code can create and see its instances.
        /// </summary>
        public static void RegisterTypeInIl2Cpp(Type type)
        {
            if (!RegisteredTypes.Contains(type)) RegisteredTypes.Add(type);
        }
    }

    /// <summary>Records the names and values injected into the game's enums.</summary>
    public static class EnumInjector
    {
        public static readonly Dictionary<Type, Dictionary<string, object>> InjectedValues = new();
        public static void InjectEnumValues<T>(Dictionary<string, object> values) where T : Enum
        {
            if (!InjectedValues.TryGetValue(typeof(T), out var known)) InjectedValues[typeof(T)] = known = new();
            foreach (var pair in values) known[pair.Key] = pair.Value;
        }
    }
}

namespace Il2CppSystem
{
    public class Object : Il2CppObjectBase
    {
        public Object() { }
        public Object(IntPtr pointer) : base(pointer) { }
        public static implicit operator Object(string value) => new String(value);
    }

    public class String : Object
    {
        readonly string value;
        public String(string value) => this.value = value;
        public override string ToString() => value;
    }

    public struct Int32
    {
        public int m_value;
        public Object BoxIl2CppObject() => new Boxed<int>(m_value);
    }

    public class Boxed<T> : Object
    {
        public readonly T Value;
        public Boxed(T value) => Value = value;
        public override string ToString() => Value.ToString();
    }

    public class Action : Object
    {
        System.Action invoke;
        public Action(System.Action invoke) => this.invoke = invoke;
        public static implicit operator Action(System.Action invoke) => invoke == null ? null : new Action(invoke);
        public static Action operator +(Action a, Action b) => a == null ? b : b == null ? a : new Action(a.invoke + b.invoke);
        public static Action operator +(Action a, System.Action b) => a + (Action)b;
        public static Action operator -(Action a, Action b) => a == null || b == null ? a : new Action(a.invoke - b.invoke);
        public void Invoke() => invoke?.Invoke();
    }

    public class Action<T> : Object
    {
        System.Action<T> invoke;
        public Action(System.Action<T> invoke) => this.invoke = invoke;
        public static implicit operator Action<T>(System.Action<T> invoke) => invoke == null ? null : new Action<T>(invoke);
        public static Action<T> operator +(Action<T> a, Action<T> b) => a == null ? b : b == null ? a : new Action<T>(a.invoke + b.invoke);
        public static Action<T> operator -(Action<T> a, Action<T> b) => a == null || b == null ? a : new Action<T>(a.invoke - b.invoke);
        public void Invoke(T value) => invoke?.Invoke(value);
    }
}

namespace Il2CppSystem.Collections
{
    /// <summary>An IL2CPP-side enumerator, as coroutines are handed to the engine.</summary>
    public class IEnumerator : Il2CppSystem.Object
    {
        public readonly System.Collections.IEnumerator Managed;
        public IEnumerator(System.Collections.IEnumerator managed) => Managed = managed;
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T>
    {
        public List() { }
        public List(IEnumerable<T> items) : base(items) { }
    }
}
