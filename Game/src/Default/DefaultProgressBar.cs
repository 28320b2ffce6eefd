/*
 * Builds the loading-screen progress bar from a Resources prefab that survives scene loads, caches
 * its child labels and rects, and shows a 0–1 progress value as a mask width, a marker position
 * and a percentage label. The constructor loads the skin first and the background second. The
 * background comes from a file under persistentDataPath when that file exists, otherwise from a
 * built-in texture, and is applied as a sprite. UpdateSkin swaps in another prefab and runs
 * SetSkin again, so every cached reference and measured width comes from the current prefab. The
 * owner must call OnUpdate every frame for the floating tips to rotate.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Default {
    /// <summary>
    /// 默认进度条
    /// </summary>
    internal class DefaultProgressBar {
        /// <summary>
        /// File name looked up under persistentDataPath/RuntimeResource/Resources before falling
        /// back to the built-in background.
        /// </summary>
        const string newestBgName = "ProgressBarBg.png.u";

        /// <summary>
        /// 皮肤
        /// </summary>
        public GameObject prefab { get; private set; }

        /// <summary>
        /// 游标最大值,用于换算进度
        /// </summary>
        public float maskMaxWidth { get; private set; }

        /// <summary>
        /// 游标起始X坐标
        /// </summary>
        public float fxInitX { get; private set; }

        /// <summary>
        /// 面板宽度
        /// </summary>
        public const int PANEL_WIDTH = 1280;

        /// <summary>
        /// 面板高度
        /// </summary>
        public const int PANEL_HEIGHT = 720;

        private Text labTip;        //提示Lab
        private Text labFloatTip;   //浮动Tip
        private Text labProgress;   //进度
        private Image imageBg;      //背景
        private Texture2D newestBg; //最新背景图

        /// <summary>
        /// maskRect's width is scaled to show progress; fxRect sits inside it and is moved along x
        /// to follow the mask's right edge.
        /// </summary>
        private RectTransform maskRect;//进度游标
        private RectTransform fxRect;//游标特效
        private RectTransform anchor;
        /// <summary>
        /// Read from the canvas RectTransform in SetSkin; AdjustPosition centres the pivot against
        /// it.
        /// </summary>
        private Vector2 _canvasSize;//画布大小       

        /// <summary>
        /// 构造函数
        /// </summary>
        public DefaultProgressBar() {
            // The skin must load first: OnLoadNewestBg sets the sprite only when imageBg exists,
            // and the fallback path calls it straight away.
            LoadDefaultSkin();
            LoadProgressBarBg();
        }

        /// <summary>
        /// 读取默认资源
        /// </summary>
        private void LoadDefaultSkin() {
            Object obj = Resources.Load("Dialog/ProgressBar", typeof(GameObject));
            prefab = (GameObject)GameObject.Instantiate(obj);
            // Kept across scene loads, so the bar stays on screen while scenes change.
            GameObject.DontDestroyOnLoad(prefab);

            obj = null;

            //设置皮肤
            SetSkin();
        }

        /// <summary>
        /// 设置皮肤
        /// </summary>
        private void SetSkin() {
            // Every lookup uses a fixed child path; a skin missing any of them makes GetComponent
            // run on a null Transform and throw a NullReferenceException.
            Canvas canvas = prefab.GetComponentInChildren<Canvas>();
            _canvasSize = canvas.GetComponent<RectTransform>().sizeDelta;
            anchor = prefab.transform.FindChild("Canvas/Pivot").GetComponent<RectTransform>();

            labTip = anchor.FindChild("labTip").GetComponent<Text>();
            labProgress = anchor.FindChild("Label").GetComponent<Text>();
            labFloatTip = anchor.FindChild("labFloatTip").GetComponent<Text>();
            imageBg = canvas.transform.FindChild("Image_bg").GetComponent<Image>();

            //进度条
            maskRect = anchor.FindChild("LoadBar_mask").GetComponent<RectTransform>();
            fxRect = anchor.FindChild("LoadBar_mask/LoadBar_fx").GetComponent<RectTransform>();
            // Both values are taken from the prefab as authored, before UpdateProgress(0) shrinks
            // the mask; measured afterwards, the full width would read 0.
            maskMaxWidth = maskRect.sizeDelta.x;
            fxInitX = fxRect.localPosition.x;

            AdjustPosition(anchor);

            InitLabProperty(labFloatTip, 29);
            InitLabProperty(labTip, 25);
            InitLabProgress();
            // Starts the bar empty, with the label at "0%".
            UpdateProgress(0);
        }

        /// <summary>
        /// 加载进度条最新背景,先加载本地外部目录的，没有则加载默认的
        /// </summary>
        private void LoadProgressBarBg() {
            string local = Application.persistentDataPath + "/RuntimeResource/Resources/" + newestBgName;
            if (System.IO.File.Exists(local)) {
                GameLoader.DriverLogger.Info(string.Format("[LoadNewestBg] Load newest bg url:{0} [Start]", local));
                // Loads asynchronously; OnLoadNewestBg runs later with the loaded texture.
                Init.Update.HttpWrappr.instance.LoadWwwTexture2DInLocal(local, OnLoadNewestBg);
            } else {
                newestBg = (Texture2D)Resources.Load("Dialog/Image/Progress_bg");
                GameLoader.DriverLogger.Info(string.Format("[LoadNewestBg] Load default bg:{0}", newestBg));
                // Synchronous fallback path, so url is null here.
                OnLoadNewestBg(null, newestBg);
            }
        }

        /// <summary>
        /// 加载背景回调函数，更换背景图
        /// </summary>
        /// <param name="url"></param>
        /// <param name="bg"></param>
        private void OnLoadNewestBg(string url, Texture2D bg) {
            GameLoader.DriverLogger.Info(string.Format("[LoadNewestBg] url:{0} [OK] bg Image:{1},imageBg:{2}", url, bg, imageBg));
            // A null texture keeps the previous newestBg, so a failed load leaves the current
            // image unchanged.
            if (bg != null) {
                newestBg = bg;
            }

            if (imageBg != null && newestBg != null) {
                // The sprite covers the whole texture, with its pivot at the bottom-left corner.
                imageBg.sprite = Sprite.Create(newestBg, new Rect(0, 0, newestBg.width, newestBg.height), new Vector2(0, 0));
            }
        }

        /// <summary>
        /// 更新皮肤
        /// </summary>
        public void UpdateSkin(GameObject skin) {
            if (skin == null) {
                Debug.LogError("[DefaultProgressBar]皮肤为空，无法更换！");
                return;
            }

            // Dispose clears the cached references and sets isUpdate to false, so floating tips
            // stay frozen until UpdateFloatTip is called again. SetSkin then re-reads everything,
            // including maskMaxWidth and fxInitX, from the new skin.
            Dispose();
            GameObject.Destroy(prefab);
            prefab = skin;

            //重设皮肤
            SetSkin();
        }



        /// <summary>
        /// 更新进度
        /// </summary>
        /// <param name="progress">进度百分比值</param>
        public void UpdateProgress(float progress) {
            //检测进度值安全性
            if (progress > 1f) {
                // Clamps the value to 0–1, so 1.3 shows as 100% and -0.2 as 0%.
                progress = 1f;
            }
            if (progress < 0f) {
                progress = 0f;
            }

            //更新进度数值
            labProgress.text = string.Format("{0}%", (int)(progress * 100));

            //更新进度条
            Vector2 maskSizeDelta = maskRect.sizeDelta;
            // With maskMaxWidth 400 and progress 0.25, the width becomes 100 and the label reads
            // "25%". The cast truncates, so 0.999 shows "99%".
            maskSizeDelta.x = progress * maskMaxWidth;
            maskRect.sizeDelta = maskSizeDelta;

            //逻辑游标
            Vector2 fxPosition = fxRect.localPosition;
            // The marker is offset from its starting x by the current mask width, so it tracks the
            // bar's right edge.
            fxPosition.x = fxInitX + maskSizeDelta.x;
            fxRect.localPosition = fxPosition;
        }

        /// <summary>
        /// 提示
        /// </summary>
        /// <param name="tip"></param>
        public void UpdateTip(string tip) {
            // A null or empty tip becomes an empty string.
            labTip.text = string.Format("{0}", string.IsNullOrEmpty(tip) ? string.Empty : tip);
        }

        /// <summary>
        /// 显示
        /// </summary>
        public void Show() {
            // Resets the progress and the tip but leaves the floating tip as it was.
            UpdateProgress(0);
            labTip.text = string.Empty;
            if (!prefab.activeSelf) {
                prefab.SetActive(true);
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public void Close() {
            UpdateProgress(0);
            prefab.SetActive(false);
        }

        /// <summary>
        /// 资源卸载，释放引用
        /// </summary>
        public void Dispose() {
            isUpdate = false;
            labTip = null;
            fxRect = null;
            maskRect = null;
            anchor = null;
            labProgress = null;
        }

        public void AdjustPosition(RectTransform transform) {
            if (transform == null) {
                return;
            }
            // Centres the pivot horizontally and places it relative to the canvas bottom. With a
            // 1280×720 canvas and an 800-wide pivot, the result is x = 640 - 400 = 240 and y = 116
            // - 720 = -604.
            transform.anchoredPosition = new Vector2((_canvasSize.x / 2) - transform.sizeDelta.x / 2, 116 - _canvasSize.y);
        }

        private bool isUpdate = true;
        private string[] floatTipList;
        /// <summary>
        /// Starting at -1 makes the first tick show element 0.
        /// </summary>
        private int index = -1;
        /// <summary>
        /// 更新进度浮动提示文字
        /// </summary>
        /// <param name="list"></param>
        public void UpdateFloatTip(string[] list) {
            // Restarts the rotation from the first tip and turns rotation back on.
            index = -1;
            floatTipList = list;
            isUpdate = true;
        }

        /// <summary>
        /// Starts at 0, so the first eligible frame usually shows a tip immediately instead of
        /// waiting 2 s.
        /// </summary>
        private int beginTime;
        public void OnUpdate() {
            if (!isUpdate) {
                return;
            }
            if (floatTipList == null || floatTipList.Length < 1) {
                return;
            }
            if (prefab == null || !prefab.activeSelf) {
                return;
            }
            // Advances every 2000 ms and wraps around; with three tips the order is 0, 1, 2, 0.
            if (System.Environment.TickCount - beginTime >= 2000) {
                beginTime = System.Environment.TickCount;
                index += 1;
                if (index >= floatTipList.Length) {
                    index = 0;
                }
                if (index < 0) {
                    index = 0;
                }
                labFloatTip.text = floatTipList[index];
            }
        }

        /// <summary>
        /// An Outline is added only when none exists, so an outline already on the skin keeps its
        /// own settings.
        /// </summary>
        private void InitLabProperty(Text lab, int fontSize) {
            if (lab == null) {
                return;
            }
            lab.fontSize = fontSize;
            Outline temp = lab.gameObject.GetComponent<Outline>();
            if (temp == null) {
                temp = lab.gameObject.AddComponent<Outline>();
                // Dividing by 255 converts 0–255 channel values to Unity's 0–1 range: (59, 19, 0,
                // 204) becomes about (0.231, 0.075, 0, 0.8).
                temp.effectColor = new Color(59, 19, 0, 204) / 255;
                temp.effectDistance = new Vector2(1, -1);
            }
        }

        private void InitLabProgress() {
            //加载进度
            if (labProgress != null) {
                Outline temp = labProgress.gameObject.GetComponent<Outline>();
                if (temp == null) {
                    temp = labProgress.gameObject.AddComponent<Outline>();
                    // Black outline at about 0.8 alpha.
                    temp.effectColor = new Color(0, 0, 0, 204) / 255;
                    temp.effectDistance = new Vector2(1, -1);
                }
            }
        }
    }
}
