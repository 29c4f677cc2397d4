/*
 * Last wizard step. After auto-scan finds a headset it shows the found ID and asks whether it is
 * the user's: Yes calls NextState(true), No closes the wizard. After a typed-ID scan it shows
 * success (OK calls NextState(true)); when nothing was found it shows failure, where Retry calls
 * NextState(true) and Close calls NextState(false).
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MindWaveManager
{
  public class ResultPrompt : Form
  {
    private WizardControllerForm controller;
    /// <summary>
    /// Records which of the three layouts was built, so that cancelButton_Click knows whether to
    /// close the form or report false to the controller.
    /// </summary>
    private Boolean isFoundPrompt;

    private Label titleLabel;
    private Label idLabel;
    private Label subtitleLabel;
    private Label label2;
    private Button continueButton;
    private Button cancelButton;

    public ResultPrompt(WizardControllerForm f, Boolean autoScan, Boolean isSuccess, HeadsetArgs args)
    {
      InitializeComponent();
      controller = f;
      // The found layout is used only when both flags are true. For example, autoScan=false with
      // isSuccess=true gives the success layout, and autoScan=true with isSuccess=false gives the
      // failure layout.
      isFoundPrompt = autoScan && isSuccess;
      this.Text = MindWaveManager.Properties.Resources.PairingWizardTitle;
      if (isFoundPrompt)
      {
        titleLabel.Text = MindWaveManager.Properties.Resources.FoundLabelMindWaveID;
        // X4 writes the ID as at least four upper-case hex digits, so 0x1A2 becomes "01A2". In the
        // other two layouts idLabel keeps no text.
        idLabel.Text = args.headsetID.ToString("X4");
        subtitleLabel.Text = MindWaveManager.Properties.Resources.FoundLabelIsCorrect;
        continueButton.Text = MindWaveManager.Properties.Resources.FoundButtonYes;
        cancelButton.Text = MindWaveManager.Properties.Resources.FoundButtonNo;
      }
      else if (isSuccess)
      {
        titleLabel.Text = MindWaveManager.Properties.Resources.ResultLabelSuccess;
        subtitleLabel.Text = MindWaveManager.Properties.Resources.ResultLabelSuccessSubtitle;
        continueButton.Text = MindWaveManager.Properties.Resources.ResultButtonOkay;
        // The success layout has a single button, so OK moves to the place of the hidden cancel
        // button at the right edge.
        continueButton.Location = cancelButton.Location;
        cancelButton.Visible = false;
      }
      else
      {
        titleLabel.Text = MindWaveManager.Properties.Resources.ResultLabelFailure;
        subtitleLabel.Text = MindWaveManager.Properties.Resources.ResultLabelFailureSubtitle;
        continueButton.Text = MindWaveManager.Properties.Resources.ResultButtonRetry;
        cancelButton.Text = MindWaveManager.Properties.Resources.ResultButtonClose;
      }
    }

    /// <summary>
    /// Continue means Yes, OK or Retry depending on the layout, and all three advance the
    /// controller with true. It is also the AcceptButton, so Enter does the same.
    /// </summary>
    private void continueButton_Click(object sender, EventArgs e)
    {
      controller.NextState(true);
    }

    private void cancelButton_Click(object sender, EventArgs e)
    {
      // Only the failure layout reaches the else branch, because cancelButton is hidden in the
      // success layout.
      if (isFoundPrompt) this.Close();
      else controller.NextState(false);
    }

    private void InitializeComponent()
    {
      this.titleLabel = new System.Windows.Forms.Label();
      this.idLabel = new System.Windows.Forms.Label();
      this.subtitleLabel = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.continueButton = new System.Windows.Forms.Button();
      this.cancelButton = new System.Windows.Forms.Button();
      this.SuspendLayout();

      this.titleLabel.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.titleLabel.Location = new System.Drawing.Point(15, 9);
      this.titleLabel.Name = "titleLabel";
      this.titleLabel.Size = new System.Drawing.Size(307, 52);
      this.titleLabel.TabIndex = 0;
      this.titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

      this.idLabel.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.idLabel.Location = new System.Drawing.Point(15, 61);
      this.idLabel.Name = "idLabel";
      this.idLabel.Size = new System.Drawing.Size(307, 35);
      this.idLabel.TabIndex = 1;
      this.idLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

      this.subtitleLabel.Location = new System.Drawing.Point(15, 99);
      this.subtitleLabel.Name = "subtitleLabel";
      this.subtitleLabel.Size = new System.Drawing.Size(307, 66);
      this.subtitleLabel.TabIndex = 2;
      this.subtitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

      this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.label2.Location = new System.Drawing.Point(15, 171);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(307, 2);
      this.label2.TabIndex = 3;

      this.continueButton.Location = new System.Drawing.Point(166, 184);
      this.continueButton.Name = "continueButton";
      this.continueButton.Size = new System.Drawing.Size(75, 23);
      this.continueButton.TabIndex = 4;
      this.continueButton.UseVisualStyleBackColor = true;
      this.continueButton.Click += new System.EventHandler(this.continueButton_Click);

      this.cancelButton.Location = new System.Drawing.Point(247, 184);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new System.Drawing.Size(75, 23);
      this.cancelButton.TabIndex = 5;
      this.cancelButton.UseVisualStyleBackColor = true;
      this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);

      this.AcceptButton = this.continueButton;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(334, 219);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.continueButton);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.subtitleLabel);
      this.Controls.Add(this.idLabel);
      this.Controls.Add(this.titleLabel);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ResultPrompt";
      this.ShowIcon = false;
      this.StartPosition = FormStartPosition.CenterParent;

      this.ResumeLayout(false);
    }
  }
}
