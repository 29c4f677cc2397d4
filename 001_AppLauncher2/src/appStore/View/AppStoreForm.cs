/*
 * A window that lists store apps as stacked item panels inside a scrolling panel, with buttons to
 * select all, clear all, download the selected apps and stop downloads. Models report new apps
 * through appItemModelAdded, which builds one panel per app, registers it as the model's download
 * listener, places it below the existing panels and hides the wait picture. tellModelMessage
 * switches the download and stop buttons as downloads start and end. Clicks are forwarded by GUID
 * to the AppStoreControl set through setAppStoreControl, so that call must come before the buttons
 * are used or panels are built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using appStore.Control;
using appStore.Model;
using System.Resources;

namespace appStore.View
{
    /// <summary>
    /// UI for appStore. 
    /// </summary>
    public class AppStoreForm : Form,Model.IAppStoreModelListener
    {

        /// <summary>
        /// Auto-scrolling host for the item panels and the wait picture, 312 × 400. Panel widths
        /// are derived from its width.
        /// </summary>
        private Panel appStorePanelContainItems;
        private Button selectAllBut;
        private Button unselectAllBut;
        private Button downloadSelectedBut;
        /// <summary>
        /// Covers the item area until the first batch of panels arrives, and is hidden in
        /// appItemModelAdded.
        /// </summary>
        private PictureBox pictureBoxForWait;
        /// <summary>
        /// Starts disabled and is enabled through makeCancelButEnable, which tellModelMessage calls
        /// on a start message.
        /// </summary>
        private Button cancelDownloadBut;
        /// <summary>
        /// Holds the panels in display order, top to bottom. The last one sets where newly added
        /// panels go, and every selection query walks this list.
        /// </summary>
        private List<AppStoreItemPanel> itemPanelList;
        private AppStoreControl appStoreControl;
        private ComponentResourceManager LauncherResources;
        private System.ComponentModel.IContainer components = null;
        
        /// <summary>
        /// LauncherResources is loaded before InitializeComponent, and the localized texts are
        /// applied after it, because setControlsTextForMultiLang writes into buttons that
        /// InitializeComponent creates.
        /// </summary>
        public AppStoreForm() {
            LauncherResources = AppStoreControl.getResource();

            InitializeComponent();
            
            this.pictureBoxForWait.Paint += drawWaitPicText;
            // Any wheel movement over the form moves focus to the item panel, so the scrollable
            // panel takes the wheel input.
            this.MouseWheel += storeForm_MouseWheel;

            setControlsTextForMultiLang();

            this.itemPanelList = new List<AppStoreItemPanel>();
            //update BGholder
            this.appStorePanelContainItems.BackgroundImageLayout = ImageLayout.Stretch;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AppStoreForm));
            this.appStorePanelContainItems = new System.Windows.Forms.Panel();
            this.pictureBoxForWait = new System.Windows.Forms.PictureBox();
            this.selectAllBut = new System.Windows.Forms.Button();
            this.unselectAllBut = new System.Windows.Forms.Button();
            this.downloadSelectedBut = new System.Windows.Forms.Button();
            this.cancelDownloadBut = new System.Windows.Forms.Button();
            this.appStorePanelContainItems.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.pictureBoxForWait).BeginInit();
            this.SuspendLayout();
            // 
            // appStorePanelContainItems
            // 
            this.appStorePanelContainItems.AutoScroll = true;
            this.appStorePanelContainItems.BackColor = System.Drawing.SystemColors.Control;
            this.appStorePanelContainItems.BackgroundImage = (System.Drawing.Image)resources.GetObject("appStorePanelContainItems.BackgroundImage");
            this.appStorePanelContainItems.Controls.Add(this.pictureBoxForWait);
            this.appStorePanelContainItems.Location = new System.Drawing.Point(10, 80);
            this.appStorePanelContainItems.Name = "appStorePanelContainItems";
            this.appStorePanelContainItems.Size = new System.Drawing.Size(312, 400);
            this.appStorePanelContainItems.TabIndex = 0;
            // 
            // pictureBoxForWait
            // 
            this.pictureBoxForWait.Image = (System.Drawing.Image)resources.GetObject("pictureBoxForWait.Image");
            this.pictureBoxForWait.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxForWait.Name = "pictureBoxForWait";
            this.pictureBoxForWait.Size = new System.Drawing.Size(312, 400);
            this.pictureBoxForWait.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxForWait.TabIndex = 0;
            this.pictureBoxForWait.TabStop = false;
            // 
            // selectAllBut
            // 
            this.selectAllBut.BackColor = System.Drawing.SystemColors.Control;
            this.selectAllBut.Location = new System.Drawing.Point(12, 533);
            this.selectAllBut.Name = "selectAllBut";
            this.selectAllBut.Size = new System.Drawing.Size(138, 29);
            this.selectAllBut.TabIndex = 1;
            this.selectAllBut.Text = "selectAll";
            this.selectAllBut.UseVisualStyleBackColor = false;
            this.selectAllBut.Click += new System.EventHandler(this.selectAllBut_Click);
            // 
            // unselectAllBut
            // 
            this.unselectAllBut.Location = new System.Drawing.Point(174, 533);
            this.unselectAllBut.Name = "unselectAllBut";
            this.unselectAllBut.Size = new System.Drawing.Size(138, 29);
            this.unselectAllBut.TabIndex = 2;
            this.unselectAllBut.Text = "unselectAll";
            this.unselectAllBut.UseVisualStyleBackColor = true;
            this.unselectAllBut.Click += new System.EventHandler(this.unselectAllBut_Click);
            // 
            // downloadSelectedBut
            // 
            this.downloadSelectedBut.Location = new System.Drawing.Point(12, 500);
            this.downloadSelectedBut.Name = "downloadSelectedBut";
            this.downloadSelectedBut.Size = new System.Drawing.Size(138, 29);
            this.downloadSelectedBut.TabIndex = 3;
            this.downloadSelectedBut.Text = "downSelected";
            this.downloadSelectedBut.UseVisualStyleBackColor = true;
            this.downloadSelectedBut.Click += new System.EventHandler(this.downloadSelectedBut_Click);
            // 
            // cancelDownloadBut
            // 
            this.cancelDownloadBut.Enabled = false;
            this.cancelDownloadBut.Location = new System.Drawing.Point(174, 500);
            this.cancelDownloadBut.Name = "cancelDownloadBut";
            this.cancelDownloadBut.Size = new System.Drawing.Size(138, 29);
            this.cancelDownloadBut.TabIndex = 4;
            this.cancelDownloadBut.Text = "Stop downloads";
            this.cancelDownloadBut.UseVisualStyleBackColor = true;
            this.cancelDownloadBut.Click += new System.EventHandler(this.cancelDownloadBut_Click);
            // 
            // AppStoreForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = (System.Drawing.Image)resources.GetObject("$this.BackgroundImage");
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(324, 574);
            this.Controls.Add(this.cancelDownloadBut);
            this.Controls.Add(this.downloadSelectedBut);
            this.Controls.Add(this.unselectAllBut);
            this.Controls.Add(this.selectAllBut);
            this.Controls.Add(this.appStorePanelContainItems);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "AppStoreForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "appStore";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AppStoreForm_FormClosing);
            this.appStorePanelContainItems.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.pictureBoxForWait).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// update  the panel size when append itemPanel
        /// </summary>
        /// <param name="itemPanelList"></param>
        public void appendItemPanel(List<AppStoreItemPanel> itemPanelList) {
            // Only records and hosts the panels. Their location and size must already be set, as
            // appItemModelAdded does first.
            foreach (AppStoreItemPanel panel in itemPanelList) {
                this.itemPanelList.Add(panel);
                this.appStorePanelContainItems.Controls.Add(panel);
            }
        }

        private void setControlsTextForMultiLang() {
            this.Text = (String)LauncherResources.GetObject("AppStoreForm");
            selectAllBut.Text = (String)LauncherResources.GetObject("AppStoreSelectAllBut");
            unselectAllBut.Text = (String)LauncherResources.GetObject("AppStoreUnSelectAllBut");
            downloadSelectedBut.Text = (String)LauncherResources.GetObject("AppStoreDownSelectedBut");
        }


        /// <summary>
        /// Re-stacks every panel from the top, each 90 high and as wide as the container less 18
        /// for the scroll bar. In a 312-wide container each panel is 294 wide, and the third one
        /// starts at 180.
        /// </summary>
        void layoutItemPanels(ScrollableControl container) {
            int top = 0;
            int left = 0;
            int scrollBarWidth = 18;
            int itemVerticalGap =0;
            int appItemWidth = container.Size.Width - left - scrollBarWidth;
            int appItemHeight = 90;

            foreach (AppStoreItemPanel itemPanel in this.itemPanelList)
            {
                //set Up new created panel's size
                itemPanel.Location = new System.Drawing.Point(left, top);
                itemPanel.Size = new System.Drawing.Size(appItemWidth, appItemHeight);

                //update top
                top = top + itemPanel.Size.Height + itemVerticalGap;
            }
        }

        /// <summary>
        /// set all checkbox in item panels to be selected.
        /// </summary>
        public void selectAll() {
            // Applies to every listed panel, including panels scrolled out of view.
            foreach (AppStoreItemPanel itemPanel in itemPanelList)
            {
                itemPanel.makeBoxSelected();
            }  
        }

        /// <summary>
        /// set all checkbox in item panels to be unselected.
        /// </summary>
        public void unSelectAll() {
            foreach (AppStoreItemPanel itemPanel in itemPanelList) {
                itemPanel.makeBoxUnSelected();
            }
        }

        /// <summary>
        /// get item panels whose box is selected
        /// </summary>
        /// <returns></returns>
        public List<AppStoreItemPanel> getSelectedBoxes() {
            // The result follows itemPanelList order and is empty when no box is checked.
            List<AppStoreItemPanel> selectedItems=new List<AppStoreItemPanel>();
            foreach(AppStoreItemPanel itemPanel in itemPanelList){
                if (itemPanel.getIsSelected()) {
                    selectedItems.Add(itemPanel);
                }
            }
            return selectedItems;
        }
        
        /// <summary>
        /// Get the appIDs for which selected check box belonging to the item panels
        /// </summary>
        /// <returns></returns>
        public List<String> getSelectedAppIDs() {
            // Uses the same filter as getSelectedBoxes, collecting app IDs in list order.
            List<String> selectedItemsAppID = new List<string>();
            foreach (AppStoreItemPanel itemPanel in itemPanelList) {
                if (itemPanel.getIsSelected()) {
                    selectedItemsAppID.Add(itemPanel.getAppID());
                }
            }
            return selectedItemsAppID;
        }

        /// <summary>
        /// Get the GUIDs for which selected check box belonging to the item panels
        /// </summary>
        /// <returns></returns>
        public List<String> getSelectedAppGUIDs() {
            // These GUIDs are what the download button passes to the control, and what the show
            // and hide download-UI methods match on.
            List<String> selectedItemsAppGUIDs = new List<string>();
            foreach (AppStoreItemPanel itemPanel in itemPanelList) {
                if (itemPanel.getIsSelected()) {
                    selectedItemsAppGUIDs.Add(itemPanel.getLocalGUID());
                }
            }
            return selectedItemsAppGUIDs;
        }
        

        private void selectAllBut_Click(object sender, EventArgs e)
        {
            this.selectAll();
        }

        private void unselectAllBut_Click(object sender, EventArgs e)
        {
            this.unSelectAll();
        }

        private void downloadSelectedBut_Click(object sender, EventArgs e)
        {
            // An empty list is passed on as it is when no box is checked.
            List<String> itemsAppGUIDs = this.getSelectedAppGUIDs();
            this.appStoreControl.downSelected(itemsAppGUIDs);
        }

        public void setAppStoreControl(AppStoreControl control)
        {
            this.appStoreControl = control;
        }

        /// <summary>
        /// This method does not use Invoke, so it must run on the UI thread. For each GUID only the
        /// first panel with that GUID is changed, because of the break, and GUIDs with no matching
        /// panel are ignored.
        /// </summary>
        public void makeSelectedDownUIVisiable(List<String> guidList)
        {
            foreach (String guid in guidList)
            {
                foreach (AppStoreItemPanel panel in this.itemPanelList)
                {
                    if (panel.getLocalGUID().Equals(guid))
                    {
                        panel.setDownloadingUIVisiable();
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Mirrors makeSelectedDownUIVisiable, with the same first-match rule and the same need to
        /// run on the UI thread.
        /// </summary>
        public void makeSelectedDownUIUnVisiable(List<String> guidList)
        {
            foreach (String guid in guidList)
            {
                foreach (AppStoreItemPanel panel in this.itemPanelList)
                {
                    if (panel.getLocalGUID().Equals(guid))
                    {
                        panel.setDownloadingUIunVisiable();
                        break;
                    }
                }
            }
        }

        public void appItemModelAdded(List<Model.AppStoreItemModel> appStoreItemModelList)
        {
            // Invoke blocks the calling model thread until the panels are built and shown.
            if (InvokeRequired)
            {
                    appItemModelAddedDelegate d = new appItemModelAddedDelegate(appItemModelAdded);
                    this.Invoke(d,appStoreItemModelList);
            }
            else
            {
                List<AppStoreItemPanel> itemPanelListAdded = new List<AppStoreItemPanel>();
                AppStoreItemPanel appPanel;
                foreach (AppStoreItemModel appStoreItemModel in appStoreItemModelList)
                {
                    // Each panel receives the control that is stored at this moment.
                    appPanel = new AppStoreItemPanel(
                        appStoreItemModel.getAppItemDataBean().getAppName(),
                        appStoreItemModel.getAppItemDataBean().getAppID(),
                        appStoreItemModel.getAppItemDataBean().getAppItemIconURL(),
                        appStoreItemModel.getAppItemDataBean().getLocalGUID(),
                        appStoreItemModel.iconImage,
                        appStoreItemModel.getAppItemDataBean().getAppIntroduce(),
                        this.appStoreControl,
                        appStoreItemModel.getAppItemDataBean().getSupportingDevice());
                    // Registering the panel as a download listener sends that model's download
                    // events to this panel.
                    appStoreItemModel.addDownloadListener(appPanel);
                    itemPanelListAdded.Add(appPanel);
                }
                // Layout must come before append, because layoutItemPanelAdded reads the last
                // panel already in itemPanelList, which would otherwise be one of the new panels.
                layoutItemPanelAdded(itemPanelListAdded,this.appStorePanelContainItems);
                appendItemPanel(itemPanelListAdded);

                //turn off the wait screen.
                this.pictureBoxForWait.Visible = false;
            }
        }
        /// <summary>
        /// fill in the new created itemPanels' size and location,
        /// placing them below the last existing itemPanel.
        /// </summary>
        /// <param name="itemPanelListAdded"></param>
        /// <param name="container"></param>
        private void layoutItemPanelAdded(List<AppStoreItemPanel> itemPanelListAdded,ScrollableControl container) {
            // Width is the container width minus 18, so 312 gives 294, and height is a fixed 90.
            int left = 0;
            int scrollBarWidth = 18;
            int appItemWidth = container.Size.Width - left - scrollBarWidth;
            int appItemHeight = 90;

            //Get the total height of exsiting itemPanes by the last item
            int totalContainerHeight = 0;
            int aLen = itemPanelList.Count;
            int lastElementIndex = 0;
            int lastElementTopValue = 0;

            // Example: with three panels and the last one at Y 180, new panels start at 270, then
            // 360; with no panels they start at 0. The fixed height of 90 is used here, not the
            // last panel's actual height.
            if (aLen > 0)
            {
                lastElementIndex = aLen - 1;
                lastElementTopValue = itemPanelList[lastElementIndex].Location.Y;
                totalContainerHeight = lastElementTopValue + appItemHeight;
            }
            else {
                totalContainerHeight = 0;
            }


            int itemVerticalGap = 0;
            
            foreach (AppStoreItemPanel itemPanelAdded in itemPanelListAdded)
            {

                //set Up new created panel's size
                itemPanelAdded.Location = new System.Drawing.Point(left, totalContainerHeight);
                itemPanelAdded.Size = new System.Drawing.Size(appItemWidth, appItemHeight);

                //updat totalContainerHeight
                totalContainerHeight = totalContainerHeight + itemPanelAdded.Size.Height + itemVerticalGap;
            }
        }

        /// <summary>
        /// Only a close by the user is turned into hiding, which keeps the form and its panels for
        /// reuse. Closes for other reasons go ahead.
        /// </summary>
        private void AppStoreForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }
            e.Cancel = true;
            Visible = false;
        }

        private void storeForm_MouseWheel(object sender, MouseEventArgs e)
        {
            appStorePanelContainItems.Focus();
        }

        private void cancelDownloadBut_Click(object sender, EventArgs e)
        {
            // This handler does not change the button states itself; tellModelMessage does that
            // when an end message arrives.
            this.appStoreControl.cancelAllDownloadThread();
        }

        private void drawWaitPicText(object sender, PaintEventArgs e) {
        }

        /// <summary>
        /// Make the download button unable to be clicked.
        /// </summary>
        public void makeDownloadButDisable() {
            // Invoke re-enters this method on the UI thread, so it can be called from a download
            // thread. The three button methods below follow the same pattern.
            if (InvokeRequired)
            {
                makeDownloadButDisableDele d =
                    new makeDownloadButDisableDele(makeDownloadButDisable);
                this.Invoke(d);
            }
            else {
                this.downloadSelectedBut.Enabled = false;
            }
        }

        /// <summary>
        /// Make the download but enable.
        /// </summary>
        public void makeDownloadButEnable() {
            if (InvokeRequired)
            {
                makeDownloadButEnableDele d =
                    new makeDownloadButEnableDele(makeDownloadButEnable);
                this.Invoke(d);
            }
            else {
                this.downloadSelectedBut.Enabled = true;
            }
        }

        public void makeCancelButDisable()
        {
            if (InvokeRequired)
            {
                makeCancelButDisableDele d =
                    new makeCancelButDisableDele(makeCancelButDisable);
                this.Invoke(d);
            }
            else
            {
                this.cancelDownloadBut.Enabled = false;
            }
        }

        public void makeCancelButEnable()
        {
            if (InvokeRequired)
            {
                makeCancelButEnableDele d =
                    new makeCancelButEnableDele(makeCancelButEnable);
                this.Invoke(d);
            }
            else
            {
                this.cancelDownloadBut.Enabled = true;
            }
        }

        /// <summary>
        /// The start flag is checked before the end flag, so a message with both keys is handled by
        /// its start flag alone. Example: isStartDownload true enables Stop and disables Download,
        /// isEndDownload true does the reverse, and a false value changes nothing.
        /// </summary>
        public void tellModelMessage(AppStoreMessage asm) {
            if (asm.isHaveIsStartDownload())
            {
                if (asm.getIsStartDownload())
                {
                    //enable cancel button and disable the download button.
                    this.makeCancelButEnable();
                    this.makeDownloadButDisable();
                }
            }
            else if (asm.isHaveIsEndDownload()) {
                if (asm.getIsEndDownload()) {
                    this.makeCancelButDisable();
                    this.makeDownloadButEnable();
                }
            }
        }

        #region delegate function and its realization.
        ///<summary>
        ///function which will be called by all AppStoreModel objects.
        ///</summary>
        ///<param name="appStoreItemModelList">
        ///parameters passed by Model object to change the View of the Form
        ///</param>
        private delegate void appItemModelAddedDelegate(List<Model.AppStoreItemModel> appStoreItemModelList);

        /// <summary>
        /// Parameterless delegates that the button methods use to call themselves again through
        /// Invoke.
        /// </summary>
        private delegate void makeDownloadButDisableDele();
        private delegate void makeDownloadButEnableDele();
        private delegate void makeCancelButDisableDele();
        private delegate void makeCancelButEnableDele();

        #endregion
    }




}
