// Stand-in for Unity's Debug, Application, PlayerPrefs (a JSON file under persistentDataPath),
// Resources (the project's Resources folder and the host's prefabs) and SceneManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Logging writes a prefixed console line and passes the text on to Application's listeners.
    /// PlayerPrefs values load from a JSON file on first use and are written only by Save.
    /// Resources indexes the files under root once per root and caches each loaded asset.
    /// </summary>
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static readonly object gate = new object();
        static void Write(LogType type, string text)
        {
            string line = type switch { LogType.Warning => "Warning: ", LogType.Error => "Error: ", LogType.Exception => "Exception: ", _ => "" } + text;
            lock (gate) Console.Out.WriteLine(line);
            Application.Report(text, type);
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}\n{exception.StackTrace}");
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// Listeners always get an empty stack trace here, and LogException puts its trace into the
        /// message text, unlike Unity, which passes the trace as the stackTrace argument.
        /// </summary>
        internal static void Report(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);

        static readonly string home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "RobotPet");
        static string persistent = home, data = Path.Combine(home, "Data");

        public static string persistentDataPath { get { Directory.CreateDirectory(persistent); return persistent; } }
        public static string dataPath { get { Directory.CreateDirectory(data); return data; } }

        /// <summary>The host's and the tests' setting: where runtime files (PlayerPrefs, screenshots, temp audio) go.</summary>
        public static void SetDataFolders(string persistentDataPath, string dataPath)
        {
            persistent = persistentDataPath;
            data = dataPath;
            PlayerPrefs.Unload();
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var kv in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)))
                        values[kv.Key] = kv.Value is long l ? (object)(int)l : kv.Value is double d ? (object)(float)d : kv.Value;
                return values;
            }
        }

        internal static void Unload() => values = null;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();
        // Floats are written with a decimal point (1.0), so they read back as floats.
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
    }

    public static class Resources
    {
        /// <summary>The Resources folder; the host copies the project's one beside its program.</summary>
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        static string indexedRoot;
        static List<(string key, string file)> index;

        // The folder's files (keys without extension), read once per root.
        static List<(string key, string file)> Files()
        {
            if (index != null && indexedRoot == root) return index;
            indexedRoot = root;
            index = !Directory.Exists(root) ? new List<(string, string)>() : Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Path.GetRelativePath(root, f).Replace('\\', '/'))
                .Select(rel => (rel.Substring(0, rel.Length - Path.GetExtension(rel).Length), Path.Combine(root, rel)))
                .ToList();
            return index;
        }

        static Object LoadFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            bool wantsTexture = type.IsAssignableFrom(typeof(Texture2D)), wantsAudio = type.IsAssignableFrom(typeof(AudioClip));
            // Only PNG or JPEG files load as textures and only WAV files as audio clips, and any
            // other file or requested type gives null, unlike Unity, which also loads text assets,
            // materials and other imported assets.
            if (!((wantsTexture && (ext == ".png" || ext == ".jpg" || ext == ".jpeg")) || (wantsAudio && ext == ".wav"))) return null;
            if (cache.TryGetValue(file, out var cached)) return cached;
            string name = Path.GetFileNameWithoutExtension(file);
            Object asset;
            if (ext == ".wav") asset = AudioClip.FromWav(File.ReadAllBytes(file), name);
            else
            {
                var tex = new Texture2D(2, 2) { name = name };
                asset = tex.LoadImage(File.ReadAllBytes(file)) ? tex : null;
            }
            return cache[file] = asset;
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            if (type.IsAssignableFrom(typeof(GameObject)) && Engine.FindPrefab(path) is GameObject prefab) return prefab;
            foreach (var (key, file) in Files())
                if (string.Equals(key, path, StringComparison.OrdinalIgnoreCase) && LoadFile(file, type) is Object o) return o;
            return null;
        }

        // A folder's assets, those of its sub-folders included.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            // An empty path becomes "/", which no key starts with, so LoadAll("") finds no files,
            // unlike Unity, where it loads the whole Resources folder.
            string folder = path.TrimEnd('/') + "/";
            var found = Files().Where(f => f.key.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                .Select(f => LoadFile(f.file, typeof(T))).OfType<T>().ToList();
            if (typeof(T).IsAssignableFrom(typeof(GameObject))) found.AddRange(Engine.PrefabsIn(path).OfType<T>());
            return found.ToArray();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.RequestScene(Engine.SceneIndex(sceneName));
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestScene(sceneBuildIndex);
        public static Scene GetActiveScene() => new Scene { name = Engine.activeSceneName, buildIndex = Engine.activeSceneIndex };
    }
}
