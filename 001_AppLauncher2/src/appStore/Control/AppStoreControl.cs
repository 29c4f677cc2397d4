/*
 * Wires one AppStoreModel to one AppStoreForm. The constructor gives the form this controller and
 * registers the form as a model listener, so the model's changes reach the form. Showing the store
 * displays the form first and then loads the store's contents from the server on a separate
 * thread. The other methods either pass the form's requests (download, cancel, the check for
 * running downloads) to the model or adjust the window.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using appStore.Model;
using appStore.View;

namespace appStore.Control
{
    public class AppStoreControl
    {
        private AppStoreModel model;
        private AppStoreForm form;

        /// <summary>
        /// Each call builds a new resource manager over the launcher's resources.
        /// </summary>
        public static ComponentResourceManager getResource()
        {
            return new ComponentResourceManager(typeof(AppLauncher2.LauncherResources));
        }

        public AppStoreControl()
        {
            model = new AppStoreModel();
            form = new AppStoreForm();
            form.setAppStoreControl(this);
            model.addAppStoreModelListener(form);
        }

        public void showAppStore()
        {
            form.Show();
            Thread t = new Thread(model.initAppStoreFromServer);
            // As a background thread, the loader does not keep the process alive once the
            // foreground threads end.
            t.IsBackground = true;
            t.Start();
        }

        public AppStoreModel getAppStoreModel()
        {
            return model;
        }

        public AppStoreForm getAppStoreForm()
        {
            return form;
        }

        public void setAppStoreVisuable()
        {
            form.Visible = true;
        }

        public void setAppStoreNormalState()
        {
            form.WindowState = FormWindowState.Normal;
            form.Activate();
        }

        public bool checkIsHaveDownloading()
        {
            return model.checkIsHaveDownloading();
        }

        public void downSelected(List<string> guids)
        {
            model.downLoadSelectedApps(guids);
        }

        public void cancelAllDownloadThread()
        {
            model.cancelAllDownloadThread();
        }

        public void cancelSingleDownload(string guid)
        {
            model.cancelSingleDownload(guid);
        }
    }
}
