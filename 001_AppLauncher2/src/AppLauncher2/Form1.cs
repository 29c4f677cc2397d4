/*
 * Builds a launcher window from the registry and keeps it in sync as apps are installed or
 * removed. The constructor reads helper install paths and one AppInfo per subkey under HKLM apps,
 * lets AppInfo.xml replace that list when it deserializes, starts the two helper processes if they
 * are not running, and builds one AppButton per app sorted by install date. Form1_Layout arranges
 * the buttons in a grid and spreads the top-row pictures. The update check runs on a background
 * thread and reaches the UI through Invoke wrappers. The static countProgress gates new update
 * checks and closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net;
using Microsoft.Win32;
using System.Xml.Serialization;
using AppLauncher2.Utility.PathUtinity;
using AppLauncher2;
using AppLauncher2.Utility.CheckFileSizeUtility;
using System.Net.NetworkInformation;

using appStore.Model;
using appStore.Control;

using Utility.LanguageUtility;

namespace AppLauncher2
{
    public partial class Form1 : Form,IAppStoreInstallListener
    {
        /// <summary>
        /// Static, so it is shared by every Form1 instance. download increments it after the
        /// connectivity probe passes, and decrements it on the no-update and lost-connection paths.
        /// updatePicture_Click refuses a new check while it is at least 1, and Form1_FormClosing
        /// asks for confirmation while it is above 0.
        /// </summary>
        public static int countProgress = 0;

        private Size buttonSize = new Size(120,120);
		private Point border = new Point( 50, 60 );
        private Point margin = new Point(15, 20);


        /// <summary>
        /// Each entry holds one app's registry data. addApp appends to it and deleteApp removes
        /// from it, so it stays in step with appButtonList.
        /// </summary>
        private List<AppInfo> appInfoList;
        /// <summary>
        /// Stays null until UpdateAppButtonList first runs. Form1_Layout checks for null because
        /// layout events can fire during InitializeComponent, before the constructor builds the
        /// list.
        /// </summary>
        private List<AppButton> appButtonList;
        private List<string> appNameList;
        /// <summary>
        /// These have no FileName until LocateNSApplication fills it from registry paths, so that
        /// call must come before CheckNSApplication or mwmPicture_Click start them.
        /// </summary>
        Process thinkgearProcess = new Process();
        Process cogniscoreProcess = new Process();
        Process tutorialProcess = new Process();
        Process mwmProcess = new Process();


        /// <summary>
        /// Kept open for the form's lifetime because download reads installVersion from it long
        /// after construction.
        /// </summary>
        private RegistryKey appCentralInstallRegistry;
        private RegistryKey appsInstallRegistry;
        /// <summary>
        /// Shared scratch handle: the constructor and addApp reopen it for each app subkey, so it
        /// only ever refers to the last one opened.
        /// </summary>
        private RegistryKey individualappRegistry;

        private string thinkGearInstallPath;
        private string cogniScoreConnectorInstallPath;
        private string mindWaveManagerInstallPath;
        private string documentation;

        /// <summary>
        /// Supplies every localized string and hover image by key. Because this field hides the
        /// generated resource class name, the designer refers to that class with its full
        /// namespace.
        /// </summary>
        private System.ComponentModel.ComponentResourceManager LauncherResources;

        public Form1()
        {
            // Raises the per-host limit on simultaneous HTTP connections, which is 2 by default
            // for client applications, so parallel downloads are not queued.
            System.Net.ServicePointManager.DefaultConnectionLimit = 500;
            
            this.LauncherResources = new System.ComponentModel.ComponentResourceManager(typeof(LauncherResources));
            // OpenSubKey returns null when the key is absent, and the GetValue calls below would
            // then throw. The form therefore cannot be constructed without this key.
            appCentralInstallRegistry = Registry.LocalMachine.OpenSubKey("SOFTWARE\\RalvoVia, Inc.\\AppCentral");
                
          
            // Called before InitializeComponent so that any culture it sets is already in place
            // when ApplyResources loads the form's resources.
            global::Utility.LanguageUtility.Language.setACCultureAccordingToLanguage();
            
            
            InitializeComponent();
            
            // Replaces the designer's title with the localized FormText resource.
            this.Text= (String)LauncherResources.GetObject("FormText");
            // Double buffering with all painting done in WM_PAINT reduces flicker when the window
            // redraws.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
            ControlStyles.DoubleBuffer, true);
            
            appsInstallRegistry = Registry.LocalMachine.OpenSubKey("SOFTWARE\\RalvoVia, Inc.\\apps");
            
            // Each value must exist, because ToString on a missing value throws and stops
            // construction.
            thinkGearInstallPath = appCentralInstallRegistry.GetValue("thinkgearinstallpath").ToString();
            cogniScoreConnectorInstallPath = appCentralInstallRegistry.GetValue("cogniScoreConnectorInstallPath").ToString();
            mindWaveManagerInstallPath = appCentralInstallRegistry.GetValue("mindWaveManagerInstallPath").ToString();
            documentation = appCentralInstallRegistry.GetValue("documentation").ToString();
            
           
            appInfoList = new List<AppInfo>();
            AppInfo appInfo;
            string appRegistryName;
             // Each subkey name becomes AppName, and a value named after the subkey itself
             // supplies LocalName. Any subkey that lacks one of the seven values throws here.
             string[] subkeys = appsInstallRegistry.GetSubKeyNames();
                for (int i = 0; i < subkeys.Length; i++)
                {
                        appRegistryName = subkeys[i];
                        individualappRegistry = appsInstallRegistry.OpenSubKey(appRegistryName);
                        appInfo = new AppInfo();
                        appInfo.AppName = appRegistryName;
                        appInfo.IconPath = Path.Combine("", individualappRegistry.GetValue("iconPath").ToString());
                        appInfo.ExePath = Path.Combine("", individualappRegistry.GetValue("installPath").ToString());
                        appInfo.UninstallPath = Path.Combine("", individualappRegistry.GetValue("uninstall").ToString());
                        appInfo.Version = Path.Combine("", individualappRegistry.GetValue("installVersion").ToString());
                        appInfo.XmlPath = Path.Combine("", individualappRegistry.GetValue("xmlPath").ToString());
                        appInfo.LocalName = Path.Combine("", individualappRegistry.GetValue(appRegistryName).ToString());
                        appInfo.InstallDate = Path.Combine("", individualappRegistry.GetValue("installDate").ToString());
                    
                        Console.WriteLine(appInfo.AppName+appInfo.InstallDate+"读取的注册表信息");
                        appInfoList.Add(appInfo);
                 }

                // The relative path resolves against the current working directory. When the file
                // deserializes, its list replaces the registry list entirely. A malformed file
                // raises InvalidOperationException, which is swallowed, and the registry list is
                // kept.
                if (File.Exists("AppInfo.xml"))
                {
                    
                    Stream fs = new FileStream("AppInfo.xml", FileMode.Open, FileAccess.Read, FileShare.None);
                    XmlSerializer p = new XmlSerializer(typeof(System.Collections.Generic.List<AppInfo>));
                    try
                    {
                        appInfoList = (System.Collections.Generic.List<AppInfo>)p.Deserialize(fs);
                    }
                    catch (InvalidOperationException e)
                    {
                    }
                    fs.Close();
                }
                else
                {
                    
                }
                
			// Order matters: the helper FileNames must be set before CheckNSApplication calls
			// Start.
			LocateNSApplication();
			CheckNSApplication();

            // Creates the buttons, since appButtonList is still null at this point.
            sortAppButton();
        
        }
        /// <summary>
        /// Adds a button only for an AppInfo whose AppName has no button yet, so repeated calls
        /// such as from DocumentationPicture_Click do not duplicate buttons. Each new button is
        /// wired to OnLaunchingApplication and added to Controls. It returns the appButtonList
        /// instance itself, not a copy.
        /// </summary>
        private List<AppButton> UpdateAppButtonList()
        {
            if (appButtonList == null)
                appButtonList = new List<AppButton>();
            System.GC.Collect();

          

            foreach (AppInfo app in appInfoList)
            {
                int index = appButtonList.FindIndex(delegate(AppButton item) { return item.appName == app.AppName; });
                
                if (index < 0)
                {
                    AppButton butt = new AppButton(app, this);
                    
                    butt.LaunchingApplication += new EventHandler(OnLaunchingApplication);
                    
                    appButtonList.Add(butt);
                    this.Controls.Add(butt);
                    
                    Console.WriteLine("Added " + app.AppName + " to the AppButtonList.");
                }
            }
            return appButtonList;

        
        }
        public void sortAppButton()
        {
            // sortedAppButton is appButtonList itself, so the sorted order persists and sets the
            // grid order Form1_Layout uses.
            List<AppButton> sortedAppButton = UpdateAppButtonList();
            Console.WriteLine("the Count of AppButton:" + sortedAppButton.Count);

            AppButton temp = null;
            // Exchange sort: after pass i, slot i holds the smallest remaining installDate. Dates
            // compare as strings, not as dates, so "10/1/2020" sorts before "9/1/2020" because '1'
            // is less than '9'.
            for (int i = 0; i <= sortedAppButton.Count - 1; i++)
            {
                for (int j = i + 1; j < sortedAppButton.Count; j++)
                {
                    if (sortedAppButton[i].installDate.CompareTo(sortedAppButton[j].installDate) > 0)
                    {
                        temp = sortedAppButton[i];
                        sortedAppButton[i] = sortedAppButton[j];
                        sortedAppButton[j] = temp;
                    }
                }
                this.Controls.Add(sortedAppButton[i]);
              
                Console.WriteLine("排序后为：" + appButtonList[i].appName);
            }  
        }
        //删除一个Button
        public void DeleteButton(AppButton appButton)
        {
            Console.WriteLine("000000");
            // Detaches the button from the UI and the list first. deleteApp then drops its AppInfo
            // so a later UpdateAppButtonList cannot recreate it. The uninstaller runs with
            // /verysilent, and WaitForExit blocks the calling thread, here the UI thread, until it
            // ends.
            this.Controls.Remove(appButton);
            Console.WriteLine("从控件中拿走了");
            appButtonList.Remove(appButton);
            Console.WriteLine("从AppButton中拿走了");
            deleteApp(appButton);
            GC.Collect();
            appButton.uninstallProcess.StartInfo.Arguments = "/verysilent";
            appButton.uninstallProcess.Start();
            appButton.uninstallProcess.WaitForExit();
            // A new delegate built from the same target and method compares equal to the
            // subscribed one, so this unsubscribes the handler added at creation.
            appButton.LaunchingApplication -= new EventHandler(OnLaunchingApplication);
            this.Refresh();
            Console.WriteLine("This Button has been deleted!");
            Console.WriteLine("to here");
        }

        private delegate void toDeleteButtonDelegate(AppButton appButton);
        /// <summary>
        /// Marshals onto the UI thread. Invoke is synchronous, so a caller on another thread waits
        /// until DeleteButton and its uninstaller wait have finished.
        /// </summary>
        public void toDeleteButton(AppButton appButton)
        {
            if (this.InvokeRequired)
            {
                toDeleteButtonDelegate d = new toDeleteButtonDelegate(toDeleteButton);
                this.Invoke(d, new object[] { appButton });
            }
            else
            {
                if (this != null)
                {
                    DeleteButton(appButton);
                    Console.WriteLine("this Button has been deleted!");
                }
            }
        }

        /// <summary>
        /// Starts each helper only when no process with that name exists. It runs at startup and on
        /// every LaunchingApplication event, so a helper that was closed is restarted before an app
        /// launches.
        /// </summary>
        public void CheckNSApplication()
        {
            //ThinkGearConnector.exe&&CogniScoreConnector.exe
            if (Process.GetProcessesByName("ThinkGearConnector").Length <= 0)
            {
                thinkgearProcess.Start();
            }
            if (Process.GetProcessesByName("CogniScoreConnector").Length <= 0)
            {
                cogniscoreProcess.Start();
            }
        }

        /// <summary>
        /// Only sets FileName; nothing is started here.
        /// </summary>
        private void LocateNSApplication()
        {   //定位ThinkGearline
            thinkgearProcess.StartInfo.FileName = Path.Combine("", thinkGearInstallPath);
            cogniscoreProcess.StartInfo.FileName = Path.Combine("", cogniScoreConnectorInstallPath);
            mwmProcess.StartInfo.FileName = Path.Combine("", mindWaveManagerInstallPath);
        }

        #region Move Buttons

        /// <summary>
        /// Four buttons per row: column pitch 130 px, row pitch 140 px, origin (80,130). For
        /// example, the sixth button (index 5) gets x=1 and y=1, which places it at (210, 270).
        /// </summary>
        private void Form1_Layout(object sender, LayoutEventArgs e)
        {
            if (appButtonList == null)
                return;
            int x = 0;
            int y = 0;

            foreach (AppButton button in appButtonList)
            {
                button.Location = new Point((x * 130 + 80), (y * 140 + 130));
                x++;
                if (x > 3)
                {
                    x = 0;
                    y++;
                }
            }



            // Right-aligns pictureBox1 20 px from the form's outer width, keeping its Y unchanged.
            pictureBox1.Location = new Point(Size.Width - pictureBox1.Size.Width - 20, pictureBox1.Location.Y);
            //update1,managerApp,AppStore
            
            int horizonSpace = (Size.Width - DocumentationPicture.Size.Width - updatePicture.Size.Width - mwmPicture.Size.Width - browseappsPicture.Size.Width) / 8;

            int beginIndex = horizonSpace;
            DocumentationPicture.Location = new Point(beginIndex, DocumentationPicture.Location.Y);

            beginIndex = beginIndex + 2 * horizonSpace + DocumentationPicture.Size.Width;
            updatePicture.Location = new Point(beginIndex, updatePicture.Location.Y);

            beginIndex = beginIndex + 2 * horizonSpace + updatePicture.Size.Width;
            mwmPicture.Location = new Point(beginIndex, mwmPicture.Location.Y);

            beginIndex = beginIndex + 2 * horizonSpace + mwmPicture.Size.Width;
            browseappsPicture.Location = new Point(beginIndex, browseappsPicture.Location.Y);
        }
          
        #endregion


        /// <summary>
        /// Makes sure both helpers are running whenever an AppButton raises LaunchingApplication.
        /// </summary>
        private void OnLaunchingApplication(object sender, EventArgs e)
        {            
            CheckNSApplication();
        }

       

        #region 最上面一栏

        private void logoPicture_Click(object sender, EventArgs e)
        {
            // Hands the MainWebsite resource string to the shell to open.
            System.Diagnostics.Process.Start((String)LauncherResources.GetObject("MainWebsite"));
        }
        //第一栏按钮mouse事件

        private void updatePicture_MouseHover(object sender, EventArgs e)
        {
            // Each MouseHover handler swaps in the "_Over" image, and the matching MouseLeave
            // handler restores the normal one.
            updatePicture.Image = (Image)LauncherResources.GetObject("Updates_Over");
        }

        private void updatePicture_MouseLeave(object sender, EventArgs e)
        {
            updatePicture.Image = (Image)LauncherResources.GetObject("Updates");
        }

        /// <summary>
        /// Assigned in updatePicture_Click and then used from the download background thread.
        /// </summary>
        ProgressForm progressForm;
        public void updatePicture_Click(object sender, EventArgs e)
        {
            // countProgress only rises once download's connectivity probe succeeds, so the gate
            // takes effect from that point on.
            if (Form1.countProgress >= 1)
            {
                MessageBox.Show((String)LauncherResources.GetObject("WaitToDownLoad"),
                        LauncherResources.GetObject("Attention").ToString(),
                         MessageBoxButtons.OK,
                         MessageBoxIcon.Asterisk);
            }
            else
            {
                
                progressForm = new ProgressForm();
                progressForm.Text = (String)LauncherResources.GetObject("CheckInternet");
                progressForm.Show();
                    // A background thread does not keep the process alive after the form closes.
                    Thread thread = new Thread(download);
                    thread.IsBackground = true;
                    thread.Start();
            }
        }

        private delegate void changeProgressInfoDelegate(String info);
        /// <summary>
        /// Marshals onto the UI thread, then sets progressForm's title from the CheckVersion
        /// resource.
        /// </summary>
        private void changeProgressInfo(String info)
        {
            if (this.InvokeRequired)
            {
                changeProgressInfoDelegate d = new changeProgressInfoDelegate(changeProgressInfo);
                this.Invoke(d, new object[] { info });
            }
            else
            { 
                progressForm.Text=(String)LauncherResources.GetObject("CheckVersion");;
            }
           
        }

        private delegate void closeProgressDelegate();
        /// <summary>
        /// Closes progressForm on the UI thread, so download can call it from its worker thread.
        /// </summary>
        private void closeProgress()
        {
            if (this.InvokeRequired)
            {
                closeProgressDelegate d = new closeProgressDelegate(closeProgress);
                this.Invoke(d, new object[] { });
            }
            else
            {
                progressForm.Close();
            }
        }

       

        /// <summary>
        /// Runs on a worker thread. It first probes connectivity, then compares the registry
        /// installVersion with the remote latest.txt, then either reports that there are no updates
        /// or opens a download ProgressForm.
        /// </summary>
        private void download()
        {
            try
            {
                NetworkInterface.GetIsNetworkAvailable();
                
                // The probe opens a TCP connection to the InternetCheckHost setting on port 80.
                // Any failure, including a missing setting, lands in the catch, which closes the
                // form, shows NoInternet and leaves countProgress unchanged.
                TcpClient nClient = new TcpClient(System.Configuration.ConfigurationManager.AppSettings["InternetCheckHost"], 80);
                nClient.Close();
                
                
            }
            catch
            {
                 progressForm.CloseForm();
                 MessageBox.Show((String)LauncherResources.GetObject("NoInternet"),
                                   LauncherResources.GetObject("Attention").ToString(),
                                          MessageBoxButtons.OK,
                                          MessageBoxIcon.Asterisk);
                 return;

            }
            
            // Only the no-update and lost-connection paths below decrement this again; the
            // update-available path leaves it as is here.
            countProgress++;
            progressForm.AppCentralDownloadThreadEnable = true;
            changeProgressInfo((String)LauncherResources.GetObject("CheckVersion"));
            Version installedVersion = new Version(appCentralInstallRegistry.GetValue("installVersion").ToString());
            Console.WriteLine("Installed version is " + installedVersion);
            Version remoteVersion = new Version();

            //获得原始Path url
            String URL = System.Configuration.ConfigurationManager.AppSettings["UpdateServer"] + "AppCentral";

            String VersionURL = URL + "/latest.txt";
            Console.WriteLine("VersionURL is " + VersionURL);
            using (WebClient client = new WebClient())
            {
                try
                {
                    using (Stream stream = client.OpenRead(new Uri(VersionURL)))
                    {
                        int avail = 0;
                        Byte[] str = new Byte[500000];

                        // Decodes whatever a single Read returned. Text that is not a version
                        // makes the Version constructor throw FormatException, which the catch
                        // below handles.
                        avail = stream.Read(str, 0, str.Length);
                        remoteVersion = new Version(System.Text.Encoding.ASCII.GetString(str));
                        Console.WriteLine("Remote version is " + remoteVersion);

                        // Version compares component by component, and a missing component counts
                        // as lower. Installed 2.1.0 against remote 2.0.5 reports no updates, while
                        // installed 2.1 against remote 2.1.3 offers the update.
                        if (installedVersion.CompareTo(remoteVersion) >= 0)
                        {
                            progressForm.AppCentralDownloadThreadEnable = false;
                            progressForm.CloseForm();
                            countProgress--;
                            MessageBox.Show((String)LauncherResources.GetObject("NoUpdates"),
                                                  LauncherResources.GetObject("Attention").ToString(),
                                                         MessageBoxButtons.OK,
                                                         MessageBoxIcon.Asterisk);

                            return;
                        }
                        else
                        {
                           // Closes the checking form, then builds the installer URL from the
                           // remote version. For example, 2.1.3 gives
                           // "<UpdateServer>AppCentral/2.1.3/AppCentral-Setup.exe". ShowDialog
                           // blocks this worker thread until the update form closes.
                           closeProgress() ;
                            
                            URL = System.Configuration.ConfigurationManager.AppSettings["UpdateServer"] + "AppCentral/" + remoteVersion + "/AppCentral-Setup.exe";
                           ProgressForm updateForm = new ProgressForm(URL,this);
                           Console.WriteLine("updateForm.pictureBox1.Visible.ToString()");
                           updateForm.ShowDialog();
                           Console.WriteLine("updateForm.pictureBox1.Visible.ToString()");
                        }
                    }

                }
                catch (Exception xo) when (xo is System.IO.IOException || xo is WebException || xo is FormatException)
                {
                    // Reached for IOException, WebException or FormatException; other exception
                    // types propagate out of the thread.
                    progressForm.CloseForm();
                    MessageBox.Show((String)LauncherResources.GetObject("LostInternet"),
                                                    LauncherResources.GetObject("Attention").ToString(),
                                                           MessageBoxButtons.OK,
                                                           MessageBoxIcon.Asterisk);
                  
                    progressForm.AppCentralDownloadThreadEnable = false;
                    countProgress--;
                    Console.WriteLine("zheli-1");
                    return;
                }
            }
            
        }

        private void mwmPicture_MouseHover(object sender, EventArgs e)
        {
            // Swaps in the hover image; mwmPicture_MouseLeave restores the normal one.
            mwmPicture.Image = (Image)LauncherResources.GetObject("Manager_Over");
            
        }

        private void mwmPicture_MouseLeave(object sender, EventArgs e)
        {
            mwmPicture.Image = (Image)LauncherResources.GetObject("Manager");
        }
 

        /// <summary>
        /// Starts the manager process only when none with that name is running; otherwise it does
        /// nothing.
        /// </summary>
        private void mwmPicture_Click(object sender, EventArgs e)
        {
            if (Process.GetProcessesByName("MindWaveManager").Length <= 0)
            {
                mwmProcess.Start();
            }
            else
            {

            }
           
        }


        /// <summary>
        /// Created on the first browseappsPicture click. Form1_FormClosing checks it for null
        /// before asking about downloads.
        /// </summary>
        AppStoreControl storeControl;
        #region 第二栏按钮mouse事件
        private void browseappsPicture_MouseHover(object sender, EventArgs e)
        {
            browseappsPicture.Image =  (Image)LauncherResources.GetObject("AppStore_Over");
        }

        private void browseappsPicture_MouseLeave(object sender, EventArgs e)
        {
            browseappsPicture.Image = (Image)LauncherResources.GetObject("AppStore");
        }
        #endregion

        /// <summary>
        /// The first click creates the store, registers this form as its install listener so
        /// beToldInstallSuccessfully is called, and shows it. Later clicks show the store again if
        /// it is hidden, or restore its normal window state if it is visible.
        /// </summary>
        private void browseappsPicture_Click(object sender, EventArgs e)
        {
            if (storeControl == null)
            {
                storeControl = new AppStoreControl();
                storeControl.getAppStoreModel().addAppStoreInstallListener(this);
                storeControl.showAppStore();
            }
            else
            {
                if (!storeControl.getAppStoreForm().Visible)
                {
                    storeControl.setAppStoreVisuable();
                }
                else
                {
                    storeControl.setAppStoreNormalState();
                }
            }
        }

     

        #endregion

        private delegate void closeForm1Delegate(Form1 form);
        /// <summary>
        /// Closes whichever Form1 is passed, not necessarily this one, always on this form's UI
        /// thread.
        /// </summary>
        public void closeForm1(Form1 form)
        {
            if (this.InvokeRequired)
            {
                closeForm1Delegate d = new closeForm1Delegate(closeForm1);
                this.Invoke(d, new object[] { form });
            }
            else
            {
                form.Close();
            }
        }

        private void DocumentationPicture_Click(object sender, EventArgs e)
        {
             // Opens the documentation path through the shell. The following sortAppButton adds
             // buttons for any AppInfo that lacks one and re-sorts the list.
             System.Diagnostics.Process.Start(Path.Combine("", documentation));
             sortAppButton();
        }

        private void DocumentationPicture_MouseHover(object sender, EventArgs e)
        {
            DocumentationPicture.Image = (Image)LauncherResources.GetObject("Documentation_Over");
        }

        private void DocumentationPicture_MouseLeave(object sender, EventArgs e)
        {
            DocumentationPicture.Image = (Image)LauncherResources.GetObject("Documentation");
        }


        private delegate void beToldInstallSuccessfullyDelegate(Boolean isInstallSuccess,String appName);
        /// <summary>
        /// Install-listener callback that may arrive off the UI thread, so it re-enters itself
        /// through Invoke. Only a successful install adds a button; a failure is ignored.
        /// </summary>
        public void beToldInstallSuccessfully(Boolean isInstallSuccess,String appName)
        {
            if (this.InvokeRequired)
            {
                beToldInstallSuccessfullyDelegate d = beToldInstallSuccessfully;
                this.Invoke(d, new object[] { isInstallSuccess, appName});
            }
            else
            {
                if (isInstallSuccess)
                {   
                    Console.WriteLine("加入" + appName);
                    addApp(appName);
                }
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            
            // Prompts only while an update check is counted or the store reports an active
            // download; otherwise closing goes ahead.
            bool isHaveDownloading = false;
            if ((storeControl !=null)&&(storeControl.checkIsHaveDownloading()) )
            {
                isHaveDownloading = true;
            }

            if (Form1.countProgress > 0||isHaveDownloading)
            {
                // Builds the message from resource strings joined by newlines. If only the store
                // is downloading, the text is "\n" + AppStoreWarmDownload + "\n" + ACcloseConfirm,
                // starting with a newline because str begins empty.
                String str = "";
                if (Form1.countProgress > 0)
                {
                    str=str + LauncherResources.GetObject("IsDownloading").ToString();
                }
                if (isHaveDownloading)
                {
                    str = str +"\n"+ LauncherResources.GetObject("AppStoreWarmDownload").ToString();
                
                }
                str=str+"\n" + LauncherResources.GetObject("ACcloseConfirm").ToString();

                // Choosing No sets Cancel, which keeps the form open.
                DialogResult dr = MessageBox.Show(str, LauncherResources.GetObject("Attention").ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                if (dr == DialogResult.Yes)
                {
                    e.Cancel = false;

                }
                else
                {
                    e.Cancel = true;
                }

               
            }


        }

        /// <summary>
        /// Looks for a subkey whose name equals appName exactly (case-sensitive), builds its
        /// AppInfo the same way the constructor does, and appends it to both lists and to Controls.
        /// If no subkey matches, nothing changes. The new button appears last in the grid until the
        /// next sortAppButton.
        /// </summary>
        private void addApp(String appName)
        {
            string appRegistryName;

            string[] subkeys = appsInstallRegistry.GetSubKeyNames();
            for (int i = 0; i < subkeys.Length; i++)
            {
                appRegistryName = subkeys[i];
                if (appRegistryName == appName)
                {
                    AppInfo appInfo = new AppInfo();
                    individualappRegistry = appsInstallRegistry.OpenSubKey(appName);
                    appInfo.AppName = appName;
                    appInfo.IconPath = Path.Combine("", individualappRegistry.GetValue("iconPath").ToString());
                    appInfo.ExePath = Path.Combine("", individualappRegistry.GetValue("installPath").ToString());
                    appInfo.UninstallPath = Path.Combine("", individualappRegistry.GetValue("uninstall").ToString());
                    appInfo.Version = Path.Combine("", individualappRegistry.GetValue("installVersion").ToString());
                    appInfo.XmlPath = Path.Combine("", individualappRegistry.GetValue("xmlPath").ToString());
                    appInfo.LocalName = Path.Combine("", individualappRegistry.GetValue(appName).ToString());
                    appInfo.InstallDate = Path.Combine("", individualappRegistry.GetValue("installDate").ToString());
                    Console.WriteLine(appInfo.AppName + appInfo.InstallDate + "读取的注册表信息");
                    appInfoList.Add(appInfo);
                    AppButton butt = new AppButton(appInfo, this);
                    butt.LaunchingApplication += new EventHandler(OnLaunchingApplication);
                    appButtonList.Add(butt);
                    this.Controls.Add(butt);       
                    Console.WriteLine("Added " + appInfo.AppName + " to the AppButtonList.");
                }
            }
        }

        /// <summary>
        /// Removes a matching AppInfo by shifting the later entries left and then removing the last
        /// element. For example, deleting B from [A,B,C] gives [A,C]. Names match through Equals,
        /// which is case-sensitive.
        /// </summary>
        private void deleteApp(AppButton appButton)
        {
            foreach (AppInfo app in appInfoList)
            {
                Console.WriteLine("旧序列：" + app.AppName);
            }
            for (int i = 0; i < appInfoList.Count; i++)
            {
                if (appInfoList[i].AppName.Equals(appButton.appName))
                {
                    for (int k = i; k < appInfoList.Count - 1; k++)
                    {
                        appInfoList[k] = appInfoList[k + 1];
                    }
                    appInfoList.Remove(appInfoList[appInfoList.Count - 1]);
                }
            }
            Console.WriteLine(appInfoList.Count);
            foreach (AppInfo app in appInfoList)
            {
                Console.WriteLine("新序列就是这样：" + app.AppName);
            }
        }
    }
     
}
