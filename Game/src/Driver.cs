/*
 驱动
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Init.Update;
using Default;
using System.IO;
using System.Reflection;
using System.Text;
using System.Security.Cryptography;

/// <summary>
/// On Awake this builds the default dialog and progress bar, loads the language text and starts
/// UpdateMgr. It then loads the GameLoader bytes as an assembly and hands control to that
/// assembly's LoaderDriver component.
/// </summary>
public class Driver : MonoBehaviour {
    /// <summary>
    /// File name under RuntimeResource/Resources or StreamingAssets/Resources that holds the
    /// GameLoader assembly bytes.
    /// </summary>
    public const string GameLoaderName = "Bytes$GameLoader.bytes.u";

    /// <summary>
    /// Set in Awake; the most recent Driver to wake replaces any earlier one.
    /// </summary>
    public static Driver Instance;

    private int beginTime;
    private UpdateMgr updateMgr;
    private DefaultConfirmBox confirmBox;
    private DefaultProgressBar progressBar;

    public static string[] langList;

    public static string systemLanguageContentMD5;

    private string ip;
    private bool isGUI;
    private Dictionary<string, string> dict;
    public byte[] downloadKey = { 0, 0, 0, 0, 0, 0, 0, 0 };  //========配合加密用的key

    void Awake() {
        Instance = this;
        // The order matters: langList must be filled before UpdateMgr starts and before any error
        // dialog reads from it. A failure here is only logged, with its stack trace, and no dialog
        // is shown.
        try {
            GameLoader.DriverLogger.Info("[Driver] Awake [Start]");
            HttpWrappr.instance = new HttpWrappr(this);
            confirmBox = new DefaultConfirmBox();
            progressBar = new DefaultProgressBar();
            progressBar.Show();
            LoadSystemLanguageContent();
            updateMgr = new UpdateMgr(confirmBox, progressBar);
            LoadLoader();
        } catch (Exception e) {
            GameLoader.DriverLogger.Error(string.Format("[Driver] Awake[Fail],reason:{0}", e.StackTrace));
        }
    }

    private static string cn = "cn";
    private static string kr = "kr";
    private static string tw = "tw";
    /// <summary>
    /// Picks the system_lang_&lt;Language&gt; file and is passed on to LoaderDriver.
    /// </summary>
    private static string Language = cn;
    public static string langUrl = string.Empty;
    /// <summary>
    /// 加载系统语言文本
    /// </summary>
    private void LoadSystemLanguageContent() {
        string content = string.Empty;
        string fileName = "system_lang_" + Language;
        // For "cn" this resolves to persistentDataPath/RuntimeResource/Config/system_lang_cn.txt.
        langUrl = Application.persistentDataPath + "/RuntimeResource/Config/" + fileName + ".txt";
        if (File.Exists(langUrl)) {//外部目录找到了文件
            content = File.ReadAllText(langUrl);
            content = content.Trim();
            // Content with no ':' is treated as invalid; the built-in resource replaces it and is
            // written back to the external file.
            if (content.IndexOf(":") == -1) {//在外部目录找到了，但内容不对
                //从本地加载最新的的
                UnityEngine.Object obj = Resources.Load(fileName);
                // For a TextAsset, ToString returns its text.
                content = obj.ToString();
                Resources.UnloadAsset(obj);
                GameLoader.DriverLogger.Info("SD卡目录加载" + fileName + ".txt");
                //先把已有的文件删除
                if (File.Exists(langUrl))File.Delete(langUrl);
                FileUtils.WriteFile(langUrl, content);
            } else {
                GameLoader.DriverLogger.Info("外部目录加载：" + langUrl);
            }
        } else {
            //从本地加载最新的的
            UnityEngine.Object obj = Resources.Load(fileName);
            content = obj.ToString();
            Resources.UnloadAsset(obj);
            GameLoader.DriverLogger.Info("SD卡目录加载" + fileName + ".txt");
            //先把已有的文件删除
            if (File.Exists(langUrl))File.Delete(langUrl);
            FileUtils.WriteFile(langUrl, content);

        }
        MD5 md5 = MD5.Create();
        byte[] result = md5.ComputeHash(Encoding.UTF8.GetBytes(content));
        // Lowercase hex MD5 of the UTF-8 content, 32 characters long.
        systemLanguageContentMD5 = BitConverter.ToString(result).Replace("-", string.Empty).ToLower();
        // Each langList entry matches its line number. Lines without ':' leave a null entry. Only
        // the text after the first ':' is kept, and a literal "\n" becomes a newline, so "k:A\nB"
        // is stored as "A", newline, "B".
        var strs = content.Split('\n');
        langList = new string[strs.Length];
        for (int i = 0; i < strs.Length; i++) {
            int index = strs[i].IndexOf(":");
            if (index != -1) {
                langList[i] = strs[i].Substring(index + 1, strs[i].Length - index - 1).Replace("\\n", "\n");
            }
        }
        GameLoader.DriverLogger.Info("多语言文件MD5:" + systemLanguageContentMD5);
    }

    void Update() {
        if (progressBar != null) {
            // progressBar is nulled after the handoff in AssemblyDll, which stops these calls.
            progressBar.OnUpdate();
        }
    }

    void OnApplicationQuit() {
        GameLoader.DriverLogger.Release();
    }

    private void LoadMain() {
        // With no ip the DLL is read from a path relative to dataPath; otherwise it is fetched
        // over HTTP from that host.
        if (ip == null) {
            string url = Application.dataPath + "/../../GameCode/Lib/GameLoader.dll";
            GameLoader.DriverLogger.Info(string.Format("[开发模式][Driver] 加载文件:{0} [Start]", url));
            beginTime = Environment.TickCount;
            AssemblyDll(url, FileUtils.LoadByteFile(url), null);
        } else {
            string url = "http://" + ip + "/GameCode/Lib/GameLoader.dll";
            AssemblyDll(url, FileUtils.LoadByteFromHttp(url), null);
        }
    }


    private void LoadLoader() {
        // UpdateMgr receives LoadGameLoaderAtAndroid as the callback it invokes.
        updateMgr.Update(LoadGameLoaderAtAndroid);
    }

    /// <summary>
    /// 加载GameLoader Android平台
    /// </summary>
    private void LoadGameLoaderAtAndroid() {
        try {
            bool isOutLoad = false;
            GameLoader.DriverLogger.Info("载入GameLoader [Start]");
            string streamFileName = "Resources/" + GameLoaderName;

            String url = Application.persistentDataPath + "/RuntimeResource/" + streamFileName;
            if (File.Exists(url)) {
                isOutLoad = true;
                url = (Application.isEditor ? "file:///" : "file://") + url;
                GameLoader.DriverLogger.Info(string.Format("[Driver][Android平台] 从外部目录加载文件:{0} [Start]", url));
            } else {
                isOutLoad = false;
                url = GetStreamPath(streamFileName);
                GameLoader.DriverLogger.Info(string.Format("[Driver][Android平台] 从SD卡加载文件:{0} [Start]", url));
            }
            beginTime = Environment.TickCount;
            // The data is read asynchronously and AssemblyDll receives the bytes.
            HttpWrappr.instance.LoadWwwData(url, AssemblyDll, isOutLoad);
        } catch (Exception e) {
            GameLoader.DriverLogger.Error(string.Format("载入GameLoader出错,reason:{0}", e.StackTrace));
            // The dialog's callback, onExit, quits the application.
            confirmBox.Show(langList[19], onExit, langList[7], null, false);
        }
    }

    /// <summary>
    /// 加载GameLoader PC平台
    /// </summary>
    private void LoadGameLoaderAtPC() {
        try {
            GameLoader.DriverLogger.Info("载入GameLoader [Start]");
            string streamFileName = "Resources/" + GameLoaderName;
            // Tries the user directory first, then the install directory, and reads the file
            // synchronously.
            String url = Application.persistentDataPath + "/RuntimeResource/" + streamFileName;
            if (File.Exists(url)) {
                GameLoader.DriverLogger.Info(string.Format("[Driver][Windows平台] 从用户目录加载文件:{0} [Start]", url));
            } else {
                url = Application.streamingAssetsPath + "/" + streamFileName;
                GameLoader.DriverLogger.Info(string.Format("[Driver][Windows平台] 从安装路径加载文件:{0} [Start]", url));
            }

            beginTime = Environment.TickCount;
            AssemblyDll(url, FileUtils.LoadByteFile(url), null);
        } catch (Exception e) {
            GameLoader.DriverLogger.Error(string.Format("载入GameLoader出错,reason:{0}", e.StackTrace));
            confirmBox.Show(langList[19], onExit, langList[7], null, false);
        }
    }

    /// <summary>
    /// 加载GameLoader WEB平台
    /// </summary>
    private void LoadGameLoaderAtWeb() {

    }



    /// <summary>
    /// Treats the file as an AssetBundle whose main asset is a TextAsset. Its bytes are passed to
    /// AssemblyDll before the bundle is unloaded along with its assets.
    /// </summary>
    IEnumerator LoadFromMemory(string url) {
        byte[] data = FileUtils.LoadByteFile(url);
        AssetBundleCreateRequest request = AssetBundle.CreateFromMemory(data);
        yield return request;
        GameLoader.DriverLogger.Info("LoadFromMeory() GameLoader[OK]");
        AssemblyDll(url, (request.assetBundle.mainAsset as TextAsset).bytes, null);
        request.assetBundle.Unload(true);
        request = null;
        data = null;
    }

    private string GetStreamPath(string fileName) {
        string url = Application.streamingAssetsPath + "/" + fileName;
        // On Android streamingAssetsPath is already a URL, so no prefix is added.
        if (Application.platform != RuntimePlatform.Android) {
            url = "file://" + url;
        }
        return url;
    }

    private void AssemblyDll(string url, byte[] bytes, byte[] bytes2) {
        // Null or empty bytes lead to the langList[20] dialog, which exits the application.
        if (bytes != null && bytes.Length > 0) {
            GameLoader.DriverLogger.Info(string.Format("载入GameLoader[OK] cost:{0}ms", Environment.TickCount - beginTime));
            // The bar shows 10% once the assembly bytes have arrived.
            progressBar.UpdateProgress(0.10f);
            beginTime = Environment.TickCount;
            Assembly assemblyCSharp = Assembly.Load(bytes);
            // Looks for a type named LoaderDriver in the global namespace.
            Type type = assemblyCSharp.GetType("LoaderDriver");
            if (type != null) {
                Component driver = gameObject.AddComponent(type);
                object[] args = { confirmBox.prefab, progressBar.prefab, progressBar.fxInitX, progressBar.maskMaxWidth, ip, Language, langList };
                // Setup is found by name and receives cfgXml, commonXml, false, and the args array
                // in this fixed order. If no method with that name exists, GetMethod returns null
                // and Invoke throws.
                driver.GetType().GetMethod("Setup").Invoke(driver, new object[] { updateMgr.cfgXml, updateMgr.commonXml, false, args });

                GameLoader.DriverLogger.Info(string.Format("[Driver] Setup()[OK],cost:{0}ms", Environment.TickCount - beginTime));

                // After the handoff the Driver drops its own references. The prefabs themselves
                // are not destroyed, because LoaderDriver now holds them.
                GameLoader.DriverLogger.Release();
                //驱动中引用资源释放
                updateMgr.Dispose();
                progressBar.Dispose();
                confirmBox.Dispose();
                updateMgr = null;
                progressBar = null;
                confirmBox = null;
            } else {
                GameLoader.DriverLogger.Error(string.Format("找不到LoaderDriver 将退出应用:{0}", url));
                confirmBox.Show(langList[21], onExit, langList[7], null, false);
            }
        } else {
            GameLoader.DriverLogger.Error(string.Format("GameLoader内容为空，将退出应用:{0}", url));
            confirmBox.Show(langList[20], onExit, langList[7], null, false);
        }
    }

    /// <summary>
    /// The dialog's result is ignored; any answer quits the application.
    /// </summary>
    private void onExit(bool result) {
        Application.Quit();
    }
}
