// Stand-in for the engine's platform services: Debug, Application, PlayerPrefs, Resources, Screen, SystemInfo, Input, TextAsset and the editor attributes (engine not available here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    public class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } }
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public sealed class ExecuteInEditMode : Attribute { }
    public sealed class DisallowMultipleComponent : Attribute { }
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName, int order) { } }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type[] Types;

        public RequireComponent(Type requiredComponent)
        {
            Types = new[] { requiredComponent };
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            Types = new[] { requiredComponent, requiredComponent2 };
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
        {
            Types = new[] { requiredComponent, requiredComponent2, requiredComponent3 };
        }
    }

    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// Always true in this stub, whereas Unity gives false in a player build that is not a
        /// development build.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        /// <summary>
        /// Draws nothing in this stub; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true)
        {
        }

        private static void Write(LogType type, object message)
        {
            var text = message is Exception exception ? $"{exception.GetType().Name}: {exception.Message}" : message?.ToString() ?? "Null";
            var stack = message is Exception e ? e.StackTrace ?? "" : "";
            Application.RaiseLog(text, stack, type);
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    public enum SystemLanguage
    {
        Afrikaans, English
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// In this stub persistentDataPath, platform, identifier, version and systemLanguage are
        /// settable, with fixed defaults (a folder under the system temp path, Android, English).
        /// In Unity they are read-only and come from the device and the project.
        /// </summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "game-data");
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static string identifier { get; set; } = "com.game.spaceships";
        public static string version { get; set; } = "1.0";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = 30;

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineLoop.QuitRequested = true;
        }

        /// <summary>
        /// Only logs the address in this stub, whereas Unity opens it in the browser or the app
        /// that handles it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);

        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback callback)
        {
            // Always reports no support and returns false in this stub, as Unity does only on
            // platforms without an advertising identifier.
            callback?.Invoke("", false, "advertising identifier not supported");
            return false;
        }

        internal static void RaiseLog(string text, string stack, LogType type)
        {
            LogWriter?.Invoke(type, text, stack);
            logMessageReceived?.Invoke(text, stack, type);
        }

        public static Action<LogType, string, string> LogWriter = (type, text, stack) =>
            Console.WriteLine(type == LogType.Log ? text : $"[{type}] {text}{(stack == "" ? "" : "\n" + stack)}");
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Unlike Unity's platform store, this stub keeps the values in PlayerPrefs.json under
        /// persistentDataPath. The file is read once on first use and written only by Save. Reload
        /// has no Unity counterpart.
        /// </summary>
        private static Dictionary<string, object> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return _values;
            }
        }

        public static void Reload() => _values = null;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            _bytes = System.Text.Encoding.UTF8.GetBytes(text ?? "");
        }

        public TextAsset(byte[] bytes)
        {
            _bytes = bytes;
        }

        public string text => System.Text.Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF');

        public override string ToString() => text;
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> _registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly string[] TextExtensions = { ".json", ".txt", ".bytes", ".csv", ".xml" };

        /// <summary>
        /// Roots, Placeholder and Register have no Unity counterpart. Load tries registered assets,
        /// then a TextAsset file under each root, then Placeholder. Unity loads from Resources
        /// folders in the build.
        /// </summary>
        public static List<string> Roots { get; } = new List<string>();

        public static Func<string, Type, Object> Placeholder;

        public static void Register(string path, Object asset) => _registered[path.Trim('/')] = asset;

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            path = path.Trim('/');
            if (_registered.TryGetValue(path, out var asset))
            {
                return Convert(asset, type);
            }
            if (typeof(TextAsset).IsAssignableFrom(type) || type == typeof(Object))
            {
                var file = FindFile(path);
                if (file != null)
                {
                    return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
                }
            }
            var placeholder = Placeholder?.Invoke(path, type);
            if (placeholder != null)
            {
                _registered[path] = placeholder;
                return Convert(placeholder, type);
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = path.Trim('/');
            var result = new List<T>();
            result.AddRange(_registered.Where(p => IsInFolder(p.Key, path)).Select(p => Convert(p.Value, typeof(T))).OfType<T>());
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                foreach (var root in Roots)
                {
                    var folder = Path.Combine(root, path);
                    if (!Directory.Exists(folder))
                    {
                        continue;
                    }
                    foreach (var file in Directory.GetFiles(folder).Where(f => TextExtensions.Contains(Path.GetExtension(f))).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        result.Add((T)(Object)new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) });
                    }
                }
            }
            return result.ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            EngineLoop.FindObjects(typeof(T), true).Concat(_registered.Values.Where(v => v is T)).Distinct().Cast<T>().ToArray();

        private static bool IsInFolder(string key, string folder)
        {
            var slash = key.LastIndexOf('/');
            return (slash < 0 ? "" : key.Substring(0, slash)).Equals(folder, StringComparison.OrdinalIgnoreCase);
        }

        private static Object Convert(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset))
            {
                return asset;
            }
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
            {
                return go.GetComponent(type);
            }
            return null;
        }

        private static string FindFile(string path)
        {
            foreach (var root in Roots)
            {
                foreach (var extension in TextExtensions)
                {
                    var file = Path.Combine(root, path + extension);
                    if (File.Exists(file))
                    {
                        return file;
                    }
                }
            }
            return null;
        }
    }

    public enum DeviceType { Unknown, Handheld }

    /// <summary>
    /// Gives fixed values where Unity reads the device: 4096 MB of memory, no vibration, shadows,
    /// compute shaders or 3D textures, and every texture format reported as supported.
    /// </summary>
    public static class SystemInfo
    {
        public static int systemMemorySize => 4096;
        public static bool supportsVibration => false;
        public static bool supportsShadows => false;
        public static bool supportsComputeShaders => false;
        public static string processorType => Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? "host";
        public static int processorCount => Environment.ProcessorCount;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int maxTextureSize => 4096;
        public static int graphicsShaderLevel => 0;
        public static int graphicsMemorySize => 0;
        public static string graphicsDeviceVersion => "none";
        public static string graphicsDeviceName => "none";
        public static DeviceType deviceType => DeviceType.Handheld;
        public static bool supports3DTextures => false;
        public static bool SupportsTextureFormat(TextureFormat format) => true;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }

    public static class Screen
    {
        /// <summary>
        /// Settable in this stub, with a default of 1280 by 720, whereas Unity's are read-only.
        /// safeArea is always the whole screen here, not the device's safe area.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 160f;
        public static int sleepTimeout { get; set; }
        public static Rect safeArea => new Rect(0, 0, width, height);
    }

    public enum TouchPhase { Began, Moved, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public float radius { get; set; }
        public int tapCount { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    // Immediate-mode debug GUI: there is no screen to draw on, so a box only writes its text to the log once.
    public static class GUI
    {
        private static readonly HashSet<string> _shown = new HashSet<string>();

        public static void Box(Rect position, string text)
        {
            if (_shown.Add(text))
            {
                Debug.Log("[GUI] " + text);
            }
        }
    }

    // The engine's JSON utility: public and [SerializeField] fields of [Serializable] types, as the engine serializes them.
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new SerializedFieldsResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string ToJson(object obj, bool prettyPrint = false) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        public static void FromJsonOverwrite(string json, object objectToOverwrite) =>
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings);

        private class SerializedFieldsResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            protected override List<System.Reflection.MemberInfo> GetSerializableMembers(Type objectType) =>
                SerializedFields.Of(objectType).Cast<System.Reflection.MemberInfo>().ToList();

            protected override Newtonsoft.Json.Serialization.JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.PropertyName = member.Name;
                property.Readable = property.Writable = true;
                return property;
            }
        }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _keysHeld = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _keysUp = new HashSet<KeyCode>();
        private static readonly bool[] _buttons = new bool[3];
        private static readonly bool[] _buttonsDown = new bool[3];
        private static readonly bool[] _buttonsUp = new bool[3];
        /// <summary>
        /// Nothing in this class adds to this list, so touchCount is always 0 and every GetTouch
        /// call throws.
        /// </summary>
        private static readonly List<Touch> _touches = new List<Touch>();

        static Input()
        {
            EngineLoop.FrameEnd += ClearFrameState;
        }

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static int touchCount => _touches.Count;

        public static Touch GetTouch(int index) => _touches[index];
        public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);
        public static bool GetKey(KeyCode key) => _keysHeld.Contains(key);
        public static bool GetKeyUp(KeyCode key) => _keysUp.Contains(key);
        public static bool GetMouseButton(int button) => _buttons[button];
        public static bool GetMouseButtonDown(int button) => _buttonsDown[button];
        public static bool GetMouseButtonUp(int button) => _buttonsUp[button];
        /// <summary>
        /// Gives 0 for every name in this stub, whereas Unity gives the axis value and throws for
        /// an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;

        /// <summary>
        /// Has no Unity counterpart, nor do ReleaseKey and SetMouseButton: they feed the state that
        /// GetKey and GetMouseButton report. The down and up flags are cleared at each frame end.
        /// </summary>
        public static void PressKey(KeyCode key)
        {
            _keysDown.Add(key);
            _keysHeld.Add(key);
        }

        public static void ReleaseKey(KeyCode key)
        {
            _keysHeld.Remove(key);
            _keysUp.Add(key);
        }

        public static void SetMouseButton(int button, bool pressed)
        {
            if (_buttons[button] == pressed)
            {
                return;
            }
            _buttons[button] = pressed;
            (pressed ? _buttonsDown : _buttonsUp)[button] = true;
        }

        private static void ClearFrameState()
        {
            _keysDown.Clear();
            _keysUp.Clear();
            Array.Clear(_buttonsDown, 0, 3);
            Array.Clear(_buttonsUp, 0, 3);
            mouseScrollDelta = Vector2.zero;
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}

namespace UnityEngine.TestTools
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class UnityTestAttribute : Attribute
    {
    }
}

namespace UnityEngine.Assertions
{
    // The engine's assertion namespace; the files that import it call none of its members.
    internal static class AssertionsNamespaceMarker
    {
    }
}
