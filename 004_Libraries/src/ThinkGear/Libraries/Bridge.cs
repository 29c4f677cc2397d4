using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.IO.Ports;
using System.Threading;
using System.Text.RegularExpressions;
using RalvoVia.ThinkGear;
using ThinkGear.Formatters;
using Jayrock.Json.Conversion;
using System.Text;

namespace ThinkGear.Libraries {
	public class Bridge {
		public enum ConnectorScanState {
			Idle,
			NotScanning,
			Scanning
		};

		public struct TgcClient {
			public TcpClient          client;
			public ClientConfiguration configuration;
		}

		public class ClientConfiguration {
			public enum Format {
				Json = 0,
				BinaryPacket
			};

			public bool enableRawOutput;
			public Format format;

			public ClientConfiguration()
			{
				enableRawOutput = false;
				format = Format.BinaryPacket;
			}

			public override string ToString()
			{
				return "Format: " + format.ToString() +
				       "\nRawEnabled: " + enableRawOutput;
			}
		};


		public const string DEFAULT_HOST = "127.0.0.1";
		public const int DEFAULT_PORT = 13854;

		const int CLIENT_TRACK_INTERVAL = 250;   //Server-side + Client-side receive interval (polling Pending)
		const int CLIENT_RECEIVE_INTERVAL = 100; //Client-side receive interval (polling each client)
		const int KEEPALIVE_INTERVAL = 500;      //Client-side transmit interval
		const int HEADSET_TRACK_INTERVAL = 399; //Headset-side receive interval (should probably be about 400/3 to be able to track headsets at 3Hz)
		const int HEADSET_TIMEOUT = 50000; //The amount of time the Bridge will wait before timing out the connection to the EKG.
		const int PORT_NUMBER_LIMIT = 100; //No port names will be found above this value

		#region Events
		public event EventHandler ServerStarted
		{
			add
			{
				EventHandler handler = serverStarted;
				EventHandler prevHandler;
				do {
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref serverStarted, newHandler, prevHandler);
				}
				while(handler != prevHandler);
			}
			remove
			{
				EventHandler handler = serverStarted;
				EventHandler prevHandler;
				do {
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref serverStarted, newHandler, prevHandler);
				}
				while(handler != prevHandler);
			}
		}
		event EventHandler serverStarted = delegate {};

		public event EventHandler ServerStopped
		{
			add
			{
				EventHandler handler = serverStopped;
				EventHandler prevHandler;
				do {
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref serverStopped, newHandler, prevHandler);
				}
				while(handler != prevHandler);
			}
			remove
			{
				EventHandler handler = serverStopped;
				EventHandler prevHandler;
				do {
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref serverStopped, newHandler, prevHandler);
				}
				while(handler != prevHandler);
			}
		}
		event EventHandler serverStopped = delegate {};

		public event EventHandler HeadsetConnected
		{
			add
			{
				EventHandler handler = headsetConnected;
				EventHandler prevHandler;
				do {
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref headsetConnected, newHandler, prevHandler);
				}
				while(handler != prevHandler);
			}
			remove
			{
				EventHandler handler = headsetConnected;
				EventHandler prevHandler;
				do {
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref headsetConnected, newHandler, prevHandler);
				}
				while(handler != prevHandler);
			}
		}
		event EventHandler headsetConnected = delegate {};

        public event EventHandler HeadsetScanning
        {
            add
            {
                EventHandler handler = headsetScanning;
                EventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref headsetScanning, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
            remove
            {
                EventHandler handler = headsetScanning;
                EventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref headsetScanning, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
        }
        event EventHandler headsetScanning = delegate { };

        public event EventHandler HeadsetStatusNotification
        {
            add
            {
                EventHandler handler = headsetStatusNotification;
                EventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref headsetStatusNotification, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
            remove
            {
                EventHandler handler = headsetStatusNotification;
                EventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref headsetStatusNotification, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
        }
        event EventHandler headsetStatusNotification = delegate { };

		public event EventHandler HeadsetDisconnected
		{
			add
			{
				EventHandler handler = headsetDisconnected;
				EventHandler prevHandler;
				do {
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref headsetDisconnected, newHandler, prevHandler);
				}
				while(handler != prevHandler);
			}
			remove
			{
				EventHandler handler = headsetDisconnected;
				EventHandler prevHandler;
				do {
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref headsetDisconnected, newHandler, prevHandler);
				}
				while(handler != prevHandler);
			}
		}
		event EventHandler headsetDisconnected = delegate {};

		public event EventHandler HeadsetConnectionError
		{
			add
			{
				EventHandler handler = headsetConnectionError;
				EventHandler prevHandler;
				do {
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref headsetConnectionError, newHandler, prevHandler);
				}
				while(handler != prevHandler);
			}
			remove
			{
				EventHandler handler = headsetConnectionError;
				EventHandler prevHandler;
				do {
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref headsetConnectionError, newHandler, prevHandler);
				}
				while(handler != prevHandler);
			}
		}
		event EventHandler headsetConnectionError = delegate {};

		public event EventHandler ClientConnected
		{
			add
			{
				EventHandler handler = clientConnected;
				EventHandler prevHandler;
				do {
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref clientConnected, newHandler, prevHandler);
				}
				while(handler != prevHandler);
			}
			remove
			{
				EventHandler handler = clientConnected;
				EventHandler prevHandler;
				do {
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref clientConnected, newHandler, prevHandler);
				}
				while(handler != prevHandler);
			}
		}
		event EventHandler clientConnected = delegate {};

		public event EventHandler ClientDisconnected
		{
			add
			{
				EventHandler handler = clientDisconnected;
				EventHandler prevHandler;
				do {
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref clientDisconnected, newHandler, prevHandler);
				}
				while(handler != prevHandler);
			}
			remove
			{
				EventHandler handler = clientDisconnected;
				EventHandler prevHandler;
				do {
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref clientDisconnected, newHandler, prevHandler);
				}
				while(handler != prevHandler);
			}
		}
		event EventHandler clientDisconnected = delegate {};

		public event EventHandler ErrorCleared
		{
			add
			{
				EventHandler handler = errorCleared;
				EventHandler prevHandler;
				do {
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref errorCleared, newHandler, prevHandler);
				}
				while(handler != prevHandler);
			}
			remove
			{
				EventHandler handler = errorCleared;
				EventHandler prevHandler;
				do {
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref errorCleared, newHandler, prevHandler);
				}
				while(handler != prevHandler);
			}
		}
		event EventHandler errorCleared = delegate {};
		#endregion

		// Statically-allocated crossdomain XML response
		private string policyResponseString =
			"<?xml version=\"1.0\"?>\n" +
			"<!DOCTYPE cross-domain-policy SYSTEM \"http://www.macromedia.com/xml/dtds/cross-domain-policy.dtd\">\n" +
			"<cross-domain-policy>\n" +
			"<allow-access-from domain=\"*\" to-ports=\"*\" />\n" +
			"</cross-domain-policy>\0";
		private byte[] policyResponse = null;

		// Basic networking objects to manage.  We identify clients
		// by the stream and assume a format for that stream.
		IPAddress address;
		TcpListener server;
		List<TcpClient> clients;
		private IPacketGenerator outFormat;

		// Thread management, polling threads for connection, transmit, and receive
		// as well as polling thread for head set connection.
		volatile bool enableClientConnect    = true;
		volatile bool enableClientTransmit   = true;
		volatile bool enableClientReceive    = true;
		volatile bool enableHeadsetConnect   = true;

		Thread clientConnect  = null;
		Thread clientTransmit = null;
		Thread clientReceive  = null;
		Thread headsetConnect = null;

		// Serial port objects to manage.
		string[] portNames;
		Connector connector;
		volatile Device device;
		string headsetPortName;

		volatile Bridge.ConnectorScanState scanState = Bridge.ConnectorScanState.Idle;

		// Objects to manage internal state between host
		// and our connectors.
		volatile bool headsetError = false;
		volatile bool headsetSearching = false;
		volatile bool timeoutNotificationSent = false;
		byte[] receiveBuffer;
		ClientConfiguration currentConfig;
		DateTime packetLastReceived;

		// Constructor
		public Bridge()
		{
			// Construct objects that the Bridge uses to listen
			// for devices and clients.
			currentConfig = new ClientConfiguration();
			clients = new List<TcpClient>();
			outFormat = new ConnectorBinaryPacketFormatter();

			// Set the policy response to what is needed to flash
			// the flash application and allow its asynchronous
			// sockets to connect.
			policyResponse = (new UTF8Encoding()).GetBytes(policyResponseString);

			// Our port names are the serial ports attached to
			// the system.
			RefreshPortNames();

			// Raw EEG samples are off by default.
			outFormat.EnableRawOutput = false;
			connector = new Connector();

			// Magic numbers here -- we only want to use these events.
			connector.DeviceConnected		+= new EventHandler(connector_DeviceConnected);
			connector.DeviceConnectFail     += new EventHandler(connector_DeviceConnectFail);
			connector.DeviceDisconnected    += new EventHandler(connector_DeviceDisconnected);
			connector.DeviceValidating      += new EventHandler(connector_DeviceValidating);

			receiveBuffer = new byte[8192];
		}
		#region Connector Handlers

		private void connector_DeviceValidating(object sender, EventArgs e)
		{
			// Magic number -- assumes only serial ports
			Connector.ConnectionEventArgs args = e as Connector.ConnectionEventArgs;

			// Pass up the type of validation connect.
			headsetScanning(this, new HeadsetEventArgs( ((SerialPort)args.Connection).PortName ));
		}

		private void connector_DeviceDisconnected(object sender, EventArgs e)
		{
			// Assume ISerializedPacketStream == Device right now.
			Connector.DeviceEventArgs args = e as Connector.DeviceEventArgs;

			// Device removed, notify return work.
			if (args.Device.Equals(device)) {
				device = null;
				if(timeoutNotificationSent){
					OnHeadsetConnectionError(ErrorEventArgs.ErrorType.TimeoutError);
					timeoutNotificationSent = false;
				}
				// Magic number: before RC2 clients refused to connect when no device present.
				// I think this is now ok, but just in case.
				else if(clients.Count > 0)
					OnHeadsetConnectionError(ErrorEventArgs.ErrorType.AbruptDisconnectError);
				else
					OnHeadsetDisconnected(args.Device.PortName);
			}

			scanState = ConnectorScanState.NotScanning;
		}

		private void connector_DeviceConnectFail(object sender, EventArgs e)
		{
			// Magic number: before RC2, failing at scanning was considered an error.
			if(clients.Count > 0) {
				OnHeadsetConnectionError(ErrorEventArgs.ErrorType.ScanError);
			}
			scanState = ConnectorScanState.NotScanning;
		}

		private void connector_DeviceConnected(object sender, EventArgs e)
		{
			// Take ownership of device.
            Connector.DeviceEventArgs args = e as Connector.DeviceEventArgs;
			device = args.Device;

			// Hook here into device to get data.
			device.DataReceived += new EventHandler(Device_DataReceived);

			// Pass up
			OnHeadsetConnected(device.PortName);

			scanState = ConnectorScanState.NotScanning;
			packetLastReceived = DateTime.UtcNow;
		}
		#endregion

		#region Device Data Reception
		private void Device_DataReceived(object sender, EventArgs e)
		{
			Device.DataEventArgs args = e as Device.DataEventArgs;
			DataRow[] rows = args.DataRowArray;

			//Check for low battery
			foreach(DataRow dr in rows) {
				if(dr.Type == Code.Battery && dr.Data[0]<128) {
					//We have battery level between 0x00 and 0x7F, indicating low battery
                    headsetStatusNotification(this, new StatusEventArgs(StatusEventArgs.StatusType.BatteryLow, 0));
                    break;
				}
			}


			// Create formatted output.
			byte[] output = outFormat.Packetize(rows);

			// Enable polling if headset is currently searching.
			headsetSearching = false;
			foreach(DataRow dr in rows) {
				if(dr.Type == (Code)0xD4 && dr.Data[0] == 0x01 && dr.Data.Length == 1) {
					headsetSearching = true;
				}
			}

			// If there's no data and we're not searching or indicating our entry into a search, maybe we should start timing-out the connection.
			if (output.Length > 0 || headsetSearching)
				packetLastReceived = DateTime.UtcNow;
			else {
				if((DateTime.UtcNow-packetLastReceived).TotalMilliseconds > HEADSET_TIMEOUT && !timeoutNotificationSent) {
					timeoutNotificationSent = true;
					connector.Disconnect(device);
				}
			}

			// For now we just broadcast to all clients.
			TcpClient[] myClients;
			lock (clients)
				myClients = clients.ToArray();
			foreach(TcpClient client in myClients) {
				// Skip null or disconnected clients..
				if (client == null || !client.Connected)
					continue;

				// Get data set for client.  If the client's socket
				// is readable due to a close event but we have returned
				// data then we don't want a bogus write fault. Therefore
				// we check to see if the socket has been closed (that the
				// return from non-blocking Receive() is 0) and if so
				// close our side of the connection and go to next client.
				NetworkStream stream = client.GetStream();
				if (client.Client.Poll(0, SelectMode.SelectRead)) {
					try {
						if(0 == client.Client.Receive(new byte[1], SocketFlags.Peek))
							// Write a CR, which should indicate gracefull termination to client.
							// If socket were broken (e.g. remote process killed), Write() should throw a
							// System.IO.IOException as well.
							stream.Write(new byte[] { 0x0D }, 0, 1);
					} catch(Exception ex) when (ex is SocketException || ex is System.IO.IOException) {
						continue;
					}
				}

				try {
					stream.Write(output, 0, output.Length);
				} catch(System.IO.IOException ex) {
					Console.WriteLine("Non-fatal ioexception on stream write: "+ex);
				} catch(Exception ex) {
					// Disconnect or something, let receive thread take care of any cleanup
					Console.WriteLine("EXCEPTION on TCP stream write: "+ex);
				}
			}
		}
		#endregion

		// Finalizer to make sure Stop gets called if for some
		// reason it did not.
		~Bridge()
		{
			if (IsStarted)
				Stop();
		}

		// Port name accessor
		public string[] PortNames
		{	get
			{
				RefreshPortNames();
				return portNames;
			}
		}

		// Bridge start/stop.
		public void Start(string address, int port)
		{
			// Start up server and client thread management, also after a Stop.
			enableClientConnect = true;
			enableClientTransmit = true;
			enableClientReceive = true;
			enableHeadsetConnect = true;
			this.address = IPAddress.Parse(address);
			server = new TcpListener(this.address, port);
			server.Start();

			// Initialize transmit thread when all clients are closed.
			if (clientTransmit == null || !clientTransmit.IsAlive) {
				clientTransmit = new Thread(TransmitToClients);
				clientTransmit.Start();
			}

			// Initialize client reception thread that manages incoming
			// commands.
			if (clientReceive == null || !clientReceive.IsAlive) {
				clientReceive = new Thread(ReceiveFromClients);
				clientReceive.Start();
			}

			// Initialize client connection thread that tracks and
			// disconnects clients.
			if (clientConnect == null || !clientConnect.IsAlive) {
				clientConnect = new Thread(TrackClients);
				clientConnect.Start();
			}

			// Initialize headset connection thread.
			if (headsetConnect == null || !headsetConnect.IsAlive) {
				headsetConnect = new Thread(TrackHeadset);
				headsetConnect.Start();
			}

			// Send out notification of success.
			OnServerStarted();
		}

		public void ClearError()
		{
			if(headsetError) {
				errorCleared(this, EventArgs.Empty);
				headsetError = false;
			}

			CleanupHeadset();
		}

		public void Stop()
		{
			// Clean up clients.
			enableClientConnect = false;
			enableClientTransmit = false;
			enableClientReceive = false;
			enableHeadsetConnect = false;

			TcpClient[] myClients = clients.ToArray();
			foreach (TcpClient client in myClients) {
				client.Close();
				OnClientDisconnected(client);
			}
			lock (clients)
				clients.Clear();

			// Clean up server connection.
			server.Stop();
			// Leave the headset state as a new Bridge has it.
			ReconfigureOutput(new ClientConfiguration());
			ClearError();
			server = null;

			// Send out shutdown notification.
			OnServerStopped();

			connector.Close();
		}

		// Public state accessors
		public bool IsStarted
		{	get
			{	return !(server == null);
			}
		}

		public bool IsHeadsetConnected
		{
			get
			{
				return !ReferenceEquals(device, null);
			}
		}

		public int ConnectedClients
		{
			get
			{
				return clients.Count;
			}
		}

		public string HeadsetPortName
		{
			set
			{
				headsetPortName = value;
			}
			get
			{
				return headsetPortName;
			}
		}


		#region Event Invocation
		void OnServerStarted()
		{
			serverStarted(this, EventArgs.Empty);
		}

		void OnServerStopped()
		{
			serverStopped(this, EventArgs.Empty);
		}

		void OnHeadsetConnected(string portName)
		{
			headsetConnected(this, new HeadsetEventArgs(portName));
		}

		void OnHeadsetDisconnected(string portName)
		{
			headsetError = false;	// Not an error.  Relax!
			headsetDisconnected(this, new HeadsetEventArgs(portName));
		}

		void OnHeadsetConnectionError(ErrorEventArgs.ErrorType e)
		{
			headsetError = true;
			headsetConnectionError(this, new ErrorEventArgs(e));
		}

		void OnClientConnected(TcpClient c)
		{
			clientConnected(this, new ClientEventArgs(c));
		}

		void OnClientDisconnected(TcpClient c)
		{
			clientDisconnected(this, new ClientEventArgs(c));
		}
		#endregion

		#region Thread Methods
		// This thread cleans up clients whose connections fail and
		// initializes clients when they connect.
		void TrackClients()
		{
			while (enableClientConnect) {
				// Accept pending clients
				if (server.Pending()) {
					TcpClient client = server.AcceptTcpClient();
					lock (clients)
						clients.Add(client);

					OnClientConnected(client);
				}

				// Clear faulted clients
				List<TcpClient> clear = clients.FindAll(c => !c.Connected);
				clear.ForEach(delegate(TcpClient c) {
					lock (clients)
						clients.Remove(c);
					c.Close();
					OnClientDisconnected(c);
				});

				Thread.Sleep(CLIENT_TRACK_INTERVAL);
			}
		}

		// This thread monitors the data coming in from clients on their TCP streams.
		void ReceiveFromClients()
		{
			while (enableClientReceive) {
				TcpClient[] myClients;

				lock (clients)
					myClients = clients.ToArray();

				foreach (TcpClient client in myClients) {
					// Skip null or disconnected clients.
					if (client == null || !client.Connected)
						continue;

					// Grab network stream for this client.
					NetworkStream stream = client.GetStream();

					// Read anything and reconfigure.
					if (stream.DataAvailable) {
						int count;
						try {
							count = stream.Read(receiveBuffer, 0, receiveBuffer.Length);
						} catch (Exception) {
							// Disconnect or something, let waiting thread take care of any
							// cleanup.
							continue;
						}

						string rawMsg = System.Text.Encoding.UTF8.GetString(receiveBuffer, 0, count).Trim();
						if (rawMsg.Contains("<policy-file-request/>")) {
							// Write the crossdomain response
							try {
								stream.Write(policyResponse, 0, policyResponse.Length);
							} catch (Exception) {
								// Called if a write fault occurs, let waiting thread
								// take care of cleanup.
								continue;
							}
						} else {
							ClientConfiguration newConfig;
							try {
								newConfig = JsonConvert.Import(typeof(ClientConfiguration), rawMsg) as ClientConfiguration;
							} catch (Jayrock.Json.JsonException) {
								// Not a configuration, keep the current one.
								continue;
							}
							if (newConfig != null)
								ReconfigureOutput(newConfig);
						}
					}
				}
				Thread.Sleep(CLIENT_RECEIVE_INTERVAL);
			}
		}

		// This thread sends keep-alive packets to the clients while no headset is paired.
		void TransmitToClients()
		{
			while (enableClientTransmit) {
				TcpClient[] myClients;

				lock (clients)
					myClients = clients.ToArray();

				// If there is not a device paired, then we want to send a weird
				// keep alive packet of a poor signal indication of 200.
				if(ReferenceEquals(device, null)) {
					foreach (TcpClient client in myClients) {
						// Skip null or disconnected clients..
						if (client == null || !client.Connected)
							continue;

						// Write keep-alive message out.
						NetworkStream stream = client.GetStream();


						byte[] b = new byte[0];
						switch (currentConfig.format) {
							case ClientConfiguration.Format.BinaryPacket:
								b = new byte[] { 0xAA, 0xAA, 0x02, 0xC8 };
								break;
							case ClientConfiguration.Format.Json:
								b = System.Text.Encoding.UTF8.GetBytes("{\"poorSignalLevel\":200}\r");
								break;
							default:
								break;
						}

						try {
							stream.Write(b, 0, b.Length);
						} catch(System.IO.IOException ex) {
							Console.WriteLine("Non-fatal ioexception on dummy stream write: "+ex);
						} catch(Exception ex) {
							// Disconnect or something, let waiting thread take care of any
							// cleanup
							Console.WriteLine("EXCEPTION on dummy stream write: "+ex);
						}
					}
				}

				// Sleep for a time
				Thread.Sleep(KEEPALIVE_INTERVAL);
			}
		}

		private void TrackHeadset()
		{
			while (enableHeadsetConnect) {
				switch(scanState) {
					case ConnectorScanState.Idle:
						if(clients.Count > 0 && ReferenceEquals(device, null) && !connector.IsScanning && !headsetError) {
							scanState = ConnectorScanState.Scanning;	// Early scan state to make sure two jobs isn't connecting at once.
							connector.ConnectScan(HeadsetPortName);
						}
						break;
					case ConnectorScanState.NotScanning:
						if(clients.Count == 0) {
							// Clear up the current output
							ReconfigureOutput(new ClientConfiguration());
							ClearError();
						}
						break;
				}

				Thread.Sleep(HEADSET_TRACK_INTERVAL);
			}
		}
		#endregion

		// Utility
		private void CleanupHeadset()
		{
			if(!ReferenceEquals(device, null))
				connector.Disconnect(device);	// Triggers DeviceDisconnect event

			scanState = ConnectorScanState.Idle;
			timeoutNotificationSent = false;
		}

		private void RefreshPortNames()
		{
			// Mono tends to respond to all requests for ports whether they exist are not,
			// so this hack returns the set of ports that most closely correspond to
			// devices that actually exist according to the ThinkGear Connector, API v3.
			if(Environment.OSVersion.Platform == PlatformID.Unix)
			{
				portNames = new string[1];
				portNames[0] = "/dev/tty.MindSet-DevB-1";
			}
			else
			{
				string[] serialPorts = SerialPort.GetPortNames();

				List<string> allSerialPorts = new List<String>();
				Regex portFilter = new Regex("COM[1-9][0-9]*");
				for(int i=0; i<serialPorts.Length; i++)
				{
					string match = portFilter.Match(serialPorts[i]).ToString();
					if(match.Length != 0)
					{
						allSerialPorts.Add(match);
					}
				}

				// We can't assume the order coming out here; enumerate and sort by int value
				allSerialPorts.Sort(delegate(string x, string y) {
					int xval = int.Parse(x.Substring(3));
					int yval = int.Parse(y.Substring(3));
					return xval.CompareTo(yval);
				});

				portNames = allSerialPorts.ToArray();
			}
		}

		private void ReconfigureOutput(ClientConfiguration c) {
			if(c.format != currentConfig.format)
			{
				switch(c.format) {
					case ClientConfiguration.Format.BinaryPacket:
						outFormat = new ConnectorBinaryPacketFormatter();
						break;
					case ClientConfiguration.Format.Json:
						outFormat = new JsonPacketFormatter();
						break;
					default:
						break;
				}
			}

			outFormat.EnableRawOutput = c.enableRawOutput;

			currentConfig = c;
		}
	}

	public class ClientEventArgs : EventArgs
	{
		public TcpClient client;

		public ClientEventArgs(TcpClient client)
		{
			this.client = client;
		}
	}

	public class ErrorEventArgs : EventArgs
	{
		public enum ErrorType {	ScanError, AbruptDisconnectError, TimeoutError }

		public ErrorType type;

		public ErrorEventArgs(ErrorType e)
		{
			type = e;
		}
	}

	public class StatusEventArgs : EventArgs
	{
		public enum StatusType {	BatteryLow }
		public StatusType type;
		private int _value;
		public int value {
			get {
				return _value;
			}
		}

		public StatusEventArgs(StatusType s, int value)
		{
			type = s;
			_value = value;
		}
	}

	public class HeadsetEventArgs : EventArgs
	{
		public string portName;

		public HeadsetEventArgs(string portName)
		{
			this.portName = portName;
		}
	}
}
