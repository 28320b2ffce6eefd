/*
 * Loads files through Unity's WWW and HttpWebRequest and hands the results to callbacks keyed by
 * path. The byte, text and texture loaders are coroutines run on the Driver given to the
 * constructor. Each waits for its load and calls back with the data, or with nulls when the load
 * fails. When an asset bundle comes back, its main asset is passed on and the bundle is then
 * unloaded with false. The config path is synchronous: DownloadGzipData reads the whole HTTP body
 * into memory, and DownloadGzipString decodes it as UTF-8 and calls back before returning.
 */
using System.Collections;
using UnityEngine;
using System; 
using System.IO;
using System.Net;
using System.Text;

namespace Init.Update
{
    /// <summary>
    /// HTTP内容获取
    /// </summary>
    class HttpWrappr
    {
        private string url;
        /// <summary>
        /// The driver hosts every coroutine started here, so it must be set before any Load method
        /// that starts one is called.
        /// </summary>
        private Driver driver;

        public HttpWrappr(Driver driver)
        {
            this.driver = driver;
        }

        public static HttpWrappr instance;
        /// <summary>
        /// 加载二进制文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="callback"></param>
        /// <param name="isBytes">加载的文件是否为未经过BundleTool加密的wwwData文件</param>
        public void LoadWwwData(string filePath, Action<string, byte[], byte[]> callback, bool isBytes)
        {
            // This returns at once; the callback runs in a later frame, after the WWW load
            // finishes.
            driver.StartCoroutine(LoadBytes(filePath, callback,isBytes));
        }

        /// <summary>
        /// 加载文本文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="callback"></param>
        private void LoadWwwText(string filePath, Action<string,string> callback)
        {
            driver.StartCoroutine(LoadText(filePath, callback));
        }

        /// <summary>
        /// 加载texture2d
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="callback"></param>
        public void LoadWwwTexture2DInLocal(string filePath, Action<string,Texture2D> callback)
        {
            // The local file is read directly when it exists; otherwise it is loaded through WWW
            // with a file URL.
            driver.StartCoroutine(LoadTexture2DInLocal(filePath, callback));
        }

        /// <summary>
        /// 获取二进制流
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public byte[] DownloadGzipData(string url)
        {
            // Any failure, including a network error or a bad URL, is logged and turned into a
            // null return instead of an exception.
            try
            {
                var request = (HttpWebRequest)HttpWebRequest.Create(url);
                using (var response = (HttpWebResponse)(request.GetResponse()))
                using (var sr = response.GetResponseStream())
                {
                    MemoryStream mStream = new MemoryStream();
                    int i;
                    byte[] buffer = new byte[4096];
                    // Read returns 0 at the end of the stream, so the body is copied in 4096-byte
                    // chunks without needing its length in advance. The bytes are returned as
                    // received; no decompression happens here.
                    while ((i = sr.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        mStream.Write(buffer, 0, i);
                    }
                    return mStream.ToArray();
                }
            }
            catch (Exception e)
            {
                Debug.LogError("DownloadGzipData Error:url=" + url + ",error=" + e.Message);
                return null;
            }
        }
        /// <summary>
        /// 获取配置文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="callback"></param>
        public void LoadConfigContent(string url, Action<string,string> callback)
        {
            // The callback fires on the same call, before this method returns, and it gets null
            // content on failure.
            DownloadGzipString(url, callback);
        }

        /// <summary>
        /// 获取字符串
        /// </summary>
        /// <param name="url"></param>
        /// <param name="callback"></param>
        private void DownloadGzipString(string url, Action<string,string> callback)
        {
            string buffer;
            try
            {
                // A null from DownloadGzipData makes GetString throw. A failed download therefore
                // reaches the catch below, and the callback gets null. The callback runs outside
                // the try, so an exception it throws is not taken for a failed download.
                buffer = Encoding.UTF8.GetString(DownloadGzipData(url));
            }
            catch (Exception e)
            {
                GameLoader.DriverLogger.Error(string.Format("文件:{0} LoadBytes [Fail],reason:{1}",url,e.Message), true);
                if (callback != null)
                {
                    callback(url, null);
                }
                return;
            }
            if (callback != null)
            {
                callback(url,buffer);
            }
        }

        /// <summary>
        /// 加载二进制数据
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="callback"></param>
        /// <param name="isBytes">加载的文件是否为未经过BundleTool加密的wwwData文件</param>
        /// <returns></returns>
        private IEnumerator LoadBytes(string filePath, Action<string,byte[], byte[]> callback,bool isBytes)
        {

            WWW www = new WWW(filePath);
            yield return www;
            try
            {
                if (!string.IsNullOrEmpty(www.error))
                {
                    // A WWW error is turned into an exception so that the catch below handles it
                    // the same way as the other failures.
                    throw new Exception(www.error);
                }
                // With isBytes set, the bundle check is skipped and the callback gets the raw
                // bytes in both arguments.
                if (!isBytes)
                {
                    if (www.assetBundle)
                    {
                        if (callback != null)
                        {
                            // The second argument is the bytes of the bundle's main TextAsset and
                            // the third is the raw download. The callback runs before the unload,
                            // so the main asset is read from a loaded bundle.
                            callback(filePath, (www.assetBundle.mainAsset as TextAsset).bytes, www.bytes);
                        }
                        // Unload(false) frees the bundle but keeps objects already loaded from it.
                        www.assetBundle.Unload(false);
                        www = null;
                    }
                    else
                    {
                        if (callback != null)
                        {
                            // A download that is not a bundle passes the same raw bytes as both
                            // arrays.
                            callback(filePath, www.bytes, www.bytes);
                        }

                        www = null;
                    }
                }
                else
                {
                    if (callback != null)
                    {
                        callback(filePath, www.bytes, www.bytes);
                    }
                    www = null;
                }
            }
            catch (Exception e)
            {
                // Any exception here, including a failed download and a main asset that is not a
                // TextAsset, is logged and reported with null arrays. A set callback therefore
                // runs once either way.
                GameLoader.DriverLogger.Error(string.Format("文件:{0} LoadBytes [Fail],reason:{1}", filePath, e.Message), true);
                if (callback != null)
                {
                    callback(filePath, null, null);
                }
            }
        }

        /// <summary>
        /// 加载文本内容
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        private IEnumerator LoadText(string filePath, Action<string,string> callback)
        {
            WWW www = new WWW(filePath);
            yield return www;
            try
            {
                if (!string.IsNullOrEmpty(www.error))
                {
                    throw new Exception(www.error);
                }
                // This works the same way as LoadBytes, but a bundle's main TextAsset text is
                // passed on, or else the downloaded text.
                if (www.assetBundle)
                {
                    if (callback != null)
                    {
                        callback(filePath, (www.assetBundle.mainAsset as TextAsset).text);
                    }
                    www.assetBundle.Unload(false);
                    www = null;
                }
                else
                {
                    if (callback != null)
                    {
                        callback(filePath, www.text);
                    }

                    www = null;
                }
            }
            catch (Exception e)
            {
                GameLoader.DriverLogger.Error(string.Format("文件:{0} LoadText [Fail],reason:{1}", filePath, e.Message), true);
                if (callback != null)
                {
                    callback(filePath, null);
                }
            }
        }
        /// <summary>
        /// 加载Texture2D
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        private IEnumerator LoadTexture2DInLocal(string filePath, Action<string,Texture2D> callback)
        {
            // A null here means no local file, which selects the WWW branch below.
            var assetBytes = FileUtils.LoadByteFile(filePath);
            if (assetBytes != null)
            {
                // The bundle is built from the bytes already read, so nothing is fetched again.
                var abCreateRequest = AssetBundle.CreateFromMemory(assetBytes);
                yield return abCreateRequest;
                if (abCreateRequest.isDone)
                {
                    if (callback != null)
                    {
                        // The as cast gives null when the main asset is not a Texture2D, so the
                        // callback gets null without an error being logged.
                        callback(filePath, abCreateRequest.assetBundle.mainAsset as Texture2D);
                    }
                    abCreateRequest.assetBundle.Unload(false);
                }
                else
                {
                    if (callback != null)
                    {
                        callback(filePath, null);
                    }
                }
            }
            else
            {
                filePath = (Application.isEditor ? "file:///" : "file://") + filePath;
                WWW www = new WWW(filePath);
                yield return www;
                try
                {
                    if (www.assetBundle)
                    {
                        if (callback != null)
                        {
                            // The direct cast throws when the main asset is not a Texture2D; the
                            // catch below logs it and calls back with null.
                            callback(filePath, (Texture2D)www.assetBundle.mainAsset);
                        }
                        www.assetBundle.Unload(false);
                        www = null;
                    }
                    else
                    {
                        // A load that yields no bundle calls back with null and logs nothing.
                        if (callback != null)
                        {
                            callback(filePath, null);
                        }
                        www = null;
                    }
                }
                catch (Exception e)
                {
                    GameLoader.DriverLogger.Error(string.Format("文件:{0} LoadTexture2D [Fail],reason:{1}", filePath, e.Message), true);
                    if (callback != null)
                    {
                        callback(filePath, null);
                    }
                }

            }
        }


    }
}
