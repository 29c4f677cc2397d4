/*
 * First wizard step: asks the user to turn the headset on; Continue calls NextState(true).
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MindWaveManager
{
  public class PowerOn : Form
  {
    /// <summary>
    /// The wizard controller that created this step; the Continue button reports to it.
    /// </summary>
    private WizardControllerForm controller;

    private Label label1;
    private Label label2;
    private Button continueButton;

    public PowerOn(WizardControllerForm f)
    {
      InitializeComponent();
      controller = f;
      label1.Text = MindWaveManager.Properties.Resources.PowerLabelTurnOn;
      continueButton.Text = MindWaveManager.Properties.Resources.PowerButtonContinue;
      this.Text = MindWaveManager.Properties.Resources.PairingWizardTitle;
    }

    private void continueButton_Click(object sender, EventArgs e)
    {
      // Because continueButton is also the form's AcceptButton, pressing Enter takes this same
      // path.
      controller.NextState(true);
    }

    private void InitializeComponent()
    {
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.continueButton = new System.Windows.Forms.Button();
      this.SuspendLayout();

      this.label1.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label1.Location = new System.Drawing.Point(39, 9);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(257, 150);
      this.label1.TabIndex = 0;
      this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

      this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.label2.Location = new System.Drawing.Point(15, 171);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(307, 2);
      this.label2.TabIndex = 1;

      this.continueButton.Location = new System.Drawing.Point(247, 184);
      this.continueButton.Name = "continueButton";
      this.continueButton.Size = new System.Drawing.Size(75, 23);
      this.continueButton.TabIndex = 2;
      this.continueButton.UseVisualStyleBackColor = true;
      this.continueButton.Click += new System.EventHandler(this.continueButton_Click);

      this.AcceptButton = this.continueButton;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(334, 219);
      this.Controls.Add(this.continueButton);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "PowerOn";
      this.ShowIcon = false;
      this.StartPosition = FormStartPosition.CenterParent;

      this.ResumeLayout(false);
    }
  }
}
