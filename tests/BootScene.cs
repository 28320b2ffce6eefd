using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in's scene is static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts Driver as the engine does, in a new scene with folders of its own, against one stand-in
/// update server on a free localhost port.
/// </summary>
static class BootScene
{
    public static readonly UpdateServer Server = StartServer();
    public static readonly string GameLoaderDll = Path.Combine(System.AppContext.BaseDirectory, "GameLoader.dll");
    public const string DeadCfgUrl = "http://localhost:1/cfg.xml";

    static UpdateServer StartServer()
    {
        UpdateServer server = new UpdateServer(FreePort());
        server.Start();
        return server;
    }

    public static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public static string Config(string file) { return Application.persistentDataPath + "/RuntimeResource/Config/" + file; }

    public static string PersistentGameLoader { get { return Application.persistentDataPath + "/RuntimeResource/Resources/" + Driver.GameLoaderName; } }

    /// <summary>
    /// A new scene and folders; the persistent system_config.xml names cfgUrl (the server's
    /// cfg.xml by default), and StreamingAssets holds the stand-in GameLoader.
    /// </summary>
    public static void New(string cfgUrl = null)
    {
        EngineHost.Clear();
        GameLoader.DriverLogger.Release();
        string root = Directory.CreateTempSubdirectory("boot").FullName;
        Application.persistentDataPath = root + "/persistent";
        Application.streamingAssetsPath = root + "/streaming";
        Application.dataPath = root;
        Write(Config("system_config.xml"), "<config><cfg url=\"" + (cfgUrl ?? Server.Url("cfg.xml")) + "\"/><useplatformflag is_use_platform_url=\"0\"/></config>");
        Write(Application.streamingAssetsPath + "/Resources/" + Driver.GameLoaderName, File.ReadAllBytes(GameLoaderDll));
        GameLoader.LogUploader.GetInstance().UploadLogUrl = Server.Url("head/error.php");
        GameLoader.LogUploader.GetInstance().NeedUploadLog = true;
        lock (Server.requests) Server.requests.Clear();
        lock (Server.bugReports) Server.bugReports.Clear();
    }

    /// <summary>
    /// Creates Driver and runs frames until LoaderDriver took over, the application quit, or five
    /// frames passed; returns LoaderDriver or null.
    /// </summary>
    public static MonoBehaviour Start()
    {
        GameObject go = new GameObject("Driver");
        go.AddComponent<Driver>();
        for (int i = 0; i < 5 && LoaderDriver(go) == null && !Application.quitRequested; i++)
        {
            EngineHost.Frame(0.1f);
        }
        return LoaderDriver(go);
    }

    static MonoBehaviour LoaderDriver(GameObject go)
    {
        return go.GetComponents<MonoBehaviour>().FirstOrDefault(c => c.GetType().Name == "LoaderDriver");
    }

    public static T Field<T>(object o, string name) { return (T)o.GetType().GetField(name).GetValue(o); }

    public static void Write(string path, string text) { Write(path, System.Text.Encoding.UTF8.GetBytes(text)); }

    public static void Write(string path, byte[] bytes)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, bytes);
    }

    public static string Resource(string file) { return File.ReadAllText(Path.Combine(Resources.folder, file)); }

    /// <summary>
    /// The local VersionInfo.xml saying the GameLoader is the server's version.
    /// </summary>
    public static void WriteUpToDateVersion()
    {
        Write(Config("VersionInfo.xml"), Resource("VersionInfo.xml").Replace("<GameLoaderVersion>1.0.0<", "<GameLoaderVersion>1.0.1<"));
    }

    public static string Text(string viewChild) { return GameObject.Find(viewChild.Split('/')[0]).transform.FindChild(viewChild.Substring(viewChild.IndexOf('/') + 1)).GetComponent<Text>().text; }

    public const string Box = "ConfirmBox(Clone)/Canvas/Pivot/";

    public static void Click(string button)
    {
        GameObject.Find("ConfirmBox(Clone)").transform.FindChild("Canvas/Pivot/" + button).GetComponent<Button>().onClick.Invoke();
    }
}
