// Stand-in server program: packs the placeholder content and serves it on loopback.
//   StandInServer --out DIR [--port 8680] [--game-port 8681] [--big-version 1]
using System;
using System.IO;
using System.Threading;

namespace StandIn
{
    /// <summary>
    /// Takes options in pairs, exits with 2 on an unknown one, then serves until the process is
    /// killed.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            string outDir = "out/server";
            int port = 8680, gamePort = 8681, bigVersion = 1;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--out": outDir = args[i + 1]; break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--game-port": gamePort = int.Parse(args[i + 1]); break;
                    case "--big-version": bigVersion = int.Parse(args[i + 1]); break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            using (var server = new StandInServer(Path.Combine(AppContext.BaseDirectory, "content"), Path.GetFullPath(outDir), port, gamePort) { BigVersion = bigVersion })
            {
                server.Start();
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
