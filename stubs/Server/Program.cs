// Stand-in for the WeldaVio web service: starts the stand-in server on the given port.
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
                port = server.Start(port);
                Console.WriteLine("WeldaVio web service stand-in listening on port " + port + " (use it as HTTP proxy).");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
