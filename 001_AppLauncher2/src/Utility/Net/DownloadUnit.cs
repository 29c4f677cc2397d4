/*
 * Downloads one URL to a local file and reports progress, cancellation and the final result to
 * every registered IDownloadListener as DownloadMessage objects. downloadFromURL first sends an
 * HttpWebRequest only to read the content length, then opens the body with a WebClient and copies
 * it in chunks to saveLocation, sending a percent message after each chunk. A shared isGOON flag,
 * set through setGOON, is checked at several points so a caller can stop the transfer between
 * steps or between chunks. Failures are shown in a MessageBox built from localized resource
 * strings, and listeners are told the download did not succeed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.IO;
using System.Windows.Forms;

namespace Utility.Net
{
    public class DownloadUnit
    {
        private string URL;
        /// <summary>
        /// Null when built with the URL-only constructor until setSaveLocation is called; a null
        /// path makes the FileStream constructor throw, which the catch-all around the file stream
        /// handles as a save-location failure.
        /// </summary>
        private string saveLocation;
        private List<IDownloadListener> downloadListenerList;

        /// <summary>
        /// Taken from the ContentLength of the header request; it stays -1 when the server sends no
        /// length, and the progress formula then reports 0 percent.
        /// </summary>
        private long updateFileSize=0;
        /// <summary>
        /// Reset to 0 just before each copy loop, so progress always counts from the start of the
        /// current transfer.
        /// </summary>
        private long totalBytesDownloaded = 0;

        /// <summary>
        /// Read before the request is built, after it is built, after the headers arrive, before
        /// every chunk read, and once more after the copy loop to pick between a result message and
        /// a cancel message.
        /// </summary>
        private Boolean isGOON = true;
        

        public DownloadUnit(string URL, string saveLocation)
        {
            this.URL = URL;
            this.saveLocation = saveLocation;
            downloadListenerList = new List<IDownloadListener>();

            isGOON = true;
        }

        public DownloadUnit(string URL)
        {
            this.URL = URL;
            downloadListenerList = new List<IDownloadListener>();

            isGOON = true;
        }

        /// <summary>
        /// Setting false stops a running download at its next check; the loop notices only between
        /// chunk reads, not during a blocking Read.
        /// </summary>
        public void setGOON(Boolean b)
        {
            isGOON = b;
        }

        public Boolean getGOON()
        {
            return isGOON;
        }

        public void setSaveLocation(string l)
        {
            saveLocation = l;
        }

        public string getSaveLocation()
        {
            return saveLocation;
        }
        

        public void addDownloadListener(IDownloadListener downloadListener)
        {
            downloadListenerList.Add(downloadListener);
        }

        public void removeDownloadListener(IDownloadListener downloadListener)
        {
            downloadListenerList.Remove(downloadListener);
        }


        /// <summary>
        /// Blocks the calling thread until the whole body is written or the transfer ends early. A
        /// run that ends normally or is cancelled after the headers sends exactly one closing
        /// message: a result or a cancel. A failed header request instead sends one failure message
        /// and no cancel.
        /// </summary>
        public void downloadFromURL()
        {
            // Cancelled before any network work: listeners get a cancel message and nothing is
            // requested.
            if (!isGOON)
            {
                notifyCancelDownload();
                return ;
            }

            TimeSpan t_0 = new System.TimeSpan(DateTime.Now.Ticks);

            // This request only fetches the response headers to learn the file size; the body is
            // read by a second connection further down.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(URL));

            TimeSpan t_1 = new System.TimeSpan(DateTime.Now.Ticks);
            TimeSpan t_span1 = t_1.Subtract(t_0).Duration();
            System.Console.WriteLine(URL + " 获取request耗时秒数：" + t_span1.TotalSeconds);


            HttpWebResponse response = null;

            System.Console.WriteLine(Thread.CurrentThread.Name+" limit is:  " + ServicePointManager.DefaultConnectionLimit);

            //option abort
            if (!isGOON)
            {

                //close before return
                try
                {
                    // The request is aborted before returning so no connection is left pending for
                    // this cancelled unit.
                    if (request != null)
                    {
                        request.Abort();
                        request = null;
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("线程中止1：" + e.ToString());
                }
                
                notifyCancelDownload();
                return ;
            }

            // Localized strings for every MessageBox in this method are looked up by key from this
            // resource manager.
            System.ComponentModel.ComponentResourceManager launcherResources
                = appStore.Control.AppStoreControl.getResource();
            
            //1.获取

            TimeSpan t_2 = new System.TimeSpan(DateTime.Now.Ticks);

            try
            {
                // GetResponse throws a WebException for non-success HTTP status codes as well as
                // for network failures, so both reach the catch below.
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (Exception outerE)
            {

                if (request != null)
                {
                    request.Abort();
                    request = null;
                }

                if (response != null)
                {
                    response.Close();
                }
                System.Console.WriteLine(Thread.CurrentThread.Name + " " + URL + " " + outerE.Message);
                MessageBox.Show((string)launcherResources.GetObject("AppStoreSorry") +
                                 URL
                                + (string)launcherResources.GetObject("AppStoreDownloadError") + "\nThe below is the inner detail: \n"
                                +outerE.Message+"\n"+outerE.GetType()
                                );

                // The failure message goes to every listener; response stays null, so the block
                // below is skipped and no later result or cancel message is sent.
                DownloadMessage failMsg = new DownloadMessage();
                failMsg.putIsSuccessful(false);
                foreach (IDownloadListener i in downloadListenerList)
                {
                    i.beToldDownloadInfo(failMsg);
                }
            }

            TimeSpan t_3 = new System.TimeSpan(DateTime.Now.Ticks);
            TimeSpan t_span = t_3.Subtract(t_2).Duration();

            if (response != null)
            {
                // Only the headers were needed, so the request is aborted and the response closed
                // before the body is opened with WebClient.
                request.Abort();
                request = null;

                updateFileSize = response.ContentLength;
                response.Close();
                response = null;

                System.Console.WriteLine("The file size for the update is " + updateFileSize);
                Boolean isDownloadSuccessful = true;

                //3.正常下载
                if (!isGOON)
                {
                    // A cancel that arrives while the headers were being fetched ends the method
                    // here, before the file is created.
                    notifyCancelDownload();
                    return;
                }

                WebClient wc = null;
                TimeSpan t_5 = new System.TimeSpan(DateTime.Now.Ticks);
      
                wc = new WebClient();

                TimeSpan t_6 = new System.TimeSpan(DateTime.Now.Ticks);
                TimeSpan t_span2 = t_6.Subtract(t_5).Duration();


                TimeSpan t_7 = new System.TimeSpan(DateTime.Now.Ticks);

                try
                {
                    // Exceptions from OpenRead are not caught by the inner handlers; the finally
                    // block disposes the client and the exception leaves this method.
                    using (Stream updateStream = wc.OpenRead(new Uri(URL)))
                    {
                        TimeSpan t_8 = new System.TimeSpan(DateTime.Now.Ticks);
                        TimeSpan t_span3 = t_8.Subtract(t_7).Duration();

                            Console.WriteLine("Created updateStream");

                            try
                            {
                            // FileMode.Create overwrites an existing file at the same path, and
                            // FileShare.None keeps other openers out while the copy runs.
                            using (Stream downloadStream = new FileStream(saveLocation, FileMode.Create, FileAccess.Write, FileShare.None))
                                {
                                Console.WriteLine("Created downloadStream");

                                int bytesRead = 0;

                                // Each Read returns at most this many bytes and may return fewer,
                                // so writes and progress use bytesRead, not the buffer length.
                                byte[] buffer = new byte[50000];


                                Console.WriteLine("Buffer size is " + buffer.Length);

                                totalBytesDownloaded = 0;

                                Console.WriteLine("totalBytesDownloaded is 0 ");





                                try
                                {
                                    TimeSpan t_16 = new System.TimeSpan(DateTime.Now.Ticks);

                                    // isGOON is tested before Read, so a cancel skips the next
                                    // read entirely; the loop also ends when Read returns 0 at end
                                    // of stream.
                                    while (isGOON && (bytesRead = updateStream.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        TimeSpan t_17 = new System.TimeSpan(DateTime.Now.Ticks);
                                        TimeSpan t_span4 = t_17.Subtract(t_16).Duration();

                                        downloadStream.Write(buffer, 0, bytesRead);

                                        //已下載文件大小
                                        totalBytesDownloaded += bytesRead;

                                        foreach (IDownloadListener i in downloadListenerList)
                                        {
                                            // With a size of 200000 and a first read of 50000
                                            // bytes, x = 50000 / 200000 * 100 = 25; a new message
                                            // object is made for each listener.
                                            double x = updateFileSize > 0 ? (double)totalBytesDownloaded / (double)updateFileSize * 100 : 0;//計算文件進度
                                            DownloadMessage msg = new DownloadMessage();
                                            msg.putDownloadedPercent(x);

                                            i.beToldDownloadInfo(msg);


                                        }//end of for once

                                        t_16 = new System.TimeSpan(DateTime.Now.Ticks);

                                    }//enf of last while

                                }
                                catch (WebException webe)
                                {
                                    // Each failure type logs, marks the download unsuccessful and
                                    // shows a dialog; the partly written file is closed by the
                                    // surrounding using block.
                                    System.Console.WriteLine(Thread.CurrentThread.Name + " Web Exception:" + webe.Message);
                                    isDownloadSuccessful = false;
                                    MessageBox.Show((string)launcherResources.GetObject("AppStoreSorry") +
                                        URL
                                        + (string)launcherResources.GetObject("AppStoreDownloadError") + "\nThe below is the inner detail: \n"
                                        + webe.Message + "\n" + webe.GetType()
                                        );
                                }
                                catch (IOException newe)
                                {
                                    System.Console.WriteLine(Thread.CurrentThread.Name + " lost connection ：" + newe.Message);
                                    isDownloadSuccessful = false;
                                    MessageBox.Show((string)launcherResources.GetObject("AppStoreSorry") +
                                        URL
                                        + (string)launcherResources.GetObject("AppStoreDownloadError") + " \nThe below is the inner detail: \n"
                                        + newe.Message + "\n" + newe.GetType()
                                        );
                                }
                                catch (Exception alle)
                                {
                                    System.Console.WriteLine(Thread.CurrentThread.Name + " lost connection ：" + alle.Message);
                                    isDownloadSuccessful = false;
                                    MessageBox.Show((string)launcherResources.GetObject("AppStoreSorry") +
                                        URL
                                        + (string)launcherResources.GetObject("AppStoreDownloadError") + " \nThe below is the inner detail: \n"
                                        + alle.Message + "\n" + alle.GetType()
                                        );
                                }




                                downloadStream.Close();

                                }
                            }
                            catch (System.Security.SecurityException sece)
                            {
                                // A SecurityException while opening the target file is reported as
                                // a save-location problem under the app's central path.
                                isDownloadSuccessful = false;


                                MessageBox.Show((string)launcherResources.GetObject("AppStoreSaveLocationErrorR1")
                                + AppLauncher2.Utility.PathUtinity.AppCentralPath.getAppCentralPath()
                                + (string)launcherResources.GetObject("AppStoreSaveLocationErrorR2")
                                   + "\nThe below is the inner details:\n"
                                   + sece.Message + "\n" + sece.GetType());


                            }
                            catch (Exception e)
                            {
                                // Any other failure opening the file, such as a missing folder or
                                // a null path, is reported the same way and marks the download
                                // unsuccessful.
                                isDownloadSuccessful = false;

                                MessageBox.Show((string)launcherResources.GetObject("AppStoreSorry")
                                + AppLauncher2.Utility.PathUtinity.AppCentralPath.getAppCentralPath()
                                + (string)launcherResources.GetObject("AppStoreSaveLocationError")
                                   + "\nThe below is the inner details:\n"
                                   + e.Message + "\n" + e.GetType());
                            }

                        updateStream.Close();
                    }
                }
                finally
                {
                    if (wc != null)
                    {
                        wc.Dispose();
                    }
                }



                //3-2.如果没有取消，提示下载结束
                if (isGOON)
                {
                    // isDownloadSuccessful is still true unless one of the catch blocks above set
                    // it false.
                    DownloadMessage msg = new DownloadMessage();
                    msg.putIsSuccessful(isDownloadSuccessful);

                    foreach (IDownloadListener i in downloadListenerList)
                    {
                        i.beToldDownloadInfo(msg);

                    }


                }
                else if (!isGOON)
                {
                    // A cancel seen during or after the copy loop sends a cancel message instead
                    // of a result.
                    notifyCancelDownload();
                }




            }//end of if(response!=null)

        }//end of function





        
        
        /// <summary>
        /// Sends a ready-to-start message to each listener, before the download thread begins
        /// calling downloadFromURL.
        /// </summary>
        public void notifyReadyToStart()
        {
            //通知该线程
            DownloadMessage msg = new DownloadMessage();
            msg.putIsReadyToStart(true);

            foreach (IDownloadListener i in downloadListenerList)
            {
                i.beToldDownloadInfo(msg);
            }
               

        }





        /// <summary>
        /// Sends a cancel message to each listener; every cancel exit path in downloadFromURL ends
        /// with this call.
        /// </summary>
        public void notifyCancelDownload()
        {
            //通知该线程

            DownloadMessage msg = new DownloadMessage();
            msg.putIsCancelDownload(true);

            foreach (IDownloadListener i in downloadListenerList)
            {
                i.beToldDownloadInfo(msg);
            }


        }

    }//end of class
}//end of namespace
