/*
 * Boots one hall for the whole test run and gives tests its shared parts: the server, a temp root,
 * the client's log and the server's log. Boot starts the server on a free port with its files
 * under the root, and points the app's data and persistent paths under that same root. It records
 * every Application log message into Log, builds the hall scene, and runs frames until gcmain.lua
 * logs StartWithSG. RunUntil advances frames for tests; with an always-false condition it serves
 * as a timed wait.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using StandIn;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// The hall booted once per test run, as the start does it, against an in-process stand-in
    /// server on a free loopback port; the frame loop is fast-forwarded.
    /// </summary>
    public static class Hall
    {
        public static StandInServer Server { get; private set; }
        public static string Root { get; private set; }
        public static readonly List<string> Log = new List<string>();
        public static readonly List<string> ServerLog = new List<string>();

        public static int FreePort()
        {
            // Port 0 makes the OS pick a port. It is read back and released, so the caller gets a
            // port that was free a moment before.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Runs frames of dt game seconds until done() or the wall-clock limit.</summary>
        public static bool RunUntil(Func<bool> done, float dt = 0.1f, double wallSeconds = 30)
        {
            // done() is checked before every frame, so a condition that is already true returns
            // without running a frame. The 2 ms sleep gives socket and server threads time between
            // frames.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > wallSeconds) return false;
                EngineLoop.Step(dt);
                System.Threading.Thread.Sleep(2);
            }
            return true;
        }

        public static void Boot()
        {
            // Later calls return at once; every test class calls Boot from its constructor.
            if (Server != null) return;
            EngineLoop.Reset();
            Debug.echo = Environment.GetEnvironmentVariable("GAME_ECHO") == "1";
            Root = Path.Combine(Path.GetTempPath(), "gamehall-" + Guid.NewGuid().ToString("N"));
            Server = new StandInServer(Path.Combine(AppContext.BaseDirectory, "content"), Path.Combine(Root, "server"), FreePort());
            Server.Log = s => { lock (ServerLog) ServerLog.Add(s); };
            Server.Start();
            // Cleans up when the process exits; an IOException from deleting the root is ignored.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { Server.Dispose(); try { Directory.Delete(Root, true); } catch (IOException) { } };
            Application.dataPath = Path.Combine(Root, "server");
            Application.persistentDataPath = Path.Combine(Root, "device");
            Directory.CreateDirectory(Application.persistentDataPath);
            Application.logMessageReceived += (msg, stack, type) => Log.Add(msg);
            Program.PointAt(Server.BaseUrl);
            Program.BuildHallScene();
            if (!RunUntil(() => Log.Exists(l => l.StartsWith("gcmain.lua StartWithSG"))))
                throw new TimeoutException("the hall did not boot:\n" + string.Join("\n", Log));
        }

        public static int IndexOf(string prefix) => Log.FindIndex(l => l.Contains(prefix));
    }
}
