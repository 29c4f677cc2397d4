/*
 * Ties one store item to its download and its install. The constructor makes a DownloadUnit from
 * the item's install URL, subscribes this object to it and loads the icon. When the download
 * reports success, the saved installer is run silently and waited for, then deleted, and each
 * install listener is given the app ID.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Utility.Net;
using Utility.LanguageUtility;

namespace appStore.Model
{
    public class AppStoreItemModel : IDownloadListener
    {
        private AppItemDataBean bean;
        private DownloadUnit downloadUnit;
        private List<IAppStoreInstallListener> installListenerList = new List<IAppStoreInstallListener>();
        public Image iconImage;

        public AppStoreItemModel(AppItemDataBean bean)
        {
            this.bean = bean;
            downloadUnit = new DownloadUnit(bean.getAppInstallURL());
            downloadUnit.addDownloadListener(this);
            iconImage = NetUtility.getImageFromURL(bean.getAppItemIconURL());
        }

        public AppItemDataBean getAppItemDataBean()
        {
            return bean;
        }

        public DownloadUnit getDownloadUnit()
        {
            return downloadUnit;
        }

        public void addDownloadListener(IDownloadListener l)
        {
            downloadUnit.addDownloadListener(l);
        }

        /// <summary>
        /// Replaces the list instead of adding to it, so listeners added earlier are dropped; the
        /// caller's list object is the one used from then on.
        /// </summary>
        public void setInstallListenerList(List<IAppStoreInstallListener> l)
        {
            installListenerList = l;
        }

        public void cancelDownload()
        {
            downloadUnit.setGOON(false);
        }

        public void beToldDownloadInfo(DownloadMessage m)
        {
            // Messages with no success flag, or with the flag false, are ignored, so only a
            // finished, successful download starts the installer.
            if (!m.isHaveIsSuccessful() || !m.getIsSuccessful())
            {
                return;
            }
            Process exe = new Process();
            exe.StartInfo.FileName = downloadUnit.getSaveLocation();
            exe.StartInfo.Arguments = " /silent /LANG=" + Language.getInstallLanguage();
            exe.Start();
            // WaitForExit blocks the calling thread until the installer ends, so the file is
            // deleted only after it has finished with it.
            exe.WaitForExit();
            File.Delete(downloadUnit.getSaveLocation());
            foreach (IAppStoreInstallListener l in installListenerList)
            {
                // The value passed as appName is the item's app ID.
                l.beToldInstallSuccessfully(true, bean.getAppID());
            }
        }
    }
}
