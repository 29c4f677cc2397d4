/*
 * Shows a fixed dialog with a read-only text box and two buttons, in one of two modes. Given an
 * AppButton, the form starts a background thread that loads the app's interface XML from the
 * update server. That thread gathers the details of every newer version in the current language
 * and hands the text back to the UI thread through Invoke. The download button stays disabled
 * until a newer version is found; clicking it closes the form and starts the download through the
 * AppButton, using the URL the thread stored. Given only a text, the form shows that text as an
 * About box with a single OK button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace AppLauncher2
{
	/// <summary>
	/// infoForm.cs - This form shows the update information of an app, or an about text.
	/// </summary>
    public class infoForm : Form
    {
        List<AppInfo> appInfoList = new List<AppInfo>();
        List<AppButton> appButtonList = new List<AppButton>();
        Microsoft.Win32.RegistryKey appCentralInstallRegistry = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\RalvoVia, Inc.\\AppCentral");
        /// <summary>
        /// Copied from the AppButton in the update constructor and used as the last path segment of
        /// the update server host.
        /// </summary>
        string appName;
        /// <summary>
        /// Written by getUpdateInfo on the background thread, only from the highest version's node,
        /// and read by button1_Click on the UI thread; enableButton1 is called only after the loop
        /// that sets it, so button1 turns on after the URL is in place.
        /// </summary>
        string updateURL;
        AppButton appButton;
        /// <summary>
        /// Source of the localized strings used by both modes: About, OK, NoUpdates,
        /// WaitToDownLoad, LostInternet and Attention.
        /// </summary>
        private System.ComponentModel.ComponentResourceManager LauncherResources = new System.ComponentModel.ComponentResourceManager(typeof(global::AppLauncher2.LauncherResources));
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.TextBox textBox1;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Update mode: button1 starts disabled, and the given info is shown as placeholder text
        /// until the background thread replaces it.
        /// </summary>
        public infoForm(String info, AppButton appButton)
        {
            global::Utility.LanguageUtility.Language.setACCultureAccordingToLanguage();
            InitializeComponent(); 
            button1.Enabled = false;    
            textBox1.Text = info;
            this.appName = appButton.appName;
            this.appButton = appButton;
            CreateHandle(); // The update thread then sets the text on this form's thread, also before the form is shown
            // The thread starts only after CreateHandle, because while no handle exists
            // InvokeRequired returns false and ChangeTextBoxeInfo would set textBox1 directly from
            // the background thread.
            System.Threading.Thread t = new System.Threading.Thread(showUpdateInfo); // Open another thread to show the updates and text change in textBox1
            // A background thread does not keep the process alive while the server request is
            // still pending.
            t.IsBackground =true;
            t.Start();
        }

        /// <summary>
        /// About mode: no update thread runs, so appButton and updateURL stay unset; button1 is
        /// removed so only button2, relabelled OK, can close the form.
        /// </summary>
        public infoForm(String info)
        {
            global::Utility.LanguageUtility.Language.setACCultureAccordingToLanguage();
            InitializeComponent();
            this.Text = LauncherResources.GetObject("About").ToString();
            textBox1.Text = info;
            this.Controls.Remove(button1);
            this.button2.Text = LauncherResources.GetObject("OK").ToString();
        }
        //delegate definition
        private delegate void ChangeTextBoxeInfoDelegate(String info);
        /// <summary>
        /// Each of these delegates lets a method call itself again through Control.Invoke when it
        /// is entered off the UI thread.
        /// </summary>
        private delegate void enableButton1Delegate();
        private delegate void recoverButton1Delegate();
        private delegate void closeDoenloadingProgressDelegate(bool downloadInProgress);


        private void button2_Click(object sender, EventArgs e)
        {
            Close(); 
            Button button = sender as Button;
        }

        /// <summary>
        /// Closes the form, then starts the download only when Form1.countProgress is zero or less;
        /// otherwise a localized message asks the user to wait.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Close();
            if (Form1.countProgress <= 0)
            {
                
                Console.WriteLine();
                Console.WriteLine("updateURL--"+updateURL);
                appButton.appProgressBarShow(updateURL);                                
            }
            else
            {
                MessageBox.Show((string)LauncherResources.GetObject("WaitToDownLoad"), LauncherResources.GetObject("Attention").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            
        }

        /// <summary>
        /// ChangeTextBoxeInfo - Sets the text of the info box, on the form's thread.
        /// </summary>
        public void ChangeTextBoxeInfo(String info)
        {
            // Invoke blocks the calling thread until the UI thread has run the delegate, and it
            // throws InvalidOperationException once the handle is gone, which showUpdateInfo
            // catches.
            if (this.InvokeRequired) // Handle on multi threads
            {
                ChangeTextBoxeInfoDelegate temp = new ChangeTextBoxeInfoDelegate(ChangeTextBoxeInfo);
                this.Invoke(temp, new object[] { info });
            }
            else //Process texbox info only on main thread
            {
                textBox1.Text = info;
            }
        }


        /// <summary>
        /// Marshals to the UI thread in the same way as ChangeTextBoxeInfo; getUpdateInfo calls it
        /// only after it finds a version newer than the installed one.
        /// </summary>
        public void enableButton1()
        {
            if (this.InvokeRequired)
            {
                enableButton1Delegate temp = new enableButton1Delegate(enableButton1);
                this.Invoke(temp, new object[] { });

            }
            else
            {
                button1.Enabled = true;
            }

        }

        /// <summary>
        /// Takes the same steps as enableButton1, setting button1.Enabled to true on the UI thread.
        /// </summary>
        public void recoverButton1()
        {
            if (this.InvokeRequired)
            {
                recoverButton1Delegate temp = new recoverButton1Delegate(recoverButton1);
                this.Invoke(temp, new object[] { });

            }
            else
            {
                button1.Enabled = true;
            }

        }


        /// <summary>
        /// showUpdateInfo() - This method is invoked on another thread so as to get updates from internet while the form is shown.
        /// </summary>
        private void showUpdateInfo()
        {
            // Only the closed-form case is caught here; getUpdateInfo handles network and parse
            // errors itself.
            try
            {
                ChangeTextBoxeInfo(getUpdateInfo());
            }
            catch (InvalidOperationException) // The form was closed before the updates came.
            {
            }
        }



        /// <summary>
        /// getUpdateInfo() - Loads the app's interface xml from the server of the current region, collects the update details
        /// of all versions newer than the installed one in the current language and takes the update URL of the highest version.
        /// </summary>
        /// <returns>
        /// Return the update details when a newer version is found; the "no updates" text when none is found, the server
        /// cannot be reached or its answer cannot be read; null when the connection is lost.
        /// </returns>
        private string getUpdateInfo()
        {   
            global::Utility.LanguageUtility.Language.setACCultureAccordingToLanguage();

            try
            {
                string region = global::Utility.RegionUtility.RegionUtility.getRegionName();
                Console.WriteLine(region);

                string standardLanguage = global::Utility.LanguageUtility.Language.getStandardLanguage();
                Console.WriteLine(standardLanguage);

                // Region "China" selects the UpdateServerChina app setting and any other region
                // the UpdateServer setting; the app name and a slash are then appended.
                string host;
                if (region == "China")
                {
                    host = System.Configuration.ConfigurationManager.AppSettings["UpdateServerChina"] + appName + "/";
                }
                else
                {
                    host = System.Configuration.ConfigurationManager.AppSettings["UpdateServer"] + appName + "/";
                }

                System.Xml.XmlDocument appXmlDocument = new System.Xml.XmlDocument(); 
                // With no resolver, external DTDs and entities referenced by the downloaded XML
                // are not fetched.
                appXmlDocument.XmlResolver = null;
                appXmlDocument.Load(host + "/interface-app.xml");              
                // Selects each /app/version element that has a region child whose val equals the
                // current region; parent::node() steps back from that region to its version.
                System.Xml.XmlNodeList versionList = appXmlDocument.DocumentElement.SelectNodes("/app/version/region[@val='" + global::Utility.RegionUtility.RegionUtility.getRegionName() +"']/parent::node()");
                // latestVersion holds the installed version taken from the AppButton, the baseline
                // that every server version is compared against.
                System.Version latestVersion = new Version(appButton.version);
                String tempUpdateInfo = null;

                
                //This list is sorted from the node which has highest version number.
                List<System.Xml.XmlNode> versionNodeList = sortListDesc(versionList);
                // When no version exists for this region, the no-updates text is returned before
                // versionNodeList[0] is read.
                if (versionNodeList.Count == 0)
                {
                    return LauncherResources.GetObject("NoUpdates").ToString();
                }
                System.Version highestVersion = new Version(versionNodeList[0].Attributes["val"].Value);
                

                foreach (System.Xml.XmlNode versionNode in versionNodeList)
                {
                    System.Xml.XmlElement versionElement = (System.Xml.XmlElement)versionNode;
                    string versionVal = versionElement.GetAttribute("val");
                    System.Version appxmlVersion = new Version(versionVal);                    
                    // Only versions strictly newer than the installed one contribute. Example:
                    // installed 1.2 and server versions 1.0, 1.5, 1.3 sort to 1.5, 1.3, 1.0; the
                    // details of 1.5 and then 1.3 are appended, 1.0 is skipped, and the URL comes
                    // from 1.5.
                    if (appxmlVersion.CompareTo(latestVersion) > 0)
                    {
                        System.Xml.XmlNodeList list = versionNode.ChildNodes;
                        foreach (System.Xml.XmlNode node in list)
                        {
                            System.Xml.XmlElement element = (System.Xml.XmlElement)node;                                                                                                                    
                             // The URL is taken only from the highest version's node: a
                             // relative_updateURL is appended to host, an updateURL is used as is,
                             // and if both appear the later child in document order wins.
                             if (appxmlVersion == highestVersion && element.Name == "relative_updateURL")
                                 {
                                     updateURL = host + element.InnerText;
                                 }
                             else if (appxmlVersion == highestVersion && element.Name == "updateURL")
                             {
                                 updateURL = element.InnerText;
                             }

                             // Only details whose language attribute matches exactly are kept,
                             // each followed by a blank line; if none match, tempUpdateInfo stays
                             // null and the text box ends up empty.
                             if (element.Name == "versionUpdateDetail" && element.GetAttribute("language").Equals(standardLanguage))
                             {
                                 tempUpdateInfo = tempUpdateInfo + element.InnerText + "\r\n"+ "\r\n"; // Update detail presentation
                             }                              
                        }                                                          
                    }

                }
                // highestVersion is the first element of the descending list, so this test is true
                // exactly when the loop above met at least one newer version.
                if (highestVersion.CompareTo(latestVersion) > 0)
                {
                    Console.WriteLine(updateURL);
                    //This is called when the real update is available from server
                    Console.WriteLine(highestVersion);
                    enableButton1();
                    return tempUpdateInfo;
                }

                Console.WriteLine(LauncherResources.GetObject("NoUpdates").ToString());
                return LauncherResources.GetObject("NoUpdates").ToString();
            }
            catch (System.Net.WebException webEx)
            {
                Console.WriteLine(LauncherResources.GetObject("NoUpdates").ToString()+"jfhjdh");
                return (string)LauncherResources.GetObject("NoUpdates");
            }
            catch (System.IO.IOException ioEx)
            {
                MessageBox.Show(LauncherResources.GetObject("LostInternet").ToString(), LauncherResources.GetObject("Attention").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return null;
            }           
            catch (Exception parseEx) when (parseEx is System.Xml.XmlException || parseEx is FormatException || parseEx is ArgumentException || parseEx is OverflowException)
            {
                return (string)LauncherResources.GetObject("NoUpdates");
            }
        }

        /// <summary>
        /// sortListDesc(XmlNodeList versionList) - Sorts the version nodes by their "val" attribute.  
        /// </summary>      
        /// <returns>
        /// Return the list with version descending order  
        /// </returns>
        public List<System.Xml.XmlNode> sortListDesc(System.Xml.XmlNodeList versionList)
        {
            // Copies the nodes into a list so they can be swapped; the XmlNodeList itself is left
            // untouched.
            List<System.Xml.XmlNode> convertedList = new List<System.Xml.XmlNode>();
            foreach (System.Xml.XmlNode versionNode in versionList)
            {
                convertedList.Add(versionNode);
            }
            int i, j;
            System.Xml.XmlNode tempNode;
            int listSize = versionList.Count;
            // Exchange sort, O(n²): pass i swaps any later node with a higher version into slot i,
            // so afterwards slot i holds the highest remaining version; equal versions are not
            // swapped. Example: 1.3, 1.5, 1.0 becomes 1.5, 1.3, 1.0 after pass 0 and stays that
            // way.
            for ( i = 0; i < listSize - 1; i++)
            {
                for (j = i + 1; j < listSize; j++)
                    if (ComparerVersionNode(convertedList[i], convertedList[j]) < 0)
                    {
                        tempNode = convertedList[i];
                        convertedList[i] = convertedList[j];
                        convertedList[j] = tempNode;
                    }
            }
            
            return convertedList;
        }

        /// <summary>
        /// Compares the val attributes as System.Version, so components compare numerically: "1.10"
        /// against "1.9" gives a positive result, where an ordinal string comparison would give a
        /// negative one. Parse errors propagate to the caller.
        /// </summary>
        public int ComparerVersionNode(System.Xml.XmlNode nodeA, System.Xml.XmlNode nodeB)
        {
            int value = -100;
            string valA = nodeA.Attributes["val"].Value;
            string valB = nodeB.Attributes["val"].Value;
            System.Version vA = new Version(valA);
            System.Version vB = new Version(valB);
            value = vA.CompareTo(vB);
            return value;
        }

        /// <summary>
        /// Releases the designer container, if one exists, before the base form's own disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager infoformResource = new System.ComponentModel.ComponentResourceManager(typeof(infoForm));
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();            
            // 
            // button1
            // 
            infoformResource.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            infoformResource.ApplyResources(this.button2, "button2");
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // textBox1
            // 
            infoformResource.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            // 
            // infoForm
            //
            infoformResource.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "infoForm";                 
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
