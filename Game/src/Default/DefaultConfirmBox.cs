using System;
using UnityEngine;
using UnityEngine.UI;

namespace Default {
    /// <summary>
    /// 默认确认框
    /// </summary>
    internal class DefaultConfirmBox {
        /// <summary>
        /// 皮肤
        /// </summary>
        public GameObject prefab { get; private set; }

        private Text labText;       //内容
        private Text labOk;         //确定按钮文字
        private Text labCancel;     //取消按钮文字
        private Button btnCancel;   //取消按钮
        private Action<bool> callback;

        /// <summary>
        /// 构造函数,读取默认资源,隐藏
        /// </summary>
        public DefaultConfirmBox() {
            UnityEngine.Object obj = Resources.Load("Dialog/ConfirmBox", typeof(GameObject));
            prefab = (GameObject)GameObject.Instantiate(obj);
            GameObject.DontDestroyOnLoad(prefab);

            Transform anchor = prefab.transform.FindChild("Canvas/Pivot");
            labText = anchor.FindChild("labText").GetComponent<Text>();
            labOk = anchor.FindChild("btnOk/Label").GetComponent<Text>();
            labCancel = anchor.FindChild("btnCancel/Label").GetComponent<Text>();
            btnCancel = anchor.FindChild("btnCancel").GetComponent<Button>();
            // OK reports true and Cancel reports false to whichever callback the latest Show
            // stored.
            anchor.FindChild("btnOk").GetComponent<Button>().onClick.AddListener(() => OnClick(true));
            btnCancel.onClick.AddListener(() => OnClick(false));
            // Starts hidden; only Show activates it, and every click hides it again.
            prefab.SetActive(false);
        }

        /// <summary>
        /// 显示,第一个按钮回调true,第二个回调false
        /// </summary>
        public void Show(string text, Action<bool> callback, string okText, string cancelText = null, bool showCancel = false) {
            this.callback = callback;
            labText.text = text;
            labOk.text = okText;
            // A null cancelText clears the label, so text from an earlier Show does not remain.
            labCancel.text = cancelText ?? string.Empty;
            btnCancel.gameObject.SetActive(showCancel);
            prefab.SetActive(true);
        }

        /// <summary>
        /// Hides the box and clears callback before invoking it, so a callback that calls Show
        /// again keeps its new callback.
        /// </summary>
        private void OnClick(bool result) {
            prefab.SetActive(false);
            Action<bool> temp = callback;
            callback = null;
            if (temp != null) {
                temp(result);
            }
        }

        /// <summary>
        /// 资源卸载，释放引用
        /// </summary>
        public void Dispose() {
            callback = null;
            labText = null;
            labOk = null;
            labCancel = null;
            btnCancel = null;
        }
    }
}
