/*
 * A fixed-layout panel for one app in the store list. It holds a selection checkbox, an icon, a
 * name label and an about button, plus a progress bar and cancel button that appear only while a
 * download runs. Clicking the icon or the name toggles the checkbox, which is the panel's
 * selection state. As a download listener it receives DownloadMessage objects, possibly on worker
 * threads, and most handlers move themselves onto the UI thread with Invoke before touching
 * controls. Cancelling asks for confirmation and hands the item's local GUID to the
 * AppStoreControl.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using AppLauncher2;
using Utility.Net;
using System.ComponentModel;
using appStore.Control;

namespace appStore.View
{
    public class AppStoreItemPanel : Panel,IDownloadListener
    {
        /// <summary>
        /// Created by InitializeComponent and released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the component container only on an explicit dispose, not from a finalizer, then
        /// lets Panel release its child controls.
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
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        /// <summary>
        /// Shown as the label text; the one- and two-argument constructors also use it as the app
        /// ID.
        /// </summary>
        private string appName;

        private string appID;

        private string appItemIconPath= "";

        /// <summary>
        /// Identifies this item's download to AppStoreControl when the cancel button is used.
        /// </summary>
        private string localGUID;

        /// <summary>
        /// The about text and the device list are passed as they are to the about form.
        /// </summary>
        private string appAbout;
        private List<String> device;

        private ProgressBar downloadProgressBar;

        private Button aboutButton;

        private Button cancelButton;

        private CheckBox appItemCheckBox;

        private Label appItemLabel;

        private PictureBox appItemIconPicBox;

        /// <summary>
        /// Only the eight-argument constructor sets this; the cancel handler calls through it.
        /// </summary>
        private AppStoreControl storeControl;

        /// <summary>
        /// Supplies the background image and the cancel-dialog strings. Each constructor sets it
        /// first, because initItemPanel reads it.
        /// </summary>
        private System.ComponentModel.ComponentResourceManager LauncherResources;

        /// <summary>
        /// Skips initItemPanel, so this panel gets no background image and no hover handlers, and
        /// its label text is empty.
        /// </summary>
        public AppStoreItemPanel()
            : base()
        {
            LauncherResources = AppStoreControl.getResource();
            InitializeComponent();
            initChildControl();
        }

        public AppStoreItemPanel(string appName)
            : base()
        {
            LauncherResources = AppStoreControl.getResource();
            this.appName = appName;
            this.appID = appName;
            InitializeComponent();
            this.initItemPanel();
            initChildControl();
        }

        public AppStoreItemPanel(string appName, string appItemIconPath)
            : base()
        {
            LauncherResources = AppStoreControl.getResource();
            this.appName = appName;
            this.appID = appName;
            this.appItemIconPath = appItemIconPath;
            InitializeComponent();
            this.initItemPanel();
            initChildControl();
        }

        /// <summary>
        /// Order matters: the resources are loaded before initItemPanel, and the icon image is set
        /// after initChildControl, which creates the picture box.
        /// </summary>
        public AppStoreItemPanel(string appName, string appID, string appItemIconPath, string localGUID, Image iconImage, string appAbout, AppStoreControl control, List<string> device)
            : base()
        {
            LauncherResources = AppStoreControl.getResource();
            this.storeControl = control;
            this.device = device;
            this.appName = appName;
            this.appID = appID;
            this.appItemIconPath = appItemIconPath;
            this.localGUID = localGUID;
            this.appAbout = appAbout;
            InitializeComponent();
            this.initItemPanel();
            initChildControl();
            appItemIconPicBox.Image = iconImage;
        }

        /// <summary>
        /// The background resource is stretched to the panel size; the hover and leave handlers
        /// attached here do nothing.
        /// </summary>
        private void initItemPanel()
        {
            this.BackgroundImage = (Image)LauncherResources.GetObject("appItembg");
            this.BackgroundImageLayout = ImageLayout.Stretch;

            this.MouseLeave += new EventHandler(appItemMouseLeave);
            this.MouseHover += new EventHandler(appItemMouseHover);
        }


        /******         All the child control         ******/
        private void initChildControl()
        {
            initChildControlData();
            LayoutChildControl();


            this.Controls.Add(appItemCheckBox);
            this.Controls.Add(appItemIconPicBox);
            this.Controls.Add(appItemLabel);
            this.Controls.Add(downloadProgressBar);
            this.Controls.Add(aboutButton);
            this.Controls.Add(cancelButton);
        }

        private void initChildControlData()
        {
            appItemCheckBox = new CheckBox();
            appItemCheckBox.AutoSize = false;
            appItemCheckBox.Name = "appItemCheckBox";
            appItemCheckBox.TabIndex = 0;
            appItemCheckBox.Text = "";
            appItemCheckBox.UseVisualStyleBackColor = true;
            appItemCheckBox.BackColor = Color.Transparent;


            appItemLabel = new Label();
            appItemLabel.AutoSize = false;
            appItemLabel.Name = "appItemLabel";
            appItemLabel.TabIndex = 1;
            appItemLabel.Text = this.appName;
            appItemLabel.ForeColor = Color.Cyan;
            appItemLabel.BackColor = Color.Transparent;

            appItemLabel.MouseClick += new MouseEventHandler(iconClicked);
            appItemLabel.Cursor = Cursors.Hand;

            appItemIconPicBox = new PictureBox();
            appItemIconPicBox.SizeMode = PictureBoxSizeMode.StretchImage;
            appItemIconPicBox.Name = "appItemIconPicBox";
            appItemIconPicBox.BackColor = Color.Transparent;
            appItemIconPicBox.MouseClick += new MouseEventHandler(iconClicked);
            appItemIconPicBox.Cursor = Cursors.Hand;

            downloadProgressBar = new ProgressBar();
            // A maximum of 10000 gives the bar a resolution of one hundredth of a percent.
            downloadProgressBar.Maximum = 10000;
            downloadProgressBar.Name = "downloadProgressBar";
            downloadProgressBar.Step = 1000;
            downloadProgressBar.Style = ProgressBarStyle.Continuous;

            aboutButton = new Button();
            aboutButton.Name = "aboutButton";
            aboutButton.Font = new Font("宋体", 6.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            aboutButton.Text = "about";
            aboutButton.UseVisualStyleBackColor = true;
            aboutButton.Click += new EventHandler(appAboutButton_Click);

            cancelButton = new Button();
            cancelButton.Name = "cancelButton";
            cancelButton.Font = new Font("宋体", 6.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            cancelButton.Text = "cancel";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new EventHandler(appCancelButton_Click);

            // Each panel starts with the progress bar and cancel button hidden until a download is
            // ready.
            setDownloadingUIunVisiable();
        }

        /// <summary>
        /// Positions are computed once from the panel height at construction time and are not
        /// recalculated on resize. For a height of 100, the checkbox sits at (3, 42), the icon at
        /// (24, 15), the label at (99, 15), the about button at (99, 39), the progress bar at (99,
        /// 62) and the cancel button at (234, 62).
        /// </summary>
        private void LayoutChildControl()
        {
            appItemCheckBox.Size = new System.Drawing.Size(16, 16);
            appItemCheckBox.Location = new System.Drawing.Point(3 ,this.Size.Height/2 - appItemCheckBox.Size.Height /2);

            appItemIconPicBox.Size = new System.Drawing.Size(70, 70);
            appItemIconPicBox.Location = new System.Drawing.Point(appItemCheckBox.Size.Width + 3+5, this.Size.Height/2 - appItemIconPicBox.Size.Height / 2);

            appItemLabel.Size = new System.Drawing.Size(165, 19);
            appItemLabel.Location = new System.Drawing.Point(appItemCheckBox.Size.Width + appItemIconPicBox.Size.Width + 3+5+5, appItemIconPicBox.Location.Y);

            aboutButton.Size = new System.Drawing.Size(50, 18);
            aboutButton.Location = new System.Drawing.Point(appItemLabel.Location.X, appItemLabel.Location.Y + appItemLabel.Size.Height+5);

            downloadProgressBar.Size = new System.Drawing.Size(130, 18);
            downloadProgressBar.Location = new System.Drawing.Point(appItemLabel.Location.X, aboutButton.Location.Y+aboutButton.Size.Height+5);

            cancelButton.Size = new System.Drawing.Size(50, 18);
            cancelButton.Location = new System.Drawing.Point(downloadProgressBar.Location.X + downloadProgressBar.Size.Width + 5, downloadProgressBar.Location.Y);
        }
        /******         All the child control         ******/


        /******         set and get the CheckBox state        ******/
        public void makeBoxSelected()
        {
            // Selection is the checkbox state itself; no separate flag is kept.
            appItemCheckBox.Checked = true;
        }

        public void makeBoxUnSelected()
        {
            appItemCheckBox.Checked = false;
        }

        public bool getIsSelected()
        {
            return appItemCheckBox.Checked;
        }
        /******         set and get the CheckBox state        ******/



        /******         other method        ******/
        public string getAppID()
        {
            return this.appID;
        }

        public string getLocalGUID()
        {
            return this.localGUID;
        }

        public ProgressBar getDownloadProgressBar()
        {
            return this.downloadProgressBar;
        }
        /******         other method        ******/




        /******         implement the APIs of IDownloadListener  ******/
        private delegate void DownloadProgressBarDelegate(double value);
        /// <summary>
        /// Maps a percent from 0 to 100 onto the bar's range of 0 to 10000, so 37.5 becomes 3750,
        /// with any fraction truncated. Off the UI thread it re-invokes itself there and waits for
        /// that call to finish. A percent outside 0 to 100 makes the ProgressBar reject the value
        /// with an exception.
        /// </summary>
        public void beToldDownloadPercent(double percent)
        {
            if (this.InvokeRequired)
            {
                DownloadProgressBarDelegate d = new DownloadProgressBarDelegate(this.beToldDownloadPercent);
                this.Invoke(d, new object[] { percent });
            }
            else
            {
                int valueToSet = (int)(percent * downloadProgressBar.Maximum / 100);
                this.downloadProgressBar.Value = valueToSet;
            }
        }

        /// <summary>
        /// Only the first key found is handled, checked in this order: percent, ready, cancelled,
        /// success. A failed result is treated like a cancel, and a ready or cancelled flag set to
        /// false does nothing.
        /// </summary>
        public void beToldDownloadInfo(DownloadMessage m)
        {
            if (m.isHaveDownloadedPercent())
            {
                double percent = m.getDownloadedPercent();
                beToldDownloadPercent(percent);
            }
            else if (m.isHaveIsReadyToStart())
            {
                if (m.getIsReadyToStart())
                {
                    readyToDonwload();
                }
            }
            else if (m.isHaveIsCancelDownload())
            {
                if (m.getIsCancelDownload())
                {
                    onCancelDownload();
                }
            }
            else if (m.isHaveIsSuccessful())
            {
                if (m.getIsSuccessful())
                {
                    onDownloadSuccessful();
                }
                else
                {
                    onCancelDownload();
                }
            }
        }


        private delegate void onDownloadSuccessfulDele();
        /// <summary>
        /// Hides only the cancel button and clears the selection; the progress bar stays visible
        /// with its last value.
        /// </summary>
        public void onDownloadSuccessful()
        {
            if (this.InvokeRequired)
            {
                onDownloadSuccessfulDele d = new onDownloadSuccessfulDele(onDownloadSuccessful);
                this.Invoke(d);
            }
            else
            {
                cancelButton.Visible = false;
                appItemCheckBox.Checked = false;
            }
        }


        /// <summary>
        /// Unlike the other handlers it does not move itself onto the UI thread, so it must be
        /// called there. It resets the bar to 0 before showing it.
        /// </summary>
        public void readyToDonwload()
        {
            this.downloadProgressBar.Value = 0;
            setDownloadingUIVisiable();
        }


        private delegate void onCancelDownloadDele();
        /// <summary>
        /// Hides the download controls and clears the selection, moving onto the UI thread when
        /// needed.
        /// </summary>
        public void onCancelDownload()
        {
            if (this.InvokeRequired)
            {
                onCancelDownloadDele d = new onCancelDownloadDele(onCancelDownload);
                this.Invoke(d);
            }
            else
            {
                this.setDownloadingUIunVisiable();
                this.appItemCheckBox.Checked = false;
            }
        }


        /******         implement the APIs of IDownloadListener  ******/
        private void appItemMouseHover(Object sender, EventArgs e)
        {
        }

        private void appItemMouseLeave(object sender, EventArgs e)
        {
        }

        private void appAboutButton_Click(object sender, EventArgs e)
        {
            // Opens a new non-modal about window on each click.
            AppAboutForm f = new AppAboutForm(this.appAbout, this.device);
            f.Show();
        }

        /// <summary>
        /// Clicking the icon or the name toggles the selection.
        /// </summary>
        private void iconClicked(object sender, EventArgs e)
        {
            if (this.getIsSelected() == true)
            {
                this.appItemCheckBox.Checked = false;
            }
            else
            {
                this.appItemCheckBox.Checked = true;
            }
        }

        /// <summary>
        /// Asks for confirmation using resource strings. Only on OK does it cancel the download by
        /// local GUID, hide the download controls and clear the selection.
        /// </summary>
        private void appCancelButton_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show((string)LauncherResources.GetObject("AppStoreCancelSingleDownload"), (string)LauncherResources.GetObject("Attention"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result == DialogResult.OK)
            {
                this.storeControl.cancelSingleDownload(this.localGUID);
                setDownloadingUIunVisiable();
                appItemCheckBox.Checked = false;
            }
        }

        private delegate void setDownloadingUIunVisiableDele();
        /// <summary>
        /// Runs on the UI thread, invoking itself there if called from another thread.
        /// </summary>
        public void setDownloadingUIunVisiable()
        {
            if (this.InvokeRequired)
            {
                setDownloadingUIunVisiableDele d = new setDownloadingUIunVisiableDele(setDownloadingUIunVisiable);
                this.Invoke(d);
            }
            else
            {
                cancelButton.Visible = false;
                downloadProgressBar.Visible = false;
            }
        }


        /// <summary>
        /// Sets the controls directly without Invoke, so it must run on the UI thread.
        /// </summary>
        public void setDownloadingUIVisiable()
        {
            cancelButton.Visible = true;
            downloadProgressBar.Visible = true;
        }
    }
}
