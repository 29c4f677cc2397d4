/*
 * Each test runs MainPanel through Ui and, where a headset is needed, launches the headset.py
 * script through StandIn on a random /dev/ttyUSB5 name. Tests move through the pairing wizard as
 * PowerOn, ChooseScan, ScanProgress and ResultPrompt forms appear, asserting on labels, the status
 * line, the controller's state field and the WizardFinished outcome. Ui.WaitFor finds each visible
 * step form and records it, Click posts button clicks, and Dispose waits for recorded modal steps
 * to close before ending the panel's loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MindWaveManager;
using Xunit;
using R = MindWaveManager.Properties.Resources;
using States = MindWaveManager.WizardControllerForm.WizardStates;

// MindWave Manager under Xvfb: the panel runs on its own STA thread with its own message loop, as
// Program runs it; the test thread waits for each step form and clicks its buttons on the UI thread.
// The headset stand-in (stubs/headset/headset.py, ID 1A2B) runs on a pty linked as a serial port.
public class MindWaveManagerTests
{
  sealed class StandIn : IDisposable
  {
    readonly Process process;
    /// <summary>
    /// Random.Next(10, 99) yields 10 to 98, so names run from /dev/ttyUSB510 to /dev/ttyUSB598 and
    /// vary between runs.
    /// </summary>
    public readonly String Port = "/dev/ttyUSB5" + new Random().Next(10, 99);

    public StandIn()
    {
      String dir = AppDomain.CurrentDomain.BaseDirectory;
      while (!File.Exists(Path.Combine(dir, "stubs/headset/headset.py"))) dir = Path.GetDirectoryName(dir);
      process = Process.Start(new ProcessStartInfo("python3", $"{dir}/stubs/headset/headset.py {Port} --id 1A2B")
        { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true });
      // The script prints the port once it is linked, so reading that line makes the port exist
      // before any scan starts.
      Assert.Equal(Port, process.StandardOutput.ReadLine());
    }

    public void Dispose()
    {
      // Sends SIGTERM through the kill command, then allows up to 5 s for the script to exit.
      Process.Start("kill", "-TERM " + process.Id).WaitForExit();
      process.WaitForExit(5000);
    }
  }

  sealed class Ui : IDisposable
  {
    public MainPanel Panel;
    readonly Thread thread;
    readonly List<Form> steps = new List<Form>();

    public Ui(Boolean wizardOnly)
    {
      var ready = new ManualResetEventSlim();
      thread = new Thread(() =>
      {
        Panel = new MainPanel(wizardOnly);
        // Wizard-only mode shows the wizard from inside the panel's Shown.
        if (wizardOnly) Panel.HandleCreated += (s, e) => ready.Set();
        else Panel.Shown += (s, e) => ready.Set();
        // Application.Run gives the panel its own message loop; the thread ends when that loop
        // does, which Ended observes.
        Application.Run(Panel);
      });
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
      Assert.True(ready.Wait(20000));
    }

    public T On<T>(Func<T> f)
    {
      return (T)Panel.Invoke(f);
    }

    public static object Field(object o, String name) =>
      o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);

    public T WaitFor<T>() where T : Form
    {
      for (int i = 0; i < 200; i++)
      {
        // OpenForms is read on the UI thread; the Visible filter skips step forms already hidden
        // or not yet shown.
        T f = On(() => Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible));
        if (f != null)
        {
          // Recorded so Dispose can wait until its modal loop has ended.
          steps.Add(f);
          return f;
        }
        Thread.Sleep(100);
      }
      // After 200 tries at 100 ms, a step not visible within about 20 s fails the test with the
      // form type's name.
      throw new TimeoutException(typeof(T).Name);
    }

    // Posted, not sent: a click that opens the next modal step returns only when that step ends.
    public void Click(Form f, String button)
    {
      Button b = (Button)Field(f, button);
      // Waits up to about 5 s for the button to become visible and enabled, since PerformClick
      // does nothing while CanSelect is false.
      for (int i = 0; i < 100 && !On(() => b.CanSelect); i++) Thread.Sleep(50);
      Panel.BeginInvoke(new MethodInvoker(b.PerformClick));
    }

    public String Text(Form f, String control) => On(() => ((Control)Field(f, control)).Text);

    public Boolean Ended(int seconds) => thread.Join(seconds * 1000);

    // A closed step's modal loop returns only at its next message; ExitThread posted before then
    // would end only that loop and leave the panel's own loop running.
    public void Dispose()
    {
      for (int i = 0; i < 100 && steps.Any(f => f.Modal); i++) Thread.Sleep(50);
      // ExitThread is posted so it runs on the UI thread, ending the panel's loop.
      if (thread.IsAlive) Panel.BeginInvoke(new MethodInvoker(Application.ExitThread));
      thread.Join(5000);
    }

    public String Status => Text(Panel, "statusLabel");

    // Start pairing -> PowerOn -> Continue -> ChooseScan (auto-scan, or the typed ID) -> Continue.
    public ResultPrompt Pair(String id = null)
    {
      Click(Panel, "startPairButton");
      Click(WaitFor<PowerOn>(), "continueButton");
      ChooseTyped(id);
      return WaitFor<ResultPrompt>();
    }

    public void ChooseTyped(String id)
    {
      ChooseScan c = WaitFor<ChooseScan>();
      // The manual radio and the typed ID are set on the UI thread; the assignment's value is
      // returned only to fit On's Func.
      if (id != null) On(() => { c.manualSearchRadio.Checked = true; return c.mindWaveID.Text = id; });
      Click(c, "continueButton");
    }

    // Waits until no step form is open and Start pairing is enabled again.
    public void WaitWizardEnded()
    {
      // Start pairing stays disabled while the wizard runs, so both checks together mean the
      // wizard has finished rather than just moved to another step.
      Func<Boolean> ended = () => ((Button)Field(Panel, "startPairButton")).Enabled
        && !Application.OpenForms.Cast<Form>().Any(f => f is PowerOn || f is ChooseScan || f is ScanProgress || f is ResultPrompt);
      for (int i = 0; i < 100 && !On(ended); i++) Thread.Sleep(100);
      Assert.True(On(ended));
    }
  }

  [Fact]
  public void Start_ShowsNotPaired()
  {
    using (var ui = new Ui(false))
      Assert.Equal(R.MainUnpaired, ui.Status);
  }

  [Fact]
  public void AutoScan_ShowsStandInId_YesPairs_ScanTimeoutStops()
  {
    using (new StandIn())
    using (var ui = new Ui(false))
    {
      ui.Click(ui.Panel, "startPairButton");
      ui.Click(ui.WaitFor<PowerOn>(), "continueButton");
      // null keeps the auto-scan choice, so ScanProgress appears before the result.
      ui.ChooseTyped(null);
      ScanProgress scan = ui.WaitFor<ScanProgress>();
      ResultPrompt r = ui.WaitFor<ResultPrompt>();
      Assert.Equal(R.FoundLabelMindWaveID, ui.Text(r, "titleLabel"));
      Assert.Equal("1A2B", ui.Text(r, "idLabel"));
      // The 50 s timeout thread must end once the result is shown, not fire later into the wizard.
      Assert.True(((Thread)Ui.Field(scan, "timeOut")).Join(3000));
      ui.Click(r, "continueButton");
      ui.WaitWizardEnded();
      Assert.Equal(R.MainPaired, ui.Status);
    }
  }

  [Fact]
  public void TypedId_MismatchFails_RetryThenMatchSucceeds_OkPairs()
  {
    using (new StandIn())
    using (var ui = new Ui(false))
    {
      // BEEF does not match the script's ID 1A2B, so the typed search fails; Continue on the
      // failure prompt leads back to ChooseScan for a retry.
      ResultPrompt r = ui.Pair("BEEF");
      Assert.Equal(R.ResultLabelFailure, ui.Text(r, "titleLabel"));
      ui.Click(r, "continueButton");
      ui.ChooseTyped("1A2B");
      r = ui.WaitFor<ResultPrompt>();
      Assert.Equal(R.ResultLabelSuccess, ui.Text(r, "titleLabel"));
      Assert.Equal(R.ResultLabelSuccessSubtitle, ui.Text(r, "subtitleLabel"));
      ui.Click(r, "continueButton");
      ui.WaitWizardEnded();
      Assert.Equal(R.MainPaired, ui.Status);
    }
  }

  [Fact]
  public void NoStandIn_ScanFails_FailurePrompt_CloseEndsWizard()
  {
    using (var ui = new Ui(false))
    {
      // With no script running, the scan finds no headset.
      ResultPrompt r = ui.Pair();
      Assert.Equal(R.ResultLabelFailure, ui.Text(r, "titleLabel"));
      Assert.Equal(R.ResultLabelFailureSubtitle, ui.Text(r, "subtitleLabel"));
      ui.Click(r, "cancelButton");
      ui.WaitWizardEnded();
      Assert.Equal(R.MainUnpaired, ui.Status);
    }
  }

  [Fact]
  public void WizardOnly_RunsWizard_EndsWhenTypedIdSucceeds()
  {
    using (new StandIn())
    using (var ui = new Ui(true))
    {
      PowerOn p = ui.WaitFor<PowerOn>();
      // In wizard-only mode the panel stays hidden while the wizard runs, and the whole thread
      // ends once pairing succeeds.
      Assert.False(ui.On(() => ui.Panel.Visible));
      ui.Click(p, "continueButton");
      ui.ChooseTyped("1A2B");
      ui.Click(ui.WaitFor<ResultPrompt>(), "continueButton");
      Assert.True(ui.Ended(10));
    }
  }

  [Fact]
  public void Unpair_ShowsNotPaired_CloseEndsProgram()
  {
    using (var ui = new Ui(false))
    {
      // SetPaired is private; invoking it on the UI thread puts the panel into the paired state
      // without a headset.
      ui.On(() => ui.Panel.GetType().GetMethod("SetPaired", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ui.Panel, new object[] { true }));
      Assert.Equal(R.MainPaired, ui.Status);
      ui.Click(ui.Panel, "unpairButton");
      // The posted click is queued ahead of the Invoke that reads the status, so the status is
      // read after the unpair has run.
      Assert.Equal(R.MainUnpaired, ui.Status);
      ui.Click(ui.Panel, "closeButton");
      Assert.True(ui.Ended(10));
    }
  }

  /// <summary>
  /// Auto-scan with Continue or Cancel ends in MindWaveWithIDFound, a matching typed ID in
  /// MindWaveFound and BEEF in MindWaveNotFound; only Continue after a found headset reports
  /// success.
  /// </summary>
  [Theory]
  [InlineData(null, "continueButton", States.MindWaveWithIDFound, true)]
  [InlineData(null, "cancelButton", States.MindWaveWithIDFound, false)]
  [InlineData("1A2B", "continueButton", States.MindWaveFound, true)]
  [InlineData("BEEF", "cancelButton", States.MindWaveNotFound, false)]
  public void Controller_ResultStateAndOutcome(String id, String button, States result, Boolean success)
  {
    using (new StandIn())
    using (var ui = new Ui(false))
    {
      Boolean? finished = null;
      ui.Click(ui.Panel, "startPairButton");
      WizardControllerForm w = ui.WaitFor<WizardControllerForm>();
      // Subscribed on the UI thread; finished stays null if WizardFinished never fires, which
      // fails the last assert.
      ui.On(() => { w.WizardFinished += (s, e) => finished = ((WizardEventArgs)e).isSuccess; return 0; });
      // state is read by reflection as a boxed enum once each step form has appeared.
      Assert.Equal(States.TurnOnMindWave, ui.On(() => Ui.Field(w, "state")));
      ui.Click(ui.WaitFor<PowerOn>(), "continueButton");
      ui.WaitFor<ChooseScan>();
      Assert.Equal(States.ChooseSearchMethod, ui.On(() => Ui.Field(w, "state")));
      ui.ChooseTyped(id);
      ResultPrompt r = ui.WaitFor<ResultPrompt>();
      Assert.Equal(result, ui.On(() => Ui.Field(w, "state")));
      ui.Click(r, button);
      ui.WaitWizardEnded();
      Assert.Equal(success, finished);
    }
  }

  /// <summary>
  /// Continue needs exactly four hex digits in either case; three digits, a non-hex G or a leading
  /// space keep it disabled.
  /// </summary>
  [Theory]
  [InlineData("1A2B", true)]
  [InlineData("00ff", true)]
  [InlineData("1A2", false)]
  [InlineData("1G2B", false)]
  [InlineData(" 1A2", false)]
  public void ChooseScan_ContinueOnlyForFourHexDigits(String id, Boolean enabled)
  {
    using (var ui = new Ui(false))
      Assert.Equal(enabled, ui.On(() =>
      {
        // Ui only supplies a UI thread here; ChooseScan is built with a fresh controller and
        // disposed after the check.
        using (var c = new ChooseScan(new WizardControllerForm()))
        {
          c.manualSearchRadio.Checked = true;
          c.mindWaveID.Text = id;
          return ((Button)Ui.Field(c, "continueButton")).Enabled;
        }
      }));
  }
}
