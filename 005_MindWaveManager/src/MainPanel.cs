/*
 * Main window: the General tab shows whether the headset is paired and starts the pairing wizard
 * or unpairs it. In wizard-only mode the panel stays hidden, starts the wizard as soon as it is
 * shown, and closes (ending the program) when the wizard has finished.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MindWaveManager
{
  public class MainPanel : Form
  {
    /// <summary>
    /// Set once by the constructor; MainPanel_Shown reads it to decide whether to hide and start
    /// the wizard at once, and startPairButton_Click passes it on to WizardControllerForm.Start.
    /// </summary>
    private Boolean wizardOnly;

    private TabControl tabControl;
    private TabPage generalTab;
    private PictureBox statusPicture;
    private Label statusLabel;
    private Button startPairButton;
    private Button unpairButton;
    private Button closeButton;

    public MainPanel(Boolean wizardOnly)
    {
      // Must come first: the lines below set text and images on controls that InitializeComponent
      // creates, and before it runs those fields are null.
      InitializeComponent();
      this.wizardOnly = wizardOnly;
      this.Text = MindWaveManager.Properties.Resources.PairingWizardTitle;
      this.Icon = MindWaveManager.Properties.Resources.new_icon;
      generalTab.Text = MindWaveManager.Properties.Resources.MainTabGeneral;
      startPairButton.Text = MindWaveManager.Properties.Resources.MainButtonStartPair;
      unpairButton.Text = MindWaveManager.Properties.Resources.MainButtonUnpair;
      closeButton.Text = MindWaveManager.Properties.Resources.MainButtonClose;
      // The panel always opens showing the unpaired state; only a successful wizard run switches
      // it to paired.
      SetPaired(false);
    }

    private void SetPaired(Boolean isPaired)
    {
      statusPicture.Image = isPaired ? MindWaveManager.Properties.Resources.paired : MindWaveManager.Properties.Resources.no_paired;
      statusLabel.Text = isPaired ? MindWaveManager.Properties.Resources.MainPaired : MindWaveManager.Properties.Resources.MainUnpaired;
    }

    private void MainPanel_Shown(object sender, EventArgs e)
    {
      if (wizardOnly)
      {
        // Hidden before the wizard starts, so in wizard-only mode the user sees only the wizard's
        // own forms.
        this.Hide();
        // Start returns after WizardFinished, once the wizard's modal loops have ended; Mono ends
        // the program only when the main form closes from its own loop.
        startPairButton_Click(this, EventArgs.Empty);
        this.Close();
      }
    }

    /// <summary>
    /// The controller is an invisible form; showing it gives it the handle that its Invoke calls
    /// from the scan threads need.
    /// </summary>
    private void startPairButton_Click(object sender, EventArgs e)
    {
      WizardControllerForm wizard = new WizardControllerForm();
      // Both handlers are attached before Show and Start, so events raised while Start runs
      // already reach this panel.
      wizard.WizardStarted += new EventHandler(wizard_WizardStarted);
      wizard.WizardFinished += new EventHandler(wizard_WizardFinished);
      wizard.Show();
      wizard.Start(wizardOnly);
    }

    void wizard_WizardStarted(object sender, EventArgs e)
    {
      // Stops a second wizard from being started while one is running; wizard_WizardFinished
      // enables the button again.
      startPairButton.Enabled = false;
    }

    void wizard_WizardFinished(object sender, EventArgs e)
    {
      startPairButton.Enabled = true;
      // The cast assumes WizardFinished carries a WizardEventArgs; any other argument type throws
      // InvalidCastException. A failed run leaves the status as it was, so a panel already showing
      // paired stays paired.
      if (((WizardEventArgs)e).isSuccess) SetPaired(true);
    }

    private void unpairButton_Click(object sender, EventArgs e)
    {
      // Changes only the picture and label shown here; nothing else is called.
      SetPaired(false);
    }

    private void closeButton_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    /// <summary>
    /// The layout code also wires the Shown event to MainPanel_Shown, which is what starts the
    /// wizard-only path. The Close button sits outside the tab control, below it.
    /// </summary>
    private void InitializeComponent()
    {
      this.tabControl = new System.Windows.Forms.TabControl();
      this.generalTab = new System.Windows.Forms.TabPage();
      this.statusPicture = new System.Windows.Forms.PictureBox();
      this.statusLabel = new System.Windows.Forms.Label();
      this.startPairButton = new System.Windows.Forms.Button();
      this.unpairButton = new System.Windows.Forms.Button();
      this.closeButton = new System.Windows.Forms.Button();
      this.tabControl.SuspendLayout();
      this.generalTab.SuspendLayout();
      this.SuspendLayout();

      this.tabControl.Controls.Add(this.generalTab);
      this.tabControl.Location = new System.Drawing.Point(12, 12);
      this.tabControl.Name = "tabControl";
      this.tabControl.SelectedIndex = 0;
      this.tabControl.Size = new System.Drawing.Size(360, 210);
      this.tabControl.TabIndex = 0;

      this.generalTab.Controls.Add(this.unpairButton);
      this.generalTab.Controls.Add(this.startPairButton);
      this.generalTab.Controls.Add(this.statusLabel);
      this.generalTab.Controls.Add(this.statusPicture);
      this.generalTab.Location = new System.Drawing.Point(4, 22);
      this.generalTab.Name = "generalTab";
      this.generalTab.Padding = new System.Windows.Forms.Padding(3);
      this.generalTab.Size = new System.Drawing.Size(352, 184);
      this.generalTab.TabIndex = 0;
      this.generalTab.UseVisualStyleBackColor = true;

      this.statusPicture.Location = new System.Drawing.Point(16, 16);
      this.statusPicture.Name = "statusPicture";
      this.statusPicture.Size = new System.Drawing.Size(96, 96);
      this.statusPicture.SizeMode = PictureBoxSizeMode.Zoom;
      this.statusPicture.TabIndex = 0;
      this.statusPicture.TabStop = false;

      this.statusLabel.Location = new System.Drawing.Point(128, 16);
      this.statusLabel.Name = "statusLabel";
      this.statusLabel.Size = new System.Drawing.Size(208, 96);
      this.statusLabel.TabIndex = 1;
      this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

      this.startPairButton.Location = new System.Drawing.Point(128, 140);
      this.startPairButton.Name = "startPairButton";
      this.startPairButton.Size = new System.Drawing.Size(110, 23);
      this.startPairButton.TabIndex = 2;
      this.startPairButton.UseVisualStyleBackColor = true;
      this.startPairButton.Click += new System.EventHandler(this.startPairButton_Click);

      this.unpairButton.Location = new System.Drawing.Point(246, 140);
      this.unpairButton.Name = "unpairButton";
      this.unpairButton.Size = new System.Drawing.Size(90, 23);
      this.unpairButton.TabIndex = 3;
      this.unpairButton.UseVisualStyleBackColor = true;
      this.unpairButton.Click += new System.EventHandler(this.unpairButton_Click);

      this.closeButton.Location = new System.Drawing.Point(297, 232);
      this.closeButton.Name = "closeButton";
      this.closeButton.Size = new System.Drawing.Size(75, 23);
      this.closeButton.TabIndex = 1;
      this.closeButton.UseVisualStyleBackColor = true;
      this.closeButton.Click += new System.EventHandler(this.closeButton_Click);

      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(384, 267);
      this.Controls.Add(this.closeButton);
      this.Controls.Add(this.tabControl);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.Name = "MainPanel";
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Shown += new System.EventHandler(this.MainPanel_Shown);

      this.tabControl.ResumeLayout(false);
      this.generalTab.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
