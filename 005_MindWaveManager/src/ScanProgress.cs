/*
 * Runs the headset search behind a small marquee dialog. On load a worker thread asks the
 * ThinkGear Connector to scan the serial ports, and once a dongle connects the form listens to
 * that device's data rows. A two-step state machine in scanStatus first waits for a dongle-ready
 * row, then sends a connect-by-ID or auto-scan command and waits for a found or not-found row. A
 * second thread checks elapsed time against startTime once a second. Every ending (connect
 * failure, timeout, found, not found) reports through controller.NextState with isSuccess, the
 * port name and headsetID.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using System.Threading;
using RalvoVia.ThinkGear;

namespace MindWaveManager
{
  public class ScanProgress : Form
  {
    /// <summary>
    /// Starts at WaitingForDongleReady, the enum default, and moves only forward to
    /// HandleDongleScanResponse inside device_DataReceived.
    /// </summary>
    private enum ScanningStatus { WaitingForDongleReady, HandleDongleScanResponse }
    private const int TIMEOUT_DURATION = 50 * 1000;
    private const int CHECK_INTERVAL = 1 * 1000;

    /// <summary>
    /// Row types and command bytes exchanged with the dongle; row types are compared after casting
    /// item.Type to int.
    /// </summary>
    private const int TYPE_HEADSET_FOUND = 0xD0;
    private const int TYPE_HEADSET_NOT_FOUND = 0xD1;
    private const int TYPE_DONGLE_STATUS = 0xD4;
    private const byte DONGLE_READY = 0x00;
    private const byte COMMAND_CONNECT_BY_ID = 0xC0;
    private const byte COMMAND_CONFIRM_HEADSET = 0xC1;
    private const byte COMMAND_AUTO_SCAN = 0xC2;

    private delegate void InvokeDelegate();
    private delegate void InvokeDelegateWithString(string s);

    private IContainer components; 
    private Label statusLabel;
    private ProgressBar progressBar;
    private Thread startScan;
    private Thread timeOut;
    String LABEL_LOOKING;
    String LABEL_WAITING;
    String LABEL_CHECKING;
    String LABEL_SCANNING;

    /// <summary>
    /// -1 selects auto-scan; the second constructor stores a user-entered ID, and a found row
    /// overwrites it with the ID the dongle reports.
    /// </summary>
    private int headsetID = -1;
    /// <summary>
    /// These flags are volatile because the scan thread, the timeout thread and Connector callbacks
    /// read and write them outside the UI thread.
    /// </summary>
    private volatile Boolean isScan = true;
    private volatile Boolean isSuccess = false;
    /// <summary>
    /// Cleared when the form closes; it ends the CheckTimeout loop and makes c_DeviceConnectFail
    /// ignore later failures.
    /// </summary>
    private volatile Boolean enableTimeoutThread = true;
    private Connector c;
    private Device device;
    private WizardControllerForm controller;
    private DateTime startTime;
    private volatile ScanningStatus scanStatus;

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
      this.statusLabel = new System.Windows.Forms.Label();
      this.progressBar = new System.Windows.Forms.ProgressBar();
      this.SuspendLayout();

      this.statusLabel.AutoSize = true;
      this.statusLabel.Location = new System.Drawing.Point(9, 9);
      this.statusLabel.Name = "statusLabel";
      this.statusLabel.Size = new System.Drawing.Size(136, 13);
      this.statusLabel.TabIndex = 0;
      this.statusLabel.Text = "Scanning for MindWaves...";

      this.progressBar.Location = new System.Drawing.Point(12, 31);
      this.progressBar.MarqueeAnimationSpeed = 30;
      this.progressBar.Name = "progressBar";
      this.progressBar.Size = new System.Drawing.Size(260, 23);
      this.progressBar.Style = ProgressBarStyle.Marquee;
      this.progressBar.TabIndex = 1;
      this.progressBar.Value = 100;

      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(284, 64);
      this.Controls.Add(this.progressBar);
      this.Controls.Add(this.statusLabel);
      this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ScanProgress";
      this.ShowIcon = false;
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = " ";
      this.Load += new System.EventHandler(this.ScanProgress_Load);
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ScanProgress_FormClosing);

      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>
    /// Subscribes to the Connector events before ScanProgress_Load starts any scan. LABEL_WAITING
    /// and LABEL_CHECKING are later used as format strings with one argument.
    /// </summary>
    public ScanProgress(WizardControllerForm w) : base() 
    {
      InitializeComponent();
      
      c = new Connector();
      c.DeviceConnected += new EventHandler(c_DeviceConnected);
      c.DeviceConnectFail += new EventHandler(c_DeviceConnectFail);
      c.DeviceValidating += new EventHandler(c_DeviceValidating);
      controller = w;


      LABEL_LOOKING = MindWaveManager.Properties.Resources.ScanLabelLooking;
      LABEL_WAITING = MindWaveManager.Properties.Resources.ScanLabelWaiting;
      LABEL_CHECKING = MindWaveManager.Properties.Resources.ScanLabelChecking;
      LABEL_SCANNING = MindWaveManager.Properties.Resources.ScanLabelScanning;
    }

    /// <summary>
    /// Raised for each candidate port while the Connector probes; the connection is cast to
    /// SerialPort to show its name.
    /// </summary>
    void c_DeviceValidating(object sender, EventArgs e)
    {
      Connector.ConnectionEventArgs eA = (Connector.ConnectionEventArgs)e;
      SerialPort p = (SerialPort)eA.Connection;
      UpdateScanningStatus(String.Format(MindWaveManager.Properties.Resources.ScanLabelLookingPort, p.PortName));
    }


    /// <summary>
    /// Manual-ID mode: for example, the entered hex text "1A2B" arrives here as 6699 and is later
    /// sent as two bytes.
    /// </summary>
    public ScanProgress(WizardControllerForm w, int headsetID)
        : this(w)
    {
      this.headsetID = headsetID;
      isScan = false;
      controller = w;
    }

    private void ScanProgress_Load(object sender, EventArgs e) 
    {
        statusLabel.Text = LABEL_LOOKING;
        // ConnectScan runs on its own thread so the dialog's message loop keeps the marquee
        // moving.
        startScan = new Thread(RunScan);
        startScan.Start();
    }

    private void RunScan()
    {
      c.ConnectScan();
    }

    private void c_DeviceConnectFail(object sender, EventArgs e)
    {
        if (enableTimeoutThread) {
            isSuccess = false;
            CreateResultForms();
        }
    }

    private void c_DeviceConnected(object sender, EventArgs e)
    {
      device = ((Connector.DeviceEventArgs)e).Device;
      UpdateScanningStatus(String.Format(LABEL_WAITING, device.PortName));


      device.DataReceived += new EventHandler(device_DataReceived);

      // start timeout thread
      startTime = DateTime.UtcNow;
      timeOut = new Thread(CheckTimeout);
      timeOut.Start();
    }

    private void CheckTimeout()
    {
      while (enableTimeoutThread)
      {
        double elapsedTime = (DateTime.UtcNow - startTime).TotalMilliseconds;
        if (elapsedTime > TIMEOUT_DURATION)
        {
            isSuccess = false;
            CreateResultForms();
        }
        Thread.Sleep(CHECK_INTERVAL);
      }
    }

    private void device_DataReceived(object sender, EventArgs e)
    {
      Device.DataEventArgs eA = (Device.DataEventArgs)e;
      foreach (DataRow item in eA.DataRowArray)
      {
        switch (scanStatus)
        {
          case ScanningStatus.WaitingForDongleReady:
            // Rows are skipped until the dongle sends a status row whose first data byte is
            // DONGLE_READY.
            if ((int)item.Type != TYPE_DONGLE_STATUS) continue;
            if (item.Data[0] != DONGLE_READY) continue;

            if (headsetID != -1)
            {
              // The ID goes big-endian after the command byte: for headsetID 0x1A2B the bytes are
              // 0xC0, 0x1A, 0x2B.
              byte[] bytes = new byte[] { COMMAND_CONNECT_BY_ID,
                                          (byte)((headsetID >> 8)& 0xff),
                                          (byte)((headsetID >> 0)& 0xff)
              };
              c.Send(device.PortName, bytes);
              UpdateScanningStatus(String.Format(LABEL_CHECKING, headsetID));
            }
            else
            {
              c.Send(device.PortName, new byte[] { COMMAND_AUTO_SCAN });
              UpdateScanningStatus(LABEL_SCANNING);
            }
            // Once the state changes, later rows in the same array are read as scan responses.
            scanStatus = ScanningStatus.HandleDongleScanResponse;
            break;
          case ScanningStatus.HandleDongleScanResponse:
            // Rows of any other type are ignored while waiting for the scan result.
            if ((int)item.Type == TYPE_HEADSET_NOT_FOUND)
            {
              isSuccess = false;
              CreateResultForms();
            }
            else if ((int)item.Type == TYPE_HEADSET_FOUND)
            {
              // Rebuilds the ID from two big-endian bytes (0x1A, 0x2B gives 6699), so an auto-scan
              // reports the ID that was found.
              headsetID = (item.Data[0] << 8) + item.Data[1];
              c.Send(device.PortName, new byte[] { COMMAND_CONFIRM_HEADSET });
              isSuccess = true;
              CreateResultForms();
            }
            break;
        }
      }
    }

    private void UpdateScanningStatus(string prompt)
    {
      // Callbacks arrive off the UI thread; Invoke re-enters this method on the UI thread and
      // blocks until the label is set.
      if (this.InvokeRequired)
      {
        Invoke(new InvokeDelegateWithString(UpdateScanningStatus), new object[] { prompt });
        return;
      }
      statusLabel.Text = prompt;
    }

    private void CreateResultForms()
    {
      // device is null when no dongle ever connected, so the port name falls back to an empty
      // string.
      controller.NextState(isSuccess, new HeadsetArgs(device == null ? "" : device.PortName, headsetID));
    }

    private void ScanProgress_FormClosing(object sender, FormClosingEventArgs e)
    {
      c.Close();
      enableTimeoutThread = false;
    }
  }
}
