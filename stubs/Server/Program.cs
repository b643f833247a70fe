// Stand-in for the vendor's web server: command line. `Server [port]` serves on 127.0.0.1:port (a free
// port if none is given) until stdin closes, Ctrl+C or SIGTERM; with stdin on /dev/null (a background
// job) it runs until it is killed.
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            if (args.Length > 1 || (args.Length == 1 && !int.TryParse(args[0], out port)))
            {
                Console.Error.WriteLine("usage: Server [port]");
                return 2;
            }
            VendorServer server = new VendorServer();
            try
            {
                port = server.Start(port);
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("cannot listen on port {0}: {1}", port, e.Message);
                return 1;
            }
            Console.WriteLine("listening http://127.0.0.1:{0}", port);
            Console.WriteLine("catalog {0}", server.CatalogDir);
            Console.WriteLine("help {0}", server.HelpDir);

            ManualResetEventSlim done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            using PosixSignalRegistration term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set(); });
            if (!StdinIsDevNull())
            {
                new Thread(() =>
                {
                    while (Console.In.ReadLine() != null)
                    {
                    }
                    done.Set();
                }) { IsBackground = true }.Start();
            }
            done.Wait();
            server.Stop();
            return 0;
        }

        static bool StdinIsDevNull()
        {
            try
            {
                return new FileInfo("/proc/self/fd/0").LinkTarget == "/dev/null";
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
