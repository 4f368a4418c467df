/*
 * Walks the hall through entering, downloading and leaving games, and checks the download queue's
 * rules through its static fields. GameTests acts as the scripts do, calling
 * UnityToLuaGCFrame.SetGameID from Lua. It reads the results from the client log, the server's log
 * of files served, and files written under persistentDataPath. Entering an id fetches only the
 * bundles the server lists as changed and waits for the game's StartGame log; SetGameID(0) resumes
 * the hall. GameRulesTests works on GameResUpdate directly: it pushes ids onto the queue, forces
 * failures by moving, altering or blocking files, and restores the statics it touches.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GameTests
    {
        public GameTests() { Hall.Boot(); }

        static int Count(string line) => Hall.Log.Count(l => l.StartsWith(line));
        /// <summary>
        /// index is a Hall.Log position taken before the step under test, so only the lines that
        /// step caused are returned.
        /// </summary>
        static string[] Since(int index, string prefix) => Hall.Log.Skip(index).Where(l => l.StartsWith(prefix)).ToArray();

        /// <summary>
        /// The server appends to ServerLog from its own thread while holding a lock on the list, so
        /// reads take the same lock and copy the lines out.
        /// </summary>
        static string[] ServerSince(int index) { lock (Hall.ServerLog) return Hall.ServerLog.Skip(index).ToArray(); }
        static int ServerMark() { lock (Hall.ServerLog) return Hall.ServerLog.Count; }

        /// <summary>A game's OnDownLoadProgress values since index: rising, then the one -1 that ends the download.</summary>
        static void AssertProgress(int index, int id)
        {
            // Takes the text after the last space and drops the closing bracket:
            // "OnDownLoadProgress(117, 0.5)" gives 0.5. The invariant culture keeps '.' as the
            // decimal point.
            float[] values = Since(index, "gcmain.lua OnDownLoadProgress(" + id + ", ")
                .Select(p => float.Parse(p.Substring(p.LastIndexOf(' ') + 1).TrimEnd(')'), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            // The run before the first negative value must be non-empty and non-decreasing, and
            // everything after it must be a single -1. For example, [0, 0.4, 1, -1] passes, while
            // [0, -1, 0.5] fails because the remainder is [-1, 0.5].
            float[] rising = values.TakeWhile(v => v >= 0).ToArray();
            Assert.NotEmpty(rising);
            Assert.Equal(rising.OrderBy(v => v), rising);
            Assert.Equal(new[] { -1f }, values.Skip(rising.Length));
        }

        static void Enter(int id)
        {
            UnityToLua.luaMgr.DoString("UnityToLuaGCFrame.SetGameID(" + id + ")");
        }

        static void Back()
        {
            // The count is taken before SetGameID(0), so the wait needs a new resume line.
            int resumed = Count("gcmain.lua ResumeGameCenterWithSG(");
            UnityToLua.luaMgr.DoString("UnityToLuaGCFrame.SetGameID(0)");
            Assert.True(Hall.RunUntil(() => Count("gcmain.lua ResumeGameCenterWithSG(") > resumed));
        }

        [Fact]
        public void EnteringGamesDownloadsWhatDiffersAndGoingBackResumesTheHall()
        {
            // start and mark bound this step's client and server lines; both are taken again
            // before each later step.
            int start = Hall.Log.Count;
            int mark = ServerMark();
            Enter(117);
            Assert.True(Hall.RunUntil(() => Count("unitytolua.lua(117) StartGame()") > 0));
            Assert.True(UnityToLua.IsInGame());
            Assert.NotEmpty(Since(start, "gcmain.lua RecordAccountData()"));
            // Runs 0.3 s more of frames so that progress lines still due after StartGame are
            // logged before they are checked.
            Hall.RunUntil(() => false, 0.1f, 0.3);
            AssertProgress(start, 117);
            // The server logs each file it serves as "file: " plus its path. Here luascripts_2 is
            // fetched and bgm_2 is not.
            Assert.Contains("file: 117/Android/luascripts_2.u3d", ServerSince(mark));
            Assert.DoesNotContain("file: 117/Android/bgm_2.u3d", ServerSince(mark));
            Assert.Equal("messagetag=game117\n", File.ReadAllText(Path.Combine(Application.persistentDataPath, "messagetag.txt")));

            // Asked to load the running game again, it keeps its bundles.
            AssetsBundleControl.m_bLoadGameAB = true;
            // Runs 40 frames of 0.5 s, giving the loader 20 game seconds to act on the flag.
            for (int i = 0; i < 40; i++) UnityEngine.EngineLoop.Step(0.5f);
            Assert.NotEmpty(AssetsBundleControl.GameAssetsDic);

            // The game hides the hall's bottom panel; going back shows it again.
            UnityToLua.luaMgr.DoString("UnityToLuaGCFrame.PlayGame()");
            Assert.Null(GameObject.Find("UIS/Canvas/Panel/panel_down"));
            int back = Hall.Log.Count;
            // What the hall's scripts build as they resume stays.
            GameObject built = null;
            // Runs for each log message during Back's frames. The child it builds under
            // panel_center is checked one frame after the resume.
            Application.LogCallback build = (msg, stack, type) =>
            {
                if (msg == "gcmain.lua ResumeGameCenter()") { built = new GameObject("built"); built.transform.SetParent(GameObject.Find("UIS/Canvas/Panel/panel_center").transform, false); }
            };
            Application.logMessageReceived += build;
            Back();
            // Removed right after Back, so later ResumeGameCenter lines build nothing.
            Application.logMessageReceived -= build;
            EngineLoop.Step(0.02f);
            Assert.True(built != null);
            UnityEngine.Object.Destroy(built);
            Assert.NotEmpty(Since(back, "gcmain.lua ResumeGameCenter()"));
            // Going back logs exactly one ResumeGameCenterWithSG, carrying the first entry of the
            // server's list.
            Assert.Equal("gcmain.lua ResumeGameCenterWithSG(1, " + Hall.Server.ServerList[0] + ")", Since(back, "gcmain.lua ResumeGameCenterWithSG(").Single());
            Assert.False(UnityToLua.IsInGame());
            Assert.NotEmpty(Since(back, "unitytolua.lua(0) RecordAccountData()"));
            Assert.True(GameObject.Find("UIS/Canvas/Panel/panel_down").activeSelf);
            Assert.Equal("messagetag=hall\n", File.ReadAllText(Path.Combine(Application.persistentDataPath, "messagetag.txt")));

            // A game only on the server downloads all of its files, and a click while it downloads in
            // the background shows its own progress; entering 117 again downloads nothing.
            mark = ServerMark();
            start = Hall.Log.Count;
            // The background update starts, and one frame runs, before the click, so the click
            // lands while 119 is downloading.
            UnityToLua.AutoUpdateGame(119);
            EngineLoop.Step(0.02f);
            Enter(119);
            Assert.True(Hall.RunUntil(() => Count("unitytolua.lua(119) StartGame()") > 0));
            Assert.Equal(4, ServerSince(mark).Count(l => l.StartsWith("file: 119/Android/") && l.EndsWith(".u3d")));
            AssertProgress(start, 119);
            UnityToLua.luaMgr.DoString("UnityToLuaGCFrame.PlayGame()");
            Back();
            Assert.True(GameObject.Find("UIS/Canvas/Panel/panel_down").activeSelf);

            mark = ServerMark();
            int again = Count("unitytolua.lua(117) StartGame()");
            Enter(117);
            Assert.True(Hall.RunUntil(() => Count("unitytolua.lua(117) StartGame()") > again));
            // No "file: " line appears after mark, so nothing was fetched for 117 this time.
            Assert.Empty(ServerSince(mark).Where(l => l.StartsWith("file: ")));
            Back();
        }
    }
}

namespace Game.Tests
{
    using System.Collections.Generic;
    using System.IO.Compression;
    using System.Text;
    using LuaInterface;
    using UnityEngine.UI;

    public class GameRulesTests
    {
        public GameRulesTests() { Hall.Boot(); }

        static int Count(string line) => Hall.Log.Count(l => l.StartsWith(line));

        [Fact]
        public void QueueTakesBackgroundGamesAndAClickRestartsIt()
        {
            try
            {
                int zero = Count("gcmain.lua OnDownLoadProgress(501, 0)");
                // A background push queues the id with false and logs no progress; the ids come
                // back in the order they were pushed.
                GameResUpdate.PushGameId(501, false);
                GameResUpdate.PushGameId(502, false);
                Assert.Equal(new[] { 501, 502 }, GameResUpdate.m_nGameList.Keys);
                Assert.False(GameResUpdate.m_nGameList[501]);
                Assert.Equal(zero, Count("gcmain.lua OnDownLoadProgress(501, 0)"));

                // Asked for again, a background game shows its progress from 0.
                GameResUpdate.PushGameId(501, false);
                // The second ask turns the queue's value for 501 to true, and at the same moment
                // its progress of 0 is logged once.
                Assert.True(GameResUpdate.m_nGameList[501]);
                Assert.Equal(zero + 1, Count("gcmain.lua OnDownLoadProgress(501, 0)"));

                // A click stops the rest and queues only the clicked game.
                GameResUpdate.PushGameId(503, true);
                Assert.Equal(new[] { 503 }, GameResUpdate.m_nGameList.Keys);
            }
            finally
            {
                // The queue is static and shared with other tests, so it is emptied, and one frame
                // lets the loader run with the empty queue.
                GameResUpdate.m_nGameList.Clear();
                UnityEngine.EngineLoop.Step(0.1f);
            }
        }

        [Fact]
        public void ASecondClickWhileDownloadingOnlyShowsProgressAndBackgroundUpdatesDoNotEnter()
        {
            UnityToLua.luaMgr.DoString("UnityToLuaGCFrame.SetGameID(118)");
            UnityEngine.EngineLoop.Step(0.02f);
            // After two frames the download of 118 has begun.
            UnityEngine.EngineLoop.Step(0.02f);
            Assert.Equal(118, GameResUpdate.m_nDownLoadingGameID);
            // The flag is cleared so the second click has to set it again; that click neither
            // queues 118 nor restarts its download.
            GameResUpdate.m_bDownLoadingUI = false;
            UnityToLua.luaMgr.DoString("UnityToLuaGCFrame.SetGameID(118)");
            Assert.True(GameResUpdate.m_bDownLoadingUI);
            Assert.Empty(GameResUpdate.m_nGameList);
            Assert.True(UnityToLuaGCFrame.IsDownLoadingGame(118));
            Assert.False(UnityToLuaGCFrame.IsLoadingGame());
            // Loading begins only after the download ends, and the game starts after that.
            Assert.True(Hall.RunUntil(() => UnityToLuaGCFrame.IsLoadingGame()));
            Assert.True(Hall.RunUntil(() => Count("unitytolua.lua(118) StartGame()") > 0));
            Assert.False(UnityToLuaGCFrame.IsDownLoadingGame(118));
            int resumed = Count("gcmain.lua ResumeGameCenterWithSG(");
            UnityToLua.luaMgr.DoString("UnityToLuaGCFrame.SetGameID(0)");
            Assert.True(Hall.RunUntil(() => Count("gcmain.lua ResumeGameCenterWithSG(") > resumed));

            // A background update downloads the game's files and does not enter it.
            int entered = Count("unitytolua.lua(120) StartGame()");
            UnityToLua.AutoUpdateGame(120);
            // 120 joins m_listGameNewVersion once its files are in; the extra 0.3 s lets the files
            // settle before the check.
            Assert.True(Hall.RunUntil(() => GameResUpdate.m_listGameNewVersion.Contains(120)));
            Hall.RunUntil(() => false, 0.1f, 0.3);
            Assert.True(File.Exists(Path.Combine(UnityEngine.Application.persistentDataPath, "120", "luascripts.u3d")));
            Assert.Equal(entered, Count("unitytolua.lua(120) StartGame()"));
            Assert.False(UnityToLua.IsInGame());
        }

        [Fact]
        public void GameNeedsUpdateUntilItsFilesAreNew()
        {
            // 504 is not in m_listGameNewVersion, so it needs an update; adding it is enough to
            // clear that.
            Assert.True(GameResUpdate.GameNeedUpdate(504));
            GameResUpdate.m_listGameNewVersion.Add(504);
            Assert.False(GameResUpdate.GameNeedUpdate(504));
        }

        [Fact]
        public void LocalFolderCountsAsCompleteOnlyWithEveryBundleOfItsManifest()
        {
            // luaDir and the downloading id are statics that CheckGameResWhenTimeOut reads, so
            // they are set here and put back in finally.
            string dir = LuaConst.luaDir, game = Path.Combine(Hall.Root, "rules");
            int downloading = GameResUpdate.m_nDownLoadingGameID;
            try
            {
                LuaConst.luaDir = game + "/";
                GameResUpdate.m_nDownLoadingGameID = 505;
                string folder = Path.Combine(game, "505");
                Directory.CreateDirectory(folder);
                // A folder with no manifest does not count as complete.
                Assert.False(GameResUpdate.CheckGameResWhenTimeOut());

                var zip = new MemoryStream();
                // The manifest is a zip whose AssetBundleManifest entry lists one bundle name per
                // line. It is saved under the streaming-assets name and then encrypted in place.
                using (var a = new ZipArchive(zip, ZipArchiveMode.Create, true))
                using (var w = new StreamWriter(a.CreateEntry("AssetBundleManifest").Open()))
                    w.Write("luascripts.u3d\nbgm.u3d\n");
                string manifest = Path.Combine(folder, GameCentreInit.STREAMING_ASSETS_NAME);
                File.WriteAllBytes(manifest, zip.ToArray());
                EncryptionFile.SaveEncryption(manifest);
                File.WriteAllText(Path.Combine(folder, "luascripts.u3d"), "x");
                // Having only one of the two listed bundles is not enough.
                Assert.False(GameResUpdate.CheckGameResWhenTimeOut());

                File.WriteAllText(Path.Combine(folder, "bgm.u3d"), "x");
                Assert.True(GameResUpdate.CheckGameResWhenTimeOut());
            }
            finally
            {
                LuaConst.luaDir = dir;
                GameResUpdate.m_nDownLoadingGameID = downloading;
            }
        }

        static bool Shows(string message)
        {
            GameObject w = GameObject.Find("UIS/Canvas/Panel/panel_centerfront/Waiting");
            // True only while the Waiting panel exists and its message text equals message
            // exactly.
            return w != null && w.transform.Find("message").GetComponent<Text>().text == message;
        }

        /// <summary>The game is downloaded anew: it leaves the list of new games, and its folder goes.</summary>
        static void Forget(int id)
        {
            GameResUpdate.m_listGameNewVersion.RemoveAll(g => g == id);
            string folder = Path.Combine(UnityEngine.Application.persistentDataPath, id.ToString());
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        [Fact]
        public void DownloadsThatFailShowTheirErrorAndFreeTheQueue()
        {
            UnityToLua.luaMgr.DoString("UnityToLuaGCFrame.SetGameID(506)");
            // 506's version file cannot be had: the error shows, the downloading id returns to 0,
            // and no game loads.
            Assert.True(Hall.RunUntil(() => Shows(FrameTips.m_strDownLoadApkVersionFileError)));
            Assert.Equal(0, GameResUpdate.m_nDownLoadingGameID);
            Assert.False(UnityToLuaGCFrame.IsLoadingGame());

            // A bundle missing on the server: the download times out 15 s after its progress stops.
            string bundle = Path.Combine(Hall.Root, "server", "files", "120", "Android", "luascripts_1.u3d");
            Forget(120);
            File.Move(bundle, bundle + ".away");
            try
            {
                // Times by the wall clock: with the 15 s timeout, the error must show 12 to 22
                // seconds after the click. RunUntil's 25 s limit leaves room for that.
                var clock = System.Diagnostics.Stopwatch.StartNew();
                UnityToLua.luaMgr.DoString("UnityToLuaGCFrame.SetGameID(120)");
                Assert.True(Hall.RunUntil(() => Shows(FrameTips.m_strDownLoadGameResTimeOut), 0.1f, 25));
                Assert.InRange(clock.Elapsed.TotalSeconds, 12, 22);
                Assert.False(UnityToLuaGCFrame.IsDownLoadingGame(120));
            }
            finally { File.Move(bundle + ".away", bundle); }

            // A bundle that differs from its listed MD5 ends the download at once and is not kept.
            byte[] good = File.ReadAllBytes(bundle);
            // Reversing the bytes keeps the file's size but changes its MD5.
            File.WriteAllBytes(bundle, good.Reverse().ToArray());
            try
            {
                // The -1 progress marks the end of the download. The wait is capped at 10 s, below
                // the 15 s timeout, so the end has to come from the MD5 check.
                int ended = Count("gcmain.lua OnDownLoadProgress(120, -1)");
                UnityToLua.luaMgr.DoString("UnityToLuaGCFrame.SetGameID(120)");
                Assert.True(Hall.RunUntil(() => Count("gcmain.lua OnDownLoadProgress(120, -1)") > ended, 0.1f, 10));
                Assert.True(Shows(FrameTips.m_strDownLoadGameResTimeOut));
                Assert.False(File.Exists(Path.Combine(UnityEngine.Application.persistentDataPath, "120", "luascripts.u3d")));
            }
            finally { File.WriteAllBytes(bundle, good); }

            // A file that cannot be written ends the download, and the game's list is not replaced.
            string blocked = Path.Combine(UnityEngine.Application.persistentDataPath, "120", "luascripts.u3d");
            // A directory at the bundle's path makes writing that file fail.
            Directory.CreateDirectory(blocked);
            try
            {
                int ended = Count("gcmain.lua OnDownLoadProgress(120, -1)");
                UnityToLua.luaMgr.DoString("UnityToLuaGCFrame.SetGameID(120)");
                Assert.True(Hall.RunUntil(() => Count("gcmain.lua OnDownLoadProgress(120, -1)") > ended, 0.1f, 10));
                Assert.False(File.Exists(Path.Combine(UnityEngine.Application.persistentDataPath, "120", GameCentreInit.UPDATE_ASSETS_LIST)));
            }
            finally { Directory.Delete(blocked); }

            // A queued background game starts after a game whose version list could not be had.
            UnityToLua.luaMgr.DoString("UnityToLuaGCFrame.SetGameID(506)");
            Assert.True(Hall.RunUntil(() => Shows(FrameTips.m_strDownLoadApkVersionFileError) && GameResUpdate.m_nDownLoadingGameID == 0));
            GameResUpdate.PushGameId(507, false);
            // Waits until 507 is either being downloaded or gone from the queue; in both cases it
            // has left the queue.
            Assert.True(Hall.RunUntil(() => GameResUpdate.m_nDownLoadingGameID == 507 || !GameResUpdate.m_nGameList.ContainsKey(507), 0.1f, 5));
            Assert.False(GameResUpdate.m_nGameList.ContainsKey(507));
            // Not asserted; this lets 507's attempt end so the next click does not meet it still
            // running.
            Hall.RunUntil(() => GameResUpdate.m_nDownLoadingGameID == 0, 0.1f, 10);

            // With every server file back, 120 downloads and starts. Forget then removes it, so
            // later tests download it fresh.
            UnityToLua.luaMgr.DoString("UnityToLuaGCFrame.SetGameID(120)");
            Assert.True(Hall.RunUntil(() => Count("unitytolua.lua(120) StartGame()") > 0));
            int resumed = Count("gcmain.lua ResumeGameCenterWithSG(");
            UnityToLua.luaMgr.DoString("UnityToLuaGCFrame.SetGameID(0)");
            Assert.True(Hall.RunUntil(() => Count("gcmain.lua ResumeGameCenterWithSG(") > resumed));
            Forget(120);
        }
    }
}
