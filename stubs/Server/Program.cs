// Stand-in for the program's servers (study server, module and standard-battery file hosts): starts one on 127.0.0.1.
using System;
using System.IO;
using System.Threading;

namespace StandIn.Server
{
    // dotnet run --project stubs/Server -- [port] [data folder]
    // port: first argument, else PROGRAM_SERVER_PORT, else 0 (a free one); data folder: second argument, else
    // PROGRAM_SERVER_DATA, else "ProgramServer" under the system temp folder. PROGRAM_SERVER_ACCEPTED_VERSIONS: the app
    // versions the version check accepts, comma-separated (unset: all).
    public static class Program
    {
        public static void Main(string[] args)
        {
            string portText = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PROGRAM_SERVER_PORT");
            int port = string.IsNullOrEmpty(portText) ? 0 : int.Parse(portText);
            string folder = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("PROGRAM_SERVER_DATA");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetTempPath(), "ProgramServer");
            }
            string accepted = Environment.GetEnvironmentVariable("PROGRAM_SERVER_ACCEPTED_VERSIONS");

            ProgramServer server = new ProgramServer(folder, port);
            if (!string.IsNullOrEmpty(accepted))
            {
                foreach (string version in accepted.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    server.AcceptedVersions.Add(version);
                }
            }
            server.Start();
            string certificateFile = Path.Combine(server.DataFolder, "ca.pem");
            ProgramServer.WriteAuthority(certificateFile);
            Console.WriteLine($"Serving {server.ProxyAddress} from {server.DataFolder}");
            Console.WriteLine($"Point the program at it: HTTPS_PROXY={server.ProxyAddress} SSL_CERT_FILE={certificateFile}");

            ManualResetEventSlim stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.Wait();
            server.Stop();
        }
    }
}
