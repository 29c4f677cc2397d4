/*
 * Draws one installed application as an icon-and-name tile, starts it on a left click, and offers
 * run, update, uninstall and about actions through a context menu. UpdateAppInfo copies an AppInfo
 * into the launch and uninstall Process objects and the name, icon and XML fields that OnPaint and
 * the menu handlers read. The mouse overrides swap which brush and pen set OnPaint uses. An update
 * is started through appProgressBarShow, which runs DownloadThread on a background thread; that
 * thread streams the file to disk, marshals progress to the UI through Invoke-based helpers and,
 * if the size check passes, hands the file to the installer and reports back to the owning Form1.
 * The AppDownloadThreadEnable flag and the static Form1.countProgress counter are shared by the UI
 * thread and the download thread: the flag blocks clicks and the hover menu while downloading and
 * also tells the download loop to stop.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using AppLauncher2.Utility.PathUtinity;
using AppLauncher2.Utility.InstallUtility;
using AppLauncher2.Utility.CheckFileSizeUtility;
using Utility.LanguageUtility;
using System.Text.RegularExpressions;

namespace AppLauncher2
{
    public partial class AppButton : UserControl
    {
        #region properties and fields
        /// <summary>
        /// Holds the context menu and tooltip, so disposing it in Dispose releases both.
        /// </summary>
        private IContainer components = null;
        /// <summary>
        /// Context menu with run, update, uninstall and about; it is the control's ContextMenuStrip
        /// and is also opened by OnMouseHover.
        /// </summary>
        private ContextMenuStrip Try;
        private ToolStripMenuItem runToolStripMenuItem;
        private ToolStripMenuItem updateToolStripMenuItem;
        private ToolStripMenuItem uninstallToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;

        /// <summary>
        /// File name of the executable without its extension, for example "foo" for
        /// "C:\Apps\foo.exe"; Process.GetProcessesByName uses it to tell whether the app is already
        /// running.
        /// </summary>
        public string processName;
        public string installDate;
        public string appName;
        public string localName;
        public string version;
        public string exePath;
        public string uninstallPath;
        public string iconPath;
        public string xmlPath;
        public string downloadProcessBar;
        public string appPath;
        private Thread downloadThread;
        /// <summary>
        /// Its StartInfo.FileName is set in UpdateAppInfo, and the same instance is started again
        /// on each launch.
        /// </summary>
        public Process process = new Process();
        public Process uninstallProcess = new Process();
        public Process updateInstallProcess = new Process();
        /// <summary>
        /// OpenSubKey with a single argument opens the key read-only and returns null when the key
        /// is absent, which is why Dispose checks it for null.
        /// </summary>
        private RegistryKey individualappRegistry = Registry.LocalMachine.OpenSubKey("SOFTWARE\\RalvoVia, Inc.\\apps");
        public string Textinfo;
        private ProgressBar appProgressBar;
        private PictureBox pictureBoxCancel;

        /// <summary>
        /// DownloadThread declares a local with the same name, so the path it writes to exists only
        /// in that local.
        /// </summary>
        private String saveLocation;
        public String uninstallProcessName;
        public String updateInstallName;
        public string installLanguage;
        /// <summary>
        /// OptimizeFontSize swaps this for smaller fonts while painting and disposes the old one,
        /// so this field must always hold the latest font.
        /// </summary>
        private Font nameFont;
        private Font descriptionFont;
        private RectangleF nameRect, descriptionRect, iconRect;
        /// <summary>
        /// OnPaint does not draw these sets directly; the mouse handlers copy one set into the
        /// current fields below.
        /// </summary>
        public SolidBrush inactiveBGColor;
        public SolidBrush activeBGColor;
        public SolidBrush mouseHoverBGColor;
        public SolidBrush mouseDownBGColor;
        public SolidBrush inactiveTextColor;
        public SolidBrush activeTextColor;
        public SolidBrush mouseHoverTextColor;
        public SolidBrush mouseDownTextColor;
        public Pen inactiveBorder;
        public Pen activeBorder;
        public Pen mouseHoverBorder;
        public Pen mouseDownBorder;
        /// <summary>
        /// Drawn in place of the current border while the control holds mouse capture, which is
        /// during a button press.
        /// </summary>
        public Pen capturedBorder;
        private SolidBrush currentBGColor;
        private SolidBrush currentTextColor;
        private Pen currentBorder;
        private StringFormat nameFormat;
        /// <summary>
        /// The empty delegate lets the event be raised with no null check, even when nothing has
        /// subscribed.
        /// </summary>
        public event EventHandler LaunchingApplication = delegate { };
        /// <summary>
        /// True while a download runs; the download thread's read loop checks it as its stop
        /// signal, and the cancel and uninstall handlers clear it.
        /// </summary>
        public bool AppDownloadThreadEnable = false;
        /// <summary>
        /// Raised from the download thread after the size check passes and just before the
        /// installer runs.
        /// </summary>
        public event EventHandler AppDownloadThreadClosing = delegate { };
        /// <summary>
        /// Only the two-argument constructor sets this, so uninstall and the download completion
        /// path need an AppButton built that way.
        /// </summary>
        public Form1 form;
        public ToolTip CancelToolTip;

        #endregion
        #region construtors and destructors
        /// <summary>
        /// constructor
        /// </summary>
        public AppButton()
        {
            // Runs before InitializeComponent because its ApplyResources calls resolve resources
            // for whatever UI culture is current at that moment.
            Language.setACCultureAccordingToLanguage();
            InitializeComponent();
            MyInitialize();
        }

        /// <summary>
        /// Stores the owning form, which the uninstall and download paths call back into, and then
        /// loads the app's data once the controls exist.
        /// </summary>
        public AppButton(AppInfo app, Form1 form)
        {
            this.form = form;
            Language.setACCultureAccordingToLanguage();
            InitializeComponent();
            MyInitialize();
            UpdateAppInfo(app);
        }

        /// <summary>
        /// Clean any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Closes the read-only registry key opened in the field initializer.
            if (disposing && individualappRegistry != null)
            {
                individualappRegistry.Close();
            }
            base.Dispose(disposing);
        }
        #endregion



        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AppButton));
            this.Try = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.runToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.uninstallToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.appProgressBar = new System.Windows.Forms.ProgressBar();
            this.pictureBoxCancel = new System.Windows.Forms.PictureBox();
            this.CancelToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.Try.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCancel)).BeginInit();
            this.SuspendLayout();
            // 
            // Try
            // 
            this.Try.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.runToolStripMenuItem,
            this.updateToolStripMenuItem,
            this.uninstallToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.Try.Name = "contextMenuStrip1";
            this.Try.ShowImageMargin = false;
            resources.ApplyResources(this.Try, "Try");
            this.Try.MouseLeave += new System.EventHandler(this.Try_MouseLeave);
            // 
            // runToolStripMenuItem
            // 
            this.runToolStripMenuItem.Name = "runToolStripMenuItem";
            resources.ApplyResources(this.runToolStripMenuItem, "runToolStripMenuItem");
            this.runToolStripMenuItem.Click += new System.EventHandler(this.runToolStripMenuItem_Click);
            // 
            // updateToolStripMenuItem
            // 
            this.updateToolStripMenuItem.Name = "updateToolStripMenuItem";
            resources.ApplyResources(this.updateToolStripMenuItem, "updateToolStripMenuItem");
            this.updateToolStripMenuItem.Click += new System.EventHandler(this.updateToolStripMenuItem_Click_1);
            // 
            // uninstallToolStripMenuItem
            // 
            this.uninstallToolStripMenuItem.Name = "uninstallToolStripMenuItem";
            resources.ApplyResources(this.uninstallToolStripMenuItem, "uninstallToolStripMenuItem");
            this.uninstallToolStripMenuItem.Click += new System.EventHandler(this.uninstallToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // appProgressBar
            // 
            this.appProgressBar.BackColor = System.Drawing.SystemColors.InfoText;
            this.appProgressBar.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.appProgressBar, "appProgressBar");
            this.appProgressBar.Maximum = 10;
            this.appProgressBar.Name = "appProgressBar";
            // 
            // pictureBoxCancel
            // 
            resources.ApplyResources(this.pictureBoxCancel, "pictureBoxCancel");
            this.pictureBoxCancel.Name = "pictureBoxCancel";
            this.pictureBoxCancel.TabStop = false;
            this.pictureBoxCancel.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pictureBoxCancel_MouseClick);
            this.pictureBoxCancel.MouseLeave += new System.EventHandler(this.pictureBoxCancel_MouseLeave);
            this.pictureBoxCancel.MouseHover += new System.EventHandler(this.pictureBoxCancel_MouseHover);
            // 
            // AppButton
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Transparent;
            this.ContextMenuStrip = this.Try;
            this.Controls.Add(this.appProgressBar);
            this.Controls.Add(this.pictureBoxCancel);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.ForeColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this, "$this");
            this.MinimumSize = new System.Drawing.Size(80, 110);
            this.Name = "AppButton";
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.AppButton_MouseUp);
            this.Try.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCancel)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        #region functions

        /// <summary>
        /// UpdateAppInfo
        /// </summary>
        //在这个方法中，拿到各个属性的值，并且update  Try （context menu）上面的内容
        public void UpdateAppInfo(AppInfo app)
        {
            // Only the values the control uses are copied. The launch and uninstall paths go
            // straight into the Process objects' StartInfo rather than into the exePath and
            // uninstallPath fields.
            this.appName = app.AppName;
            this.localName = app.LocalName;
            this.version = app.Version;
            this.process.StartInfo.FileName = app.ExePath;
            this.uninstallProcess.StartInfo.FileName = app.UninstallPath;

            this.iconPath = app.IconPath;
            // Derived from ExePath so the running check matches on process name, for example
            // "C:\Apps\foo.exe" becomes "foo".
            this.processName = System.IO.Path.GetFileNameWithoutExtension(app.ExePath);
            this.uninstallProcessName = System.IO.Path.GetFileNameWithoutExtension(app.UninstallPath);
            this.xmlPath = app.XmlPath;
            // Stored as text via ToString, so its format follows the value's type and the current
            // culture.
            this.installDate = app.InstallDate.ToString();
            this.appPath = app.AppPath;

        }
        
        /// <summary>
        /// sortListDesc
        /// </summary>
        //对基于xml的node排序应用，从而得到最优
        public List<XmlNode> sortListDesc(XmlNodeList versionList)
        {
            // Copies the nodes into a List because an XmlNodeList cannot be reordered in place.
            List<XmlNode> versionListAfterSort = new List<XmlNode>();//aftersort储存排序后的xml node结果
            foreach (XmlNode nodes in versionList)//循环所有apps元素，添加到list中
            {
                versionListAfterSort.Add(nodes);
            }
            int iCount = versionList.Count;
            // Exchange sort: for each position i, any later node with a greater version is swapped
            // in, which gives descending order. For 1.0, 2.1, 1.5 the first pass gives 2.1, 1.0,
            // 1.5 and the second gives 2.1, 1.5, 1.0. An empty or one-item list comes back
            // unchanged.
            for (int i = 0; i < iCount - 1; i++)//开始排序
            {
                for (int j = i + 1; j < iCount; j++)
                {
                    if (this.ComparerVersionNode(versionListAfterSort[i], versionListAfterSort[j]) < 0)
                    {
                        XmlNode node = versionListAfterSort[i];
                        versionListAfterSort[i] = versionListAfterSort[j];
                        versionListAfterSort[j] = node;
                    }
                }
            }
            return versionListAfterSort;//返回排序结果
        }

        /// <summary>
        /// ComparerVersionNode
        /// </summary>
        //对基于xml的node比较排序应用
        public int ComparerVersionNode(XmlNode nodeA, XmlNode nodeB)
        {
            // The -100 starting value is always overwritten by CompareTo.
            int CompareResult = -100;
            // Both nodes need a "val" attribute; if it is missing, Attributes returns null and
            // this line throws.
            string versionA = nodeA.Attributes["val"].Value;//获得version
            string versionB = nodeB.Attributes["val"].Value;
            // System.Version needs two to four numeric parts, so a value such as "1" or "1.0-beta"
            // throws. Parts left out count as lower, so "1.2" sorts below "1.2.0".
            Version av = new Version(versionA);//新建等待比较的版本对象
            Version bv = new Version(versionB);
            CompareResult = av.CompareTo(bv);//对比版本
            return CompareResult;//返回比较结果
        }

        /// <summary>
        /// MyInitialize
        /// </summary>
        //初始化应用按钮
        private void MyInitialize()
        {
            // The control paints everything itself in OnPaint, and double buffering keeps repaints
            // from flickering.
            this.SetStyle(ControlStyles.UserPaint |
              ControlStyles.AllPaintingInWmPaint |
              ControlStyles.DoubleBuffer,
              true);
            //initialize to new a font
            //initialize to new a name rectangle
            //initialize to new a name format
            nameFont = new Font("Verdana", 9, FontStyle.Bold);
            // The name box sits under the 70x70 icon, from y 80 to 115, and spans x -5 to 85 so
            // centred text can run slightly past an 80-pixel-wide control.
            nameRect = new RectangleF(-5, 80, 90, 35);
            nameFormat = new StringFormat();
            nameFormat.Alignment = StringAlignment.Center;
            //new one more font for description
            descriptionFont = new Font("Verdana", 8);

            // Computed once from the client size at construction and not recalculated on resize.
            descriptionRect = new RectangleF(95, 25, this.ClientRectangle.Right - 95, this.ClientRectangle.Bottom - 25);
            iconRect = new RectangleF(5, 5, 70, 70);

            //set  icolors for mouse Move Brush
            inactiveBGColor = new SolidBrush(Color.Transparent);
            mouseHoverBGColor = new SolidBrush(Color.Transparent);
            mouseDownBGColor = new SolidBrush(Color.Transparent);
            //set  text colors for mouse Move Brush
            inactiveTextColor = new SolidBrush(Color.FromArgb(0, 148, 223));
            mouseHoverTextColor = new SolidBrush(Color.FromArgb(0, 227, 255));
            mouseDownTextColor = new SolidBrush(Color.Black);
            //set  Border colors for mouse Move Brush
            inactiveBorder = new Pen(Color.Transparent);
            mouseHoverBorder = new Pen(Color.Transparent);
            mouseDownBorder = new Pen(Color.Transparent);
            //set captured style
            capturedBorder = new Pen(Color.RoyalBlue, 5);

            //set inactive style
            currentBGColor = inactiveBGColor;
            currentTextColor = inactiveTextColor;
            currentBorder = inactiveBorder;

            this.BackColor = Color.Transparent;
           
        }

        /// <summary>
        /// OnPaint
        /// </summary>
        //重写绘制事件，当Invalidate方法被调用时引发  
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
        {
            base.OnPaint(pe);
            Graphics g = pe.Graphics;
            //绘制背景，并根据mouse行为绘制
            g.FillRectangle(currentBGColor, 0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height);
            // While the mouse button is held on the control, Capture is true and the thick
            // royal-blue border replaces the normal one.
            if (!Capture)
            {
                g.DrawRectangle(currentBorder, 0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height);
            }
            else
            {
                g.DrawRectangle(capturedBorder, 0,0, this.ClientRectangle.Width, this.ClientRectangle.Height);
            }

            //调整字体大小，描绘app名字
            nameFont = OptimizeFontSize(g, localName, nameFont, nameRect);
            g.DrawString(localName, nameFont, currentTextColor, nameRect, nameFormat);
            //绘制icon
            if (File.Exists(iconPath))
                using (Image icon = Image.FromFile(iconPath))
                    g.DrawImage(icon, iconRect);
        }

        /// <summary>
        /// OptimizeFontSize
        /// </summary>
        //根据绘制区域调整字体大小
        public Font OptimizeFontSize(Graphics g, string s, Font f, RectangleF maxSize)
        {
            // Measures with wrapping at the box width minus 5, so the text may wrap onto several
            // lines and only its height is compared.
            SizeF textSize = g.MeasureString(s, f, (int)maxSize.Width - 5);
            // Shrinks by 0.25 pt per step until the wrapped height fits. For example, if 9 pt
            // wraps to three lines taller than 35 px, it tries 8.75, 8.5 and so on. If nothing
            // fits, the size reaches zero and the Font constructor throws.
            while (textSize.Height > maxSize.Height)
            {
                Font smaller = new Font(f.Name, f.Size - 0.25f, f.Style);
                // Disposes the font passed in, so the caller must use the returned font and not
                // the argument.
                f.Dispose();
                f = smaller;
                textSize = g.MeasureString(s, f, (int)maxSize.Width - 5);
            }
            return f;
        }

        /// <summary>
        /// OnMouseDown
        /// </summary>
        //重写mouse按下的绘制行为
        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            // Repaint is not forced here; the press colours appear at the next paint.
            base.OnMouseDown(mevent);
            currentBGColor = mouseDownBGColor;
            currentTextColor = mouseDownTextColor;
            currentBorder = mouseDownBorder;
        }


        /// <summary>
        /// OnMouseHover
        /// </summary>
        //重写mouse悬浮的绘制行为
        protected override void OnMouseHover(EventArgs e)
        {
            base.OnMouseHover(e);
            currentBGColor = mouseHoverBGColor;
            currentTextColor = mouseHoverTextColor;
            currentBorder = mouseHoverBorder;

            // The menu opens on hover only when no download is running, so its actions are out of
            // reach from hover while a file is downloading.
            if (AppDownloadThreadEnable == false)
            {
                this.Try.Show(Control.MousePosition);
            }
            // Refresh repaints at once so the hover colours show immediately.
            this.Refresh();
        }

        /// <summary>
        /// OnMouseLeave
        /// </summary>
        //重写mouse离开的绘制行为
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            currentBGColor = inactiveBGColor;
            currentTextColor = inactiveTextColor;
            currentBorder = inactiveBorder;

            this.Refresh();

        }

        /// <summary>
        /// AppButton_MouseUp
        /// </summary>
        //应用图标的mouseUp事件：app点击事件处理
        private void AppButton_MouseUp(object sender, MouseEventArgs e)
        {
            // Responds only to the left button, and only when no download is running.
            if (!AppDownloadThreadEnable && e.Button == MouseButtons.Left)
            {
                // Counts any process with the same name as running, whatever its path.
                if (Process.GetProcessesByName(this.processName).Length < 1)
                {
                    // Raised before Start so subscribers can prepare the launcher before the app
                    // opens.
                    LaunchingApplication(this, EventArgs.Empty);     //先做好准备工作 ：inform launcher to restore  and hide online screen
                    process.Start();  //  then launch app
                }
                else
                {
                    MessageBox.Show(this.localName + " is already running. ");
                    Console.WriteLine(this.localName + " is already running. ");
                }
                // Restores the inactive look after the click, whether or not the app was started.
                currentBGColor = inactiveBGColor;
                currentTextColor = inactiveTextColor;
                currentBorder = inactiveBorder;
                this.Refresh();
            }
        }

        /// <summary>
        /// runToolStripMenuItem_Click
        /// </summary>
        //context menu里的runapp事件
        private void runToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same launch logic as a left click, but with no download check.
            if (Process.GetProcessesByName(this.processName).Length < 1)
            {
                LaunchingApplication(this, EventArgs.Empty);
                process.Start();
            }
            else
            {
                MessageBox.Show(this.localName + " is already running. ");
                Console.WriteLine(this.localName + " is already running. ");
            }
            currentBGColor = inactiveBGColor;
            currentTextColor = inactiveTextColor;
            currentBorder = inactiveBorder;
            this.Refresh();

        }

        /// <summary>
        /// updateToolStripMenuItem_Click_1
        /// </summary>
        //context menu里的update app事件
        //check internet是否可用；检查internet
        private void updateToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            Console.WriteLine(Form1.countProgress);
            // Form1.countProgress is a static count of running downloads shared by all buttons, so
            // only one update can download at a time.
            if (Form1.countProgress <= 0)//只有下载任务小于等于0的时候才可以下载
            {
                // This quick adapter check only rules out having no network at all.
                if (!NetworkInterface.GetIsNetworkAvailable())//基本判断internet是否可用
                {
                    MessageBox.Show(LauncherResources.NoInternet, LauncherResources.Attention.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else//从中判断
                {
                    infoForm inForm = new infoForm(LauncherResources.CheckInternet,this);
                    try
                    {
                        // The return value is discarded, so this call has no effect on the flow.
                        NetworkInterface.GetIsNetworkAvailable();//else  判断internet是否可使用
                        // The TcpClient constructor connects to port 80 of the host named by the
                        // InternetCheckHost setting and throws if the connection fails or the
                        // setting is missing; the catch below handles both cases.
                        TcpClient client = new TcpClient(System.Configuration.ConfigurationManager.AppSettings["InternetCheckHost"], 80);
                        client.Close();
                        // The info window, which gets this button, is shown only after the probe
                        // connects.
                        inForm.Show();//启动download任务
                    }
                    catch
                    {
                        // The window was created but never shown, so closing it here just releases
                        // it.
                        inForm.Close();//如果validate网络失败，把form关掉，并且告知用户internet失败
                        MessageBox.Show(LauncherResources.NoInternet, LauncherResources.Attention.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);//如果不能，告知用户
                    }
                }
            }
            else
            {
                MessageBox.Show(LauncherResources.WaitToDownLoad, LauncherResources.Attention.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }


        /// <summary>
        /// uninstallToolStripMenuItem_Click
        /// </summary>
        //context menu里的卸载app事件
        private void uninstallToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Both branches end in form.DeleteButton. The downloading branch asks with a different
            // prompt and first clears the flag, which stops the download loop.
            if (AppDownloadThreadEnable == true)
            {
                DialogResult boolresult = MessageBox.Show(LauncherResources.Downloading.ToString(), LauncherResources.Attention.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (boolresult == DialogResult.Yes)
                {
                    AppDownloadThreadEnable = false;
                    Console.WriteLine("又建议fgs");
                    form.DeleteButton(this);
                    Console.WriteLine("又建议+++++=");
                }
            }
            else
            {
                DialogResult boolresult = MessageBox.Show(LauncherResources.ToUninstall.ToString(), LauncherResources.Attention.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (boolresult == DialogResult.Yes)
                {

                    Console.WriteLine("又建议====");
                    form.DeleteButton(this);
                    Console.WriteLine("====又建议====");
                }
            }
        }

        /// <summary>
        /// aboutToolStripMenuItem_Click
        /// </summary>
        //context menu里的包含app描述的弹窗窗口
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(xmlPath.ToString());
            // Picks the version elements that have an appAbout child for the current language; the
            // language string is inserted into the XPath as it is.
            XmlNodeList xmlapps = xmldoc.DocumentElement.SelectNodes("/app/version/appAbout[@language = '" + Language.getStandardLanguage() + "']/parent::node()");

            foreach (XmlNode xnApp in xmlapps)
            {
                XmlElement xeApp = (XmlElement)xnApp;//设置跟节点
                // Each child is cast to XmlElement, so a comment or text node directly under a
                // version element would throw InvalidCastException.
                foreach (XmlNode xn in xeApp)
                {
                    XmlElement xe = (XmlElement)xn;
                    if (xe.Name.Equals("appAbout") && xe.Attributes["language"].Value.Equals(Language.getStandardLanguage()))
                    {
                        // The string is rebuilt from null for every match, so each matching
                        // appAbout opens its own window with its text plus a line break.
                        string infoTextAll = null;
                        infoTextAll = (infoTextAll + xe.InnerText + "\r\n");
                        infoForm viewInfo = new infoForm(infoTextAll);
                        viewInfo.Show();
                    }
                }

            }

        }

        /// <summary>
        /// beToldDownloadPercent
        /// </summary>
        //更新下载进度
        private delegate void appProgressBarDelegate(double value);
        public void beToldDownloadPercent(double percent)
        {
            // From a worker thread, this method calls itself on the UI thread, waits for it to
            // finish and returns.
            if (this.InvokeRequired)
            {
                appProgressBarDelegate appProgressBarDelegates = new appProgressBarDelegate(beToldDownloadPercent);
                this.Invoke(appProgressBarDelegates, new object[] { percent });
                return;
            }
            else
            {
                // Scales a 0-100 percent onto the 0-10 bar, for example 45 becomes 4.5 and is cut
                // to 4; a percent outside 0-100 gives an out-of-range Value and throws.
                appProgressBar.Value = (int)(appProgressBar.Maximum * percent / 100);
            }
            appProgressBar.Visible = true;
            appProgressBar.Value = (int)(appProgressBar.Maximum * percent / 100);
            appProgressBar.Refresh();
        }

        /// <summary>
        /// appProgressBarShow
        /// </summary>
        //进度条相关
        public void appProgressBarShow(string updateURL)
        {
                
                // The lambda captures the URL so the thread entry needs no parameter.
                ThreadStart childref = new ThreadStart(() => DownloadThread(updateURL));
            
                downloadThread = new Thread(childref);
                // As a background thread, it does not keep the process alive after the main form
                // closes.
                downloadThread.IsBackground = true;
                downloadThread.Start();
                AppDownloadThreadEnable = true;
                // Counts this download so the update handler refuses a second one; DownloadThread
                // decrements the count again.
                Form1.countProgress++;
        }

        /// <summary>
        /// DownloadThread
        /// </summary>
        //get app file and download locally ：：
        public void DownloadThread(string updateURL)
        {
            // Downloads go into an "updatedownload" folder under the app central path, which is
            // created if needed. The file is named after appName with .exe and is overwritten on
            // each download.
            string saveLocation = AppCentralPath.getAppCentralPath() + "\\updatedownload";
            if (!Directory.Exists(saveLocation))
            {
                Directory.CreateDirectory(saveLocation);//创建目录
            }

            saveLocation = saveLocation + "\\" + this.appName + ".exe";
            Console.WriteLine(saveLocation);
            //open a updated file
            HttpWebRequest myrequest = (HttpWebRequest)WebRequest.Create(new Uri(updateURL));
            HttpWebResponse myResponse = null;
            try
            {
                myResponse = (HttpWebResponse)myrequest.GetResponse();//关联request和response
            }
            catch (WebException)
            {
                // On a WebException, the shared state is reset here, and myResponse stays null so
                // the rest is skipped. Other exception types from GetResponse are not caught.
                MessageBox.Show(LauncherResources.NoInternet.ToString(), LauncherResources.Attention.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                AppDownloadThreadEnable = false;
                Form1.countProgress--;
            }
            //if there is a file
            if (myResponse != null)
            {
                // ContentLength is -1 when the server gives no length, which makes progress stay
                // at 0 below.
                long contentLength = myResponse.ContentLength;
                myResponse.Close();

                Console.WriteLine("The file size for the update is " + contentLength);

                //this download process for this process
                long totalDownloadedByte = 0;//初始化下载byte的数值

                using (WebClient webClient = new WebClient())
                {
                    //create stream and get file in , create file stream and out file
                    using (Stream inputStream = webClient.OpenRead(new Uri(updateURL)))
                    {
                        using (Stream outputStream = new FileStream(saveLocation, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            //buffer and mark init work
                            Console.WriteLine("Created downloadStream");
                            int bytesRead = 0;
                            byte[] downloadBuffer = new byte[500000];          //buffer size是下载速率 500000
                            Console.WriteLine("Buffer size is " + downloadBuffer.Length);
                            //download 
                            try
                            {  //catch 安全区域
                                // The read happens before the flag test, so when cancel clears the
                                // flag, the last chunk read is dropped without being written.
                                while ((bytesRead = inputStream.Read(downloadBuffer, 0, downloadBuffer.Length)) > 0 && AppDownloadThreadEnable)
                                {
                                    outputStream.Write(downloadBuffer, 0, bytesRead);
                                    totalDownloadedByte += bytesRead;
                                    // The fraction runs from 0 to 1, for example 250000 of 1000000
                                    // bytes gives 0.25.
                                    double currentProgress = contentLength > 0 ? (double)totalDownloadedByte / (double)contentLength : 0;

                                    // ProgressBar's default Step is 10, matching Maximum 10, so
                                    // 0.25 becomes (int)2.5 = 2.
                                    int value = (int)(currentProgress * appProgressBar.Step);//计算progess值的方法
                                    Console.WriteLine(value);
                                    UpdateProgressBar(value);
                                    UpdateProgress(currentProgress);

                                    Console.WriteLine("Total bytes downloaded: " + totalDownloadedByte + " ProgressValue: " + value + " Percent: " + currentProgress * 100);
                                    // Pauses 800 ms after every chunk, so a download takes at
                                    // least that long per read, however fast the network is.
                                    Thread.Sleep(800);//download 暂停，方便看tips
                                }
                            }
                            catch (Exception)
                            {
                                MessageBox.Show(LauncherResources.LostInternet.ToString(), LauncherResources.Attention.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }
                            // The switch helpers flip visibility, so each one is called only when
                            // the control is currently visible, which makes the result hidden.
                            if (appProgressBar.Visible)
                            {
                                swichAppProgressBarVisibal();
                            }
                            if (pictureBoxCancel.Visible)
                            {
                                swichPictureBoxCancelVisibal();
                            }
                            // The flag and counter are reset on every path that got a response:
                            // completion, cancel and error.
                            AppDownloadThreadEnable = false;
                            Form1.countProgress--;
                            outputStream.Close();

                        }

                        inputStream.Close();
                    }
                }
                // The installer runs only when the size check accepts the saved file against the
                // header length.
                if (CheckFileSizeUtility.checkFileSize(saveLocation, contentLength))
                {
                    // Invoke is synchronous, so the bar and cancel button are hidden before the
                    // button is removed and the installer starts.
                    this.Invoke(new MethodInvoker(delegate
                    {
                        appProgressBar.Visible = false;
                        pictureBoxCancel.Visible = false;
                    }));
                    // These calls, including the installer, all run on the download thread.
                    form.toDeleteButton(this);
                    AppDownloadThreadClosing(this, EventArgs.Empty);
                    InstallUtility.installApp(this, saveLocation);
                    form.beToldInstallSuccessfully(true, this.appName);
                }
            }
        }


        /// <summary>
        /// UpdateProgressBar
        /// </summary>
        private delegate void UpdateProgressBarDelegate(int value);
        public void UpdateProgressBar(int value)
        {
            // Takes a value already scaled to the bar's 0-10 range, unlike beToldDownloadPercent,
            // which takes a percent.
            if (this.InvokeRequired)
            {
                UpdateProgressBarDelegate updateProgressBarDelegate = new UpdateProgressBarDelegate(UpdateProgressBar);
                this.Invoke(updateProgressBarDelegate, new object[] { value });
            }
            else
            {
                appProgressBar.Visible = true;
                appProgressBar.Value = value;
            }
        }

        /// <summary>
        /// UpdateProgress
        /// </summary>
        private delegate void UpdateProgressDelegate(double value);
        public void UpdateProgress(double value)
        {
            if (this.InvokeRequired)
            {
                UpdateProgressDelegate updateProgressDelegate = new UpdateProgressDelegate(this.UpdateProgress);
                this.Invoke(updateProgressDelegate, new object[] { value });
            }
            else
            {
                // Truncates the fraction to a whole percent, for example appName "Foo" and 0.257
                // give "Foo :25%".
                this.Text = appName + " :" + ((int)(value * 100)) + "%";
            }
        }

        /// <summary>
        /// Try_MouseLeave
        /// </summary>
        private void Try_MouseLeave(object sender, EventArgs e)
        {
            // Hides the menu as soon as the pointer leaves it, pairing with the hover that opens
            // it.
            Try.Visible = false;
        }

        /// <summary>
        /// swichAppProgressBarVisibal
        /// </summary>
        //控制进度条是否显示：委托
        private delegate void swichAppProgressBarVisibalDelegate();
        public void swichAppProgressBarVisibal()
        {
            if (this.InvokeRequired)
            {
                swichAppProgressBarVisibalDelegate swichAppProgressBarVisibalDelegates = new swichAppProgressBarVisibalDelegate(swichAppProgressBarVisibal);
                this.Invoke(swichAppProgressBarVisibalDelegates, new object[] { });
            }
            else
            {
                // A plain toggle; callers that need a fixed result check Visible first.
                if (appProgressBar.Visible == true)
                {
                    appProgressBar.Visible = false;
                    Console.WriteLine("fdjhdhf");
                }
                else
                {
                    appProgressBar.Visible = true;
                    Console.WriteLine("fkdjklgjfkgdfskjgsflgl;kfds");
                }
            }
        }

        /// <summary>
        /// swichPictureBoxCancelVisibal
        /// </summary>
        //cancel下载委托
        private delegate void swichPictureBoxCancelVisibalDelegate();
        public void swichPictureBoxCancelVisibal()
        {
            if (this.InvokeRequired)
            {
                swichPictureBoxCancelVisibalDelegate swichPictureBoxCancelVisibalDelegates = new swichPictureBoxCancelVisibalDelegate(swichPictureBoxCancelVisibal);
                this.Invoke(swichPictureBoxCancelVisibalDelegates, new object[] { });
            }
            else
            {
                if (pictureBoxCancel.Visible == true)
                {
                    pictureBoxCancel.Visible = false;
                    Console.WriteLine("fdjhdhf");
                }
                else
                {
                    pictureBoxCancel.Visible = true;
                    Console.WriteLine("fkdjklgjfkgdfskjgsflgl;kfds");
                }
            }
        }

        /// <summary>
        /// swichMenuBarStatus
        /// </summary>
        //controla menu 状态
        private delegate void swichMenuBarStatusDelegate(ToolStripMenuItem ToolStripMenuItemSender);
        public void swichMenuBarStatus(ToolStripMenuItem ToolStripMenuItemSender)
        {
            // Toggles Enabled on the given item; it touches the item directly, so it must be
            // called on the UI thread.
            ToolStripMenuItem tempTool = ToolStripMenuItemSender;
            if (tempTool.Enabled == false)
            {
                tempTool.Enabled = true;
            }
            else
                tempTool.Enabled = false;
        }

        /// <summary>
        /// pictureBoxCancel_MouseClick
        /// </summary>
        //实现取消下载功能
        private void pictureBoxCancel_MouseClick(object sender, MouseEventArgs e)
        {
            // Cancelling only clears the flag and hides the controls. The download thread sees the
            // flag at its next loop check, closes the file and decrements the counter itself.
            pictureBoxCancel.Visible = false;

            AppDownloadThreadEnable = false;
            appProgressBar.Visible = false;

            // Re-enables the control and hides the context menu so normal clicks work again.
            this.Enabled = true;
            Try.Visible = false;
            
        }

        private void pictureBoxCancel_MouseHover(object sender, EventArgs e)
        {
            // The tooltip text is a fixed "Cancel" and is not taken from the localized resources.
            CancelToolTip.Show("Cancel", pictureBoxCancel);
        }

        private void pictureBoxCancel_MouseLeave(object sender, EventArgs e)
        {
            CancelToolTip.Hide(pictureBoxCancel);
        }
        #endregion

    }
}
