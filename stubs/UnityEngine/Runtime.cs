// Stand-in for the game engine: time, input, the application, logging, resources, asset bundles,
// the WWW downloader and the Java bridge, as the game's scripts use them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
    }

    public enum KeyCode
    {
        B = 98
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        /// <summary>
        /// Stand-in only: the host presses a key for the next frame.
        /// </summary>
        public static void PressKey(KeyCode key) { pressed.Add(key); }

        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("[Warning] " + message); }
        public static void LogError(object message) { Console.WriteLine("[Error] " + message); }

        /// <summary>
        /// Nothing to draw.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        WindowsWebPlayer = 5,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application
    {
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        /// <summary>
        /// Set by the host.
        /// </summary>
        public static string persistentDataPath { get; set; }
        public static string streamingAssetsPath { get; set; }
        public static string dataPath { get; set; }

        /// <summary>
        /// Stand-in only: whether Quit was called, for the host to stop.
        /// </summary>
        public static bool quitRequested { get; internal set; }

        public static void Quit()
        {
            foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
            {
                mb.SendMessage("OnApplicationQuit");
            }
            quitRequested = true;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(byte[] bytes) { this.bytes = bytes; }

        public byte[] bytes { get; private set; }
        public string text { get { return new StreamReader(new MemoryStream(bytes), Encoding.UTF8).ReadToEnd(); } }

        public override string ToString() { return text; }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        public int width { get; private set; }
        public int height { get; private set; }

        internal static bool IsPng(byte[] bytes)
        {
            return bytes.Length > 24 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
        }

        /// <summary>
        /// The size from the PNG's header chunk.
        /// </summary>
        internal static Texture2D FromPng(byte[] bytes)
        {
            Func<int, int> int32 = i => bytes[i] << 24 | bytes[i + 1] << 16 | bytes[i + 2] << 8 | bytes[i + 3];
            return new Texture2D(int32(16), int32(20));
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, name = texture.name };
        }
    }

    /// <summary>
    /// No real bundle format here: the main asset is a Texture2D when the bytes are a PNG, else a
    /// TextAsset of the bytes.
    /// </summary>
    public class AssetBundle : Object
    {
        public Object mainAsset { get; private set; }

        internal static AssetBundle FromBytes(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            return new AssetBundle { mainAsset = Texture2D.IsPng(bytes) ? Texture2D.FromPng(bytes) : new TextAsset(bytes) };
        }

        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
        {
            return new AssetBundleCreateRequest(FromBytes(binary));
        }

        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; }

        public AssetBundle assetBundle { get; private set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Stand-in only: the game's Resources folder, beside the program unless the host sets
        /// another.
        /// </summary>
        public static string folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// .txt, .xml and .bytes give a TextAsset, .png a Texture2D, .view a GameObject read from
        /// the plain view format; null when nothing of that name is there.
        /// </summary>
        public static Object Load(string path)
        {
            string file = new[] { ".txt", ".xml", ".bytes", ".png", ".view" }
                .Select(ext => Path.Combine(folder, path + ext)).FirstOrDefault(File.Exists);
            if (file == null)
            {
                return null;
            }
            Object asset;
            if (file.EndsWith(".view"))
            {
                asset = LoadView(path.Split('/').Last(), File.ReadAllLines(file));
            }
            else if (file.EndsWith(".png"))
            {
                asset = Texture2D.FromPng(File.ReadAllBytes(file));
            }
            else
            {
                asset = new TextAsset(File.ReadAllBytes(file));
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            return asset;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = Load(path);
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        public static void UnloadAsset(Object assetToUnload) { }

        /// <summary>
        /// One line a child: "path/of/child: Component Component key=x,y[,z]". A RectTransform
        /// among the components makes the child's transform one; sizeDelta and localPosition set
        /// its values. The view itself is the root, kept out of the scene like any asset.
        /// </summary>
        private static GameObject LoadView(string name, string[] lines)
        {
            GameObject root = new GameObject(name, false, true);
            foreach (string line in lines.Where(l => l.Contains(':') && !l.StartsWith("#")))
            {
                string path = line.Substring(0, line.IndexOf(':'));
                string[] words = line.Substring(path.Length + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                int slash = path.LastIndexOf('/');
                Transform parent = slash < 0 ? root.transform : root.transform.FindChild(path.Substring(0, slash));
                GameObject go = new GameObject(path.Substring(slash + 1), false, words.Contains("RectTransform"));
                go.transform.Adopt(parent);
                foreach (string word in words)
                {
                    string[] kv = word.Split('=');
                    if (kv.Length == 2)
                    {
                        float[] v = kv[1].Split(',').Select(float.Parse).Concat(new float[] { 0, 0 }).ToArray();
                        if (kv[0] == "sizeDelta") ((RectTransform)go.transform).sizeDelta = new Vector2(v[0], v[1]);
                        if (kv[0] == "localPosition") go.transform.localPosition = new Vector3(v[0], v[1], v[2]);
                    }
                    else if (word != "RectTransform")
                    {
                        Type type = typeof(Object).Assembly.GetType("UnityEngine." + word) ?? typeof(Object).Assembly.GetType("UnityEngine.UI." + word);
                        go.AddComponent(type);
                    }
                }
            }
            return root;
        }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }

    /// <summary>
    /// Fetched in the constructor: http(s) through HttpClient (a form makes it a form-urlencoded
    /// POST), file:// from disk with any query left off. A failure sets error and leaves no bytes.
    /// </summary>
    public class WWW
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private AssetBundle bundle;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            bytes = new byte[0];
            try
            {
                if (url.StartsWith("file://"))
                {
                    string path = url.Substring("file://".Length).Split('?')[0];
                    bytes = File.ReadAllBytes(path);
                    return;
                }
                HttpResponseMessage response = form == null
                    ? client.GetAsync(url).Result
                    : client.PostAsync(url, new FormUrlEncodedContent(form.fields)).Result;
                if (response.IsSuccessStatusCode)
                {
                    bytes = response.Content.ReadAsByteArrayAsync().Result;
                }
                else
                {
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
            }
        }

        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public bool isDone { get { return true; } }

        /// <summary>
        /// The same rule as AssetBundle.CreateFromMemory; null when nothing was fetched.
        /// </summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null)
                {
                    bundle = AssetBundle.FromBytes(bytes);
                }
                return bundle;
            }
        }
    }

    /// <summary>
    /// The Java side is not here: its statics come from a table the host fills, and a missing one
    /// throws as it would off the device.
    /// </summary>
    public class AndroidJavaClass
    {
        /// <summary>
        /// Stand-in only: "class.field" -> value.
        /// </summary>
        public static readonly Dictionary<string, object> statics = new Dictionary<string, object>();

        private readonly string className;

        public AndroidJavaClass(string className) { this.className = className; }

        public T GetStatic<T>(string fieldName)
        {
            object value;
            if (!statics.TryGetValue(className + "." + fieldName, out value))
            {
                throw new InvalidOperationException("java.lang.ClassNotFoundException: " + className);
            }
            return (T)value;
        }
    }
}
