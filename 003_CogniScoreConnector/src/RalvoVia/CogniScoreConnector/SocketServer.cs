/*
 * Runs a TCP server on the loopback address that serves one client at a time, letting it register
 * applications, look up tasks and mark them complete, and keeps that progress in data.xml under
 * the user's local application data folder. The constructor loads saved applications and the
 * default task list from resources; Start then opens the listener and two worker threads.
 * TransmitData accepts clients, cuts the incoming text into single JSON requests and answers each
 * one on the same stream, while DisconnectCheck closes and drops the client when its socket ends.
 * Both threads share the one-slot clients array, and the applications dictionary is changed on the
 * transmit thread and written to disk after each registration or completion. Policy-file requests
 * are answered with the cross-domain resource, events report server, client, application and task
 * changes to the host, and Stop or Close end both loops at their next check.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using Jayrock.Json.Conversion;

namespace RalvoVia.CogniScoreConnector
{
    /// <summary>
    /// Convenience class that manages incoming client connections and their requests/responses
    /// </summary>
    public class SocketServer
    {
        //Networking constants
        private const int PORT = 23854;
        /// <summary>
        /// Binding to the loopback address means only programs on the same machine can connect.
        /// </summary>
        private const string HOST = "127.0.0.1";
        /// <summary>
        /// Each pass of TransmitData accepts, reads and answers at most one request per client,
        /// then sleeps this long.
        /// </summary>
        private const int TRANSMIT_INTERVAL = 500; //in ms
        /// <summary>
        /// Poll period of DisconnectCheck, which runs on its own thread independently of the
        /// transmit loop.
        /// </summary>
        private const int DISCONNECT_INTERVAL = 20; // in ms       

        //File directories
        public string handshakeFile;
        /// <summary>
        /// Built once from handshakeFile as UTF-8; policyFile is these bytes plus a trailing zero
        /// byte.
        /// </summary>
        public byte[] handshakeBytes;               //The contents of cross-domain.txt 

        //Actual framework
        public Task[] ralvoViaTasks;                //List of RalvoVia default tasks from XML file
        /// <summary>
        /// Registered applications keyed by appKey; this is the live copy of all progress, and
        /// fixedApplication snapshots it for data.xml.
        /// </summary>
        public Dictionary<string, Application> applications;
        /// <summary>
        /// Sum of the values of completed tasks, set by UpdateTotalScore.
        /// </summary>
        public double score;
        //Networking objects
        private TcpListener server;
        /// <summary>
        /// A newly accepted client takes slot 0 in place of the earlier one, and DisconnectCheck
        /// sets the slot back to null.
        /// </summary>
        private TcpClient[] clients;                //It only allows 1 client at a time for now.
        /// <summary>
        /// Read from LocalEndpoint before Start, so it holds the configured host and port for the
        /// startup log line.
        /// </summary>
        private IPEndPoint serverInfo;
        private byte[] policyFile;
        /// <summary>
        /// Cleared on each new connection, so text left over from one client is never answered to
        /// the next.
        /// </summary>
        private string pending = "";                //Text read from the client and not yet handled

        private UTF8Encoding utf8Encoding;          //Used to convert between string and utf8 byte array
        /// <summary>
        /// UTF-16 encoder used only to turn the default-task resource string into a stream for
        /// XmlSerializer.
        /// </summary>
        private UnicodeEncoding unicodeEncoding;

        private Thread transmitThread;
        private Thread disconnectThread;
        /// <summary>
        /// Both loops run until Stop or Close clears these flags; each loop checks its flag once
        /// per pass.
        /// </summary>
        private bool enableTransmitThread;
        private bool enableDisconnectThread;

        /// <summary>
        /// Starts as the data folder, but the constructor changes it to the full data.xml path,
        /// which UpdateDataXml writes to.
        /// </summary>
        public string applicationDataPath;
        public string taskPath;


        /// <summary>
        /// Builds the listener without starting it, loads saved applications through
        /// fixedApplication and parses the default tasks; Start must be called afterwards before
        /// any client is accepted.
        /// </summary>
        public SocketServer ()
	    {
            //Setup file paths
            applicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The folder is created up front so later writes of data.xml have a place to go.
            applicationDataPath = Path.Combine(applicationDataPath, "RalvoVia, Inc.");
            applicationDataPath = Path.Combine(applicationDataPath, "CogniScore Connector");
            if (!Directory.Exists(applicationDataPath))
                Directory.CreateDirectory(applicationDataPath);

            //Init unicode/utf8 encoders
            utf8Encoding = new UTF8Encoding();
            unicodeEncoding = new UnicodeEncoding();

            applications = new Dictionary<string, Application>();

            IPAddress ipAddress = IPAddress.Parse(HOST);

            //Initialize the TCP server
            server = new TcpListener(ipAddress, PORT);
            serverInfo = (IPEndPoint) server.LocalEndpoint;
            // One slot: TransmitData only ever fills index 0.
            clients = new TcpClient[1];

            //Read cross-domain file content
            handshakeFile = Resource.crossdomain;
            // Encoded once at startup; every policy request gets the same bytes.
            handshakeBytes = utf8Encoding.GetBytes(handshakeFile);

            //Local policy file with a null terminator. Flash likes it this way. No, I don't know why.
            policyFile = new byte[handshakeBytes.Length+1];
            Array.Copy(handshakeBytes, policyFile, handshakeBytes.Length);
            // Example: a 100-byte handshake gives a 101-byte policyFile whose last byte is 0.
            policyFile[policyFile.Length-1] = 0;

            //Read data.xml
            applicationDataPath = Path.Combine(applicationDataPath, "data.xml");
            // Without the file, applications stays empty and the first registration creates
            // data.xml.
            if (File.Exists(applicationDataPath))
            {
                // FileShare.None keeps other processes from opening data.xml while it is read.
                Stream reader = new FileStream(applicationDataPath, FileMode.Open, FileAccess.Read, FileShare.None);
                XmlSerializer deserializer = new XmlSerializer(typeof(Application[]));
                try
                {
                    // The setter adds each loaded Application to applications by its appKey; an
                    // exception thrown there, such as a repeated key, is reported by XmlSerializer
                    // as InvalidOperationException and so reaches the catch below.
                    fixedApplication = (Application[])deserializer.Deserialize(reader);
                }
                catch (InvalidOperationException e)
                {
                    Console.WriteLine(e.Message);

                    //Keep the unreadable file, the next save writes a new data.xml
                    reader.Close();
                    // The third argument lets this copy overwrite an earlier data.xml.bak.
                    File.Copy(applicationDataPath, applicationDataPath + ".bak", true);
                }
                reader.Close();
            }

            //Read RalvoVia default tasks
            MemoryStream reader2 = new MemoryStream(unicodeEncoding.GetBytes(Resource.RalvoViaTasks));
            XmlSerializer deserializer2 = new XmlSerializer(typeof(Task[]));
            // Parsed once; each application later gets its own copies through
            // PopulateRalvoViaTasks, so the completed flags in this array stay false.
            ralvoViaTasks = (Task[])deserializer2.Deserialize(reader2);
            reader2.Close();
	    }

        /// <summary>
        /// When the object is collected, progress is written once more and the listener is stopped.
        /// </summary>
        ~SocketServer()
        {
            this.UpdateDataXml();
            this.Close();
        }

        /// <summary>
        /// Starts the server, indefinitely loops until the stop method is called
        /// </summary>
        public void Start()
        {
            // The flags are set before the threads start so their loops do not exit on the first
            // check.
            enableTransmitThread = true;
            enableDisconnectThread = true;

            // The listener must be started before Pending and AcceptTcpClient in TransmitData can
            // be used.
            server.Start();

            // A thread from an earlier Start that is still alive is reused: with its flag set back
            // to true, its loop simply continues, so Stop followed quickly by Start does not
            // create a second loop.
            if (transmitThread == null || !transmitThread.IsAlive)
            {
                transmitThread = new Thread(new ThreadStart(this.TransmitData));
                transmitThread.Start();
            }

            if (disconnectThread == null || !disconnectThread.IsAlive)
            {
                disconnectThread = new Thread(new ThreadStart(this.DisconnectCheck));
                disconnectThread.Start();
            }

            // Raised after both worker threads are running.
            ServerStarted(this, new ServerEventArgs(server));
            Console.WriteLine("Server started on " + serverInfo.Address + ":" + serverInfo.Port);
        }

        /// <summary>
        /// Runs on its own thread: accepts a waiting connection, reads what the client sent into
        /// pending, cuts off the first request with RequestLength, answers it on the same stream,
        /// then sleeps TRANSMIT_INTERVAL.
        /// </summary>
        private void TransmitData()
        {
            while (enableTransmitThread)
            {
                // Pending does not block, so the loop keeps serving the current client while
                // nobody is connecting.
                if (server.Pending())
                {
                    clients[0] = server.AcceptTcpClient();
                    pending = "";

                    try
                    {
                        // RemoteEndPoint throws SocketException if the peer is already gone, so
                        // only the log line is guarded.
                        IPEndPoint clientEndPoint = (IPEndPoint)clients[0].Client.RemoteEndPoint;
                        Console.WriteLine("Client connected from " + clientEndPoint.Address + ":" + clientEndPoint.Port);
                    }
                    catch (SocketException e)
                    {
                        //The client has already reset the connection
                        Console.WriteLine(e.Message);
                    }

                    // Raised even when the endpoint could not be logged.
                    ClientConnected(this, new ClientEventArgs(clients[0]));
                }

                foreach (TcpClient c in clients)
                {
                    // Connected reflects the last operation on the socket, so a client that has
                    // just gone away can still pass here; read errors below are caught.
                    if (c != null && c.Connected) 
                    {
                        NetworkStream s = c.GetStream();

                        // Leftover text in pending starts a pass even with no new bytes, so queued
                        // requests are answered one per interval; with three requests sent
                        // together, the third is answered about one second after the first.
                        if (s.DataAvailable || pending.Length > 0)
                        {
                            //Read everything and convert it to an ASCII string
                            byte[] msg = new byte[1024];
                            try
                            {
                                // Reads until nothing more is buffered; bytes are decoded as
                                // ASCII, so any byte above 127 becomes '?'.
                                while (s.DataAvailable)
                                {
                                    int k = s.Read(msg, 0, 1024);
                                    pending += Encoding.ASCII.GetString(msg, 0, k);
                                }
                            }
                            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                            {
                                //The client reset the connection or the disconnect thread closed it
                                Console.WriteLine(e.Message);
                                // continue moves to the next client, so the text already in
                                // pending waits for the next pass.
                                continue;
                            }

                            //One request at a time: a request after the first JSON object waits for the next pass
                            int length = RequestLength(pending);
                            // Trim drops surrounding whitespace such as a newline between
                            // requests.
                            string sMsg = pending.Substring(0, length).Trim();
                            // If no '{' follows, the rest is discarded, e.g. a trailing newline;
                            // an unfinished object makes length the whole text, so it is parsed as
                            // it is and pending is emptied.
                            pending = pending.IndexOf('{', length) < 0 ? "" : pending.Substring(length);

                            /*If it contains a policy file request*/
                            if (sMsg.Contains("<policy-file-request/>"))
                            {
                                IPEndPoint clientEndPoint = (IPEndPoint)c.Client.RemoteEndPoint;
                                Console.WriteLine("Policy file requested by " + clientEndPoint.Address + ":" + clientEndPoint.Port);
                                // A policy request has no braces, so RequestLength took the whole
                                // text; the zero-terminated policy is sent and no JSON reply
                                // follows.
                                s.Write(policyFile, 0, policyFile.Length);
                                continue;
                            }

                            /*Else parse it in to a request*/
                            Console.WriteLine("Received: " + sMsg);
                            BaseClientRequest request = null;

                            try
                            {
                                // The base import reads only method and appKey; each case below
                                // imports sMsg again as the subclass it needs.
                                request = (BaseClientRequest)JsonConvert.Import(typeof(BaseClientRequest), sMsg);

                                //Respond to known methods
                                switch (request.method)
                                { 
                                    // A known appKey is answered Ok; an unknown one gets NeedInfo,
                                    // which asks the client to send SendAppInfo next.
                                    case BaseClientRequest.Methods.Identify:
                                        if (applications.ContainsKey(request.appKey))
                                        {
                                            WriteObjectToStream(s, new ServerResponse(ServerResponse.StatusTypes.Ok));
                                            ApplicationConnected(this, new AppInfoEventArgs(applications[request.appKey]));
                                        }
                                        else
                                            WriteObjectToStream(s, new ServerResponse(ServerResponse.StatusTypes.NeedInfo));
                                        break;
                                    case BaseClientRequest.Methods.SendAppInfo:
                                        // Importing the same text again gives appName and tasks on
                                        // top of the base fields.
                                        AppInfoRequest appInfo = (AppInfoRequest)JsonConvert.Import(typeof(AppInfoRequest), sMsg);

                                        //Remove old application information and start the tasks from scratch
                                        if (applications.ContainsKey(request.appKey))
                                            applications.Remove(request.appKey);

						                //Build the Application object
                                        Application app = new Application(appInfo.appName);
                                        // Fresh copies of the default tasks, none completed, so
                                        // registering again resets their progress.
                                        app.PopulateRalvoViaTasks(ralvoViaTasks);
                                        if (appInfo.tasks != null)
                                        {
                                            foreach (Task t in appInfo.tasks)
                                            {
							                    // Skips null or unnamed tasks and any named Default;
							                    // when a name repeats, the first task with it is
							                    // kept.
							                    if (t != null && t.taskName != null && t.taskName != "Default" && !app.appTasks.ContainsKey(t.taskName))
							                    {
							                        app.appTasks.Add(t.taskName, t);
							                    }
                                            }
                                        }
                                        app.appKey = request.appKey;

                                        // Cannot collide, since any entry under this key was
                                        // removed above.
                                        applications.Add(request.appKey, app);

                                        WriteObjectToStream(s, new ServerResponse(ServerResponse.StatusTypes.Ok));
                                        AppInfoReceived(this, new AppInfoEventArgs(app));
                                        // The whole application list is rewritten to data.xml
                                        // after each registration.
                                        this.UpdateDataXml();
                                        break;
                                    case BaseClientRequest.Methods.GetTask:
                                        AchievementRequest getTaskRequest = (AchievementRequest)JsonConvert.Import(typeof(AchievementRequest), sMsg);
                                        
                                        //First check the app key
                                        if (!applications.ContainsKey(request.appKey))
                                        {
                                            // A request for an unregistered key gets InvalidAppKey
                                            // here, not NeedInfo.
                                            WriteErrorToStream(s, ErrorResponse.ErrorTypes.InvalidAppKey);
                                            break;
                                        }

                                        //Get the app
                                        Application theApp = applications[request.appKey];

                                        //we need to know if the task is ralvovia's task first
                                        if (theApp.ralvoViaTasks.ContainsKey(getTaskRequest.taskName))
                                        {
                                            // Default tasks are looked up first, so an app task
                                            // with the same name is never returned here or
                                            // completed below.
                                            WriteObjectToStream(s, theApp.ralvoViaTasks[getTaskRequest.taskName]);
                                        }
                                        else if (theApp.appTasks.ContainsKey(getTaskRequest.taskName))
                                        {
                                            WriteObjectToStream(s, theApp.appTasks[getTaskRequest.taskName]);
                                        }
                                        else
                                            WriteErrorToStream(s, ErrorResponse.ErrorTypes.InvalidTaskName);

                                        break;
                                    case BaseClientRequest.Methods.CompleteTask:
                                        AchievementRequest completeTaskRequest = (AchievementRequest)JsonConvert.Import(typeof(AchievementRequest), sMsg);
                                        Console.WriteLine("Complete Task");
                                        //First check the app key
                                        if (!applications.ContainsKey(request.appKey))
                                        {
                                            WriteErrorToStream(s, ErrorResponse.ErrorTypes.InvalidAppKey);
                                            break;
                                        }

                                        //Get the app
                                        Application theApp2 = applications[request.appKey];

                                        //we need to know if the task is ralvovia's task first
                                        if (theApp2.ralvoViaTasks.ContainsKey(completeTaskRequest.taskName))
                                        {
                                            Task completeTask = theApp2.ralvoViaTasks[completeTaskRequest.taskName];

                                            //Let's have the app do whatever it is it wants to do when the task is completed
                                            if (!completeTask.completed)
                                            {
                                                completeTask.completed = true;
                                                TaskComplete(this, new TaskEventArgs(completeTask));
                                            }
                                            // The reply is the task itself, with completed now
                                            // true.
                                            WriteObjectToStream(s, completeTask);
                                        }
                                        else if (theApp2.appTasks.ContainsKey(completeTaskRequest.taskName))
                                        {
                                            Task completeTask2 = theApp2.appTasks[completeTaskRequest.taskName];

                                            //Let's have the app do whatever it is it wants to do when the task is completed
                                            if (!completeTask2.completed)
                                            {
                                                completeTask2.completed = true;
                                                TaskComplete(this, new TaskEventArgs(completeTask2));
                                            }
                                            WriteObjectToStream(s, completeTask2);
                                        }
                                        else
                                        {
                                            WriteErrorToStream(s, ErrorResponse.ErrorTypes.InvalidTaskName);
                                            // Breaking out here skips the save, so data.xml is
                                            // only rewritten when a task was found.
                                            break;
                                        }

                                        // Runs even when the task was already complete.
                                        this.UpdateDataXml();
                                        
                                        break; 
                                    default:
                                        // Also reached for Invalid, the value a request without a
                                        // method keeps from the BaseClientRequest constructor.
                                        WriteErrorToStream(s, ErrorResponse.ErrorTypes.UnknownMethod);
                                        break;
                                }
                            }
                            catch (Jayrock.Json.JsonException e)
                            {
                                // Conversion errors whose text contains "requested value" are
                                // answered as UnknownMethod, and all other JSON errors as
                                // BadRequestFormat.
                                Console.WriteLine(e);

                                //Parsing/conversion failed, send an error back
                                if (e.ToString().Contains("requested value"))
                                    WriteErrorToStream(s, ErrorResponse.ErrorTypes.UnknownMethod);
                                else
                                    WriteErrorToStream(s, ErrorResponse.ErrorTypes.BadRequestFormat);
                            }
                            catch (ArgumentException e)
                            {
                                // ArgumentNullException from ContainsKey on a null appKey or
                                // taskName derives from ArgumentException and ends up here.
                                Console.WriteLine(e);

                                //Missing key or task name in the request
                                WriteErrorToStream(s, ErrorResponse.ErrorTypes.BadRequestFormat);
                            }
                        }
                    }
                }

                //Sets how often the socket broadcasts data (if available)
                Thread.Sleep(TRANSMIT_INTERVAL);
            }
            // Reached once enableTransmitThread is false, at most one TRANSMIT_INTERVAL after Stop
            // or Close plus any request still in progress.
            Console.WriteLine("Exiting Transmit Thread.");
        }

        /// <summary>
        /// Recomputes score from scratch over a snapshot of all applications. Example: one app with
        /// a completed default task worth 10 and an open app task worth 5 gives 10.
        /// </summary>
        public void UpdateTotalScore()
        {
            double sum = 0;
            foreach (Application app in this.fixedApplication)
            {
                foreach (Task appTask in app.fixedAppTasks)
                {
                    if (appTask.completed)
                        sum += appTask.value;
                }

                foreach (Task appTask in app.fixedRalvoViaTasks)
                {
                    if (appTask.completed)
                        sum += appTask.value;
                }
            }

            this.score = sum;
        }

        /// <summary>
        /// Overwrites data.xml with every registered application, including their default and app
        /// tasks and completed flags; called from the transmit thread and from the finalizer.
        /// </summary>
        public void UpdateDataXml()
        {
            Console.WriteLine("Updating data.xml...");
                    
            // FileMode.Create truncates an existing file, so each write replaces the whole
            // content.
            Stream writer = new FileStream(applicationDataPath, FileMode.Create, FileAccess.Write, FileShare.None);
            XmlSerializer serializer = new XmlSerializer(typeof(Application[]));
            
            // fixedApplication returns a new array, so later changes to applications do not affect
            // this write.
            serializer.Serialize(writer, this.fixedApplication);
            writer.Close();

            Console.WriteLine("Update data.xml complete.");
        }

        /// <summary>
        /// Runs on its own thread, checking each client slot every DISCONNECT_INTERVAL and closing
        /// clients whose socket has ended.
        /// </summary>
        private void DisconnectCheck()
        {
            while (enableDisconnectThread)
            {
                for (int i = 0; i < clients.Length; i++)
                {
                    if (clients[i] != null)
                    {
                        bool disconnect = false;
                        TcpClient testClient = clients[i];
                        // With a zero timeout, Poll returns at once; it is true when data is
                        // readable or the connection was closed or reset.
                        if (testClient.Client.Poll(0, SelectMode.SelectRead))
                        {
                            byte[] buf = new byte[1];
                            try
                            {
                                // Peek does not consume, so real request bytes stay for
                                // TransmitData; 0 bytes read means the peer closed the connection.
                                if (testClient.Client.Receive(buf, SocketFlags.Peek) == 0)
                                {
                                    disconnect = true;
                                }
                            }
                            catch (SocketException se)
                            {
                                // An error here is only logged; disconnect stays false and the
                                // Connected check below decides.
                                Console.WriteLine(se.Message);
                            }
                        }

                        if (disconnect || !testClient.Connected)
                        {
                            Console.WriteLine("Client disconnected");

                            // Raised before Close, so handlers get the client before it is closed.
                            ClientDisconnected(this, new ClientEventArgs(clients[i]));

                            testClient.Close();
                            // Emptying the slot stops TransmitData from reading this client;
                            // closing it can make a read in progress there throw.
                            clients[i] = null;
                        }
                    }
                }

                Thread.Sleep(DISCONNECT_INTERVAL);
            }
        }
        
        /// <summary>
        /// Convenience function, stops both the server and the transmit loop
        /// </summary>
        public void Stop()
        {
            // Stops accepting connections; the loops keep running until their next flag check.
            server.Stop();
            ServerStopped(this, new ServerEventArgs(server));
            enableTransmitThread = false;
            enableDisconnectThread = false;
        }

        /// <summary>
        /// Length of the first request in the text: up to the end of its first JSON object, or all of it
        /// </summary>
        private static int RequestLength(string text)
        {
            // Counts brace depth outside string literals and returns the index just past the brace
            // that brings the depth back to 0. Example: {"a":"}"}x returns 9, since the brace
            // inside quotes is ignored.
            int depth = 0;
            bool inString = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (inString)
                {
                    // A backslash inside a string skips the next character, so an escaped quote
                    // does not end the string.
                    if (text[i] == '\\')
                        i++;
                    else if (text[i] == '"')
                        inString = false;
                }
                else if (text[i] == '"')
                    inString = true;
                else if (text[i] == '{')
                    depth++;
                else if (text[i] == '}' && --depth == 0)
                    return i + 1;
            }
            // Text with no balanced object, including text with no braces at all, counts as one
            // request.
            return text.Length;
        }

        private void WriteErrorToStream(NetworkStream s, ErrorResponse.ErrorTypes e)
        {
            WriteStringToStream(s, JsonConvert.ExportToString(new ErrorResponse(e)));
        }

        private void WriteObjectToStream(NetworkStream s, object o)
        {
            WriteStringToStream(s, JsonConvert.ExportToString(o));
        }

        private void WriteStringToStream(NetworkStream s, string content)
        {
            // Replies are encoded as UTF-8, while requests are read as ASCII.
            byte[] buf = utf8Encoding.GetBytes(content);
            try
            {
                s.Write(buf, 0, buf.Length);
            }
            catch (Exception e) when (e is ObjectDisposedException || e is IOException)
            {
                // A failed write is logged and dropped, so a client that went away does not stop
                // the transmit loop; the Sending line is written only after a successful write.
                Console.WriteLine(e.Message);
                return;
            }

            Console.WriteLine("Sending: " + content);
        }

        /// <summary>
        /// Stops the server and both worker loops when the application closes
        /// </summary>
        public void Close()
        {
            // Unlike Stop, Close raises no ServerStopped event.
            Console.WriteLine("Closing the application");
            server.Stop();
            enableTransmitThread = false;
            enableDisconnectThread = false;
        }
        
        #region Events 

        //EventHandlers
        public event EventHandler ServerStarted = delegate(object sender, EventArgs e) { };
        /// <summary>
        /// Each event starts with an empty handler, so raising it with no subscribers does not
        /// throw.
        /// </summary>
        public event EventHandler ServerStopped = delegate(object sender, EventArgs e) { };   
        public event EventHandler ClientConnected = delegate(object sender, EventArgs e) { };
        public event EventHandler ClientDisconnected = delegate(object sender, EventArgs e) { };
        public event EventHandler AppInfoReceived = delegate(object sender, EventArgs e) { };   
        public event EventHandler TaskComplete = delegate(object sender, EventArgs e) { };
        public event EventHandler ApplicationConnected = delegate(object sender, EventArgs e) { };

        //custom EventArgs
        public class ClientEventArgs : EventArgs
        {
            /// <summary>
            /// Handlers receive plain EventArgs and must cast to this type to reach the client.
            /// </summary>
            public TcpClient client;

            public ClientEventArgs(TcpClient client)
            {
                this.client = client;
            }
        };

        public class ServerEventArgs : EventArgs
        {
            public TcpListener server;
            
            public ServerEventArgs(TcpListener server)
            {
                this.server = server;
            }
        };

        public class AppInfoEventArgs : EventArgs
        {
            /// <summary>
            /// AppInfoReceived and ApplicationConnected both carry the Application as stored in
            /// applications.
            /// </summary>
            public Application app;

            public AppInfoEventArgs(Application app)
            {
                this.app = app;
            }
        }

        public class TaskEventArgs : EventArgs
        {
            /// <summary>
            /// The same Task object the application stores, so handlers see it already marked
            /// completed.
            /// </summary>
            public Task task;

            public TaskEventArgs(Task task)
            {
                this.task = task;
            }
        }
        #endregion

        /// <summary>
        /// Stored with XmlSerializer: name and appKey as fields, and the two task dictionaries
        /// through the array properties below.
        /// </summary>
        public class Application
        {
            public string name;
            public string appKey;
            [XmlIgnore]
            public Dictionary<string, Task> appTasks;
            [XmlIgnore]
            public Dictionary<string, Task> ralvoViaTasks;

            /// <summary>
            /// XmlSerializer needs this parameterless constructor; it also creates both
            /// dictionaries before the array setters add to them.
            /// </summary>
            public Application() : this("") { }

            public Application(string name)
            {
                //the xml object must contain a default constructor in order for it to be serialized
                this.name = name;
                this.ralvoViaTasks = new Dictionary<string, Task>(); //don't want this to be serialized to XML
                this.appTasks = new Dictionary<string, Task>();
            }

            public void PopulateRalvoViaTasks(Task[] tasks)
            {
                foreach (Task task in tasks)
                {
                    // Each template task is copied, so completing a task in one application leaves
                    // other applications and the template untouched; a repeated taskName makes Add
                    // throw.
                    ralvoViaTasks.Add(task.taskName, new Task(task.taskName, task.description, task.value));
                }
            }

            /// <summary>
            /// The getter returns a new array of the dictionary's values; the setter adds to the
            /// existing dictionary instead of replacing it, which is how XmlSerializer fills it on
            /// load.
            /// </summary>
            public Task[] fixedAppTasks
            {
                get
                {
                    Task[] array = new Task[appTasks.Values.Count];
                    appTasks.Values.CopyTo(array, 0);
                    return array;
                }
                set
                {
                    foreach (Task task in value)
                    {
                        appTasks.Add(task.taskName, task);
                    }
                }
            }

            /// <summary>
            /// Same pattern for the default tasks, so their completed flags are kept across a
            /// restart.
            /// </summary>
            public Task[] fixedRalvoViaTasks
            {
                get
                {
                    Task[] array = new Task[ralvoViaTasks.Values.Count];
                    ralvoViaTasks.Values.CopyTo(array, 0);
                    return array;
                }
                set
                {
                    foreach (Task task in value)
                    {
                        ralvoViaTasks.Add(task.taskName, task);
                    }
                }
            }   
        }

        /// <summary>
        /// Snapshot of applications for XmlSerializer; the setter adds each loaded entry, keyed by
        /// its appKey, to the existing dictionary.
        /// </summary>
        public Application[] fixedApplication
        {
            get
            {
                Application[] array = new Application[applications.Count];
                applications.Values.CopyTo(array, 0);
                return array;
            }
            set
            {
                foreach (Application app in value)
                {
                    applications.Add(app.appKey, app);
                }
            }
        }
    }
}
