/*
 * Drives the pairing wizard as a state machine, using an invisible borderless form that shows one
 * modal step form at a time. A step moves the wizard on by calling NextState, which picks the next
 * form from the current state and isContinue and ends the previous one. Each step's
 * FormClosing is wired to end the wizard with failure. Calls from worker threads are marshalled
 * onto the UI thread with Invoke, and WizardStarted and WizardFinished tell the host when the
 * wizard begins and ends.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MindWaveManager
{
  public class WizardControllerForm : Form
  {
    private delegate void NextStateDelegate(Boolean isContinue, object param);
    private delegate void StartDelegate(Boolean wizardOnly);

    /// <summary>
    /// ScanningForHeadset follows a manual ID entry and ScanningForHeadsets follows auto-scan; each
    /// result state decides whether isContinue retries or finishes.
    /// </summary>
    public enum WizardStates
    {
      TurnOnMindWave, ChooseSearchMethod, ScanningForHeadset, ScanningForHeadsets, MindWavesNotFound, MindWaveNotFound, MindWaveWithIDFound, MindWaveFound
    }

    public enum WizardTypes { Pairing, Test }
    private WizardStates state;
    private WizardTypes type;
    private Form currentForm;
    
    private Boolean wizardOnly;

    private IContainer components;

    /// <summary>
    /// Empty delegates let these events be raised without a null check.
    /// </summary>
    public event EventHandler WizardStarted = delegate { };
    public event EventHandler WizardFinished = delegate { };

    public WizardControllerForm()
    {
      InitializeComponent();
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
      this.SuspendLayout();

      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(0, 0);
      this.ControlBox = false;
      this.FormBorderStyle = FormBorderStyle.None;
      this.MinimizeBox = false;
      this.Name = "WizardControllerForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = "WizardControllerForm";
      this.Load += new System.EventHandler(this.WizardControllerForm_Load);

      this.ResumeLayout(false);
    }

    private void WizardControllerForm_Load(object sender, EventArgs e)
    {
    }

    public void Start()
    {
      Start(false);
    }

    /// <summary>
    /// Marshals itself onto the UI thread first, because WizardStarted subscribers and ShowDialog
    /// must run there.
    /// </summary>
    public void Start(Boolean wizardOnly)
    {
      if (this.InvokeRequired)
      {
        this.Invoke(new StartDelegate(this.Start), new object[] {wizardOnly});
        return;
      }

      WizardStarted(this, EventArgs.Empty);
      this.wizardOnly = wizardOnly;

      // type is never assigned in this class, so it stays at its default, Pairing; the Test branch
      // shows nothing.
      switch (type)
      {
        case WizardTypes.Pairing:
          state = WizardStates.TurnOnMindWave;
          currentForm = new PowerOn(this);
          currentForm.FormClosing += currentForm_FormClosing;
          // ShowDialog blocks until this form closes, and the later steps are opened from
          // NextState while it runs.
          currentForm.ShowDialog(this.Parent);
          break;
        case WizardTypes.Test:
          break;
      }
    }

    /// <summary>
    /// Closing any step form ends the wizard as failed and disposes the controller.
    /// </summary>
    void currentForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      WizardFinished(this, new WizardEventArgs(false));
      Dispose();
    }

    /// <summary>
    /// Ends a finished step without reporting failure. Under Mono, disposing a modal form whose
    /// loop is running ends the next step's loop at once and leaves its own loop waiting, so the
    /// step is closed instead, which also runs its own FormClosing clean-up.
    /// </summary>
    void EndStep(Form step)
    {
      step.FormClosing -= currentForm_FormClosing;
      step.Close();
    }

    public void NextState(Boolean isContinue, object param)
    {
      if (this.InvokeRequired)
      {
        this.Invoke(new NextStateDelegate(this.NextState), new object[] { isContinue, param });
        return;
      }

      switch (state)
      {
        case WizardStates.TurnOnMindWave:
          state = WizardStates.ChooseSearchMethod;
          EndStep(currentForm);
          currentForm = new ChooseScan(this);
          currentForm.FormClosing += currentForm_FormClosing;
          currentForm.ShowDialog(this.Parent);
          break;
        case WizardStates.ChooseSearchMethod:
          // ChooseScan exposes its radio buttons and ID box as public fields so the choice can be
          // read here. The ID is parsed as hex, for example "00FF" gives 255.
          ChooseScan c = (ChooseScan)currentForm;
          if (c.autoScanRadio.Checked == true)
          {
            currentForm = new ScanProgress(this);
            currentForm.FormClosing += currentForm_FormClosing;
            state = WizardStates.ScanningForHeadsets;
          }
          else
          {
            currentForm = new ScanProgress(this, int.Parse(c.mindWaveID.Text, System.Globalization.NumberStyles.AllowHexSpecifier));            
            currentForm.FormClosing += currentForm_FormClosing;
            state = WizardStates.ScanningForHeadset;
          }
          // The choice form is ended only after its values have been read and the scan form
          // created.
          EndStep(c);
          currentForm.ShowDialog(this.Parent);
          break;
        case WizardStates.ScanningForHeadset:
          ScanProgress spw = (ScanProgress)currentForm;
          // The second ResultPrompt argument is false for the manual-ID path and true for the
          // auto-scan path.
          currentForm = new ResultPrompt(this, false, isContinue, (HeadsetArgs)param);
          currentForm.FormClosing += currentForm_FormClosing;
          state = isContinue ? WizardStates.MindWaveFound : WizardStates.MindWaveNotFound;
          EndStep(spw);
          currentForm.ShowDialog(this.Parent);
          break;
        case WizardStates.ScanningForHeadsets:
          ScanProgress shs = (ScanProgress)currentForm;
          // State is set before the result form is shown, so a NextState call from that form lands
          // in the matching result case.
          state = isContinue ? WizardStates.MindWaveWithIDFound : WizardStates.MindWavesNotFound;
          currentForm = new ResultPrompt(this, true, isContinue, (HeadsetArgs)param);
          currentForm.FormClosing += currentForm_FormClosing;
          EndStep(shs);
          currentForm.ShowDialog(this.Parent);
          break;
        // A retry goes back to ChooseSearchMethod with a new ChooseScan form, and declining raises
        // WizardFinished with false.
        case WizardStates.MindWavesNotFound:
          EndStep(currentForm);
          if (isContinue) 
          {
            state = WizardStates.ChooseSearchMethod;
            currentForm = new ChooseScan(this);
            currentForm.FormClosing += currentForm_FormClosing;
            currentForm.ShowDialog(this.Parent);
          } 
          else 
          {
            WizardFinished(this, new WizardEventArgs(false));
          }
          break;
        case WizardStates.MindWaveNotFound:
          EndStep(currentForm);
          if (isContinue) 
          {
            state = WizardStates.ChooseSearchMethod;
            currentForm = new ChooseScan(this);
            currentForm.FormClosing += currentForm_FormClosing;
            currentForm.ShowDialog(this.Parent);
          } 
          else 
          {
            WizardFinished(this, new WizardEventArgs(false));
          }
          break;
        // Both found paths raise WizardFinished with success.
        case WizardStates.MindWaveWithIDFound:
          EndStep(currentForm);
          WizardFinished(this, new WizardEventArgs(true));
          break;
        case WizardStates.MindWaveFound:
          EndStep(currentForm);
          WizardFinished(this, new WizardEventArgs(true));
          break;
      }
    }

    /// <summary>
    /// Overload for steps with no payload, such as the Continue button on ChooseScan.
    /// </summary>
    public void NextState(Boolean isContinue)
    {
      NextState(isContinue, null);
    }
  }
}
