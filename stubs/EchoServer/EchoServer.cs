// Stand-in for the WebSocket server that WebSocketBridge talks to, which is not part of this
// project: websocket-sharp's own WebSocketServer on ws://127.0.0.1:PORT, path "/", sending every
// text message back to the client that sent it.
using System;
using System.Net;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace EchoServer
{
    public class Echo : WebSocketBehavior
    {
        protected override void OnMessage(MessageEventArgs e)
        {
            Send(e.Data);
        }
    }

    public static class Program
    {
        public static WebSocketServer Start(int port)
        {
            WebSocketServer server = new WebSocketServer(IPAddress.Loopback, port, false);
            server.AddWebSocketService<Echo>("/");
            server.Start();
            return server;
        }

        public static void Main(string[] args)
        {
            WebSocketServer server = Start(int.Parse(args[0]));
            Console.WriteLine("Echo server on ws://127.0.0.1:" + args[0] + "/; press Enter to stop.");
            Console.ReadLine();
            server.Stop();
        }
    }
}
