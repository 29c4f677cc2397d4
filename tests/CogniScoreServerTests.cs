/*
 * Drives SocketServer over a loopback TCP connection on port 23854 and checks its JSON replies,
 * the events it raises and the data.xml it writes. Each test instance points XDG_DATA_HOME at a
 * fresh temp folder, so one test's saved applications don't reach another. StartServer hooks the
 * listed events into a locked list, starts the server and connects one client. Send writes one
 * request and returns whatever a single read yields, so each request is expected to draw exactly
 * one reply. Dispose closes the client, then the server, then pauses before the next test binds
 * the same port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RalvoVia.CogniScoreConnector;
using Xunit;

public class CogniScoreServerTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the GUID gives every test its own data folder;
    /// the N format leaves only hex digits, with no dashes.
    /// </summary>
    private readonly string dataHome = Path.Combine(Path.GetTempPath(), "csc-" + Guid.NewGuid().ToString("N"));
    private readonly List<string> events = new List<string>();
    private SocketServer server;
    private TcpClient client;

    /// <summary>
    /// Win appears twice and one task is named Default; the tests below expect only the first Win
    /// (value 5) to be kept and Default to stay out of appTasks.
    /// </summary>
    private const string AppInfo = "{\"method\":\"SendAppInfo\",\"appKey\":\"k1\",\"appName\":\"Game\",\"tasks\":[" +
        "{\"taskName\":\"Win\",\"description\":\"Win once\",\"value\":5},{\"taskName\":\"Win\",\"description\":\"again\",\"value\":9}," +
        "{\"taskName\":\"Default\",\"description\":\"d\",\"value\":1}]}";

    public CogniScoreServerTests()
    {
        // LocalApplicationData follows XDG_DATA_HOME under Mono: data.xml goes to a folder of the test's own.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
    }

    private string DataXml => Path.Combine(dataHome, "RalvoVia, Inc.", "CogniScore Connector", "data.xml");

    private void StartServer()
    {
        server = new SocketServer();
        // The names must match public events of SocketServer exactly: GetEvent returns null for a
        // misspelt one, and the AddEventHandler call then throws NullReferenceException.
        foreach (string name in new[] { "ServerStarted", "ServerStopped", "ClientConnected", "ClientDisconnected", "AppInfoReceived", "ApplicationConnected", "TaskComplete" })
        {
            string n = name;
            // Handlers run on server threads while Count and WaitFor read from the test thread,
            // hence the lock on the shared list.
            typeof(SocketServer).GetEvent(n).AddEventHandler(server, new EventHandler((s, e) => { lock (events) events.Add(n); }));
        }
        server.Start();
        client = new TcpClient("127.0.0.1", 23854);
        // With a 5 s receive timeout, a request that draws no reply makes Read throw IOException
        // instead of hanging the test.
        client.ReceiveTimeout = 5000;
    }

    private string Send(string message)
    {
        NetworkStream s = client.GetStream();
        byte[] bytes = Encoding.UTF8.GetBytes(message);
        s.Write(bytes, 0, bytes.Length);
        byte[] buf = new byte[4096];
        // A single Read: a reply split across packets would come back cut short, and a reply still
        // queued from an earlier request would be returned here instead.
        int n = s.Read(buf, 0, buf.Length);
        return Encoding.UTF8.GetString(buf, 0, n);
    }

    private int Count(string name)
    {
        lock (events) return events.FindAll(e => e == name).Count;
    }

    private static bool WaitFor(Func<bool> condition)
    {
        // Polls up to 100 times at 50 ms, about 5 s, then checks once more so the result reflects
        // the final state.
        for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
        return condition();
    }

    public void Dispose()
    {
        if (client != null) client.Close();
        if (server != null) server.Close();
        // Gives the server time to release port 23854 before the next test's StartServer binds it.
        Thread.Sleep(600);
    }

    [Fact]
    public void PolicyFileRequestGetsThePolicyEndedByNul()
    {
        StartServer();
        string reply = Send("<policy-file-request/>");
        Assert.Contains("<allow-access-from domain=\"*\" to-ports=\"*\" />", reply);
        Assert.EndsWith("</cross-domain-policy>\0", reply);
    }

    [Fact]
    public void IdentifyNeedsInfoUntilTheAppIsSent()
    {
        StartServer();
        // An unknown appKey answers NeedInfo; after SendAppInfo the same key answers Ok and raises
        // ApplicationConnected once.
        Assert.Equal("{\"status\":\"NeedInfo\"}", Send("{\"method\":\"Identify\",\"appKey\":\"k1\"}"));
        Assert.Equal("{\"status\":\"Ok\"}", Send(AppInfo));
        Assert.Equal("{\"status\":\"Ok\"}", Send("{\"method\":\"Identify\",\"appKey\":\"k1\"}"));
        Assert.True(WaitFor(() => Count("ApplicationConnected") == 1));
    }

    [Fact]
    public void SendAppInfoRegistersDefaultAndOwnTasks()
    {
        StartServer();
        Assert.Equal("{\"status\":\"Ok\"}", Send(AppInfo));
        Assert.True(WaitFor(() => Count("AppInfoReceived") == 1));
        SocketServer.Application app = server.applications["k1"];
        Assert.Equal("Game", app.name);
        // Of the two Win entries only the first is kept, and Default is not added to appTasks;
        // ralvoViaTasks holds the server's own three tasks.
        Assert.Equal(new[] { "Win" }, app.appTasks.Keys);
        Assert.Equal(5, app.appTasks["Win"].value);
        Assert.Equal(3, app.ralvoViaTasks.Count);
        // The Identify reply comes after the SendAppInfo write to data.xml has finished, so the
        // file can be read right after it.
        Send("{\"method\":\"Identify\",\"appKey\":\"k1\"}");
        Assert.Contains("<name>Game</name>", File.ReadAllText(DataXml));
    }

    [Fact]
    public void GetTaskAnswersDefaultAndAppTasksOrAnError()
    {
        StartServer();
        Send(AppInfo);
        // FirstLaunch is one of the server's own tasks, answered with its fixed description and
        // value 10 even though AppInfo never lists it.
        Assert.Equal("{\"taskName\":\"FirstLaunch\",\"description\":\"Launch the application for the first time\",\"value\":10,\"completed\":false}",
            Send("{\"method\":\"GetTask\",\"appKey\":\"k1\",\"taskName\":\"FirstLaunch\"}"));
        Assert.Equal("{\"taskName\":\"Win\",\"description\":\"Win once\",\"value\":5,\"completed\":false}",
            Send("{\"method\":\"GetTask\",\"appKey\":\"k1\",\"taskName\":\"Win\"}"));
        Assert.Equal("{\"error\":\"InvalidAppKey\"}", Send("{\"method\":\"GetTask\",\"appKey\":\"nope\",\"taskName\":\"Win\"}"));
        Assert.Equal("{\"error\":\"InvalidTaskName\"}", Send("{\"method\":\"GetTask\",\"appKey\":\"k1\",\"taskName\":\"Lose\"}"));
    }

    [Fact]
    public void CompleteTaskCompletesOnceAndSaves()
    {
        StartServer();
        Send(AppInfo);
        string done = "{\"taskName\":\"Win\",\"description\":\"Win once\",\"value\":5,\"completed\":true}";
        Assert.Equal(done, Send("{\"method\":\"CompleteTask\",\"appKey\":\"k1\",\"taskName\":\"Win\"}"));
        // Completing Win again returns the same body but raises no event, so the count of two
        // comes from Win once and FirstConnect once.
        Assert.Equal(done, Send("{\"method\":\"CompleteTask\",\"appKey\":\"k1\",\"taskName\":\"Win\"}"));
        Assert.Contains("\"completed\":true", Send("{\"method\":\"CompleteTask\",\"appKey\":\"k1\",\"taskName\":\"FirstConnect\"}"));
        Assert.Equal(2, Count("TaskComplete"));
        Assert.Equal("{\"error\":\"InvalidAppKey\"}", Send("{\"method\":\"CompleteTask\",\"appKey\":\"nope\",\"taskName\":\"Win\"}"));
        Assert.Equal("{\"error\":\"InvalidTaskName\"}", Send("{\"method\":\"CompleteTask\",\"appKey\":\"k1\",\"taskName\":\"Lose\"}"));
        // Each answer comes after the previous request's data.xml write, from the same thread.
        Assert.Contains("<completed>true</completed>", File.ReadAllText(DataXml));
    }

    [Fact]
    public void MalformedRequestsGetErrors()
    {
        StartServer();
        // A truncated object and a bare newline both fail parsing; well-formed requests with an
        // unrecognised method, including one named Invalid, get UnknownMethod instead.
        Assert.Equal("{\"error\":\"BadRequestFormat\"}", Send("{\"method\":"));
        Assert.Equal("{\"error\":\"BadRequestFormat\"}", Send("\n"));
        Assert.Equal("{\"error\":\"UnknownMethod\"}", Send("{\"method\":\"Invalid\",\"appKey\":\"k1\"}"));
        Assert.Equal("{\"error\":\"UnknownMethod\"}", Send("{\"method\":\"Dance\",\"appKey\":\"k1\"}"));
    }

    [Fact]
    public void LongAndBackToBackRequestsAreEachAnswered()
    {
        StartServer();
        // The 2000-character description makes the request span more than one read on the server
        // side, so the pieces must be joined before parsing; the stored length shows none was
        // lost.
        Assert.Equal("{\"status\":\"Ok\"}", Send(AppInfo.Replace("Win once", new string('x', 2000))));
        Assert.Equal(2000, server.applications["k1"].appTasks["Win"].description.Length);
        // Two newline-separated requests in one write: the k1 reply is read here and the k2 reply
        // stays queued, so the next Send writes nothing and just reads that NeedInfo.
        Assert.Equal("{\"status\":\"Ok\"}", Send("{\"method\":\"Identify\",\"appKey\":\"k1\"}\n{\"method\":\"Identify\",\"appKey\":\"k2\"}"));
        Assert.Equal("{\"status\":\"NeedInfo\"}", Send(""));
    }

    [Fact]
    public void ClientsThatResetLeaveTheServerServing()
    {
        StartServer();
        Assert.True(WaitFor(() => Count("ClientConnected") == 1));
        // A zero linger timeout makes Close reset the connection, so the server sees a reset right
        // after a full request and then a second client that resets with no data at all.
        client.LingerState = new LingerOption(true, 0);
        client.GetStream().Write(Encoding.UTF8.GetBytes(AppInfo), 0, AppInfo.Length);
        client.Close();
        new TcpClient("127.0.0.1", 23854) { LingerState = new LingerOption(true, 0) }.Close();
        // After both resets, a new connection must still be accepted and answered.
        Thread.Sleep(1500);
        client = new TcpClient("127.0.0.1", 23854) { ReceiveTimeout = 5000 };
        Assert.Equal("{\"status\":\"NeedInfo\"}", Send("{\"method\":\"Identify\",\"appKey\":\"k2\"}"));
    }

    [Fact]
    public void AnUnreadableDataFileIsKeptAside()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(DataXml));
        // A truncated XML document that cannot be deserialized.
        File.WriteAllText(DataXml, "<ArrayOfApplication><Application>");
        StartServer();
        Assert.Equal("{\"status\":\"Ok\"}", Send(AppInfo));
        // The unreadable file is kept unchanged as data.xml.bak, and the server still accepts new
        // apps.
        Assert.Equal("<ArrayOfApplication><Application>", File.ReadAllText(DataXml + ".bak"));
    }

    [Fact]
    public void SavedAppsComeBackOnTheNextStart()
    {
        StartServer();
        Send(AppInfo);
        Send("{\"method\":\"CompleteTask\",\"appKey\":\"k1\",\"taskName\":\"Win\"}");
        Send("{\"method\":\"CompleteTask\",\"appKey\":\"k1\",\"taskName\":\"TenMinutes\"}");
        client.Close();
        server.Close();
        // Closing and pausing frees the port so the second StartServer can bind it, with data.xml
        // left in place for it to load.
        Thread.Sleep(600);

        StartServer();
        Assert.Equal("{\"status\":\"Ok\"}", Send("{\"method\":\"Identify\",\"appKey\":\"k1\"}"));
        // Completed flags come back from data.xml: Win was completed before the restart,
        // FirstLaunch never was.
        Assert.True(server.applications["k1"].appTasks["Win"].completed);
        Assert.False(server.applications["k1"].ralvoViaTasks["FirstLaunch"].completed);
        server.UpdateTotalScore();
        Assert.Equal(35, server.score);
    }

    [Fact]
    public void ClientAndServerEventsFireAndStopEndsTheServer()
    {
        StartServer();
        Assert.True(WaitFor(() => Count("ClientConnected") == 1));
        client.Close();
        Assert.True(WaitFor(() => Count("ClientDisconnected") == 1));
        server.Stop();
        // Only connection and lifecycle events fire in this test, in this order; the list is read
        // without the lock because Stop has already returned.
        Assert.Equal(new[] { "ServerStarted", "ClientConnected", "ClientDisconnected", "ServerStopped" }, events);
        Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 23854));
        // The client was already closed above; clearing it keeps Dispose from closing it again.
        client = null;
    }
}
