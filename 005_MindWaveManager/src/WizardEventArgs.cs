/*
 * Small result carriers: HeadsetArgs takes the port name and headset ID from ScanProgress to the
 * result step, and WizardEventArgs carries the outcome of WizardFinished.
 */
using System;

namespace MindWaveManager
{
  public struct HeadsetArgs
  {
    public String portName;
    public int headsetID;

    public HeadsetArgs (String portName, int headsetID)
    {
      this.portName = portName;
      this.headsetID = headsetID;
    }
  }

  public class WizardEventArgs : EventArgs
  {
    public Boolean isSuccess;

    public WizardEventArgs(Boolean isSuccess)
    {
      this.isSuccess = isSuccess;
    }
  }
}
