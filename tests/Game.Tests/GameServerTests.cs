/*
 * Drives the client's socket link from Lua, first against the hall's game server and then against
 * a listener the test owns. Each test connects through Lua's ConnectServer and waits for
 * gcmain.lua to log OnConnected. It then sends frames or writes raw bytes, and checks what the
 * scripts log, counting log lines from a mark taken before each step so that lines from earlier
 * tests are skipped. Raw packets are a 4-byte length, then a 10-byte head whose first two bytes
 * hold the command, then the body. Dispose closes any link left open and runs out the connect
 * timer, so the next test starts clean.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit makes one instance per test and calls Dispose after each one, so the shared link
    /// starts and ends every test in a known state.
    /// </summary>
    public class GameServerTests : IDisposable
    {
        public GameServerTests() { Hall.Boot(); }

        public void Dispose()
        {
            // Disconnects only a live link, because Dispose also runs after tests that already
            // closed theirs.
            if (ClientConnect.Instance.IsConnected()) ClientConnect.Instance.DisConnect();
            // The closed link's pending receive completes on another thread; it must not meet the next link.
            System.Threading.Thread.Sleep(100);
            // Lets the connect's 3-second timeout tick fire, so it cannot close the next test's link.
            for (int i = 0; i < 400; i++) UnityEngine.EngineLoop.Step(0.1f);
        }

        static void Lua(string chunk) => UnityToLua.luaMgr.DoString(chunk);
        static int Count(string line) => Hall.Log.Count(l => l.StartsWith(line));
        /// <summary>
        /// Waits until more lines with the prefix exist than the count taken before the action.
        /// Callers must take that count first, or a line from an earlier test satisfies the wait at
        /// once.
        /// </summary>
        static bool Logged(string line, int before) => Hall.RunUntil(() => Count(line) > before);

        /// <summary>
        /// Connects and waits for OnConnected; frames run without game time until the socket is up, so
        /// the connect's 3-second tick cannot fire before a slow callback.
        /// </summary>
        static void Connect(int port)
        {
            int connected = Count("gcmain.lua OnConnected()");
            Lua($"UnityToLua.ConnectServer('127.0.0.1', {port})");
            // On failure the message holds the last 40 log lines, or all of them if there are
            // fewer.
            Assert.True(Hall.RunUntil(() => ClientConnect.Instance.Connected, 0f) && Logged("gcmain.lua OnConnected()", connected),
                string.Join("\n", Hall.Log.Skip(Hall.Log.Count - 40)));
        }

        static long LuaConnected()
        {
            // The value is read back through a Lua global so it passes through the scripting
            // layer; Convert.ToInt64 accepts the number whether it arrives as a long or as a
            // double.
            Lua("__connected = UnityToLua.GetConnected()");
            return Convert.ToInt64(UnityToLua.luaMgr["__connected"]);
        }

        [Fact]
        public void PacketsSentFromLuaComeBackAsServerPacks()
        {
            Connect(Hall.Server.GamePort);

            // Both marks are taken before sending, so the Skip calls below start at this test's
            // own lines.
            int frame = Count("gcmain.lua ServerPack("), game = Count("gcmain.lua OnGameMessage(");
            // Sends three frame messages, one of them 9000 bytes long, then one game message.
            // Every send reads the shared LuaSendData.buffer, so the buffer is set again just
            // before each one.
            Lua(@"BuYuLuaProtol.LuaSendData.buffer = 'hello'
                  UnityToLua.SendFrameMessage(2001, 1, 7)
                  BuYuLuaProtol.LuaSendData.buffer = 'world!'
                  UnityToLua.SendFrameMessage(2002, 1, 7)
                  BuYuLuaProtol.LuaSendData.buffer = string.rep('x', 9000)
                  UnityToLua.SendFrameMessage(2003, 2, 8)
                  BuYuLuaProtol.LuaSendData.buffer = 'fish'
                  UnityToLua.SendGameMessage(42, 9)");
            Assert.True(Hall.RunUntil(() => Count("gcmain.lua ServerPack(") >= frame + 3 && Count("gcmain.lua OnGameMessage(") > game));

            string[] packs = Hall.Log.Where(l => l.StartsWith("gcmain.lua ServerPack(")).Skip(frame).ToArray();
            Assert.Equal("gcmain.lua ServerPack(2001, bytes(5):hello)", packs[0]);
            Assert.Equal("gcmain.lua ServerPack(2002, bytes(6):world!)", packs[1]);
            Assert.StartsWith("gcmain.lua ServerPack(2003, bytes(9000):xxx", packs[2]);
            Assert.Equal("gcmain.lua OnGameMessage(42, bytes(4):fish)", Hall.Log.Where(l => l.StartsWith("gcmain.lua OnGameMessage(")).Skip(game).First());

            Assert.Equal(1, LuaConnected());
            // The forced flag answers 0 to the next GetConnected only; the query after it reports
            // 1 again while the socket stays up.
            Lua("UnityToLua.SetForceDisconnected(true)");
            Assert.Equal(0, LuaConnected());
            Assert.Equal(1, LuaConnected());

            int gone = Count("gcmain.lua OnDisconnect()");
            Lua("UnityToLua.DisConnect()");
            // The condition is always false, so this runs 0.1 s frames for 0.3 wall seconds; a
            // second OnDisconnect, if one came, would then be counted.
            Hall.RunUntil(() => false, 0.1f, 0.3);
            Assert.Equal(gone + 1, Count("gcmain.lua OnDisconnect()"));
            Assert.Equal(0, LuaConnected());
        }

        [Fact]
        public void ConnectingWhereNobodyListensTimesOut()
        {
            int timeouts = Count("gcmain.lua ConnectTimeOut()");
            // FreePort releases its port at once, so nothing listens there and the connect can
            // only time out.
            Lua($"UnityToLua.ConnectServer('127.0.0.1', {Hall.FreePort()})");
            Assert.True(Logged("gcmain.lua ConnectTimeOut()", timeouts));
            Assert.Equal(0, LuaConnected());
        }

        /// <summary>A server of the test's own that writes the given bytes to the client, in pieces.</summary>
        static Socket ConnectToRaw(TcpListener raw)
        {
            // Connect returns only after OnConnected, so the client's connection is already
            // waiting on the listener when AcceptSocket is called.
            Connect(((IPEndPoint)raw.LocalEndpoint).Port);
            return raw.AcceptSocket();
        }

        static byte[] Packet(ushort command, byte[] body)
        {
            byte[] head = new byte[10];
            BitConverter.GetBytes(command).CopyTo(head, 0);
            // The length counts the head and the body but not itself: Packet(3001, "split") gives
            // a length of 15 and 19 bytes in all. BitConverter writes in the machine's byte order.
            return BitConverter.GetBytes(head.Length + body.Length).Concat(head).Concat(body).ToArray();
        }

        [Fact]
        public void ALinkTheServerClosesReachesTheScriptsAsOneDisconnect()
        {
            // Port 0 lets the OS choose a free port, which ConnectToRaw reads back through
            // LocalEndpoint.
            var raw = new TcpListener(IPAddress.Loopback, 0);
            raw.Start();
            try
            {
                Socket peer = ConnectToRaw(raw);
                int gone = Count("gcmain.lua OnDisconnect()");
                peer.Close();
                // A close from the server side must reach gcmain.lua as a single OnDisconnect; the
                // wait that follows gives a second one time to appear.
                Assert.True(Logged("gcmain.lua OnDisconnect()", gone));
                Hall.RunUntil(() => false, 0.1f, 0.3);
                Assert.Equal(gone + 1, Count("gcmain.lua OnDisconnect()"));
                Assert.Equal(0, LuaConnected());
            }
            finally { raw.Stop(); }
        }

        [Fact]
        public void ReceiveRules()
        {
            var raw = new TcpListener(IPAddress.Loopback, 0);
            raw.Start();
            try
            {
                Socket peer = ConnectToRaw(raw);
                // old counts the client's own log line for command 1026, which does not reach the
                // scripts as a ServerPack.
                int packs = Count("gcmain.lua ServerPack("), old = Count("recive a old message:1026");

                // A header split over two sends, a body over the first buffer's size, and an old command.
                byte[] split = Packet(3001, Encoding.ASCII.GetBytes("split"));
                // Sends only the first two of the length's four bytes, then pauses 0.1 s so the
                // client reads them on their own.
                peer.Send(split, 0, 2, SocketFlags.None);
                Hall.RunUntil(() => false, 0.1f, 0.1);
                peer.Send(split, 2, split.Length - 2, SocketFlags.None);
                peer.Send(Packet(3002, Enumerable.Repeat((byte)'y', 20000).ToArray()));
                peer.Send(Packet(1026, Encoding.ASCII.GetBytes("old")));
                // A body shorter than the header, and game data shorter than its header, are dropped.
                peer.Send(BitConverter.GetBytes(5).Concat(new byte[5]).ToArray());
                peer.Send(Packet(1039, new byte[1]));
                peer.Send(Packet(3003, Encoding.ASCII.GetBytes("last")));
                // Only three packs are expected: 1026 produces the log line instead, and the two
                // short packets produce nothing.
                Assert.True(Hall.RunUntil(() => Count("gcmain.lua ServerPack(") >= packs + 3));

                string[] got = Hall.Log.Where(l => l.StartsWith("gcmain.lua ServerPack(")).Skip(packs).ToArray();
                Assert.Equal("gcmain.lua ServerPack(3001, bytes(5):split)", got[0]);
                Assert.StartsWith("gcmain.lua ServerPack(3002, bytes(20000):yyy", got[1]);
                Assert.Equal("gcmain.lua ServerPack(3003, bytes(4):last)", got[2]);
                Assert.Equal(old + 1, Count("recive a old message:1026"));

                // A negative length closes the link.
                peer.Send(BitConverter.GetBytes(-5));
                // -5 goes out as a bare length prefix, with no head or body after it.
                Assert.True(Hall.RunUntil(() => !ClientConnect.Instance.IsConnected()));
                // The poll can miss the header that the receive is taking: the close is awaited.
                Hall.RunUntil(() => false, 0.1f, 0.2);
                Assert.Equal(0, LuaConnected());
                peer.Close();
            }
            finally { raw.Stop(); }
        }
    }
}
