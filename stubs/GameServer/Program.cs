// Stand-in for the game's server: command line start. Usage: GameServer [--port N] [--data DIR] [--uploads DIR]
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 7789;
            string dataDir = null;
            string uploadDir = null;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (args[i] == "--port" && int.TryParse(value, out port))
                {
                    i++;
                }
                else if (args[i] == "--data" && value != null)
                {
                    dataDir = value;
                    i++;
                }
                else if (args[i] == "--uploads" && value != null)
                {
                    uploadDir = value;
                    i++;
                }
                else
                {
                    Console.Error.WriteLine("Usage: GameServer [--port N] [--data DIR] [--uploads DIR]");
                    return 2;
                }
            }
            using (Server server = Server.Start(port, dataDir, uploadDir))
            {
                Console.WriteLine("GameServer listening on " + server.BaseUrl + " (uploads in " + server.UploadDir + ")");
                ManualResetEvent quit = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; quit.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => quit.Set();
                quit.WaitOne();
            }
            return 0;
        }
    }
}
