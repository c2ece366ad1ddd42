// Stands in for the inspection web service (EdgeController.asmx): starts the SOAP 1.2 stand-in.
// Usage: EdgeService <port> [dataFolder] [uploadsFolder]
//   dataFolder defaults to the data folder shipped beside the assembly;
//   uploadsFolder defaults to <dataFolder>/uploads.
using System;
using System.Threading;

namespace EdgeService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port) || port <= 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: EdgeService <port> [dataFolder] [uploadsFolder]");
                return 2;
            }
            string data = args.Length > 1 ? args[1] : Server.DefaultDataFolder;
            string uploads = args.Length > 2 ? args[2] : null;

            using var server = Server.Start(port, data, uploads);
            Console.WriteLine($"EdgeService listening on {server.Url}EdgeController.asmx");
            Console.WriteLine($"  data: {server.DataFolder}  uploads: {server.UploadsFolder}");
            Console.WriteLine("  set CEMETERY_WEBSERVICE_URL=" + server.Url + "  (Ctrl+C stops)");
            server.Log = Console.WriteLine;

            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
            done.Wait();
            return 0;
        }
    }
}
