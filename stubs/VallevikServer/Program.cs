// Stand-in for the Vallevik backend: starts BackendServer on 127.0.0.1 at the port given on the
// command line (default 5000) and runs until Enter is pressed.
using System;

namespace VallevikServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5000;
            using (var server = new BackendServer(port))
            {
                server.Start();
                Console.WriteLine("Vallevik backend stand-in on {0}, objects from {1}; Enter stops it.", server.Address, CloudSdk.LocalObjectStore.Root);
                Console.ReadLine();
            }
        }
    }
}
