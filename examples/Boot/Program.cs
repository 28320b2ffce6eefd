// The start: does the engine's part only. It sets the application's paths, creates the first
// scene's object with Driver, and runs frames until the game's next stage (LoaderDriver) has taken
// over, the application quit, or the frame limit passed.
//   dotnet run --project examples/Boot [persistent data folder]
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string baseDir = AppContext.BaseDirectory;
        Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(baseDir, "PersistentData"));
        Application.streamingAssetsPath = Path.Combine(baseDir, "StreamingAssets");
        Application.dataPath = baseDir;
        // A setting: bug reports go to the update server's host until common.xml names their URL.
        string cfgUrl = XMLLoader.Parse(Resources.Load("system_config").ToString()).GetNode("config>0>cfg>0").GetValue("@url");
        GameLoader.LogUploader.GetInstance().UploadLogUrl = new Uri(cfgUrl).GetLeftPart(UriPartial.Authority) + "/head/error.php";

        GameObject go = new GameObject("Driver");
        go.AddComponent<Driver>();
        for (int frame = 1; frame <= 300; frame++)
        {
            EngineHost.Frame(1f / 30);
            if (go.GetComponents<MonoBehaviour>().Any(c => c.GetType().Name == "LoaderDriver"))
            {
                Console.WriteLine("[Boot] LoaderDriver took over at frame " + frame);
                return 0;
            }
            if (Application.quitRequested)
            {
                Console.WriteLine("[Boot] the application quit at frame " + frame);
                return 1;
            }
        }
        Console.WriteLine("[Boot] stopped at the frame limit without a hand-over");
        return 1;
    }
}
