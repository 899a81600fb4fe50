// Stand-in for the VeltaVan game server: the command line of the plain stand-in, not a game
// server. "--poort N" (default 8020), "--data DIR" (default: the data folder beside the program).
using System;
using System.IO;
using System.Threading;

namespace VeltaVan.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int poort = 8020;
            string data = Path.Combine(AppContext.BaseDirectory, "data");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--poort") poort = int.Parse(args[++i]);
                else if (args[i] == "--data") data = args[++i];
            }
            var server = new Spelserver(data, poort);
            server.Start();
            Console.Error.WriteLine("Spelserver (stand-in) op " + server.Adres + " met data " + server.DataMap);

            var klaar = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; klaar.Set(); };
            klaar.Wait();
            server.Stop();
            return 0;
        }
    }
}
