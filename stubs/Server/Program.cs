// Stand-in for the WeldaVio web service: starts the stand-in server on the given port, answering
// the given version (optional second argument) as the newest one.
using System;
using System.Threading;

namespace WeldaVio.Stubs.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            using (var server = new StubServer())
            {
                if (args.Length > 1)
                    server.LatestVersion = args[1];
                port = server.Start(port);
                Console.WriteLine("WeldaVio web service stand-in listening on port " + port + " (use it as HTTP proxy).");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
