/*
 * Second wizard step: the user picks auto-scan or types a four-digit hex headset ID, and Continue
 * stays enabled only while the choice is usable. Continue calls NextState(true), and the
 * controller then reads autoScanRadio and mindWaveID directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace MindWaveManager
{
  public class ChooseScan : Form
  {
    private WizardControllerForm controller;

    private IContainer components;
    private Label label1;
    private Button continueButton;
    private Label label2;
    private ToolTip toolTip1;
    private Label label3;
    public RadioButton autoScanRadio;
    public RadioButton manualSearchRadio;
    public TextBox mindWaveID;

    public ChooseScan(WizardControllerForm f)
    {
      InitializeComponent();
      controller = f;
      label1.Text = MindWaveManager.Properties.Resources.ChooseLabelSearch;
      autoScanRadio.Text = MindWaveManager.Properties.Resources.ChooseLabelAutoScan;
      manualSearchRadio.Text = MindWaveManager.Properties.Resources.ChooseLabelManual;
      label3.Text = MindWaveManager.Properties.Resources.ChooseLabelBattery;
      continueButton.Text = MindWaveManager.Properties.Resources.ChooseButtonContinue;
      toolTip1.SetToolTip(mindWaveID, MindWaveManager.Properties.Resources.ChooseTooltipMindWaveID);
      this.Text = MindWaveManager.Properties.Resources.PairingWizardTitle;
    }

    /// <summary>
    /// Auto-scan needs no ID, so the ID box is disabled and Continue is always allowed.
    /// </summary>
    private void autoScanRadio_CheckedChanged(object sender, EventArgs e)
    {
      mindWaveID.Enabled = false;
      continueButton.Enabled = true;
    }

    private void manualSearchRadio_CheckedChanged(object sender, EventArgs e)
    {
      mindWaveID.Enabled = true;
      mindWaveID.Focus();
      // Checks any text already in the box, so a valid ID entered earlier enables Continue at
      // once.
      continueButton.Enabled = CheckValidHeadsetID(mindWaveID.Text);
    }

    private void cancelButton_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    private void continueButton_Click(object sender, EventArgs e)
    {
      controller.NextState(true);
    }

    private void mindWaveID_TextChanged(object sender, EventArgs e)
    {
      TextBox t = (TextBox)sender;
      // Runs on every keystroke, so Continue follows the current text.
      if (CheckValidHeadsetID(t.Text)) continueButton.Enabled = true;
      else continueButton.Enabled = false;
    }

    private Boolean CheckValidHeadsetID(string enteredID)
    {
      // Needs four characters (MaxLength caps the box at four) that all parse as hex: "1A2B"
      // passes, "1A2" fails on length, and "1G2B" throws FormatException and fails.
      if (enteredID.Length < 4) return false;

      try
      {
        int headsetID = Int32.Parse(enteredID, NumberStyles.AllowHexSpecifier);
      }
      catch (FormatException ex)
      {
        return false;
      }
      return true;
    }

    private void ChooseScan_Load(object sender, EventArgs e)
    {

    }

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
      this.label1 = new System.Windows.Forms.Label();
      this.autoScanRadio = new System.Windows.Forms.RadioButton();
      this.manualSearchRadio = new System.Windows.Forms.RadioButton();
      this.mindWaveID = new System.Windows.Forms.TextBox();
      this.continueButton = new System.Windows.Forms.Button();
      this.label2 = new System.Windows.Forms.Label();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.label3 = new System.Windows.Forms.Label();
      this.SuspendLayout();

      this.label1.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label1.Location = new System.Drawing.Point(39, 9);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(257, 52);
      this.label1.TabIndex = 2;
      this.label1.Text = "Choose how you want to search for your MindWave";
      this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

      this.autoScanRadio.Checked = true;
      this.autoScanRadio.Location = new System.Drawing.Point(32, 64);
      this.autoScanRadio.Name = "autoScanRadio";
      this.autoScanRadio.Size = new System.Drawing.Size(245, 39);
      this.autoScanRadio.TabIndex = 3;
      this.autoScanRadio.TabStop = true;
      this.autoScanRadio.Text = MindWaveManager.Properties.Resources.ChooseLabelAutoScan;
      this.autoScanRadio.UseVisualStyleBackColor = true;
      this.autoScanRadio.CheckedChanged += new System.EventHandler(this.autoScanRadio_CheckedChanged);

      this.manualSearchRadio.AutoSize = true;
      this.manualSearchRadio.Location = new System.Drawing.Point(32, 109);
      this.manualSearchRadio.Name = "manualSearchRadio";
      this.manualSearchRadio.Size = new System.Drawing.Size(207, 17);
      this.manualSearchRadio.TabIndex = 4;
      this.manualSearchRadio.Text = MindWaveManager.Properties.Resources.ChooseLabelManual;
      this.manualSearchRadio.UseVisualStyleBackColor = true;
      this.manualSearchRadio.CheckedChanged += new System.EventHandler(this.manualSearchRadio_CheckedChanged);

      this.mindWaveID.Enabled = false;
      this.mindWaveID.Location = new System.Drawing.Point(245, 108);
      this.mindWaveID.MaxLength = 4;
      this.mindWaveID.Name = "mindWaveID";
      this.mindWaveID.Size = new System.Drawing.Size(42, 20);
      this.mindWaveID.TabIndex = 5;
      this.toolTip1.SetToolTip(this.mindWaveID, MindWaveManager.Properties.Resources.ChooseTooltipMindWaveID);
      this.mindWaveID.TextChanged += new System.EventHandler(this.mindWaveID_TextChanged);

      this.continueButton.Location = new System.Drawing.Point(247, 184);
      this.continueButton.Name = "continueButton";
      this.continueButton.Size = new System.Drawing.Size(75, 23);
      this.continueButton.TabIndex = 6;
      this.continueButton.Text = MindWaveManager.Properties.Resources.ChooseButtonContinue;
      this.continueButton.UseVisualStyleBackColor = true;
      this.continueButton.Click += new System.EventHandler(this.continueButton_Click);

      this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.label2.Location = new System.Drawing.Point(15, 171);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(307, 2);
      this.label2.TabIndex = 7;
      this.label2.Text = "label2";

      this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label3.ForeColor = System.Drawing.SystemColors.ControlDark;
      this.label3.Location = new System.Drawing.Point(58, 129);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(172, 42);
      this.label3.TabIndex = 8;
      this.label3.Text = "The MindWave ID can be found on the inside of the battery cover.";

      this.AcceptButton = this.continueButton;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(334, 219);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.continueButton);
      this.Controls.Add(this.mindWaveID);
      this.Controls.Add(this.manualSearchRadio);
      this.Controls.Add(this.autoScanRadio);
      this.Controls.Add(this.label1);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ChooseScan";
      this.ShowIcon = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "MindWave Search Wizard";
      this.Load += new System.EventHandler(this.ChooseScan_Load);

      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
