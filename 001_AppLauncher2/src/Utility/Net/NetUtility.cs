/*
 * Network helpers built on WebClient and HttpWebRequest. They take a file name from a URL, load an
 * XML document or an image from a URL, and stream a URL's body to a local file. Every call is
 * synchronous and blocks the caller until the data is read. Download failures are written to the
 * console, shown in a message box and then rethrown.
 */
using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;

namespace Utility.Net
{
    public class NetUtility
    {
        public static String getDownLoadFileName( String URL )
        {
            int lastIndexOfSlash = URL.LastIndexOf("/");
            String downFileName = URL.Substring(lastIndexOfSlash + 1, URL.Length - lastIndexOfSlash - 1 );
            return downFileName;
        }

        public static XmlDocument getXmlFromURL(String URL) 
        {
            using (WebClient webClient = new WebClient())
            using (Stream webClientStream = webClient.OpenRead(new Uri(URL)))
            {
                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver stops the loader from fetching external DTDs or entities that
                // the document references.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(webClientStream);
                webClientStream.Close();
                return xmlDoc;
            }
        }

        public static Image getImageFromURL(String URL)
        {
            using (WebClient webClient = new WebClient())
            using (Stream webClientStream = webClient.OpenRead(new Uri(URL)))
            {
                MemoryStream imageStream = new MemoryStream(); // The image reads this stream as long as it lives: it stays open.
                // Copying the whole body lets the web stream be closed while the image keeps its
                // own in-memory data.
                webClientStream.CopyTo(imageStream);
                Image image = Image.FromStream(imageStream);
                webClientStream.Close();
                return image;
            }
        }

        public static void downloadFromURLtoLocation(String URL, String saveLocation)
        {
            // A first request is made only to get a response, so failures show up here before any
            // local file is created.
            HttpWebRequest Myrq = (HttpWebRequest)HttpWebRequest.Create(new Uri(URL));
            HttpWebResponse myrp = null;
            try
            {
                myrp = (HttpWebResponse)Myrq.GetResponse();
            }
            catch (WebException e)
            {
                Console.WriteLine(e.Message);
                MessageBox.Show("Get response error:" + e.Message);
                throw;
            }


            if (myrp != null)
            {
                Console.WriteLine("The file size for the update is " + myrp.ContentLength);
                // This probe response is closed at once; the body is fetched by a second, separate
                // request below.
                myrp.Close();
                long totalDownloadedByte = 0;

                using (WebClient webClient = new WebClient())
                {
                    using (Stream updateStream = webClient.OpenRead(new Uri(URL)))
                    {
                        Console.WriteLine("Created updateStream");

                        // FileMode.Create overwrites any existing file, and FileShare.None keeps
                        // other code from opening it during the write.
                        using (Stream downloadStream = new FileStream(saveLocation, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            Console.WriteLine("Created downloadStream");
                            int bytesRead = 0;
                            // Each read takes at most 500000 bytes.
                            byte[] readBytes = new byte[500000];
                            Console.WriteLine("Buffer size is " + readBytes.Length);
                            try
                            {

                                while ((bytesRead = updateStream.Read(readBytes, 0, readBytes.Length)) > 0)
                                {
                                    downloadStream.Write(readBytes, 0, bytesRead);
                                    totalDownloadedByte = totalDownloadedByte + bytesRead;
                                    // With a full 500000-byte read and a 100 ms pause per loop,
                                    // throughput stays below about 5,000,000 bytes per second;
                                    // shorter reads lower it further.
                                    Thread.Sleep(100);
                                }

                            }
                            catch (WebException e)
                            {
                                Console.WriteLine("Web Exception:" + e.Message);
                                MessageBox.Show("Web Exception:" + e.Message);
                                throw;
                            }
                            catch (IOException e)
                            {
                                Console.WriteLine("lost connection ：" + e.Message);
                                MessageBox.Show("lost connection:" + e.Message);
                                throw;
                            }
                            downloadStream.Close();
                        }
                        updateStream.Close();
                    }
                }
            }
        }


    }
}
