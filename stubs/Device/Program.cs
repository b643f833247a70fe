// The device program: starts the app and runs commands from standard input, one a line.
using System;
using System.IO;

namespace Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataDir = Path.Combine(Path.GetTempPath(), "gapp-device-data");
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--data")
                {
                    dataDir = args[i + 1];
                }
            }
            Host host = new Host();
            try
            {
                host.Start(dataDir);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + e);
                return 1;
            }
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    string output = host.Run(line);
                    if (output == null)
                    {
                        break;
                    }
                    Console.Write(output);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                    if (e.InnerException != null && !host.Crashed)
                    {
                        Console.Error.WriteLine(e.InnerException);
                    }
                }
                Console.Out.Flush();
                if (host.Crashed)
                {
                    break;
                }
            }
            bool crashed = host.Crashed;
            host.Stop();
            return crashed ? 1 : 0;
        }
    }
}
