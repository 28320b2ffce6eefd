using System;
using System.IO;
using UnityEngine;

namespace GameLoader
{
    /// <summary>
    /// 驱动日志: each line goes to Debug and to a log file under Application.persistentDataPath.
    /// </summary>
    public static class DriverLogger
    {
        private static StreamWriter writer;

        public static void Info(string message)
        {
            Debug.Log(message);
            Write("[Info] " + message);
        }

        public static void Error(string message)
        {
            Error(message, false);
        }

        /// <summary>
        /// With upload, the message is also reported as a bug.
        /// </summary>
        public static void Error(string message, bool upload)
        {
            Debug.LogError(message);
            Write("[Error] " + message);
            if (upload)
            {
                LogUploader.GetInstance().UploadBug(message);
            }
        }

        /// <summary>
        /// Closes the log file; a later line opens it again.
        /// </summary>
        public static void Release()
        {
            if (writer != null)
            {
                writer.Close();
                writer = null;
            }
        }

        private static void Write(string line)
        {
            if (writer == null)
            {
                string path = Application.persistentDataPath + "/RuntimeResource/Log/driver.log";
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                writer = new StreamWriter(path, true);
            }
            writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + line);
            writer.Flush();
        }
    }
}
