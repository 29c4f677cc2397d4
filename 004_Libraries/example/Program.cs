// Example: starts the Bridge on 127.0.0.1:13854 with the headset port given as first argument (else every port is tried),
// prints its events and stops it on Ctrl+C (or SIGINT).
using System;
using System.Threading;
using ThinkGear.Libraries;

class Program {
	static void Main(string[] args)
	{
		// The handlers are attached before Start, so events raised during start-up are printed as
		// well.
		Bridge bridge = new Bridge();
		bridge.ServerStarted += (s, e) => Console.WriteLine("ServerStarted");
		bridge.ServerStopped += (s, e) => Console.WriteLine("ServerStopped");
		// Each handler casts e to the args type its event carries, for example HeadsetEventArgs
		// for the port name.
		bridge.HeadsetScanning += (s, e) => Console.WriteLine("HeadsetScanning " + ((HeadsetEventArgs)e).portName);
		bridge.HeadsetConnected += (s, e) => Console.WriteLine("HeadsetConnected " + ((HeadsetEventArgs)e).portName);
		bridge.HeadsetDisconnected += (s, e) => Console.WriteLine("HeadsetDisconnected " + ((HeadsetEventArgs)e).portName);
		bridge.HeadsetConnectionError += (s, e) => Console.WriteLine("HeadsetConnectionError " + ((ErrorEventArgs)e).type);
		bridge.HeadsetStatusNotification += (s, e) => Console.WriteLine("HeadsetStatusNotification " + ((StatusEventArgs)e).type);
		bridge.ClientConnected += (s, e) => Console.WriteLine("ClientConnected " + ((ClientEventArgs)e).client.Client.RemoteEndPoint);
		bridge.ClientDisconnected += (s, e) => Console.WriteLine("ClientDisconnected");
		bridge.ErrorCleared += (s, e) => Console.WriteLine("ErrorCleared");

		if (args.Length > 0)
			bridge.HeadsetPortName = args[0];
		bridge.Start(Bridge.DEFAULT_HOST, Bridge.DEFAULT_PORT);

		// Main blocks on this event until the Ctrl+C handler sets it.
		ManualResetEvent ended = new ManualResetEvent(false);
		// Setting Cancel to true stops the runtime from ending the process at once, so Main gets
		// past the wait and calls bridge.Stop.
		Console.CancelKeyPress += (s, e) => { e.Cancel = true; ended.Set(); };
		ended.WaitOne();
		bridge.Stop();
	}
}
