/*
 * Sends error reports to a server as a signed form post, and does nothing when uploads are turned
 * off or no URL or Driver is available. One lazily created instance holds the target URL and the
 * on/off flag. UploadBug starts a coroutine on Driver.Instance, which waits for the end of the
 * frame and then builds the form fields. It signs them with an MD5 of the server id, the force
 * flag, the timestamp and a key packed from Driver's downloadKey bytes. The server's reply or
 * error is only logged.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using System.Collections.Generic;
using Init.Update;
using System.Security.Cryptography;

namespace GameLoader
{
    public class LogUploader
    {
        public string UploadLogUrl;

        /// <summary>
        /// When false, UploadBug returns before starting any coroutine.
        /// </summary>
        public bool NeedUploadLog = true;

        private LogUploader()
        {
            UploadLogUrl = "http://logs.example/head/error.php";  
        }

        private static LogUploader s_instance = null;

        /// <summary>
        /// The instance is created on the first call, and every later caller gets the same object,
        /// so changes to UploadLogUrl or NeedUploadLog apply to all of them.
        /// </summary>
        public static LogUploader GetInstance()
        {
            if (s_instance == null)
            {
                s_instance = new LogUploader();
            }
            return s_instance;
        }

        public void UploadBug(string message)
        {
			if(!NeedUploadLog)
			{
				return;
			}

            // Driver.Instance hosts the coroutine, so without it the report is dropped silently.
            if (!string.IsNullOrEmpty(UploadLogUrl) && Driver.Instance != null)
            {
                // This path always passes true, so the force field is always "1".
                Driver.Instance.StartCoroutine(DoUploadBug(message, true));
            }
        }

        /// <summary>
        /// 上传BUG
        /// </summary>
        /// <param name="bug"></param>
        /// <param name="isMustUpload"></param>
        /// <returns></returns>
        private IEnumerator DoUploadBug(string bug, bool isMustUpload)
        {
            yield return new WaitForEndOfFrame();
            WWWForm form = new WWWForm();

            string serverId = "0";
            string force = isMustUpload ? "1" : "0";
            string time = GetTimestamp().ToString();
            // The key is the download key bytes written in decimal with commas, e.g. bytes {7,
            // 200} become "7,200"; it is hashed but never sent as a field.
            string key = PackArray(GetUploadNumber(), LIST_SPLITTER);
            // The parts are joined with no separators, e.g. "0", "1", "1234" and "7,200" hash the
            // string "012347,200"; the bug text is not part of the hash.
            string md5 = FileUtils.CreateMD5(StringConcat(serverId, force, time, key));

            form.AddField("serverId", serverId);
            form.AddField("bug", bug);
            form.AddField("force", force);
            form.AddField("time", time);
            form.AddField("verify", md5);

            WWW w = new WWW(UploadLogUrl, form);
            yield return w;
            // A failed post is only logged; nothing is retried.
            if (w.error != null)
            {
                Debug.LogError("upload log error:" + w.error);
            }
            else
            {
                Debug.Log("upload log:" + w.text);
            }
        }

        public byte[] GetUploadNumber()
        {
            return Driver.Instance.downloadKey;

        }

        public static ulong GetTimestamp()
        {
            DateTime nowTime = DateTime.Now;
            DateTime unixEpoch = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            var timestamp = (nowTime - unixEpoch).TotalSeconds;
            // The cast drops fractional seconds, so 12.9 seconds becomes 12.
            return (ulong)timestamp;
        }

        private const char LIST_SPLITTER = ',';

        /// <summary>
        /// Each byte is appended as a decimal number followed by the splitter, so {1, 2, 3} builds
        /// "1,2,3," before the trim; an empty array gives an empty string.
        /// </summary>
        public static string PackArray(byte[] array, char listSplitter = ',')
        {
            List<byte> byteList = new List<byte>();
            byteList.AddRange(array);
            if (byteList.Count == 0)
                return string.Empty;

            StringBuilder temp = new StringBuilder();
            for (int i = 0; i < byteList.Count; i++)
            {
                temp.AppendFormat("{0}{1}", byteList[i], listSplitter);
            }
            // This drops only the final splitter, and it is reached only when at least one byte
            // was written.
            temp.Remove(temp.Length - 1, 1);
            return temp.ToString();
        }

        /// <summary>
        /// Each argument is appended with its ToString form in order; a null argument adds nothing.
        /// </summary>
        public static string StringConcat(params object[] paras)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < paras.Length; i++)
            {
                sb.Append(paras[i]);
            }
            return sb.ToString();
        }
    }
}
