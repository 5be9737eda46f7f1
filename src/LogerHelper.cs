/*
 * Appends timestamped lines to text logs under the working directory. General messages go to
 * Log\year with one file per day, and errors go to ErrorLog\year with one file per month. Each
 * call builds the folder path, creating any missing folder, then opens the file in append mode,
 * writes one line and closes it.
 */
using System;
using System.IO;

namespace RalteTec
{
    public static class LogerHelper
    {

        /// <summary>
        /// 创建日志
        /// </summary>
        /// <param name="message"></param>
        public static void CreateLogTxt(string message)
        {
            string path;
            DateTime now = DateTime.Now;
            // Any failure here, such as a permission error or a locked file, is swallowed by the
            // empty catch, so the message is silently lost and nothing reaches the caller.
            try
            {
                // The path uses Windows backslash separators and is relative to the current
                // working directory, which can differ from the executable's folder.
                path = Directory.GetCurrentDirectory() + "\\Log";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                path = path + "\\" + now.ToString("yyyy");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // Month and day are not zero-padded, so month 3, day 5 yields a name ending in
                // -3-5.txt.
                path = path + "\\" + now.Year.ToString() + "-" + now.Month.ToString() + "-" + now.Day.ToString() + ".txt";
                // Passing true opens the file for appending and creates it if absent. The using
                // block closes it after each line.
                using (StreamWriter ioObj = new StreamWriter(path, true))
                {
                    ioObj.WriteLine("[" + now.ToString("yyyy-MM-dd HH:mm:ss")  + "]  " + message);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 创建错误日志
        /// </summary>
        /// <param name="message"></param>
        public static void CreateErrorLog(string message)
        {
            string path;
            DateTime now = DateTime.Now;
            try
            {
                path = Directory.GetCurrentDirectory() + "\\ErrorLog";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                path = path + "\\" + now.ToString("yyyy");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // There is one error file per month, named year-month without zero padding.
                path = path + "\\" + now.Year.ToString() + "-" + now.Month.ToString() + ".txt";
                using (StreamWriter ioObj = new StreamWriter(path, true))
                {
                    ioObj.WriteLine("[" + now.ToString("yyyy-MM-dd HH:mm:ss") + "]  " + message);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
