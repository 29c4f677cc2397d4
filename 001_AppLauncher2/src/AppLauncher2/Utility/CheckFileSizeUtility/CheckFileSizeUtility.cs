/*
 * Waits 100 seconds, then reports whether a file exists at saveLocation and its length, read
 * through FileWebRequest, equals updateFileSize bytes. It returns false if the file is missing or
 * the size differs.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;

namespace AppLauncher2.Utility.CheckFileSizeUtility
{
    class CheckFileSizeUtility
    {
        /// <param name="saveLocation">文件的绝对路径</param>
        /// <param name="updateFileSize">文件大小，B为单位</param>
        public static Boolean checkFileSize(String saveLocation, Int64 updateFileSize)
        {
            Thread.Sleep(100000);
            if (File.Exists(saveLocation))
            {
                // FileWebRequest reports the local file's length through ContentLength.
                FileWebRequest createRequest = (FileWebRequest)FileWebRequest.Create(saveLocation);
                using (FileWebResponse fileResp = (FileWebResponse)createRequest.GetResponse())
                {
                    if (fileResp.ContentLength == updateFileSize)
                    {
                        return true;
                    }

                    fileResp.Close();
                }
            }
            return false;
        }
    }
}
