// Stand-in for the web device panel (a server that can't be had here), started as
//   mono DevicePanel.exe <prefix> <name:password[:deleted]>...
// for example: mono DevicePanel.exe http://127.0.0.1:8080/panel/ demo:secret
using System;
using System.Threading;

namespace DevicePanel
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: DevicePanel.exe <prefix> <name:password[:deleted]>...");
                return;
            }
            PanelServer server = new PanelServer(args[0], new ArraySegment<string>(args, 1, args.Length - 1));
            server.Start();
            Console.WriteLine("device panel listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
