/*
 * Drives WebSocketBridge against a local echo server the way a native caller would, through
 * function pointers to callbacks that log each call as a string into one shared queue. Each case
 * drains the queue, starts a fresh server on a free port, then reads callbacks one by one with a
 * five-second wait, so the assertions check which callbacks fire and in what order.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using WebSocketSharp.Server;
using Xunit;

// WebSocketBridge holds one static socket, so all its cases stay in this class and run in turn.
public class WebSocketBridgeTests : IDisposable
{
    /// <summary>
    /// Static so the static callback delegates can write to it, and TryTake with a timeout lets
    /// Next wait for each call.
    /// </summary>
    private static readonly BlockingCollection<string> calls = new BlockingCollection<string>();
    /// <summary>
    /// Static fields keep these delegates reachable, so the pointers handed to the bridge stay
    /// valid across cases.
    /// </summary>
    private static WebSocketBridge.OnOpenCallback onOpen = () => calls.Add("open");
    private static WebSocketBridge.OnMessageCallback onMessage = (msg, binary) => calls.Add("message " + msg + " " + binary);
    private static WebSocketBridge.OnErrorCallback onError = msg => calls.Add("error " + msg);
    private static WebSocketBridge.OnCloseCallback onClose = msg => calls.Add("close " + msg);

    private readonly WebSocketServer server;
    private readonly int port = FreePort();

    public WebSocketBridgeTests()
    {
        string old;
        // Drains calls left over from an earlier case, so Next sees only this case's callbacks.
        while (calls.TryTake(out old)) { }
        server = EchoServer.Program.Start(port);
    }

    public void Dispose()
    {
        server.Stop();
    }

    private static int FreePort()
    {
        // Port 0 makes the system pick an unused port, and stopping the listener frees it for the
        // server or, in the refused case, leaves it with nothing listening.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static void Initialize(string url)
    {
        WebSocketBridge.Initialize(url, "http://127.0.0.1",
            Marshal.GetFunctionPointerForDelegate(onOpen), Marshal.GetFunctionPointerForDelegate(onMessage),
            Marshal.GetFunctionPointerForDelegate(onError), Marshal.GetFunctionPointerForDelegate(onClose));
    }

    private static string Next()
    {
        string call;
        Assert.True(calls.TryTake(out call, 5000), "no callback within 5 s");
        return call;
    }

    [Fact]
    public void ConnectEchoesMessagesInOrderThenCloses()
    {
        Initialize("ws://127.0.0.1:" + port + "/");
        WebSocketBridge.Connect();
        Assert.Equal("open", Next());

        WebSocketBridge.SendMessage("hello");
        WebSocketBridge.SendMessage("world");
        Assert.Equal("message hello False", Next());
        Assert.Equal("message world False", Next());

        WebSocketBridge.Close();
        Assert.StartsWith("close", Next());
    }

    [Fact]
    public void ConnectWhileOpenReachesErrorCallback()
    {
        Initialize("ws://127.0.0.1:" + port + "/");
        WebSocketBridge.Connect();
        Assert.Equal("open", Next());

        WebSocketBridge.Connect();
        Assert.StartsWith("error ", Next());
        WebSocketBridge.Close();
    }

    [Fact]
    public void RefusedConnectionBringsCloseWithReasonAndNoOpen()
    {
        // Nothing listens on a freshly freed port, so the connection is refused.
        Initialize("ws://127.0.0.1:" + FreePort() + "/");
        WebSocketBridge.Connect();

        string call = Next();
        Assert.StartsWith("close ", call);
        // The close reason must not be empty, and nothing else may be queued, so no open callback
        // fired.
        Assert.NotEqual("close ", call);
        Assert.Empty(calls);
    }

    [Fact]
    public void InitializeFailureReachesErrorCallback()
    {
        Initialize("not a url");
        Assert.StartsWith("error ", Next());

        // A zero open pointer with a valid URL must also be reported through the error callback.
        WebSocketBridge.Initialize("ws://127.0.0.1:" + port + "/", "http://127.0.0.1",
            IntPtr.Zero, Marshal.GetFunctionPointerForDelegate(onMessage),
            Marshal.GetFunctionPointerForDelegate(onError), Marshal.GetFunctionPointerForDelegate(onClose));
        Assert.StartsWith("error ", Next());
        Assert.Empty(calls);
    }
}
