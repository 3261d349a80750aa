// Stand-in for GTFO.API (the shared modding API: assets, prefabs, network events, level events, JSON),
// for MTFO (the custom data folder) and for InjectLib (custom converters and handlers on the game's
// JSON.NET data reads).
using System.Text.Json;
using System.Text.Json.Serialization;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;

namespace MTFO.Managers
{
    public static class ConfigManager
    {
        /// <summary>The custom data folder; the host points it at the folder it is given.</summary>
        public static string CustomPath = Path.Combine(Environment.CurrentDirectory, "Custom");
    }
}

namespace GTFO.API
{
    public static class AssetAPI
    {
        static readonly Dictionary<string, GameObject> loaded = new(StringComparer.OrdinalIgnoreCase);
        static System.Action onAssetBundlesLoaded;
        static bool bundlesLoaded;

        /// <summary>The folder the mods' asset bundles are read from.</summary>
        public static string BundleFolder = Path.Combine(AppContext.BaseDirectory, "Assets", "AssetBundles");

        /// <summary>Fires once every bundle is read; a handler added later runs at once.</summary>
        public static event System.Action OnAssetBundlesLoaded
        {
            add { onAssetBundlesLoaded += value; if (bundlesLoaded) value(); }
            remove => onAssetBundlesLoaded -= value;
        }

        /// <summary>Reads every bundle in the bundle folder, then fires OnAssetBundlesLoaded.</summary>
        public static void LoadAssetBundles()
        {
            if (Directory.Exists(BundleFolder))
                foreach (var file in Directory.GetFiles(BundleFolder)) LoadAssetBundle(file);
            bundlesLoaded = true;
            onAssetBundlesLoaded?.Invoke();
        }

        /// <summary>
        /// Reads an asset bundle. The stand-in's bundle format is JSON: each asset path names the game
        /// components its object carries (a blank object with those components).
        /// </summary>
        public static void LoadAssetBundle(string path)
        {
            var assets = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path));
            foreach (var (assetPath, components) in assets)
            {
                var go = new GameObject(Path.GetFileNameWithoutExtension(assetPath));
                go.SetActive(false);
                foreach (var component in components) go.AddComponent(GameTypes.Find(component));
                loaded[assetPath] = go;
            }
        }

        public static T GetLoadedAsset<T>(string path) where T : UnityEngine.Object =>
            loaded.TryGetValue(path, out var go) ? go as T : null;
    }

    public static class PrefabAPI
    {
        public static readonly Dictionary<string, Type> ConsumableInstances = new(StringComparer.OrdinalIgnoreCase);
        public static void CreateConsumableInstance<T>(string assetPath) where T : UnityEngine.Component
        {
            var prefab = AssetAPI.GetLoadedAsset<GameObject>(assetPath) ?? throw new FileNotFoundException("Asset not loaded", assetPath);
            prefab.AddComponent<T>();
            ConsumableInstances[assetPath] = typeof(T);
        }
    }

    public static class NetworkAPI
    {
        static readonly Dictionary<string, Delegate> handlers = new();
        public static IReadOnlyDictionary<string, Delegate> Handlers => handlers;

        public static void RegisterEvent<T>(string eventName, System.Action<ulong, T> onReceive) => handlers[eventName] = onReceive;

        /// <summary>Sends to the other players; there are none here, so it shows what was sent.</summary>
        public static void InvokeEvent<T>(string eventName, T payload) =>
            Console.WriteLine($"[Network] sent {eventName}: {JsonSerializer.Serialize(payload)}");

        /// <summary>A packet from another player arrives and goes to its registered handler.</summary>
        public static void Receive(string eventName, string payloadJson, ulong senderId = 2)
        {
            var handler = handlers[eventName];
            var type = handler.GetType().GetGenericArguments()[1];
            handler.DynamicInvoke(senderId, JsonSerializer.Deserialize(payloadJson, type));
        }
    }

    public static class LevelAPI
    {
        public static event System.Action OnEnterLevel;
        public static event System.Action OnLevelCleanup;
        public static void InvokeEnterLevel() => OnEnterLevel?.Invoke();
        public static void InvokeLevelCleanup() => OnLevelCleanup?.Invoke();
    }
}

namespace GTFO.API.JSON
{
    public static class JsonSerializer
    {
        public static readonly JsonSerializerOptions DefaultSerializerSettings = new()
        {
            ReadCommentHandling = JsonCommentHandling.Skip,
            PropertyNameCaseInsensitive = true,
            IncludeFields = true,
            AllowTrailingCommas = true,
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter(), new Converters.Vector3Converter(), new Converters.Vector2Converter(), new Converters.ColorConverter() }
        };

        public static T Deserialize<T>(string json, JsonSerializerOptions options = null) =>
            System.Text.Json.JsonSerializer.Deserialize<T>(json, options ?? DefaultSerializerSettings);
    }
}

namespace GTFO.API.JSON.Converters
{
    /// <summary>Reads a text as a number (its ID), a string (untranslated text), or an object.</summary>
    public class LocalizedTextConverter : JsonConverter<Localization.LocalizedText>
    {
        public override Localization.LocalizedText Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.Number: return new() { Id = reader.GetUInt32() };
                case JsonTokenType.String: return new() { UntranslatedText = reader.GetString() };
                default:
                    using (var doc = JsonDocument.ParseValue(ref reader))
                    {
                        var text = new Localization.LocalizedText();
                        foreach (var p in doc.RootElement.EnumerateObject())
                        {
                            if (p.NameEquals("Id") || p.NameEquals("id")) text.Id = p.Value.GetUInt32();
                            else if (p.Value.ValueKind == JsonValueKind.String) text.UntranslatedText = p.Value.GetString();
                        }
                        return text;
                    }
            }
        }

        public override void Write(Utf8JsonWriter writer, Localization.LocalizedText value, JsonSerializerOptions options)
        {
            if (value.Id != 0) writer.WriteNumberValue(value.Id);
            else writer.WriteStringValue(value.UntranslatedText);
        }
    }

    public abstract class FloatsConverter<T> : JsonConverter<T>
    {
        protected abstract string[] Names { get; }
        protected abstract T Make(float[] values);
        protected abstract float[] Values(T value);

        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var values = new float[Names.Length];
            if (Names.Length == 4) values[3] = 1f;
            using var doc = JsonDocument.ParseValue(ref reader);
            if (doc.RootElement.ValueKind == JsonValueKind.String)
            {
                var parts = doc.RootElement.GetString().Trim('(', ')', ' ').Split(',', StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parts.Length && i < values.Length; i++) values[i] = float.Parse(parts[i], System.Globalization.CultureInfo.InvariantCulture);
            }
            else
                foreach (var p in doc.RootElement.EnumerateObject())
                {
                    int i = Array.FindIndex(Names, n => string.Equals(n, p.Name, StringComparison.OrdinalIgnoreCase));
                    if (i >= 0) values[i] = p.Value.GetSingle();
                }
            return Make(values);
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            var values = Values(value);
            for (int i = 0; i < Names.Length; i++) writer.WriteNumber(Names[i], values[i]);
            writer.WriteEndObject();
        }
    }

    public class Vector3Converter : FloatsConverter<Vector3>
    {
        protected override string[] Names => new[] { "x", "y", "z" };
        protected override Vector3 Make(float[] v) => new(v[0], v[1], v[2]);
        protected override float[] Values(Vector3 v) => new[] { v.x, v.y, v.z };
    }

    public class Vector2Converter : FloatsConverter<Vector2>
    {
        protected override string[] Names => new[] { "x", "y" };
        protected override Vector2 Make(float[] v) => new(v[0], v[1]);
        protected override float[] Values(Vector2 v) => new[] { v.x, v.y };
    }

    public class ColorConverter : FloatsConverter<Color>
    {
        protected override string[] Names => new[] { "r", "g", "b", "a" };
        protected override Color Make(float[] v) => new(v[0], v[1], v[2], v[3]);
        protected override float[] Values(Color v) => new[] { v.r, v.g, v.b, v.a };
    }
}

namespace InjectLib.JsonNETInjection
{
    using InjectLib.JsonNETInjection.Converter;
    using InjectLib.JsonNETInjection.Handler;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Reads the game's JSON data the way the game does (JSON.NET), with the registered enum converters
    /// and the per-type handlers that run on each object read.
    /// </summary>
    public static class JsonInjector
    {
        static readonly Dictionary<Type, Newtonsoft.Json.JsonConverter> converters = new();
        static readonly Dictionary<Type, List<Action<object, JToken>>> handlers = new();

        public static void SetConverter<T>(Il2CppJsonUnmanagedTypeConverter<T> converter) => converters[typeof(T)] = converter;

        public static void AddHandler<T>(Il2CppJsonReferenceTypeHandler<T> handler) where T : Il2CppSystem.Object
        {
            if (!handlers.TryGetValue(typeof(T), out var list)) handlers[typeof(T)] = list = new();
            list.Add((result, token) => handler.OnRead((Il2CppSystem.Object)result, new Il2CppJsonNet.Linq.JToken(token)));
        }

        static JsonSerializerSettings Settings => new()
        {
            Converters = converters.Values.Append(new HandlerConverter()).Append(new Newtonsoft.Json.Converters.StringEnumConverter()).ToList(),
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };

        public static object Deserialize(string json, Type type) => JsonConvert.DeserializeObject(json, type, Settings);
        public static T Deserialize<T>(string json) => (T)Deserialize(json, typeof(T));
        public static string Serialize(object value) => JsonConvert.SerializeObject(value, Settings);

        /// <summary>Reads an object, then runs the handlers registered for its type.</summary>
        class HandlerConverter : Newtonsoft.Json.JsonConverter
        {
            public override bool CanWrite => false;
            public override bool CanConvert(Type objectType) => handlers.ContainsKey(objectType);
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) return null;
                var token = JToken.Load(reader);
                var result = existingValue ?? Activator.CreateInstance(objectType);
                using (var inner = token.CreateReader()) serializer.Populate(inner, result);
                foreach (var handler in handlers[objectType]) handler(result, token);
                return result;
            }
            public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer) => throw new NotSupportedException();
        }
    }
}

namespace InjectLib.JsonNETInjection.Converter
{
    using Il2CppJsonNet;
    using Il2CppJsonNet.Linq;

    public abstract class Il2CppJsonUnmanagedTypeConverter<T> : Newtonsoft.Json.JsonConverter
    {
        protected abstract T Read(JToken jToken, T existingValue, JsonSerializer serializer);
        protected abstract void Write(JsonWriter writer, T value, JsonSerializer serializer);
        protected abstract Il2CppSystem.Object ToIl2CppObject(T value);

        public override bool CanConvert(Type objectType) => objectType == typeof(T);
        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer) =>
            Read(new JToken(Newtonsoft.Json.Linq.JToken.Load(reader)), existingValue is T t ? t : default, new JsonSerializer());
        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer) =>
            Write(new JsonWriter(writer), (T)value, new JsonSerializer());
    }
}

namespace InjectLib.JsonNETInjection.Handler
{
    public abstract class Il2CppJsonReferenceTypeHandler<T> where T : Il2CppSystem.Object
    {
        public abstract void OnRead(in Il2CppSystem.Object result, in Il2CppJsonNet.Linq.JToken jToken);
    }
}

namespace InjectLib.JsonNETInjection.Supports
{
    /// <summary>
    /// Lets System.Text.Json hand the game's own data types (events, waves, ...) to JSON.NET, so the
    /// injected converter and handlers run on them inside the plug-in's config files too.
    /// </summary>
    public class InjectLibConnector : JsonConverterFactory
    {
        public override bool CanConvert(Type typeToConvert) => typeof(Il2CppObjectBase).IsAssignableFrom(typeToConvert) && typeToConvert.Namespace == "GameData";
        public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
            (JsonConverter)Activator.CreateInstance(typeof(Connector<>).MakeGenericType(typeToConvert));

        class Connector<T> : JsonConverter<T>
        {
            public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                using var doc = JsonDocument.ParseValue(ref reader);
                return InjectLib.JsonNETInjection.JsonInjector.Deserialize<T>(doc.RootElement.GetRawText());
            }
            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
            {
                using var doc = JsonDocument.Parse(InjectLib.JsonNETInjection.JsonInjector.Serialize(value));
                doc.RootElement.WriteTo(writer);
            }
        }
    }
}

namespace Il2CppJsonNet
{
    /// <summary>
    /// This is an empty class here, unlike JSON.NET's serializer, which carries settings and its
    /// own read and write methods.
    /// </summary>
    public class JsonSerializer { }

    /// <summary>
    /// Only WriteValue(int) is offered here, whereas the game's JSON.NET writer has overloads for
    /// every value type.
    /// </summary>
    public class JsonWriter
    {
        readonly Newtonsoft.Json.JsonWriter writer;
        public JsonWriter(Newtonsoft.Json.JsonWriter writer) => this.writer = writer;
        public void WriteValue(int value) => writer.WriteValue(value);
    }
}

namespace Il2CppJsonNet.Linq
{
    /// <summary>
    /// Only two of JSON.NET's token types are named here. Any other type read from a token casts to
    /// an unnamed value of this enum.
    /// </summary>
    public enum JTokenType
    {
        Integer = Newtonsoft.Json.Linq.JTokenType.Integer,
        String = Newtonsoft.Json.Linq.JTokenType.String,
    }

    /// <summary>A JSON.NET token as the game's JSON library hands it over.</summary>
    public class JToken
    {
        readonly Newtonsoft.Json.Linq.JToken token;
        public JToken(Newtonsoft.Json.Linq.JToken token) => this.token = token;
        public JTokenType Type => (JTokenType)token.Type;
        /// <summary>
        /// Only the int and string conversions exist here; JSON.NET's JToken also converts to the
        /// other value types and has indexers.
        /// </summary>
        public static explicit operator int(JToken t) => (int)t.token;
        public static explicit operator string(JToken t) => (string)t.token;
        public override string ToString() => token.ToString();
    }
}
