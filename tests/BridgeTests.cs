/*
 * Runs the Bridge server on its default host and port, with the headset port path inside a temp
 * directory, and records every event it raises in a locked list that WaitFor polls. A Python
 * script plays the headset on that path, taking the values to send on its command line and a
 * "stop" line on stdin. The test talks to the Bridge as a raw TCP client: Receive gathers bytes
 * until a predicate holds, and Packets parses ThinkGear frames so that payloads can be checked.
 * ThinkGearFormatterTests calls the binary and JSON formatters directly, without a server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RalvoVia.ThinkGear;
using ThinkGear.Formatters;
using ThinkGear.Libraries;
using Xunit;

// The Bridge as the example starts it, with the headset stand-in on a pty and a client on 127.0.0.1:13854.
public class BridgeTests : IDisposable
{
    /// <summary>
    /// raw=-300 arrives in packets as the big-endian 16-bit bytes 0xFE 0xD4, and the eight eeg
    /// numbers map to delta through highGamma.
    /// </summary>
    const string Values = "poor=25 attention=53 meditation=47 blink=80 battery=100 raw=-300 eeg=1000,2000,3000,4000,5000,6000,7000,70000";
    readonly string dir = Path.Combine(Path.GetTempPath(), "bridge" + Guid.NewGuid().ToString("N"));
    readonly List<string> events = new List<string>();
    readonly List<byte> received = new List<byte>();
    readonly Bridge bridge = new Bridge();
    Process headset;
    TcpClient client;

    public BridgeTests()
    {
        bridge.ServerStopped += (s, e) => Log("ServerStopped");
        bridge.HeadsetConnected += (s, e) => Log("HeadsetConnected");
        bridge.HeadsetDisconnected += (s, e) => Log("HeadsetDisconnected");
        // Fully qualified because System.IO also declares an ErrorEventArgs.
        bridge.HeadsetConnectionError += (s, e) => Log("HeadsetConnectionError " + ((ThinkGear.Libraries.ErrorEventArgs)e).type);
        bridge.HeadsetStatusNotification += (s, e) => Log("HeadsetStatusNotification " + ((StatusEventArgs)e).type);
        bridge.ClientConnected += (s, e) => Log("ClientConnected");
        bridge.ClientDisconnected += (s, e) => Log("ClientDisconnected");
        // Start runs before the directory exists, so the port path is only there once StartHeadset
        // runs the script; without it, the Bridge reports ScanError.
        bridge.HeadsetPortName = Path.Combine(dir, "ttyTG");
        bridge.Start(Bridge.DEFAULT_HOST, Bridge.DEFAULT_PORT);
        Directory.CreateDirectory(dir);
    }

    /// <summary>
    /// Locked because the Bridge raises its events on its own threads.
    /// </summary>
    void Log(string e) { lock (events) events.Add(e); }

    void WaitFor(string e, int seconds = 5)
    {
        Stopwatch w = Stopwatch.StartNew();
        while (!events.ToArray().Contains(e) && w.Elapsed.TotalSeconds < seconds) Thread.Sleep(50);
        Assert.Contains(e, events.ToArray());
    }

    void StartHeadset(string args)
    {
        headset = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/headset/headset.py") + "\" \"" + bridge.HeadsetPortName + "\" " + args)
        { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
        // Blocks until the script prints its first line before the test goes on.
        headset.StandardOutput.ReadLine();
    }

    void Connect()
    {
        client = new TcpClient(Bridge.DEFAULT_HOST, Bridge.DEFAULT_PORT);
        // A 200 ms timeout makes a blocked Read throw IOException, so Receive's loop can check its
        // deadline again.
        client.ReceiveTimeout = 200;
        WaitFor("ClientConnected");
    }

    void Send(string text)
    {
        byte[] b = Encoding.UTF8.GetBytes(text);
        client.GetStream().Write(b, 0, b.Length);
    }

    // Reads until the bytes received since the last call hold what the test looks for.
    byte[] Receive(Func<byte[], bool> done, int seconds = 5)
    {
        // Cleared first, so the predicate and the result see only bytes read in this call.
        received.Clear();
        byte[] chunk = new byte[8192];
        Stopwatch w = Stopwatch.StartNew();
        while (!done(received.ToArray()) && w.Elapsed.TotalSeconds < seconds) {
            // A Read that returns 0 adds nothing, and the loop runs until the deadline.
            try { received.AddRange(chunk.Take(client.GetStream().Read(chunk, 0, chunk.Length))); }
            catch (IOException) { }
        }
        Assert.True(done(received.ToArray()), "received " + BitConverter.ToString(received.ToArray()));
        return received.ToArray();
    }

    static string Text(byte[] b) { return Encoding.UTF8.GetString(b); }

    // The ThinkGear packets with a right checksum in the bytes, as their payloads.
    static List<byte[]> Packets(byte[] b)
    {
        List<byte[]> packets = new List<byte[]>();
        for (int i = 0; i + 3 < b.Length; i++) {
            int length = b[i + 2];
            // Skips a frame whose checksum byte would lie past the end of the buffer.
            if (b[i] != 0xAA || b[i + 1] != 0xAA || length >= 0xAA || i + 3 + length >= b.Length) continue;
            byte[] payload = b.Skip(i + 3).Take(length).ToArray();
            if ((byte)~payload.Sum(x => x) == b[i + 3 + length]) packets.Add(payload);
        }
        return packets;
    }

    public void Dispose()
    {
        client?.Close();
        if (bridge.IsStarted) bridge.Stop();
        if (headset != null && !headset.HasExited) headset.Kill();
        // Waits so the script has exited before its directory is deleted.
        headset?.WaitForExit();
        Directory.Delete(dir, true);
    }

    [Fact]
    public void ClientConnectsAndGetsThePolicyFile()
    {
        Connect();
        Send("<policy-file-request/>");
        // The policy reply ends with a NUL character.
        string policy = Text(Receive(b => Text(b).Contains("</cross-domain-policy>\0")));
        Assert.Contains("<allow-access-from domain=\"*\" to-ports=\"*\" />", policy);
    }

    [Fact]
    public void WithoutHeadsetKeepAliveComesInTheClientsFormat()
    {
        Connect();
        // Only the first four bytes are compared: length 2, then code 0x02 (poor signal) with
        // 0xC8, that is 200, which the JSON test below sees as poorSignalLevel 200.
        Assert.Equal(new byte[] { 0xAA, 0xAA, 0x02, 0xC8 }, Receive(b => b.Length >= 4).Take(4));
        WaitFor("HeadsetConnectionError ScanError");
        // Text that is no configuration leaves the client's commands handled.
        foreach (string text in new[] { "hello", "null" }) {
            Send(text);
            Thread.Sleep(500);
        }
        Send("{\"enableRawOutput\":false,\"format\":\"Json\"}");
        // "}\r" before the record ensures that a whole earlier JSON record came first, not just a
        // tail.
        Receive(b => Text(b).Contains("}\r{\"poorSignalLevel\":200}\r"));
    }

    [Fact]
    public void HeadsetValuesReachTheClientAsJsonAndAsPackets()
    {
        StartHeadset("--paired " + Values);
        Connect();
        WaitFor("HeadsetConnected");
        Send("{\"enableRawOutput\":false,\"format\":\"Json\"}");
        string json = Text(Receive(b => Text(b).Contains("\"eSense\"")));
        Assert.Contains("{\"poorSignalLevel\":25,\"eSense\":{\"attention\":53,\"meditation\":47},\"blinkStrength\":80,\"eegPower\":{\"delta\":1000,"
            + "\"theta\":2000,\"lowAlpha\":3000,\"highAlpha\":4000,\"lowBeta\":5000,\"highBeta\":6000,\"lowGamma\":7000,\"highGamma\":70000}}\r", json);
        // More than four '\r' separators means at least four JSON records, none of which may carry
        // rawEeg.
        Assert.DoesNotContain("rawEeg", Text(Receive(b => Text(b).Split('\r').Length > 4)));
        Send("{\"enableRawOutput\":true,\"format\":\"Json\"}");
        Receive(b => Text(b).Contains("{\"rawEeg\":-300}\r"));

        // Raw output stays on across a format switch.
        Send("{\"enableRawOutput\":true,\"format\":\"BinaryPacket\"}");
        // Code 0x80, length 2, then -300 as 0xFE 0xD4.
        Receive(b => Packets(b).Any(p => p.SequenceEqual(new byte[] { 0x80, 2, 0xFE, 0xD4 })));
        Send("{\"enableRawOutput\":false,\"format\":\"BinaryPacket\"}");
        // Drains packets that may predate the switch, so the next batch reflects raw output turned
        // off.
        Receive(b => Packets(b).Count > 4);
        Assert.DoesNotContain(Packets(Receive(b => Packets(b).Count > 4)), p => p[0] == 0x80);
        // Checks the batch just read: poor signal 25, attention 53, meditation 47.
        Assert.Contains(Packets(received.ToArray()), p => p.Take(6).SequenceEqual(new byte[] { 0x02, 25, 0x04, 53, 0x05, 47 }));
    }

    [Fact]
    public void LowBatteryLostHeadsetGoneClientAndStop()
    {
        StartHeadset("--paired " + Values);
        Connect();
        WaitFor("HeadsetStatusNotification BatteryLow");
        headset.StandardInput.WriteLine("stop");
        headset.StandardInput.Flush();
        // Once the script stops sending, the Bridge needs up to 60 s to report the timeout.
        WaitFor("HeadsetConnectionError TimeoutError", 60);
        Assert.False(bridge.IsHeadsetConnected);
        client.Close();
        WaitFor("ClientDisconnected");
        bridge.Stop();
        WaitFor("ServerStopped");
        // A stopped Bridge no longer accepts connections.
        Assert.Throws<SocketException>(() => new TcpClient(Bridge.DEFAULT_HOST, Bridge.DEFAULT_PORT));

        // Started again, it tracks clients and the headset again.
        lock (events) events.Clear();
        bridge.Start(Bridge.DEFAULT_HOST, Bridge.DEFAULT_PORT);
        Connect();
        WaitFor("HeadsetConnected");
    }

}

/// <summary>
/// Calls both formatters directly on fixed rows and compares bytes and text. A row whose code a
/// formatter does not know, and raw data while raw output is off, produce nothing.
/// </summary>
public class ThinkGearFormatterTests
{
    static string Text(byte[] b) { return Encoding.UTF8.GetString(b); }

    [Fact]
    public void FormattersPacketizeTheRowsTheyKnow()
    {
        DataRow[] rows = {
            new DataRow { Type = Code.PoorSignal, Data = new byte[] { 0 } },
            new DataRow { Type = Code.Attention, Data = new byte[] { 53 } },
            new DataRow { Type = Code.Battery, Data = new byte[] { 100 } },
            new DataRow { Type = Code.Raw, Data = new byte[] { 0xFE, 0xD4 } },
        };
        // Neither code 0xD4 nor Battery is output by the formatters, so these rows give empty
        // results.
        DataRow[] nothing = { new DataRow { Type = (Code)0xD4, Data = new byte[] { 0 } }, rows[2] };
        IPacketGenerator binary = new ConnectorBinaryPacketFormatter(), json = new JsonPacketFormatter();

        Assert.Equal(new byte[] { 0xAA, 0xAA, 4, 0x02, 0, 0x04, 53, 0xC4 }, binary.Packetize(rows));
        Assert.Equal("{\"poorSignalLevel\":0,\"eSense\":{\"attention\":53}}\r", Text(json.Packetize(rows)));
        Assert.Empty(binary.Packetize(nothing));
        Assert.Empty(json.Packetize(nothing));
        Assert.Empty(binary.Packetize(new[] { rows[3] }));
        Assert.Empty(json.Packetize(new[] { rows[3] }));

        binary.EnableRawOutput = json.EnableRawOutput = true;
        // The payload 02 00 04 35 80 02 FE D4 sums to 655, whose low byte is 0x8F; inverted, that
        // gives the checksum 0x70.
        Assert.Equal(new byte[] { 0xAA, 0xAA, 8, 0x02, 0, 0x04, 53, 0x80, 2, 0xFE, 0xD4, 0x70 }, binary.Packetize(rows));
        Assert.Equal("{\"poorSignalLevel\":0,\"eSense\":{\"attention\":53},\"rawEeg\":-300}\r", Text(json.Packetize(rows)));
    }
}
