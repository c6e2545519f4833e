// Plays the native program's part: reads this machine's addresses through NetworkAddressHelper,
// then drives WebSocketBridge through function pointers to its callbacks.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Helper;

namespace Example
{
    public static class Program
    {
        // Kept in static fields so the delegates behind the pointers are never collected.
        private static WebSocketBridge.OnOpenCallback onOpen = () => Console.WriteLine("open");
        private static WebSocketBridge.OnMessageCallback onMessage = (msg, binary) => Console.WriteLine("message: " + msg + " (binary " + binary + ")");
        private static WebSocketBridge.OnErrorCallback onError = msg => Console.WriteLine("error: " + msg);
        private static WebSocketBridge.OnCloseCallback onClose = msg => Console.WriteLine("close: " + msg);

        public static void Main(string[] args)
        {
            StringBuilder ip = new StringBuilder(64);
            NetworkAddressHelper.GetLocalIp(ip);
            Console.WriteLine("IPv4: " + ip);
            StringBuilder mac = new StringBuilder(64);
            NetworkAddressHelper.GetMac(mac);
            Console.WriteLine("MAC: " + mac);

            WebSocketBridge.Initialize(args[0], "http://127.0.0.1",
                Marshal.GetFunctionPointerForDelegate(onOpen), Marshal.GetFunctionPointerForDelegate(onMessage),
                Marshal.GetFunctionPointerForDelegate(onError), Marshal.GetFunctionPointerForDelegate(onClose));
            WebSocketBridge.Connect();
            for (int i = 1; i < args.Length; i++)
            {
                WebSocketBridge.SendMessage(args[i]);
            }
            Thread.Sleep(1000);
            WebSocketBridge.Close();
        }
    }
}
