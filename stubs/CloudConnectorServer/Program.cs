// Stand-in for the cloud connector's DataAccess server (outside service): the command that starts
// it, until Ctrl+C or the end of the process.
using System;
using System.IO;
using System.Threading;

namespace CloudConnectorServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 4 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("Usage: CloudConnectorServer <port> <database.db> <certificate.pem> <key.pem>");
                return 2;
            }

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            using (var server = CloudConnectorServer.Start(args[1], port, File.ReadAllText(args[2]), File.ReadAllText(args[3])))
            {
                Console.WriteLine($"Serving {Path.GetFullPath(args[1])} on 127.0.0.1:{server.Port}");
                stop.Wait();
            }

            return 0;
        }
    }
}
