/*
 * Each test calls BootScene.New to reset the scene, the folders and the shared server's logs, then
 * shapes local files or served XML and calls BootScene.Start. It then checks what LoaderDriver
 * received, the files written, the requests and bug reports the server saw, and any ConfirmBox
 * text. A null from Start means boot stopped before LoaderDriver took over. Tests run one at a
 * time, so requests and bugReports only hold the current scene's traffic.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Init.Update;
using UnityEngine;
using Xunit;

public class BootTests
{
    static readonly UpdateServer server = BootScene.Server;

    [Fact]
    public void FreshInstallDownloadsCheckedGameLoaderAndHandsOverToLoaderDriver()
    {
        BootScene.New();
        // A fresh scene has no VersionInfo.xml and no persistent GameLoader, so boot must fetch
        // cfg.xml and common.xml and download GameLoader.dll before handing over.
        MonoBehaviour loader = BootScene.Start();

        Assert.NotNull(loader);
        Assert.Equal(server.CfgXml, BootScene.Field<string>(loader, "cfgXml"));
        Assert.Equal(server.CommonXml, BootScene.Field<string>(loader, "commonXml"));
        // args is what Driver passed to LoaderDriver: index 5 is the language code, and index 6 is
        // the same list instance Driver loaded.
        object[] args = BootScene.Field<object[]>(loader, "args");
        Assert.Equal("cn", args[5]);
        Assert.Same(Driver.langList, args[6]);
        // Index 23 is the check_update entry of the language file, the index
        // LanguageUpdateAndVersionSpecificCommon also relies on.
        Assert.Equal("正在检查更新...", Driver.langList[23]);
        Assert.Contains("GameLoader.dll", server.requests);
        Assert.Equal(File.ReadAllBytes(BootScene.GameLoaderDll), File.ReadAllBytes(BootScene.PersistentGameLoader));
        XMLNode version = XMLLoader.Parse(File.ReadAllText(BootScene.Config("VersionInfo.xml")));
        // Parse puts the root under a document node, so the path starts with config>0; 1.0.1 is
        // the version common.xml advertises.
        Assert.Equal("1.0.1", version.GetNode("config>0>GameLoaderVersion>0")["_text"]);
        Assert.Equal("10%", BootScene.Text("ProgressBar(Clone)/Canvas/Pivot/Label"));
        string tips = XMLLoader.Parse(server.CfgXml).GetValue("root>0>floatNotice>0>_text");
        Assert.Equal(tips.Split('\n')[0], BootScene.Text("ProgressBar(Clone)/Canvas/Pivot/labFloatTip"));
    }

    [Fact]
    public void UpToDateLoadsThePersistentGameLoaderElseTheStreamingOneWithoutDownload()
    {
        BootScene.New();
        BootScene.WriteUpToDateVersion();
        // First round: the version is current and the GameLoader exists only in the persistent
        // folder, so reaching LoaderDriver without a download shows the persistent copy was
        // loaded.
        BootScene.Write(BootScene.PersistentGameLoader, File.ReadAllBytes(BootScene.GameLoaderDll));
        File.Delete(Application.streamingAssetsPath + "/Resources/" + Driver.GameLoaderName);
        Assert.NotNull(BootScene.Start());
        Assert.DoesNotContain("GameLoader.dll", server.requests);

        // Second round: with no persistent copy, the streaming one is used and is not copied to
        // the persistent folder.
        BootScene.New();
        BootScene.WriteUpToDateVersion();
        Assert.NotNull(BootScene.Start());
        Assert.DoesNotContain("GameLoader.dll", server.requests);
        Assert.False(File.Exists(BootScene.PersistentGameLoader));
    }

    [Fact]
    public void LocalVersionWithoutGameLoaderVersionDownloadsItAndRecordsIt()
    {
        BootScene.New();
        // With the tag removed, the local GameLoader version is unknown and must count as
        // outdated.
        BootScene.Write(BootScene.Config("VersionInfo.xml"), BootScene.Resource("VersionInfo.xml").Replace("<GameLoaderVersion>1.0.0</GameLoaderVersion>", ""));
        Assert.NotNull(BootScene.Start());

        Assert.Contains("GameLoader.dll", server.requests);
        XMLNode version = XMLLoader.Parse(File.ReadAllText(BootScene.Config("VersionInfo.xml")));
        Assert.Equal("1.0.1", version.GetNode("config>0>GameLoaderVersion>0")["_text"]);
    }

    [Fact]
    public void LanguageUpdateAndVersionSpecificCommon()
    {
        BootScene.New();
        string served = BootScene.Resource("system_lang_cn.txt");
        BootScene.Write(BootScene.Config("system_lang_cn.txt"), served.Replace("check_update:正在检查更新...", "check_update:old"));
        // A langMD5 of 0 differs from the local file's hash, which forces the language download;
        // the V1.0.0 entry names the server's common.xml.
        string versionCommon = "<langMD5>0</langMD5><langUrl>" + server.Url("system_lang_cn.txt") + "</langUrl><V1.0.0>" + server.Url("common.xml") + "</V1.0.0></root>";
        // The only 1.0.1 in CommonXml is GameLoaderVersion, so just that changes; versionCommon
        // carries its own closing root, so the added elements stay inside it.
        BootScene.Write(BootScene.Config("common.xml"), server.CommonXml.Replace("1.0.1<", "1.0.0<").Replace("</root>", versionCommon));

        MonoBehaviour loader = BootScene.Start();

        Assert.Equal("正在检查更新...", Driver.langList[23]);
        // StartsWith is used because FileUtils.WriteFile ends text with a newline, as the last
        // test shows.
        Assert.StartsWith(served, File.ReadAllText(BootScene.Config("system_lang_cn.txt")));
        Assert.NotNull(loader);
        // The loader ends up with the served common.xml rather than the local one, so the V1.0.0
        // entry was followed; its 1.0.1 then triggers the download.
        Assert.Equal(server.CommonXml, BootScene.Field<string>(loader, "commonXml"));
        Assert.Contains("GameLoader.dll", server.requests);
    }

    [Fact]
    public void PlatformConfigNamesTheCfgOfThePlatform()
    {
        BootScene.New();
        File.Delete(BootScene.Config("system_config.xml"));
        string packaged = Resources.folder;
        string resources = Application.dataPath + "/Resources";
        foreach (string file in Directory.GetFiles(packaged, "*", SearchOption.AllDirectories))
        {
            BootScene.Write(resources + file.Substring(packaged.Length), File.ReadAllBytes(file));
        }
        // The cfg URL is dead and the platform flag is 1, so boot can only succeed through the
        // cfg.xml that platform.xml lists for game_android.
        BootScene.Write(resources + "/system_config.xml", "<config><cfg url=\"" + BootScene.DeadCfgUrl + "\"/><useplatformflag is_use_platform_url=\"1\"/><platformcfg platform_url=\"" + server.Url("platform.xml") + "\"/></config>");
        AndroidJavaClass.statics["com.quavelix.utils.Config.platformName"] = "android";
        MonoBehaviour loader;
        try
        {
            Resources.folder = resources;
            loader = BootScene.Start();
        }
        finally
        {
            // Resources.folder is static, so it is restored even when Start throws, and later
            // tests read the packaged files again.
            Resources.folder = packaged;
        }

        Assert.NotNull(loader);
        Assert.Equal(new[] { "platform.xml", "cfg.xml" }, server.requests.Take(2));
    }

    [Fact]
    public void CfgUnreachableReportsAndOffersRetryAndExit()
    {
        // DeadCfgUrl points at port 1, so fetching cfg.xml fails and boot stops at a ConfirmBox.
        BootScene.New(BootScene.DeadCfgUrl);
        Assert.Null(BootScene.Start());

        Assert.Equal(Driver.langList[19] + "(E0003)", BootScene.Text(BootScene.Box + "labText"));
        Assert.Equal(Driver.langList[6], BootScene.Text(BootScene.Box + "btnOk/Label"));
        Assert.Equal(Driver.langList[7], BootScene.Text(BootScene.Box + "btnCancel/Label"));
        Assert.Contains(server.bugReports, r => r["bug"].Contains("code:1002"));
        int reports = server.bugReports.Count;

        // OK retries: after a frame another report has been posted, the box is still shown and the
        // application keeps running.
        BootScene.Click("btnOk");
        EngineHost.Frame(0.1f);
        Assert.True(server.bugReports.Count > reports);
        Assert.NotNull(GameObject.Find("ConfirmBox(Clone)"));
        Assert.False(Application.quitRequested);

        BootScene.Click("btnCancel");
        Assert.True(Application.quitRequested);
        Assert.Null(GameObject.Find("ConfirmBox(Clone)"));
    }

    [Fact]
    public void Md5MismatchKeepsTheDownloadOut()
    {
        BootScene.New();
        // Any hash other than the served file's fails the check that IsCheckGameLoaderMd5 1 turns
        // on.
        BootScene.Write(BootScene.Config("common.xml"), server.CommonXml.Replace(server.gameLoaderMd5, "0123456789abcdef0123456789abcdef"));
        Assert.Null(BootScene.Start());

        Assert.Equal(Driver.langList[22], BootScene.Text(BootScene.Box + "labText"));
        Assert.False(File.Exists(BootScene.PersistentGameLoader));
    }

    [Fact]
    public void AssemblyWithoutLoaderDriverExitsOnItsOnlyButton()
    {
        BootScene.New();
        BootScene.WriteUpToDateVersion();
        // A real assembly without a LoaderDriver type is placed as the current persistent
        // GameLoader, so loading it succeeds but the hand-over cannot.
        BootScene.Write(BootScene.PersistentGameLoader, File.ReadAllBytes(typeof(DictionaryLib.DictionaryUtils).Assembly.Location));
        Assert.Null(BootScene.Start());

        Assert.Equal(Driver.langList[21], BootScene.Text(BootScene.Box + "labText"));
        Assert.Null(GameObject.Find("btnCancel"));
        BootScene.Click("btnOk");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void BugReportIsPostedWithItsVerifyMd5UnlessCommonTurnsItOff()
    {
        BootScene.New();
        BootScene.Start();
        GameLoader.DriverLogger.Error("boom", true);
        EngineHost.Frame(0.1f);

        var report = Assert.Single(server.bugReports);
        Assert.Equal("boom", report["bug"]);
        Assert.Equal("1", report["force"]);
        // verify is rebuilt from the report's own time field: the lowercase hex MD5 of 01, that
        // time, then eight zeros joined by commas.
        string verify = System.Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("01" + report["time"] + "0,0,0,0,0,0,0,0"))).ToLower();
        Assert.Equal(verify, report["verify"]);

        BootScene.New();
        // NeedUploadLog 0 in the local common.xml must override the true that BootScene.New set,
        // so nothing is posted.
        BootScene.Write(BootScene.Config("common.xml"), server.CommonXml.Replace("<NeedUploadLog>1", "<NeedUploadLog>0"));
        BootScene.Start();
        GameLoader.DriverLogger.Error("boom", true);
        EngineHost.Frame(0.1f);
        Assert.Empty(server.bugReports);
    }

    [Fact]
    public void FilesAreWrittenWholeAndDownloadsAreReadWholeOrReportedFailed()
    {
        BootScene.New();
        string path = BootScene.Config("file.txt");
        // WriteFile replaces the whole file: none of the longer text remains, and the result ends
        // with Environment.NewLine.
        FileUtils.WriteFile(path, "longer text");
        FileUtils.WriteFile(path, "text");
        Assert.Equal("text" + System.Environment.NewLine, File.ReadAllText(path));
        FileUtils.WriteFile(path, new byte[] { 1, 2, 3 });
        FileUtils.WriteFile(path, new byte[] { 4 });
        Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(path));

        string url = "http://localhost:" + BootScene.FreePort() + "/";
        HttpListener chunked = new HttpListener();
        chunked.Prefixes.Add(url);
        chunked.Start();
        // This server answers a single request with chunked encoding and no Content-Length, so
        // LoadByteFromHttp must read until the stream ends.
        Task.Run(() =>
        {
            HttpListenerResponse response = chunked.GetContext().Response;
            response.SendChunked = true;
            response.OutputStream.Write(new byte[] { 1, 2, 3 });
            response.Close();
        });
        Assert.Equal(new byte[] { 1, 2, 3 }, FileUtils.LoadByteFromHttp(url));
        chunked.Stop();

        BootScene.Start();
        // data starts non-null, so a null after the frame shows the callback ran and passed null
        // bytes for the 404.
        byte[] data = new byte[0];
        HttpWrappr.instance.LoadWwwData(server.Url("missing.bytes"), (file, bytes, srcBytes) => data = bytes, false);
        EngineHost.Frame(0.1f);
        Assert.Null(data);
    }
}
