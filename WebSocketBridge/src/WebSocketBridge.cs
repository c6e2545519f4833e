/*
 * Connects native code to a single WebSocketSharp client held in static fields. Initialize turns
 * native function pointers into delegates, creates the socket and attaches handlers that forward
 * each socket event to the matching delegate. Connect, Close and SendMessage then act on that same
 * shared socket, so Initialize has to succeed before any of them is called.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using WebSocketSharp;

public class WebSocketBridge
{
    /// <summary>
    /// Native callbacks must use StdCall and accept strings marshalled as LPStr, so they must match
    /// these four signatures.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnOpenCallback();

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnMessageCallback([MarshalAs(UnmanagedType.LPStr)] string msg, bool binary);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnErrorCallback([MarshalAs(UnmanagedType.LPStr)] string msg);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnCloseCallback([MarshalAs(UnmanagedType.LPStr)] string msg);

    /// <summary>
    /// One shared socket per process; calling Initialize again closes it if open and replaces it.
    /// </summary>
    private static WebSocketSharp.WebSocket clientSocket;

    /// <summary>
    /// Initialize sets these, and the event handlers below call them with no null check.
    /// </summary>
    private static OnOpenCallback _onOpenCallback;
    private static OnMessageCallback _onMessageCallback;
    private static OnErrorCallback _onErrorCallback;
    private static OnCloseCallback _onCloseCallback;

    public static void Initialize([MarshalAs(UnmanagedType.LPStr)] string url,
        [MarshalAs(UnmanagedType.LPStr)] string origin, IntPtr OnOpen, IntPtr OnMessage, IntPtr OnError, IntPtr OnClose)
    {
        // Any failure here reaches the error callback and leaves no socket, so Connect, Close and
        // SendMessage throw until Initialize succeeds.
        try
        {
            // Only an open socket is closed before it is replaced; a socket in any other state is
            // simply dropped.
            if (clientSocket?.ReadyState == WebSocketState.Open)
                clientSocket.Close();
            // The error delegate is made before the socket, so a failure in the constructor can
            // still be reported from the catch block.
            _onErrorCallback = Marshal.GetDelegateForFunctionPointer(OnError, typeof(OnErrorCallback)) as OnErrorCallback;
            clientSocket = new WebSocketSharp.WebSocket(url);
            clientSocket.OnClose += new EventHandler<WebSocketSharp.CloseEventArgs>(ClientSocket_OnClose);
            clientSocket.OnError += new EventHandler<WebSocketSharp.ErrorEventArgs>(ClientSocket_OnError);
            clientSocket.OnMessage += new EventHandler<WebSocketSharp.MessageEventArgs>(ClientSocket_OnMessage);
            clientSocket.OnOpen += new EventHandler(ClientSocket_OnOpen);
            // Origin must be set before Connect, because it is sent during the opening handshake.
            clientSocket.Origin = origin;
            _onOpenCallback = Marshal.GetDelegateForFunctionPointer(OnOpen, typeof(OnOpenCallback)) as OnOpenCallback;
            _onMessageCallback = Marshal.GetDelegateForFunctionPointer(OnMessage, typeof(OnMessageCallback)) as OnMessageCallback;
            _onCloseCallback = Marshal.GetDelegateForFunctionPointer(OnClose, typeof(OnCloseCallback)) as OnCloseCallback;

            // Only TLS 1.2 and 1.3 may be negotiated, so a server offering only older versions
            // fails the handshake. A ws:// socket has no SSL configuration.
            if (clientSocket.IsSecure)
                clientSocket.SslConfiguration.EnabledSslProtocols = (SslProtocols.Tls12 | SslProtocols.Tls13);
        }
        catch (Exception ex)
        {
            clientSocket = null;
            _onErrorCallback?.Invoke(ex.Message);
        }
    }

    public static void Connect()
    {
        // When the handshake succeeds, the socket raises OnOpen, which reaches the native open
        // callback through ClientSocket_OnOpen.
        clientSocket.Connect();
    }

    public static void Close()
    {
        clientSocket.Close();
    }

    public static void SendMessage([MarshalAs(UnmanagedType.LPStr)] string msg)
    {
        // A string argument is sent as a text frame.
        clientSocket.Send(msg);
    }

    private static void ClientSocket_OnOpen(object sender, EventArgs e)
    {
        _onOpenCallback();
    }

    private static void ClientSocket_OnMessage(object sender, WebSocketSharp.MessageEventArgs e)
    {
        // The binary flag is passed along so the native side can tell text messages from binary
        // ones.
        _onMessageCallback(e.Data, e.IsBinary);
    }

    private static void ClientSocket_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
    {
        _onErrorCallback(e.Message);
    }

    private static void ClientSocket_OnClose(object sender, WebSocketSharp.CloseEventArgs e)
    {
        // The close reason may be empty when the peer gave none.
        _onCloseCallback(e.Reason);
    }
}
