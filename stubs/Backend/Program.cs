// Runs the backend stand-in alone: dotnet run --project stubs/Backend -- --port N [--content DIR]
// [--accounts FILE] (the accounts' JSON file; accounts.json in the working directory by default)
using System;
using System.IO;
using System.Threading;

namespace Backend
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = 8080;
            string content = null, accounts = "accounts.json";
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--content") content = args[++i];
                else if (args[i] == "--accounts") accounts = args[++i];
            }
            var server = new BackendServer(content, accounts);
            server.Start(port);
            Console.WriteLine(server.Url);
            var done = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            // Standard input closing ends the run too, unless it is /dev/null (started in the background).
            var stdin = new FileInfo("/proc/self/fd/0");
            if (!stdin.Exists || stdin.LinkTarget != "/dev/null")
            {
                new Thread(() => { while (Console.In.ReadLine() != null) { } done.Set(); }) { IsBackground = true }.Start();
            }
            done.WaitOne();
            server.Stop();
        }
    }
}
