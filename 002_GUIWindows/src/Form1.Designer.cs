namespace GUIWindows
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.quitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.achievementPopupCheckBox = new System.Windows.Forms.CheckBox();
            this.applicationPopupCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.listView1 = new System.Windows.Forms.ListView();
            this.c2 = new System.Windows.Forms.ColumnHeader();
            this.c3 = new System.Windows.Forms.ColumnHeader();
            this.c4 = new System.Windows.Forms.ColumnHeader();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.startButton = new System.Windows.Forms.Button();
            this.stopButton = new System.Windows.Forms.Button();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.label4 = new System.Windows.Forms.Label();
            this.closeButton = new System.Windows.Forms.Button();
            this.contextMenuStrip1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = System.Drawing.SystemIcons.Application;
            this.notifyIcon1.Text = global::GUIWindows.Properties.Resources.SystemTrayIconText;
            this.notifyIcon1.Visible = true;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.quitToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Text = global::GUIWindows.Properties.Resources.OpenToolStripMenuItemText;
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // quitToolStripMenuItem
            // 
            this.quitToolStripMenuItem.Name = "quitToolStripMenuItem";
            this.quitToolStripMenuItem.Text = global::GUIWindows.Properties.Resources.QuitToolStripMenuItemText;
            this.quitToolStripMenuItem.Click += new System.EventHandler(this.quitToolStripMenuItem_Click);
            // 
            // imageList1
            // 
            this.imageList1.Images.Add(global::GUIWindows.Properties.Resources.CheckMark);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Location = new System.Drawing.Point(8, 8);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(468, 380);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.groupBox2);
            this.tabPage1.Controls.Add(this.groupBox3);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Text = global::GUIWindows.Properties.Resources.TabPage1Text;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 8);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(440, 20);
            this.label3.Text = global::GUIWindows.Properties.Resources.Label3Text;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.groupBox1);
            this.groupBox2.Location = new System.Drawing.Point(8, 32);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(440, 104);
            this.groupBox2.Text = global::GUIWindows.Properties.Resources.GroupBox2Text;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.achievementPopupCheckBox);
            this.groupBox1.Controls.Add(this.applicationPopupCheckBox);
            this.groupBox1.Location = new System.Drawing.Point(8, 20);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(424, 76);
            this.groupBox1.Text = global::GUIWindows.Properties.Resources.GroupBox1Text;
            // 
            // achievementPopupCheckBox
            // 
            this.achievementPopupCheckBox.Location = new System.Drawing.Point(8, 20);
            this.achievementPopupCheckBox.Name = "achievementPopupCheckBox";
            this.achievementPopupCheckBox.Size = new System.Drawing.Size(408, 24);
            this.achievementPopupCheckBox.Text = global::GUIWindows.Properties.Resources.AchievementPopupCheckBoxText;
            // 
            // applicationPopupCheckBox
            // 
            this.applicationPopupCheckBox.Location = new System.Drawing.Point(8, 46);
            this.applicationPopupCheckBox.Name = "applicationPopupCheckBox";
            this.applicationPopupCheckBox.Size = new System.Drawing.Size(408, 24);
            this.applicationPopupCheckBox.Text = global::GUIWindows.Properties.Resources.ApplicationPopupCheckBoxText;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.listView1);
            this.groupBox3.Location = new System.Drawing.Point(8, 144);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(440, 200);
            this.groupBox3.Text = global::GUIWindows.Properties.Resources.GroupBox3Text;
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.c2,
            this.c3,
            this.c4});
            this.listView1.Location = new System.Drawing.Point(8, 20);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(424, 172);
            this.listView1.SmallImageList = this.imageList1;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // c2
            // 
            this.c2.Text = global::GUIWindows.Properties.Resources.c2HeaderText;
            this.c2.Width = 170;
            // 
            // c3
            // 
            this.c3.Text = global::GUIWindows.Properties.Resources.c3HeaderText;
            this.c3.Width = 150;
            // 
            // c4
            // 
            this.c4.Text = global::GUIWindows.Properties.Resources.c4HeaderText;
            this.c4.Width = 100;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.startButton);
            this.tabPage2.Controls.Add(this.stopButton);
            this.tabPage2.Controls.Add(this.groupBox5);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Text = global::GUIWindows.Properties.Resources.TabPage2Text;
            // 
            // startButton
            // 
            this.startButton.Location = new System.Drawing.Point(8, 8);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(80, 26);
            this.startButton.Text = global::GUIWindows.Properties.Resources.StartButtonText;
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // stopButton
            // 
            this.stopButton.Location = new System.Drawing.Point(96, 8);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new System.Drawing.Size(80, 26);
            this.stopButton.Text = global::GUIWindows.Properties.Resources.StopButtonText;
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.listBox1);
            this.groupBox5.Location = new System.Drawing.Point(8, 42);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(440, 302);
            this.groupBox5.Text = global::GUIWindows.Properties.Resources.GroupBox5Text;
            // 
            // listBox1
            // 
            this.listBox1.Location = new System.Drawing.Point(8, 20);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(424, 274);
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.label4);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Text = global::GUIWindows.Properties.Resources.TabPage3Text;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(8, 8);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(440, 20);
            this.label4.Text = global::GUIWindows.Properties.Resources.ProductText;
            // 
            // closeButton
            // 
            this.closeButton.Location = new System.Drawing.Point(316, 396);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(160, 26);
            this.closeButton.Text = global::GUIWindows.Properties.Resources.CloseButtonText;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // Form1
            // 
            this.ClientSize = new System.Drawing.Size(484, 430);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.closeButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = global::GUIWindows.Properties.Resources.Form1Text;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem quitToolStripMenuItem;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox achievementPopupCheckBox;
        private System.Windows.Forms.CheckBox applicationPopupCheckBox;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader c2;
        private System.Windows.Forms.ColumnHeader c3;
        private System.Windows.Forms.ColumnHeader c4;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Button startButton;
        private System.Windows.Forms.Button stopButton;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button closeButton;
    }
}
