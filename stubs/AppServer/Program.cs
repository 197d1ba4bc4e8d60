// Stand-in application server: serves IAppServerService on 127.0.0.1 until stopped.
using System;
using System.Threading;

namespace AppServer
{
    /// <summary>
    /// Starts the stand-in server: dotnet run --project stubs/AppServer -- [port] [path].
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string path = args.Length > 1 ? args[1] : "KNmPconuWCF";
            StandInServer server = new StandInServer(path);
            int port = server.Start(args.Length > 0 ? int.Parse(args[0]) : 8523);
            Console.WriteLine("net.tcp://127.0.0.1:" + port + "/" + path);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
