/*
 * Stands in for the RalvoVia.ThinkGear headset library (served by no registry): finds a headset
 * dongle on a serial port, checks its ThinkGear packets and hands them on as data rows.
 * Mono's SerialPort cannot open a pty, so the port's device path is read and written as a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace RalvoVia.ThinkGear
{
    public enum Code { Battery = 0x01, PoorSignal = 0x02, Attention = 0x04, Meditation = 0x05, Blink = 0x16, Raw = 0x80, EegPowerInt = 0x83 }

    public class DataRow
    {
        public Code Type;
        public byte[] Data;
    }

    public class Device
    {
        public class DataEventArgs : EventArgs
        {
            public DataRow[] DataRowArray;
        }

        public event EventHandler DataReceived = delegate { };
        public string PortName { get; }
        internal FileStream output;
        internal readonly ManualResetEvent settled = new ManualResetEvent(false);
        internal volatile bool valid, connected;
        FileStream input;
        int closed;
        readonly Connector connector;

        internal Device(Connector connector, string portName)
        {
            this.connector = connector;
            PortName = portName;
        }

        // Reader thread: opens the port, splits the byte stream into checked packets, one DataReceived each.
        internal void Read()
        {
            try {
                input = new FileStream(PortName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
                output = new FileStream(PortName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
                List<byte> buffer = new List<byte>();
                byte[] chunk = new byte[512];
                int n;
                while (closed == 0 && (n = input.Read(chunk, 0, chunk.Length)) > 0) {
                    for (int i = 0; i < n; i++) buffer.Add(chunk[i]);
                    DataRow[] rows;
                    while (closed == 0 && (rows = NextPacket(buffer)) != null) {
                        valid = true;
                        settled.Set();
                        DataReceived(this, new DataEventArgs { DataRowArray = rows });
                    }
                }
            } catch (Exception) {
            }
            settled.Set();
            if (connected)
                connector.Disconnect(this);
        }

        internal bool Close()
        {
            if (Interlocked.Exchange(ref closed, 1) == 1)
                return false;
            input?.Dispose();
            output?.Dispose();
            return true;
        }

        // Takes the first whole packet with a right checksum off the buffer: 0xAA 0xAA, length, payload, checksum.
        static DataRow[] NextPacket(List<byte> b)
        {
            while (true) {
                int i = 0;
                while (i + 1 < b.Count && !(b[i] == 0xAA && b[i + 1] == 0xAA)) i++;
                b.RemoveRange(0, i);
                if (b.Count < 3) return null;
                int length = b[2];
                if (length >= 0xAA) {
                    b.RemoveAt(0);
                    continue;
                }
                if (b.Count < length + 4) return null;
                byte[] payload = b.GetRange(3, length).ToArray();
                int sum = 0;
                foreach (byte x in payload) sum += x;
                DataRow[] rows = (byte)~sum == b[3 + length] ? Rows(payload) : null;
                b.RemoveRange(0, rows == null ? 2 : length + 4);
                if (rows != null) return rows;
            }
        }

        // Payload rows: extended-code bytes (0x55), the code, a value length for codes of 0x80 and above, the value.
        static DataRow[] Rows(byte[] p)
        {
            List<DataRow> rows = new List<DataRow>();
            for (int i = 0; i < p.Length; ) {
                while (i < p.Length && p[i] == 0x55) i++;
                if (i >= p.Length) return null;
                int code = p[i++];
                int length = code < 0x80 ? 1 : i < p.Length ? p[i++] : -1;
                if (length < 0 || i + length > p.Length) return null;
                byte[] data = new byte[length];
                Array.Copy(p, i, data, 0, length);
                rows.Add(new DataRow { Type = (Code)code, Data = data });
                i += length;
            }
            return rows.ToArray();
        }
    }

    public class Connector
    {
        public class ConnectionEventArgs : EventArgs
        {
            public SerialPort Connection;
        }

        public class DeviceEventArgs : EventArgs
        {
            public Device Device;
        }

        const int VALIDATE_TIMEOUT = 3000;

        public event EventHandler DeviceConnected = delegate { };
        public event EventHandler DeviceConnectFail = delegate { };
        public event EventHandler DeviceDisconnected = delegate { };
        public event EventHandler DeviceValidating = delegate { };

        readonly List<Device> devices = new List<Device>();
        volatile bool scanning, closed;

        public bool IsScanning { get { return scanning; } }

        public void ConnectScan()
        {
            Scan(SerialPort.GetPortNames());
        }

        // No port name given: every port is tried.
        public void ConnectScan(string portName)
        {
            Scan(portName == null ? SerialPort.GetPortNames() : new[] { portName });
        }

        // A port that gives a valid packet within VALIDATE_TIMEOUT becomes the connected device.
        void Scan(string[] portNames)
        {
            scanning = true;
            closed = false;
            foreach (string portName in portNames) {
                if (closed) break;
                DeviceValidating(this, new ConnectionEventArgs { Connection = new SerialPort(portName) });
                Device device = new Device(this, portName);
                new Thread(device.Read) { IsBackground = true }.Start();
                if (device.settled.WaitOne(VALIDATE_TIMEOUT) && device.valid && !closed) {
                    lock (devices)
                        devices.Add(device);
                    device.connected = true;
                    scanning = false;
                    DeviceConnected(this, new DeviceEventArgs { Device = device });
                    return;
                }
                device.Close();
            }
            scanning = false;
            DeviceConnectFail(this, EventArgs.Empty);
        }

        public void Send(string portName, byte[] bytes)
        {
            Device device;
            lock (devices)
                device = devices.Find(d => d.PortName == portName);
            device.output.Write(bytes, 0, bytes.Length);
            device.output.Flush();
        }

        public void Disconnect(Device device)
        {
            if (!device.Close())
                return;
            lock (devices)
                devices.Remove(device);
            DeviceDisconnected(this, new DeviceEventArgs { Device = device });
        }

        public void Close()
        {
            closed = true;
            Device[] open;
            lock (devices)
                open = devices.ToArray();
            foreach (Device device in open)
                Disconnect(device);
        }
    }
}
