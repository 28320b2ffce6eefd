// Stand-in for the game's update server, on localhost: serves cfg.xml, common.xml, platform.xml,
// the GameLoader and a language file, and prints the bug reports posted to it. Query strings are
// ignored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

/// <summary>
/// Runs the request loop on a background thread. Each request's path is added to requests. A POST
/// body is split into URL-decoded form fields, which are printed, stored in bugReports and answered
/// with ok. A GET is matched by exact path to the generated XML or to the bytes read in the
/// constructor, and any other path gets 404. The XML links use Url() on the same port, so
/// platform.xml, cfg.xml and common.xml lead to each other and to GameLoader.dll, whose MD5 is
/// computed once.
/// </summary>
public class UpdateServer
{
    public const int DefaultPort = 8765;

    private readonly HttpListener listener = new HttpListener();
    private readonly byte[] gameLoader;
    private readonly byte[] language;

    public readonly int port;
    public readonly string gameLoaderMd5;
    /// <summary>
    /// Each request's path, in order.
    /// </summary>
    public readonly List<string> requests = new List<string>();
    /// <summary>
    /// Each posted bug report's fields.
    /// </summary>
    public readonly List<Dictionary<string, string>> bugReports = new List<Dictionary<string, string>>();

    /// <summary>
    /// Serves the GameLoader and language file that lie beside the program.
    /// </summary>
    public UpdateServer(int port)
    {
        this.port = port;
        gameLoader = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "GameLoader.dll"));
        language = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "system_lang_cn.txt"));
        gameLoaderMd5 = Convert.ToHexString(MD5.HashData(gameLoader)).ToLower();
    }

    public string Url(string file)
    {
        return "http://localhost:" + port + "/" + file;
    }

    public string CfgXml
    {
        get
        {
            return "<root>\n  <parent>" + Url("common.xml") + "</parent>\n"
                + "  <floatNotice>Tip: the update server runs on this machine.\nTip: bug reports are printed by the update server.</floatNotice>\n</root>\n";
        }
    }

    public string CommonXml
    {
        get
        {
            return "<root>\n  <ProgramVersion>1.0.0</ProgramVersion>\n  <ResourceVersion>1.0.0</ResourceVersion>\n"
                + "  <GameLoaderVersion>1.0.1</GameLoaderVersion>\n  <ProgressBarBgVersion>1.0.0</ProgressBarBgVersion>\n"
                + "  <GameLoaderUrl>" + Url("GameLoader.dll") + "</GameLoaderUrl>\n"
                + "  <GameLoaderMd5>" + gameLoaderMd5 + "</GameLoaderMd5>\n  <IsCheckGameLoaderMd5>1</IsCheckGameLoaderMd5>\n"
                + "  <UploadLogUrl>" + Url("head/error.php") + "</UploadLogUrl>\n  <NeedUploadLog>1</NeedUploadLog>\n</root>\n";
        }
    }

    /// <summary>
    /// The cfg.xml URL of each platform.
    /// </summary>
    public string PlatformXml
    {
        get { return "<root>\n  <game_android>" + Url("cfg.xml") + "</game_android>\n</root>\n"; }
    }

    public void Start()
    {
        listener.Prefixes.Add("http://localhost:" + port + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        listener.Stop();
    }

    private void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (HttpListenerException)
            {
                return;
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            Handle(context);
        }
    }

    private void Handle(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath.TrimStart('/');
        lock (requests)
        {
            requests.Add(path);
        }
        byte[] body;
        if (context.Request.HttpMethod == "POST")
        {
            string form = new StreamReader(context.Request.InputStream).ReadToEnd();
            Dictionary<string, string> fields = form.Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(f => f.Split('=', 2))
                .ToDictionary(kv => WebUtility.UrlDecode(kv[0]), kv => WebUtility.UrlDecode(kv.Length > 1 ? kv[1] : ""));
            Console.WriteLine("[UpdateServer] bug report to /" + path + ":");
            foreach (KeyValuePair<string, string> field in fields)
            {
                Console.WriteLine("  " + field.Key + " = " + field.Value);
            }
            lock (bugReports)
            {
                bugReports.Add(fields);
            }
            body = Encoding.UTF8.GetBytes("ok");
        }
        else
        {
            switch (path)
            {
                case "cfg.xml": body = Encoding.UTF8.GetBytes(CfgXml); break;
                case "common.xml": body = Encoding.UTF8.GetBytes(CommonXml); break;
                case "platform.xml": body = Encoding.UTF8.GetBytes(PlatformXml); break;
                case "GameLoader.dll": body = gameLoader; break;
                case "system_lang_cn.txt": body = language; break;
                default: body = null; break;
            }
        }
        if (body == null)
        {
            context.Response.StatusCode = 404;
            body = Encoding.UTF8.GetBytes("not found");
        }
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    /// <summary>
    /// Serves on the port given on the command line (8765 by default, the one system_config.xml
    /// names) until stopped.
    /// </summary>
    public static void Main(string[] args)
    {
        UpdateServer server = new UpdateServer(args.Length > 0 ? int.Parse(args[0]) : DefaultPort);
        server.Start();
        Console.WriteLine("[UpdateServer] listening on " + server.Url(""));
        Thread.Sleep(Timeout.Infinite);
    }
}
