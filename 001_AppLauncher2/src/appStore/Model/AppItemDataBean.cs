/*
 * Holds the fields of one app package entry behind paired set and get methods: name, ID, local
 * GUID, install, update and icon URLs, introduction text, save location and supported devices.
 * Every setter stores its argument unchanged and every getter returns the stored value, with no
 * validation, so a field read before its setter runs is null. Nothing ties the fields together,
 * and callers decide which ones to fill.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using AppLauncher2;

namespace appStore.Model
{
    /// <summary>
    /// Data structure for SDK package item. Xml item will be delivered into this structure
    /// and whenver this structure needs information, it will provide consistency and cleaness
    /// on programming thoughout the whole SDK package
    /// </summary>
    public class AppItemDataBean
    {
        private string appName;
        private string appID;
        private string localGUID;
        private string appInstallURL;
        private string appUpdateURL;
        private string appItemIconURL;
        private string appIntroduce;
        private string saveLocation;
        List<string> supportingDevice;


        public void setAppName(string appName)
        {
            this.appName = appName;
        }
        public void setAppID(string appID)
        {
            this.appID = appID;
        }
        public void setLocalGUID(string s)
        {
            localGUID = s;
        }
        public void setAppInstallURL(string appInstallURL)
        {
            this.appInstallURL = appInstallURL;
        }
        public void setAppUpdateURL(string appUpdateURL)
        {
            this.appUpdateURL = appUpdateURL;
        }
        public void setAppItemIconURL(string appItemIconURL)
        {
            this.appItemIconURL = appItemIconURL;
        }

        public void setAppIntroduce(string appIntroduce)
        {
            this.appIntroduce = appIntroduce;
        }
        public void setSaveLocation(string saveLocation)
        {
            this.saveLocation = saveLocation;
        }
        /// <summary>
        /// Stores the caller's list reference, not a copy, so later changes to that list are seen
        /// through getSupportingDevice.
        /// </summary>
        public void setSupportingDevice(List<string> d)
        {
            this.supportingDevice = d;
        }



        public string getAppName()
        {
            return appName;
        }
        public string getAppID()
        {
            return appID;
        }
        public string getLocalGUID()
        {
            return localGUID;
        }
        public string getAppInstallURL() 
        {
            return appInstallURL;
        }
        public string getAppUpdateURL() 
        {
            return appUpdateURL;
        }
        public string getAppItemIconURL() 
        {
            return appItemIconURL;
        }
        public string getAppIntroduce()
        {
            return appIntroduce;
        }
        public string getSaveLocation()
        {
            return saveLocation;
        }
        /// <summary>
        /// Returns the same list instance that was set, so callers can change the stored device
        /// list directly.
        /// </summary>
        public List<string> getSupportingDevice()
        {
            return supportingDevice;
        }

    }
}
