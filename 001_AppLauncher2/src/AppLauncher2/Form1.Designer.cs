namespace AppLauncher2
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.logoPicture = new System.Windows.Forms.PictureBox();
            this.mwmPicture = new System.Windows.Forms.PictureBox();
            this.browseappsPicture = new System.Windows.Forms.PictureBox();
            this.updatePicture = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.DocumentationPicture = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.logoPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mwmPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.browseappsPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.updatePicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DocumentationPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // logoPicture
            // 
            this.logoPicture.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.logoPicture, "logoPicture");
            this.logoPicture.Cursor = System.Windows.Forms.Cursors.Hand;
            this.logoPicture.Name = "logoPicture";
            this.logoPicture.TabStop = false;
            this.logoPicture.Click += new System.EventHandler(this.logoPicture_Click);
            // 
            // mwmPicture
            // 
            this.mwmPicture.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mwmPicture, "mwmPicture");
            this.mwmPicture.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mwmPicture.Name = "mwmPicture";
            this.mwmPicture.TabStop = false;
            this.mwmPicture.Click += new System.EventHandler(this.mwmPicture_Click);
            this.mwmPicture.MouseLeave += new System.EventHandler(this.mwmPicture_MouseLeave);
            this.mwmPicture.MouseHover += new System.EventHandler(this.mwmPicture_MouseHover);
            // 
            // browseappsPicture
            // 
            this.browseappsPicture.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.browseappsPicture, "browseappsPicture");
            this.browseappsPicture.Cursor = System.Windows.Forms.Cursors.Hand;
            this.browseappsPicture.Name = "browseappsPicture";
            this.browseappsPicture.TabStop = false;
            this.browseappsPicture.Click += new System.EventHandler(this.browseappsPicture_Click);
            this.browseappsPicture.MouseLeave += new System.EventHandler(this.browseappsPicture_MouseLeave);
            this.browseappsPicture.MouseHover += new System.EventHandler(this.browseappsPicture_MouseHover);
            // 
            // updatePicture
            // 
            this.updatePicture.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.updatePicture, "updatePicture");
            this.updatePicture.Cursor = System.Windows.Forms.Cursors.Hand;
            this.updatePicture.Name = "updatePicture";
            this.updatePicture.TabStop = false;
            this.updatePicture.Click += new System.EventHandler(this.updatePicture_Click);
            this.updatePicture.MouseLeave += new System.EventHandler(this.updatePicture_MouseLeave);
            this.updatePicture.MouseHover += new System.EventHandler(this.updatePicture_MouseHover);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.FromArgb(0, 148, 223);
            this.label1.Name = "label1";
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label2, "label2");
            this.label2.ForeColor = System.Drawing.Color.FromArgb(0, 148, 223);
            this.label2.Name = "label2";
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label3, "label3");
            this.label3.ForeColor = System.Drawing.Color.FromArgb(0, 148, 223);
            this.label3.Name = "label3";
            // 
            // DocumentationPicture
            // 
            this.DocumentationPicture.BackColor = System.Drawing.Color.Transparent;
            this.DocumentationPicture.Image = AppLauncher2.LauncherResources.Documentation;
            resources.ApplyResources(this.DocumentationPicture, "DocumentationPicture");
            this.DocumentationPicture.Name = "DocumentationPicture";
            this.DocumentationPicture.TabStop = false;
            this.DocumentationPicture.Click += new System.EventHandler(this.DocumentationPicture_Click);
            this.DocumentationPicture.MouseLeave += new System.EventHandler(this.DocumentationPicture_MouseLeave);
            this.DocumentationPicture.MouseHover += new System.EventHandler(this.DocumentationPicture_MouseHover);
            // 
            // Form1
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.DocumentationPicture);
            this.Controls.Add(this.logoPicture);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.updatePicture);
            this.Controls.Add(this.browseappsPicture);
            this.Controls.Add(this.mwmPicture);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Layout += new System.Windows.Forms.LayoutEventHandler(this.Form1_Layout);
            ((System.ComponentModel.ISupportInitialize)(this.logoPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mwmPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.browseappsPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.updatePicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DocumentationPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox logoPicture;
        private System.Windows.Forms.PictureBox mwmPicture;
        private System.Windows.Forms.PictureBox browseappsPicture;
        private System.Windows.Forms.PictureBox updatePicture;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.PictureBox DocumentationPicture;
    }
}
