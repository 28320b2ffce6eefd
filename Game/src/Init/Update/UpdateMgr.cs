/*
 * Runs the startup update chain, each step continuing from the previous file read or HTTP
 * callback: system config, optional per-platform cfg address, cfg.xml, common.xml, an optional
 * language refresh and an optional version-specific common.xml. Server versions from common.xml
 * are compared with the local VersionInfo.xml; a newer GameLoader is downloaded, optionally
 * MD5-checked, written to disk, and its version is saved back. The callback given to Update runs
 * once at the end and is then cleared. Empty config or loader downloads show a confirm box whose
 * handler retries that step on true and quits on false.
 */
using UnityEngine;
using System;
using System.IO;
using System.Security.Cryptography;


namespace Init.Update{
    class UpdateMgr
    {
        /// <summary>
        /// Start tick of the current step. It is reset before each load and read by that load's
        /// callback to log elapsed milliseconds. The steps run one after another, so this one field
        /// serves all of them.
        /// </summary>
        private int beginTime;
        private Action callback;

        /// <summary>
        /// Address of cfg.xml. LoadSystemConfig fills it from the system config only while it is
        /// still empty. LoadPlatformConfig may replace it with the per-platform address.
        /// </summary>
        private string cfgUrl;
        /// <summary>
        /// Address of common.xml taken from cfg.xml. LoadProgram later overwrites it with a
        /// version-specific address, and the retry handlers reuse whatever it holds at that moment.
        /// </summary>
        private string commonUrl;
        private string gameLoaderUrl;
        /// <summary>
        /// Expected MD5 of the downloaded GameLoader. Both it and isCheckGameLoadermd5 are set by
        /// parseCommonFile and read by onLoaded.
        /// </summary>
        private string gameLoaderMd5;
        private bool isCheckGameLoadermd5;

        /// <summary>
        /// Server GameLoader version text. parseLocalVersionInfo parses it as a System.Version, and
        /// onLoaded writes it into VersionInfo.xml after a successful download.
        /// </summary>
        private string serverGameLoaderVersion;
        private string serverProgressBarBgVersion;

        /// <summary>
        /// Writable copy of VersionInfo.xml. When it exists it takes precedence over the bundled
        /// resource, and onLoaded rewrites it after an update.
        /// </summary>
        private string versionInfoOutputPath;

        /// <summary>
        /// Format string whose {0} is a file name. For example, "cfg.xml" gives persistentDataPath
        /// + "/RuntimeResource/Config/cfg.xml". A cached file found at that path is used instead of
        /// downloading.
        /// </summary>
        private string pathPrefix = Application.persistentDataPath + "/RuntimeResource/Config/{0}";
 

        private Default.DefaultConfirmBox confirmBox;

        private Default.DefaultProgressBar progressBar;

        /// <summary>
        /// Local VersionInfo document loaded by LoadLocalVersionInfo. LoadProgram and
        /// parseLocalVersionInfo both read it, so that load has to happen first.
        /// </summary>
        private XMLNode versionDoc;
        /// <summary>
        /// Kept so that onLoaded can set the new version text in place before saving versionDoc. It
        /// is null when VersionInfo has no GameLoaderVersion node.
        /// </summary>
        private XMLNode localGameLoaderVersionNode;

        /// <summary>
        /// True when the system config came from the external directory. In that case the platform
        /// URL branch is skipped.
        /// </summary>
        public static bool IsUseLoadLocalSystemConfig = false;
        /// <summary>
        /// Parsed common.xml, held between onCommonLoaded and LoadProgram, possibly across the
        /// language download. LoadProgram clears it after use, which makes any later LoadProgram
        /// call return at once.
        /// </summary>
        private XMLNode _commonXmlDoc;
        private XMLNode copyNode;

        /// <summary>
        /// Platform config address. It is static so that onPlatformCfgExit can retry with the same
        /// value.
        /// </summary>
        public static string GAME_CFG = string.Empty;

        public string platformXml { get; private set; }
        public string cfgXml { get; private set; }
        public string commonXml { get; private set; }
        public byte[] gameLoaderBytes { get; private set; }

        public UpdateMgr(Default.DefaultConfirmBox confirmBox, Default.DefaultProgressBar progressBar)
        {
            this.confirmBox = confirmBox;
            this.progressBar = progressBar;
            versionInfoOutputPath = Application.persistentDataPath + "/RuntimeResource/Config/VersionInfo.xml";
        }

        public void Dispose()
        {
            cfgUrl = null;
            commonUrl = null;
            gameLoaderUrl = null;
            gameLoaderMd5 = null;
            serverGameLoaderVersion = null;
            versionInfoOutputPath = null;
            localGameLoaderVersionNode = null;
            callback = null;
            versionDoc = null;
            confirmBox = null;
            progressBar = null;
        }

        /// <summary>
        /// 创建随机数种子
        /// </summary>
        /// <returns></returns>
        public System.Random CreateRandom()
        {
            long tick = DateTime.Now.Ticks;
            // The seed is the bitwise OR of the low and high 32 bits of the tick count. For
            // example, tick 0x0000000100000002 gives low 2 and high 1, so the seed is 3.
            return new System.Random((int)(tick & 0xffffffffL) | (int)(tick >> 32));
        }
        public string GetRandomUrl(string url)
        {
            System.Random rand = CreateRandom();
            string newUrl = string.Format("{0}?type={1}&ver={2}&sign={3}", url.Trim(), rand.Next(100), rand.Next(100), System.Guid.NewGuid().ToString().Substring(0, 8));
            return newUrl;

        }

        /// <summary>
        /// Entry point of the chain. It stores the callback to run at the end, then starts by
        /// loading the system config.
        /// </summary>
        public void Update(Action callback)
        {
            this.callback = callback;
            progressBar.UpdateTip(Driver.langList[23]);
            LoadSystemConfig();
        }

        private void LoadSystemConfig()
        {
            string resName = string.Empty;

            try
            {
                beginTime = Environment.TickCount;
                resName = "system_config";
                // The resource name depends on the platform; every other platform keeps plain
                // system_config.
                if (Application.platform == RuntimePlatform.Android)
                {
                    resName = "system_config_android";
                }
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    resName = "system_config_ios";
                }
                if (Application.platform == RuntimePlatform.WindowsWebPlayer)
                {
                    resName = "system_config_web";
                }
                GameLoader.DriverLogger.Info(string.Format("[UpdateMgr] 载入文件:{0} [Start]", resName));
                string xmlContent = null;
                string path = Application.persistentDataPath + "/RuntimeResource/Config/" + resName + ".xml";
                // An external copy under persistentDataPath overrides the bundled resource of the
                // same name.
                if (System.IO.File.Exists(path))
                {
                    IsUseLoadLocalSystemConfig = true;
                    xmlContent = System.IO.File.ReadAllText(path);
                    GameLoader.DriverLogger.Info("外部目录加载：" + path);
                }
                else
                {
                    IsUseLoadLocalSystemConfig = false;
                    UnityEngine.Object asset = Resources.Load(resName);
                    xmlContent = asset.ToString();
                    Resources.UnloadAsset(asset);
                    GameLoader.DriverLogger.Info("SD卡目录加载" + resName + ".xml");
                }

                XMLNode xmlDoc = XMLLoader.Parse(xmlContent);

                XMLNode configNode = xmlDoc.GetNode("config>0>cfg>0");

                string useFlag = string.Empty;

                copyNode = configNode;
                XMLNode useplatformflagNode = xmlDoc.GetNode("config>0>useplatformflag>0");
                useFlag = useplatformflagNode.GetValue("@is_use_platform_url");

                GameLoader.DriverLogger.Info("is_use_platform_url-----------" + useFlag);
                // The platform address is used only when the flag text is exactly "1" and the
                // config came from the bundled resource. Otherwise the cfg node's @url is used
                // directly.
                if (useFlag == "1" && IsUseLoadLocalSystemConfig == false)
                {
                    XMLNode platformNode = xmlDoc.GetNode("config>0>platformcfg>0");
                    GAME_CFG = platformNode.GetValue("@platform_url");
                    LoadPlatformCfg(GAME_CFG);
                    GameLoader.DriverLogger.Info("LoadPlatformCfg-----------" + GAME_CFG);
                }
                else
                {
                    // A cfgUrl that is already set is kept and not replaced by the config value.
                    if (string.IsNullOrEmpty(cfgUrl))
                    {
                        cfgUrl = configNode.GetValue("@url");
                    }
                    GameLoader.DriverLogger.Info(string.Format("文件:{0}载入[OK],cost:{1}ms", resName, Environment.TickCount - beginTime));
                    progressBar.UpdateProgress(0.02f);
                    LoadCfg(cfgUrl);
                }
                xmlDoc = null;
            }
            catch (Exception e)
            {
                // Any exception while reading or parsing lands here. It reports code 1001 and
                // shows a box whose handler quits, so this step has no retry.
                APMManager.code = 1001;
                APMManager.Inst.Run();
                GameLoader.DriverLogger.Error(string.Format("载入文件:{0} [Fail],reason:{1}", resName, e.StackTrace));
                confirmBox.Show(Driver.langList[19] + "(E0002)", this.onExit, Driver.langList[7]);
            }
        }
       

        /// <summary>
        /// Quits whatever the result is. Every retry handler uses this as its exit path.
        /// </summary>
        void onExit(bool result)
        {
            Application.Quit();
        }

        /// <summary>
        /// 获取平台环境下载连接
        /// </summary>
        /// <param name="url"></param>
        public void LoadPlatformCfg(string url) {
            beginTime = Environment.TickCount;
            string newUrl = GetRandomUrl(url);
            GameLoader.DriverLogger.Info(string.Format("下载文件:{0} [Start]", newUrl));
            HttpWrappr.instance.LoadConfigContent(newUrl, onPlatformCfgLoaded);
        }
        /// <summary>
        /// Empty content counts as a failure. On retry, the same GAME_CFG address is requested
        /// again with a fresh query string.
        /// </summary>
        private void onPlatformCfgLoaded(string url, string content) {
            GameLoader.DriverLogger.Info(string.Format("下载文件:{0}[OK],cost:{1}ms", url, Environment.TickCount - beginTime));
            platformXml = content;
            if (!string.IsNullOrEmpty(platformXml))
            {
                LoadPlatformConfig();
            }
            else
            {
                GameLoader.DriverLogger.Error(string.Format("下载文件:{0} 内容为空[Fail]", url));
                confirmBox.Show(Driver.langList[19] + "(E0003)", onPlatformCfgExit, Driver.langList[6], Driver.langList[7], true);
            }
        }

        private void LoadPlatformConfig() {

            // Reads the platform name from a static field of an Android Java class, then looks for
            // a node named game_<name>. For example, the name "abc" looks up root>0>game_abc>0 and
            // takes its text as cfgUrl.
            AndroidJavaClass jc = new AndroidJavaClass("com.quavelix.utils.Config");
            string platformName = jc.GetStatic<string>("platformName");
            GameLoader.DriverLogger.Info("获取平台名称:" + platformName);
            if (!string.IsNullOrEmpty(platformXml))
            {
                var xmlDoc = XMLLoader.Parse(platformXml);
                var platformNode = xmlDoc.GetNode("root>0>game_" +
                    platformName + ">0");

                if (platformNode != null)
                {
                    cfgUrl = platformNode["_text"] as string;
                }
                    
                 GameLoader.DriverLogger.Info("动态获取平台环境:" + platformName +
                    "-----------------" + cfgUrl);
                xmlDoc = null;
                
             }

            GameLoader.DriverLogger.Info("platformName:" + platformName +"-----------------" + cfgUrl);
            //如果没有找到地址
            if (string.IsNullOrEmpty(cfgUrl))
            {
                cfgUrl = copyNode.GetValue("@url");
            }
            LoadCfg(cfgUrl);
            // copyNode is needed only for the fallback above, so it is released once LoadCfg has
            // been started.
            copyNode = null;
        }

        void onPlatformCfgExit(bool result)
        {
            if (result)
            {
                LoadPlatformCfg(GAME_CFG);
            }
            else
            {
                onExit(result);
            }
        }



        private void LoadCfg(string url)
        {
            // A cached cfg.xml in the config directory is used instead of downloading. In that
            // case onCfgLoaded receives the file path in place of a URL, and the path then appears
            // in its logs and error report.
            string cfgOutputPath = string.Format(pathPrefix, "cfg.xml");
            if (System.IO.File.Exists(cfgOutputPath))
            {
                GameLoader.DriverLogger.Info(string.Format("本地载入文件:{0} [Start]", cfgOutputPath));
                string content = System.IO.File.ReadAllText(cfgOutputPath);
                onCfgLoaded(cfgOutputPath, content);
            }
            else
            {
                beginTime = Environment.TickCount;
                string newUrl = GetRandomUrl(url);
                GameLoader.DriverLogger.Info(string.Format("下载文件:{0} [Start]", newUrl));
                HttpWrappr.instance.LoadConfigContent(newUrl, onCfgLoaded);
            }
        }
        private void onCfgLoaded(string url, string content)
        {
            GameLoader.DriverLogger.Info(string.Format("下载文件:{0}[OK],cost:{1}ms", url, Environment.TickCount - beginTime));
            cfgXml = content;
            if (!string.IsNullOrEmpty(cfgXml))
            {
                progressBar.UpdateProgress(0.04f);
                var xmlDoc = XMLLoader.Parse(cfgXml);
                var commonNode = xmlDoc.GetNode("root>0>parent>0");
                var floatNotice = xmlDoc.GetNode("root>0>floatNotice>0");
                // The optional float notice text is split on newlines, giving one tip per line.
                if (floatNotice != null) progressBar.UpdateFloatTip((floatNotice["_text"] as string).Split('\n'));
                // The text of the parent node is the address of common.xml.
                commonUrl = commonNode["_text"] as string;
                LoadCommon(commonUrl);
                xmlDoc = null;
            }
            else
            {
                // Empty cfg content reports code 1002 with the URL. The retry calls LoadCfg again
                // with cfgUrl.
                APMManager.code = 1002;
                APMManager.code_msg = url;
                APMManager.Inst.Run();
                GameLoader.DriverLogger.Error(string.Format("下载文件:{0} 内容为空[Fail]", url));
                confirmBox.Show(Driver.langList[19] + "(E0003)", onCfgExit, Driver.langList[6], Driver.langList[7], true);
            }
        }


        private void LoadLangUrl(string url)
        {
            beginTime = Environment.TickCount;
            string newUrl = GetRandomUrl(url);
            GameLoader.DriverLogger.Info(string.Format("下载文件:{0} [Start]", newUrl));
            HttpWrappr.instance.LoadConfigContent(newUrl, OnLangUrlLoaded);
        }

        private void OnLangUrlLoaded(string url, string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                // Each line is treated as key:value, and only the text after the first colon is
                // kept, with a literal backslash-n turned into a newline. For example,
                // "3:Hello\\nWorld" gives Hello, a newline, then World. A line without a colon
                // keeps its whole text, because IndexOf returns -1. Entries are indexed by line
                // position, not by key.
                string[] strs = content.Split('\n');
                Driver.langList = new string[strs.Length];
                for (int i = 0; i < strs.Length; i++)
                {
                    int index = strs[i].IndexOf(":");
                    Driver.langList[i] = strs[i].Substring(index + 1, strs[i].Length - index - 1).Replace("\\n", "\n");
                }
                if (System.IO.File.Exists(Driver.langUrl))
                {
                    System.IO.File.Delete(Driver.langUrl);
                }
                // The raw downloaded text replaces the stored language file at Driver.langUrl.
                FileUtils.WriteFile(Driver.langUrl, content);
            }

            // LoadProgram runs even when the content is empty; in that case the old language list
            // stays.
            LoadProgram();
        }

        void onCfgExit(bool result)
        {
            if (result)
            {
                LoadCfg(cfgUrl);
            }
            else
            {
                onExit(result);
            }
        }

        private void LoadCommon(string url)
        {
			string resName = "common.xml";
        	string commonOutputPath = string.Format(pathPrefix, resName);
            // Same cache rule as LoadCfg: a local common.xml skips the download.
            if (System.IO.File.Exists(commonOutputPath))
            {
                GameLoader.DriverLogger.Info(string.Format("本地载入文件:{0}[Start]", commonOutputPath));
                string content = System.IO.File.ReadAllText(commonOutputPath);
                onCommonLoaded(commonOutputPath, content);
            }
            else
            {
                beginTime = Environment.TickCount;
                string newUrl = GetRandomUrl(url);
                GameLoader.DriverLogger.Info(string.Format("下载文件:{0}[Start]", url));
                HttpWrappr.instance.LoadConfigContent(newUrl, onCommonLoaded);
            }
        }
        private void onCommonLoaded(string url, string content)
        {
            GameLoader.DriverLogger.Info(string.Format("下载文件:{0}[OK] cost:{1}ms", url, Environment.TickCount - beginTime));
            commonXml = content;
            
            if (!string.IsNullOrEmpty(commonXml))
            {
                progressBar.UpdateProgress(0.06f);
                _commonXmlDoc = XMLLoader.Parse(commonXml);

                // The local VersionInfo must be loaded here, before either branch below reaches
                // LoadProgram, because LoadProgram reads versionDoc.
                LoadLocalVersionInfo();
                XMLNode langMD5Node = _commonXmlDoc.GetNode("root>0>langMD5>0");
                // The language list is refreshed only when common.xml has a langMD5 node whose
                // text differs from Driver.systemLanguageContentMD5. If there is no such node,
                // nothing is refreshed.
                if(langMD5Node != null && (langMD5Node["_text"] as string) != Driver.systemLanguageContentMD5)
                {
                    GameLoader.DriverLogger.Info("本地多语言信息需要更新");
                    XMLNode langUrlNode = _commonXmlDoc.GetNode("root>0>langUrl>0");
                    LoadLangUrl(langUrlNode["_text"] as string);
                }
                else
                {
                    LoadProgram();
                }
            }
            else
            {
                // Empty common content reports code 1003. The retry calls LoadCommon again with
                // commonUrl.
                APMManager.code = 1003;
                APMManager.code_msg = url;
                APMManager.Inst.Run();
                GameLoader.DriverLogger.Error(string.Format("下载文件:{0} 内容为空[Fail]", url));
                confirmBox.Show(Driver.langList[19] + "(E0004)", onCommonExit, Driver.langList[6], Driver.langList[7], true);
            }
        }

        void LoadProgram()
        {
            // Returns when common.xml has already been consumed or was never parsed.
            if (_commonXmlDoc == null)
                return;

            XMLNode currentNode = versionDoc.GetNode("config>0>ProgramVersion>0");
            // Looks for a node named after the local program version. For example, local
            // ProgramVersion "1.2" looks up root>0>V1.2>0. Non-empty text there is the address of
            // a common.xml meant for that version.
            XMLNode node = _commonXmlDoc.GetNode("root>0>V" + currentNode["_text"] + ">0");

            if(node != null && !string.IsNullOrEmpty(node["_text"] as string))
            {
                GameLoader.DriverLogger.Info(string.Format("本地版本:V{0} 对应的commmon文件下载地址:{1}", currentNode["_text"], node["_text"]));
                beginTime = Environment.TickCount;
                commonUrl = node["_text"] as string;
                HttpWrappr.instance.LoadConfigContent(GetRandomUrl(commonUrl), onVersionCommonLoaded);
                // Cleared before the async result arrives, because onVersionCommonLoaded parses
                // its own downloaded copy.
                _commonXmlDoc = null;
            }
            else
            {
                GameLoader.DriverLogger.Info("没找到本地版本对应的common.xml下载地址");
                // With no version-specific entry, the general common.xml supplies the server
                // values.
                parseCommonFile(_commonXmlDoc);
                parseLocalVersionInfo();
                _commonXmlDoc = null;
            }
        }

        private void onVersionCommonLoaded(string url, string content)
        {
            GameLoader.DriverLogger.Info(string.Format("下载文件:{0}[OK] cost:{1}ms", url, Environment.TickCount - beginTime));
            commonXml = content;
            if (!string.IsNullOrEmpty(commonXml))
            {
                progressBar.UpdateProgress(0.07f);
                var xmlDoc = XMLLoader.Parse(commonXml);
                parseCommonFile(xmlDoc);
                parseLocalVersionInfo();
                xmlDoc = null;

            }
            else
            {
                GameLoader.DriverLogger.Error(string.Format("下载文件:{0} 内容为空[Fail]", url));
                // This failure sends no APM report. On retry, onVersionCommonExit requests the
                // same commonUrl again with a fresh query string.
                confirmBox.Show(Driver.langList[19] + "(E00041)", onVersionCommonExit, Driver.langList[6], Driver.langList[7], true);
            }
        }
        void onVersionCommonExit(bool result)
        {
            if (result)
            {
                beginTime = Environment.TickCount;
                HttpWrappr.instance.LoadConfigContent(GetRandomUrl(commonUrl), onVersionCommonLoaded);
            }
            else
            {
                onExit(result);
            }
        }
        /// <summary>
        /// Copies server values into the fields that parseLocalVersionInfo and onLoaded read, so it
        /// must run before both. IsCheckGameLoaderMd5, UploadLogUrl and NeedUploadLog may be
        /// absent. The two flags are true only when their text is exactly "1", and an absent
        /// UploadLogUrl leaves the uploader's current value unchanged.
        /// </summary>
        void parseCommonFile(XMLNode xmlDoc)
        {
            XMLNode programVersionNode = xmlDoc.GetNode("root>0>ProgramVersion>0");
            XMLNode resVersionNode = xmlDoc.GetNode("root>0>ResourceVersion>0");
            XMLNode gameLoaderVersionNode = xmlDoc.GetNode("root>0>GameLoaderVersion>0");
            XMLNode progressBarBgVersionNode = xmlDoc.GetNode("root>0>ProgressBarBgVersion>0");
            XMLNode gameLoaderUrlNode = xmlDoc.GetNode("root>0>GameLoaderUrl>0");
            XMLNode gameLoaderMd5Node = xmlDoc.GetNode("root>0>GameLoaderMd5>0");
            XMLNode isCheckGameLoaderMd5Node = xmlDoc.GetNode("root>0>IsCheckGameLoaderMd5>0");
            XMLNode uploadLogUrlNode = xmlDoc.GetNode("root>0>UploadLogUrl>0");
            XMLNode needUploadLog = xmlDoc.GetNode("root>0>NeedUploadLog>0");

            gameLoaderUrl = gameLoaderUrlNode["_text"] as string;
            gameLoaderMd5 = gameLoaderMd5Node["_text"] as string;
            serverGameLoaderVersion = gameLoaderVersionNode["_text"] as string;
            serverProgressBarBgVersion = progressBarBgVersionNode["_text"] as string;
            isCheckGameLoadermd5 = isCheckGameLoaderMd5Node != null && (isCheckGameLoaderMd5Node["_text"] as string).Equals("1");
            if(uploadLogUrlNode != null)
            {
                GameLoader.LogUploader.GetInstance().UploadLogUrl = uploadLogUrlNode["_text"] as string;
            }
            GameLoader.LogUploader.GetInstance().NeedUploadLog = needUploadLog != null && (needUploadLog["_text"] as string).Equals("1");
            GameLoader.DriverLogger.Info(string.Format("[UpdateMgr] Server ProgramVersion:{0}", programVersionNode["_text"]));
            GameLoader.DriverLogger.Info(string.Format("[UpdateMgr] Server ResourceVersion:{0}", resVersionNode["_text"]));
            GameLoader.DriverLogger.Info(string.Format("[UpdateMgr] Server GameLoaderVersion:{0}", serverGameLoaderVersion));
            GameLoader.DriverLogger.Info(string.Format("[UpdateMgr] Server ProgressBarBgVersion:{0}", serverProgressBarBgVersion));
            GameLoader.DriverLogger.Info(string.Format("[UpdateMgr] Server isCheckGameLoadermd5:{0}", isCheckGameLoadermd5));
            GameLoader.DriverLogger.Info(string.Format("[UpdateMgr] Server gameLoaderUrl:{0}", gameLoaderUrl));
            GameLoader.DriverLogger.Info(string.Format("[UpdateMgr] Server gameLoaderMd5:{0}", gameLoaderMd5));
            GameLoader.DriverLogger.Info(string.Format("[UpdateMgr] Server uploadLogUrl:{0}", GameLoader.LogUploader.GetInstance().UploadLogUrl));
            GameLoader.DriverLogger.Info(string.Format("[UpdateMgr] Server needUploadLog:{0}", GameLoader.LogUploader.GetInstance().NeedUploadLog));
        }

        void onCommonExit(bool result)
        {
            if (result)
            {
                LoadCommon(commonUrl);
            }
            else
            {
                onExit(result);
            }
        }


        /// <summary>
        /// Prefers the writable VersionInfo.xml over the bundled VersionInfo resource, so a version
        /// saved by onLoaded is seen on later runs.
        /// </summary>
        private void LoadLocalVersionInfo()
        {
            string content = null;
            if (System.IO.File.Exists(versionInfoOutputPath))
            {
                GameLoader.DriverLogger.Info(string.Format("外部目录载入:{0}", versionInfoOutputPath));
                using (System.IO.StreamReader reader = System.IO.File.OpenText(versionInfoOutputPath))
                {
                    content = reader.ReadToEnd();
                }
            }
            else
            {

                GameLoader.DriverLogger.Info("SD卡载入:VersionInfo.xml");

                UnityEngine.Object asset = Resources.Load("VersionInfo");
                content = asset.ToString();
                Resources.UnloadAsset(asset);
            }


            versionDoc = XMLLoader.Parse(content);
        }

        private void parseLocalVersionInfo()
        {
            XMLNode programVersionNode = versionDoc.GetNode("config>0>ProgramVersion>0");
            XMLNode resVersionNode = versionDoc.GetNode("config>0>ResourceVersion>0");
            localGameLoaderVersionNode = versionDoc.GetNode("config>0>GameLoaderVersion>0");
            XMLNode progressBarBgVersionNode = versionDoc.GetNode("config>0>ProgressBarBgVersion>0");
            // A missing GameLoaderVersion counts as "0.0", so any greater server version triggers
            // a download.
            string localGameLoaderVersion = localGameLoaderVersionNode == null ? "0.0" : localGameLoaderVersionNode["_text"] as string;
            GameLoader.DriverLogger.Info(string.Format("[UpdateMgr] Local ProgramVersion:{0}", programVersionNode["_text"]));
            GameLoader.DriverLogger.Info(string.Format("[UpdateMgr] Local ResourceVersion:{0}", resVersionNode["_text"]));
            GameLoader.DriverLogger.Info(string.Format("[UpdateMgr] Local GameLoaderVersion:{0}", localGameLoaderVersion));
            GameLoader.DriverLogger.Info(string.Format("[UpdateMgr] Local ProgressBarBgVersion:{0}", progressBarBgVersionNode["_text"]));

            // System.Version compares each component as a number, so "1.10" is greater than "1.9".
            // Equal versions skip the download. The text needs at least major.minor, otherwise the
            // constructor throws.
            Version serverGameLoader = new Version(serverGameLoaderVersion);
            Version localGameLoader = new Version(localGameLoaderVersion);

            progressBar.UpdateProgress(0.07f);

            if (serverGameLoader > localGameLoader)
            {
                DownloadGameLoader();
            }
            else
            {
                GameLoader.DriverLogger.Info("GameLoader没有可更新");
                if (callback != null)
                    callback();

                // The callback is cleared after running, so it cannot run a second time.
                callback = null;
            }
        }


        private void DownloadGameLoader()
        {
            beginTime = Environment.TickCount;
            string newUrl = GetRandomUrl(gameLoaderUrl);
            GameLoader.DriverLogger.Info(string.Format("下载文件:{0}[Start]", newUrl));
            HttpWrappr.instance.LoadWwwData(newUrl, onLoaded, false);
        }

        private void onLoaded(string url, byte[] data, byte[] srcData)
        {
            // The MD5 is computed over srcData, while data is what gets written. A mismatch
            // returns before any file is changed.
            if (data != null && data.Length > 0)
            {
                //md5检查 gameLoaderMd5
                if (isCheckGameLoadermd5)
                {
                    string md5 = FileUtils.CreateMD5(srcData);
                    if (md5 != gameLoaderMd5)
                    {
                        GameLoader.DriverLogger.Error(string.Format("GameLoader md5 check fail srcmd5:{0},curmd5:{1}", gameLoaderMd5, md5));
                        confirmBox.Show(Driver.langList[22], onGameLoaderExit, Driver.langList[6], Driver.langList[7], true);
                        return;
                    }
                }
                string outputPath = Application.persistentDataPath + "/RuntimeResource/Resources/" + Driver.GameLoaderName;

                // The Windows player and web player write under streamingAssetsPath instead of
                // persistentDataPath.
                if (Application.platform == RuntimePlatform.WindowsWebPlayer ||
                    Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    outputPath = Application.streamingAssetsPath + "/Resources/" + Driver.GameLoaderName;
                }
                  
                GameLoader.DriverLogger.Info(string.Format("下载文件:{0}[OK] cost:{1}ms", url, Environment.TickCount - beginTime));
                beginTime = Environment.TickCount;
                if (System.IO.File.Exists(outputPath))
                {
                    System.IO.File.Delete(outputPath);
                }
				FileUtils.WriteFile(outputPath, data);
                GameLoader.DriverLogger.Info(string.Format("写入文件:{0}，总字节:{1}[OK],cost:{2}ms", outputPath, data.Length, Environment.TickCount - beginTime));

                // If VersionInfo has no GameLoaderVersion node, one is created and pushed into a
                // new list under config>0. This way the text set next is part of versionDoc when
                // it is saved.
                if (localGameLoaderVersionNode == null)
                {
                    localGameLoaderVersionNode = new XMLNode();
                    localGameLoaderVersionNode["_name"] = "GameLoaderVersion";
                    XMLNodeList nodeList = new XMLNodeList();
                    versionDoc.GetNode("config>0")["GameLoaderVersion"] = nodeList;
                    nodeList.Push(localGameLoaderVersionNode);
                }
                //刷新本地GameLoaderVersion至VersionInfo.xml
                localGameLoaderVersionNode["_text"] = serverGameLoaderVersion;
                // The whole document is rewritten to the external VersionInfo.xml.
                // LoadLocalVersionInfo prefers that file on the next launch, so the same version
                // is not downloaded again.
                if (System.IO.File.Exists(versionInfoOutputPath))
                {
                    System.IO.File.Delete(versionInfoOutputPath);
                }
				FileUtils.WriteFile(versionInfoOutputPath, versionDoc.GetXml());
                GameLoader.DriverLogger.Info(string.Format("GameLoader 版本:{0}已写入本地文件:{1}", serverGameLoaderVersion, versionDoc.GetXml()));
                progressBar.UpdateProgress(0.09f);
                progressBar.UpdateTip("Download And Update GameLoader OK");
                if (callback != null)
                    callback();

                callback = null;
            }
            else
            {
                GameLoader.DriverLogger.Error(string.Format("下载文件:{0} 内容为空[Fail]", url));
                // Empty data shows E0005, and a retry repeats the whole download with a new random
                // URL.
                confirmBox.Show(Driver.langList[19] + "(E0005)", onGameLoaderExit, Driver.langList[6], Driver.langList[7], true);
            }
        }

        void onGameLoaderExit(bool result)
        {
            if (result)
            {
                DownloadGameLoader();
            }
            else
            {
                onExit(result);
            }
        }

    }
}
