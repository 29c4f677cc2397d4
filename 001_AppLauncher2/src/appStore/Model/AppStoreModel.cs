/*
 * Holds the app-store catalogue shown to the user, the current selection and two listener lists,
 * and drives loading and downloading. initAppStoreFromServer fetches a map XML whose child nodes
 * give per-app base URLs, reads each app's interface-app.xml into an AppItemDataBean, wraps it in
 * an AppStoreItemModel and tells model listeners one item at a time. downLoadSelectedApps confirms
 * with the user, refuses while a previous download thread is alive, selects items by local GUID,
 * makes the temp folder and prepares each item's DownloadUnit. It then starts runDonwload on a
 * background thread, which downloads the selected items one after another between a start and an
 * end message. The cancel methods and the downloadThread field let the UI stop items or check for
 * a running download.
 */
using System;
using System.Collections.Generic;
using appStore.Control;
using System.Net;
using System.Threading;
using System.Xml;
using Utility.Net;

using System.IO;
using System.Windows.Forms;
using AppLauncher2.Utility.PathUtinity;
using Utility.RegionUtility;
using Utility.LanguageUtility;



namespace appStore.Model
{
    public class AppStoreModel
    {
        /// <summary>
        /// Every item currently in the store; selection, single cancel and duplicate checks all
        /// search this list.
        /// </summary>
        private List<AppStoreItemModel> appItemModelListOnShow;

        private List<string> selectedAppIDs;//selected app id list
        private List<string> selectedAppGUIDs;
        /// <summary>
        /// Rebuilt by the setSelected methods; runDonwload and cancelAllDownloadThread work only on
        /// the items in this list.
        /// </summary>
        private List<AppStoreItemModel> selectedItemModelList;

        private List<IAppStoreModelListener> appStoreModelListenerList;

        private List<IAppStoreInstallListener> installListenerList;

        /// <summary>
        /// Localized dialog strings are read from this resource manager by key throughout the
        /// class.
        /// </summary>
        private System.ComponentModel.ComponentResourceManager LauncherResources
            = appStore.Control.AppStoreControl.getResource();

        /// <summary>
        /// Public and replaced by each new download; a live thread here blocks another download and
        /// is what checkIsHaveDownloading reports.
        /// </summary>
        public Thread downloadThread;

        //Is connect
        public int isConnected = 1;//1-haven’t tested 2-disconnected 3-connected

        public AppStoreModel(List<AppStoreItemModel> appItemModelListOnShow)
        {
            // The caller's list object itself is stored, so items appended later also appear in
            // the caller's list.
            this.appItemModelListOnShow = appItemModelListOnShow;
            selectedItemModelList = new List<AppStoreItemModel>();
            appStoreModelListenerList = new List<IAppStoreModelListener>();
            installListenerList = new List<IAppStoreInstallListener>();
        }


        public AppStoreModel()
        {
            
            appItemModelListOnShow = new List<AppStoreItemModel>();
            
            
            selectedItemModelList = new List<AppStoreItemModel>();
           

            appStoreModelListenerList = new List<IAppStoreModelListener>();
            
            
            installListenerList = new List<IAppStoreInstallListener>();
            



        }





        public void addAppStoreModelListener(IAppStoreModelListener l)
        {
            appStoreModelListenerList.Add(l);
        }

        public void removeAppStoreModelListener(IAppStoreModelListener l)
        {
            appStoreModelListenerList.Remove(l);
        }

        public void clearAppStoreItemModelOnShow()
        {
            appItemModelListOnShow.Clear();
        }

        public void addAppStoreInstallListener(IAppStoreInstallListener l)
        {
            installListenerList.Add(l);
        }

        public void removeAppStoreInstallListener(IAppStoreInstallListener l)
        {
            installListenerList.Remove(l);
        }

        public void appendAppStoreItemModelOnShow(List<AppItemDataBean> beanList)
        {

            //load task is like a big task devide into small task to create appModel

            List<AppStoreItemModel> modelList = new List<AppStoreItemModel>();

            foreach (AppItemDataBean bean in beanList)
            {
                AppStoreItemModel model = new AppStoreItemModel(bean);
                // Each new item is handed this model's install listener list before it is added.
                model.setInstallListenerList(installListenerList);

                modelList.Add(model);
            }//end of foreach

            // All beans in the call become one batch, so listeners receive them in a single
            // appItemModelAdded call.
            appendAppStoreItemModelOnShow(modelList);
        }


        public void appendAppStoreItemModelOnShow(List<AppStoreItemModel> modelList)
        {
           

            //load task is like a big task devide into small task to create appModel

            foreach (AppStoreItemModel model in modelList)
            {
                // Items are added to the shown list before listeners are told, so a listener can
                // already find them there.
                appItemModelListOnShow.Add(model);
            }//end of foreach

            foreach (IAppStoreModelListener l in appStoreModelListenerList)
            {
                l.appItemModelAdded(modelList);
            }

        }////end of function





        //select
        public void setSelectedAppIDs(List<string> selectedAppIDs)
        {
            this.selectedAppIDs = selectedAppIDs;

            // The selection is rebuilt in the order of the shown list; an item whose ID occurs
            // twice in the argument is added twice.
            selectedItemModelList.Clear();
            foreach (AppStoreItemModel i in appItemModelListOnShow)
            {
                foreach (string s in selectedAppIDs)
                {
                    if (s.Equals(i.getAppItemDataBean().getAppID()))
                    {
                        selectedItemModelList.Add(i);
                    }
                }//end of foreach string;
            }//end of foreach appmodel


        }//end of selection




        //select
        public void setSelectedAppGUIDs(List<string> selectedAppGUIDs)
        {
            this.selectedAppGUIDs = selectedAppGUIDs;

            selectedItemModelList.Clear();
            // The selection follows the order of the GUID list; the break takes the first matching
            // item only, and a GUID that matches nothing adds nothing.
            foreach (string guid in selectedAppGUIDs)
            {
                foreach (AppStoreItemModel i in appItemModelListOnShow)
                {
                    if (guid.Equals(i.getAppItemDataBean().getLocalGUID()))
                    {
                        selectedItemModelList.Add(i);
                        break;
                    }
                }//end of foreach appmodel
            }//end of foreach string


        }//end of selection




        //get IDs of selected apps.
        public List<string> getSelectedAppIDs()
        {
            return selectedAppIDs;
        }

        public List<string> getSelectedAppGUIDs()
        {
            return selectedAppGUIDs;
        }





        //task:call all chosen appmodel to start downloading
        public void runDonwload()
        {
            // Runs first on the worker thread, before any download work or listener message on
            // that thread.
            Language.setACCultureAccordingToLanguage();


            // Listeners get a start message before the first item and an end message after the
            // last, even if every item was skipped.
            AppStoreMessage start_msg = new AppStoreMessage();
            start_msg.putIsStartDownload(true);
            foreach (IAppStoreModelListener l in appStoreModelListenerList)
            {
                l.tellModelMessage(start_msg);
            }



            // Downloads run one at a time on this thread, because each downloadFromURL call
            // blocks; an item whose flag was cleared only sends a cancel message.
            foreach (AppStoreItemModel m in selectedItemModelList)
            {
                

                DownloadUnit du = m.getDownloadUnit();
                du.downloadFromURL();

            }

            AppStoreMessage end_msg = new AppStoreMessage();
            end_msg.putIsEndDownload(true);

            foreach (IAppStoreModelListener l in appStoreModelListenerList)
            {
                l.tellModelMessage(end_msg);
            }



            
            
        }




        public void downLoadSelectedApps(List<string> selectedGUIDs)
        {
            // A null or empty list returns at once, with no dialog.
            if(selectedGUIDs==null
              ||selectedGUIDs.Count==0)
            {
                return;
            }


            DialogResult r = MessageBox.Show((string)LauncherResources.GetObject("AppStoreDownloadConfirm"),
                 (string)LauncherResources.GetObject("Attention"),
                 MessageBoxButtons.OKCancel,
                 MessageBoxIcon.Question
                 );

            if (r != DialogResult.OK)
            {                
                return;
            }



            // This check comes before setSelectedAppGUIDs, so a running download keeps its own
            // selection.
            if (downloadThread != null && downloadThread.IsAlive)
            {

                MessageBox.Show((string)LauncherResources.GetObject("AppStoreDownloadNoAgain"));
                return;

            }

            //end of checking

            setSelectedAppGUIDs(selectedGUIDs);

            

            

            string temp=null;

            // Every download is saved under appstoredownload/temp below the app's central path;
            // deleteGarbageFile removes the same folder.
            temp = AppLauncher2.Utility.PathUtinity.AppCentralPath.getAppCentralPath()+@"/appstoredownload/temp/";


            try
            {
                // Permission, I/O and other errors while making the folder each show their own
                // dialog and stop the method before any item is touched.
                if (!Directory.Exists(temp))
                {
                    Directory.CreateDirectory(temp);
                }
            }
            catch (UnauthorizedAccessException permissionE)
            {
                MessageBox.Show((string)LauncherResources.GetObject("AppStoreSaveLocationErrorR1")
                    + AppLauncher2.Utility.PathUtinity.AppCentralPath.getAppCentralPath()+
                    (string)LauncherResources.GetObject("AppStoreSaveLocationErrorR2")
                   + "\nThe below is the inner details:\n"
                   + permissionE.Message + "\n" + permissionE.GetType());
                return;
            }
            catch (IOException ioE)
            {
                MessageBox.Show((string)LauncherResources.GetObject("AppStoreSaveLocationErrorIO1")
                    + AppLauncher2.Utility.PathUtinity.AppCentralPath.getAppCentralPath()+
                    (string)LauncherResources.GetObject("AppStoreSaveLocationErrorIO2")
                   + "\nThe below is the inner details:\n"
                   + ioE.Message + "\n" + ioE.GetType());
                return;
            }
            catch (Exception e)
            {
                MessageBox.Show((string)LauncherResources.GetObject("AppStoreSorry")
                    + AppLauncher2.Utility.PathUtinity.AppCentralPath.getAppCentralPath() 
                    + (string)LauncherResources.GetObject("AppStoreSaveLocationError")
                   + "\nThe below is the inner details:\n"
                   + e.Message + "\n" + e.GetType());
                return;
            }

            //let the downloadunit to download
            foreach (AppStoreItemModel m in selectedItemModelList)
            {
                DownloadUnit du = m.getDownloadUnit();

                // An app already present locally gets its flag cleared and is skipped here, so
                // later in runDonwload its unit only reports a cancel.
                if (AppLauncher2.Utility.PathUtinity.AppCentralPath.isHaveTheApp(m.getAppItemDataBean().getAppID()))
                {
                    du.setGOON(false);

                    MessageBox.Show(m.getAppItemDataBean().getAppID() + (string)LauncherResources.GetObject("AppStoreAppAgain"));

                    continue;
                }

                // Each item gets a fresh GUID, giving a path like temp/assuc followed by 36 GUID
                // characters and .exe, so two downloads never share a file.
                string saveLocation = temp + "assuc" + this.getGUID() + ".exe";

                du.setGOON(true);
                du.setSaveLocation(saveLocation);
                // Listeners hear that the item is ready before the worker thread starts.
                du.notifyReadyToStart();

            }//end of foreach selected models


            this.downloadThread = new Thread(new ThreadStart(runDonwload));
            downloadThread.Name = "runDonwload";
            // A background thread does not keep the process running when the application exits.
            downloadThread.IsBackground = true;
            downloadThread.Start();

        }//函数结束,end of function




        //返回是否有线程在运行
        public bool checkIsHaveDownloading()
        {
            // True only while the thread started by downLoadSelectedApps is still running.
            if (downloadThread != null && downloadThread.IsAlive)
            {
                return true;
            }
            return false;
        }


        //取消所有下载
        public void cancelAllDownloadThread()
        {
            if (downloadThread != null)
            {
                
                Console.WriteLine("bbbb " + downloadThread.ThreadState);

                
            }



            // With no live download thread the method returns without asking the user.
            if (!checkIsHaveDownloading())
            {
                return;
            }





            DialogResult r = MessageBox.Show((string)LauncherResources.GetObject("AppStoreCancelDownload"),
     (string)LauncherResources.GetObject("Attention"),
     MessageBoxButtons.OKCancel,
     MessageBoxIcon.Question
     );

            if (r != DialogResult.OK)
            {

                return;
            }


            // Only items in the current selection are cancelled, after the user confirms.
            foreach (AppStoreItemModel m in selectedItemModelList)
            {
                m.cancelDownload();
            }
        }//end of function cancelThread();




        //取消对应下载的线程
        public void cancelSingleDownload(string guid)
        {
            foreach (AppStoreItemModel m in appItemModelListOnShow)
            {
                // String == compares by value; every shown item with this local GUID is cancelled.
                if (m.getAppItemDataBean().getLocalGUID() == guid)
                {
                    m.cancelDownload();
                }

            }//end of foreach---------------

        }//end of function: cancelSingleDownload(string guid) ;




        public void deleteGarbageFile()
        {
            try
            {
                string temp;

                // The temp folder and everything under it are deleted; a missing folder throws
                // and, like any other error, is only logged to the console.
                temp = AppLauncher2.Utility.PathUtinity.AppCentralPath.getAppCentralPath()+@"/appstoredownload/temp/";

                Directory.Delete(temp, true);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + e.GetType());
            }
        }//end of function:deleteGarbageFile()









        //put initial apps to store
        public void initAppStoreFromServer()
        {
            Language.setACCultureAccordingToLanguage();
            // The region name picks the server: exactly "China" uses the AppStoreServerChina
            // setting, and any other value uses AppStoreServer.
            string p = RegionUtility.getRegionName();

            string mapURL = "";

            if (p.Equals("China"))
            {
                mapURL = System.Configuration.ConfigurationManager.AppSettings["AppStoreServerChina"] + "interfaceForAllApps.xml";
            }
            else
            {
                mapURL = System.Configuration.ConfigurationManager.AppSettings["AppStoreServer"] + "interfaceForAllApps.xml";
            }
            //------------------------

            XmlNodeList appListNode = getAppXMLURLNodesFromInterfaceMapXML(mapURL);



            // Null means the map XML could not be fetched; the user was already shown a dialog and
            // nothing is loaded.
            if (appListNode != null)
            {
                

                foreach (XmlNode n in appListNode)
                {
                    // Each app node is tried once more after a failure; a second failure is logged
                    // and the loop goes on to the next app.
                    try
                    {
                        AppItemDataBean bean = makeAppURLNode2Bean(n);

                        //if it's really an version for validated region.
                        if (bean != null)
                        {
                            List<AppItemDataBean> beanList = new List<AppItemDataBean>();

                            beanList.Add(bean);

                            // Each bean is appended as its own batch, so listeners hear about apps
                            // one at a time as they load.
                            appendAppStoreItemModelOnShow(beanList);

                        }

                    }

                    catch (Exception e)
                    {
                        Console.WriteLine("加载时发生异常:" + e.ToString());
                        //each app hostXML: try twice
                        try
                        {
                            Console.WriteLine("发生异常，再加载1次");
                            AppItemDataBean bean = makeAppURLNode2Bean(n);

                            //if it's really an version for validated region.
                            if (bean != null)
                            {
                                List<AppItemDataBean> beanList = new List<AppItemDataBean>();

                                beanList.Add(bean);

                                appendAppStoreItemModelOnShow(beanList);

                            }

                        }
                        catch (Exception e2)
                        {
                            Console.WriteLine("再次加载时候发生异常：" + e2.ToString());
 
                        }

                    }//end of catch(which means it can't create evey app,only just TWICE)

                }//end of foreach for appnode
            }//end of if (appListNode != null)

        }//end of function



        






        //做 appModel需要的以下三個信息：
        //1 app 图标
        //2 app 名称 
        //choose the language name
        //3 app 說明
        public AppItemDataBean makeAppURLNode2Bean(XmlNode appURLNode)
        {
            //在每一个url下面的xml文件下面找安装地址

            String fileXMLPath = appURLNode.InnerText + "interface-app.xml";



            //實現XML下載
            //一個xml文件對象
            XmlDocument appInterfaceXML = NetUtility.getXmlFromURL(fileXMLPath);

            //如果不是这个区域的App就沒有安裝路徑也沒有支持裝置
            XmlNodeList versionListNode = appInterfaceXML.DocumentElement.SelectNodes("/app/version/region[@val='" + RegionUtility.getRegionName() + "']/parent::node()");
            // No version element for this region means the app is not offered here; null tells the
            // caller to skip it.
            if (versionListNode==null||versionListNode.Count == 0)
            {
                return null;
            }


            // Every child of publicInfo is read below for the localized name and description.
            XmlNodeList publicInfoNodes = appInterfaceXML.DocumentElement.SelectNodes("/app/publicInfo/*");


            AppItemDataBean appItemDataBean = new AppItemDataBean();


            //we need sort
            List<XmlNode> thisDeviceSortedVersionNodeList = this.sortListDesc(versionListNode);

            // The standard language name is matched against the language attribute of the name and
            // appAbout nodes.
            string languageStandardName = Language.getStandardLanguage();


            // The app ID comes from the name attribute on the parent of the highest version node;
            // a missing attribute throws and sends the caller to its retry.
            appItemDataBean.setAppID(thisDeviceSortedVersionNodeList[0].ParentNode.Attributes["name"].Value);

            // The node's text is the app's base URL; the icon and interface-app.xml are both
            // fetched relative to it.
            appItemDataBean.setAppItemIconURL(appURLNode.InnerText + "appPic.png");


            //product bean get app install URL
            XmlNodeList fileList = thisDeviceSortedVersionNodeList[0].ChildNodes;
            List<string> supportDeviceList = new List<string>();
            // Only the children of the highest version are read; if both URL forms are present,
            // the later one in document order wins.
            foreach (XmlNode node in fileList)
            {

                try
                {



                    if (node.Name.Equals("storeDownLoadURL"))
                    {

                        appItemDataBean.setAppInstallURL(node.InnerText);
                    }
                    if (node.Name.Equals("relative_storeDownLoadURL"))
                    {

                        // The relative form is appended to the app's base URL.
                        appItemDataBean.setAppInstallURL(appURLNode.InnerText + node.InnerText);
                    }
                    if (node.Name.Equals("device"))
                    {
                        // Each device node adds its val attribute, so the list keeps document
                        // order and may hold duplicates.
                        supportDeviceList.Add(node.Attributes["val"].Value);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("parser XML error:" + e.Message);
                }

            }
            // The supported devices come only from the highest version node, the same as the
            // install URL.
            appItemDataBean.setSupportingDevice(supportDeviceList);



            //one
            foreach (XmlNode node in publicInfoNodes)
            {
                try
                {
                    // A name or appAbout node in another language is ignored; with no match the
                    // bean keeps no name or description.
                    if (node.Name.Equals("name"))
                    {
                        if (node.Attributes["language"].Value.Equals(languageStandardName))
                        {
                            appItemDataBean.setAppName(node.Attributes["val"].Value);
                        }

                    }
                    else if (node.Name.Equals("appAbout"))
                    {
                        if (node.Attributes["language"].Value.Equals(languageStandardName))
                        {
                            appItemDataBean.setAppIntroduce(node.InnerText);
                        }

                    }


                    //		App Name																															
                    //	<name language="simplifiedChinese" val="CHN F" />
                    //	<name language="traditionalChinese" val="CHT F" />
                    //	<name language="english" val="english F" />

                    //	App About

                    //	<appAbout language="simplifiedChina">
                    //		chinese About
                    //	</appAbout>
                }
                catch (Exception e)
                {
                    Console.WriteLine("parser XML error:" + e.Message);
                }
            }








            // A new GUID is made on every call, so an app loaded on the retry path gets a
            // different local GUID from the failed first try.
            appItemDataBean.setLocalGUID(getGUID());


            return appItemDataBean;
        }//end of function








        /// <summary>
        /// Returns a fresh GUID in the default 36-character hyphenated form, used for local item
        /// IDs and temp file names.
        /// </summary>
        private string  getGUID()
        {
 
            Guid guid;
            guid = new Guid();
            guid = Guid.NewGuid();
            string str = guid.ToString();

            return str;
        }





        //获取在线appMap.url（整混合xml装载地址），并解析出来，获取每个app的xml地址节点
        public XmlNodeList getAppXMLURLNodesFromInterfaceMapXML(string mapXMLUrl)
        {

            // isConnected is 5 while the fetch runs, 3 after it succeeds and 2 after any failure.
            try
            {
                isConnected = 5;

                XmlDocument xmlDoc = NetUtility.getXmlFromURL(mapXMLUrl);
                // Every child element of the root apps element is one app entry whose text is that
                // app's base URL.
                XmlNodeList appsNodeList = xmlDoc.DocumentElement.SelectNodes("/apps/*");
                
                isConnected = 3;


                return appsNodeList;
            }
            catch (WebException e)
            {
                // Network and other failures get the same no-network dialog and both return null.
                MessageBox.Show((string)LauncherResources.GetObject("AppStoreInitNoNet")
                    + "\n\nThe following is the inner detail: \n"
                    +e.Message+"\n"+e.GetType()); 

                isConnected = 2;
                return null;
            }
            catch (Exception e)
            {
                MessageBox.Show((string)LauncherResources.GetObject("AppStoreInitNoNet")
                    +"\n\nThe following is the inner detail: \n"
                    +e.Message+"\n"+e.GetType());
                isConnected = 2;
                return null;
            } //end catch
        }//end of function




        //倒叙排序
        public List<XmlNode> sortListDesc(XmlNodeList versionList)
        {


            
            // The nodes are copied into a List so they can be swapped in place; the XmlNodeList
            // itself is left unchanged.
            List<XmlNode> nodeList = new List<XmlNode>();
            
            foreach (XmlNode node in versionList)
                 {
                     nodeList.Add(node);
                 }

            
            int i, j;
            XmlNode tempNode = null;


            int len;
            len = versionList.Count;


            // Each position i is swapped with any later node that has a higher version. For 1.2,
            // 1.10, 1.3: i=0 swaps 1.2 with 1.10, giving 1.10, 1.2, 1.3; i=1 swaps 1.2 with 1.3,
            // giving 1.10, 1.3, 1.2.
            for ( i= 0 ; i <(len-1) ; i++)
            {

                for (j = i+1 ;j<len; j++)
                {                                
                    
                    // A negative result means node i has the lower version, so the higher version
                    // moves forward.
                    if(ComparerVersionNode(nodeList[i] , nodeList[j])<0){

                           tempNode = nodeList[i];

                           nodeList[i] = nodeList[j];
                           nodeList[j] = tempNode;
                            
                    }

                }

            }



            return nodeList;



        }//end of function


        /// <summary>
        /// Compares the val attributes as System.Version values, so 1.10 is higher than 1.9. A
        /// value without at least major.minor, or with a non-numeric part, makes the Version
        /// constructor throw. The result is negative, zero or positive as nodeA is lower than,
        /// equal to or higher than nodeB.
        /// </summary>
        public int ComparerVersionNode(XmlNode nodeA,XmlNode nodeB)
{    
           string ver1,ver2;
           ver1=nodeA.Attributes["val"].Value;
           ver2=nodeB.Attributes["val"].Value;

            Version vA=new Version(ver1);
            Version vB=new Version(ver2);
    int result=-100;
    result=vA.CompareTo(vB);
    return result;
}

    }//end of class

}
