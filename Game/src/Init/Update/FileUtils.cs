/*
 * Static helpers that write and read local files, fetch a URL's bytes synchronously over HTTP, and
 * produce MD5 hex digests. The writers normalize backslashes, create the parent directory if
 * needed, and then overwrite the file. The local readers return null for a missing file instead of
 * throwing, so callers must check for null. CreateMD5 on a string hashes its UTF-8 bytes and
 * returns 32 lowercase hex characters; LogUploader uses it for its verify field.
 */
using System.IO;
using System.Security.Cryptography;
using System;
using UnityEngine;

namespace Init.Update
{
    /// <summary>
    /// 文件读取和服务端通信
    /// </summary>
    class FileUtils
    {
        /// <summary>
        /// 写入文件，需要加载
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="content"></param>
        public static void WriteFile(string filePath, string content)
        {
            // Backslashes become slashes so that LastIndexOf finds the parent folder for either
            // separator; a path with no separator gives -1 and Substring then throws.
            filePath = filePath.Replace("\\", "/");
            var directoryPath = filePath.Substring(0, filePath.LastIndexOf('/'));
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // File.Create truncates an existing file, so the old content is replaced rather than
            // appended to.
            using (var file = File.Create(filePath))
            using (var stream = new StreamWriter(file))
            {
                // WriteLine adds a line terminator, so the file holds the content plus a newline.
                stream.WriteLine(content);
                stream.Flush();
            }
        }

        /// <summary>
        /// 写入文件，需要加载
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="data"></param>
        public static void WriteFile(string filePath, byte[] data)
        {
            filePath = filePath.Replace("\\", "/");
            var directoryPath = filePath.Substring(0, filePath.LastIndexOf('/'));
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            using (var file = File.Create(filePath))
            {
                // The bytes are written exactly as given, with nothing added.
                file.Write(data, 0, data.Length);
                file.Flush();
            }
        }

        /// <summary>
        /// 读取二进制文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static byte[] LoadByteFile(string filePath)
        {
            // A missing file returns null; LoadTexture2DInLocal relies on this to choose its
            // fallback path.
            if (!File.Exists(filePath))
            {
                return null;
            }

            return File.ReadAllBytes(filePath);
        }

        /// <summary>
        /// 读取二进制文件（http格式）
        /// </summary>
        /// <param name="httpRequest"></param>
        /// <returns></returns>
        public static byte[] LoadByteFromHttp(string httpRequest)
        {
            // The request blocks the calling thread until the whole body arrives, and errors from
            // GetResponse propagate to the caller.
            var request = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(httpRequest);
            var response = (System.Net.HttpWebResponse)(request.GetResponse());
            var sr = response.GetResponseStream();
            byte[] data = null;
            // The encoding matters only for character reads; here only raw bytes are copied.
            using (var binReader = new BinaryReader(sr, System.Text.UTF8Encoding.UTF8))
            {
                // The body is read to its end, so a response without Content-Length (chunked) is
                // read whole too.
                var mStream = new MemoryStream();
                binReader.BaseStream.CopyTo(mStream);
                data = mStream.ToArray();
                binReader.Close();
            }
            sr.Dispose();
            sr.Close();

            request.Abort();
            response.Close();
            return data;
        }

        /// <summary>
        /// 读取文本文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string LoadTextFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            return File.ReadAllText(filePath);
        }

        /// <summary>
        /// md5算法
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string CreateMD5(byte[] data)
        {
            byte[] toData = null;
            using (var md5 = MD5.Create())
            {
                toData = md5.ComputeHash(data);
            }

            // BitConverter gives pairs joined by dashes, such as "AB-01"; removing the dashes and
            // lowercasing gives "ab01".
            return BitConverter.ToString(toData).Replace("-", string.Empty).ToLower();
        }

        public static string CreateMD5(string str)
        {
            var data = System.Text.Encoding.UTF8.GetBytes(str);
            return CreateMD5(data);
        }

    }
}
