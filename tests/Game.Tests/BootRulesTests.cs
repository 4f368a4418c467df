/*
 * These tests check the rules the hall follows while booting. They read the INI-style version list
 * one section at a time, choose which asset files an update needs by comparing the server list
 * with local MD5 entries, and add and strip the per-file encryption marker. BootRulesTests works
 * on TestHost and calls the update and file code directly. BootServerTests relies on Hall.Boot()
 * having started a hall against a local server, and drives downloads, fault reports and the
 * package offer through it. Many of the fields involved are static and shared with other tests, so
 * each server test saves and restores them in a finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class BootRulesTests : TestHost
    {
        /// <summary>
        /// Sample version list with three sections. Option sets AssetsVersion 3. Each Assets entry
        /// is "md5,size", and _d has an empty size. Url repeats AssetsVersion as 9, so a lookup
        /// that leaks across sections would show up. Entry names carry a _3 version suffix, which
        /// the update drops: its selected keys are "_b.u3d", not "_b_3.u3d".
        /// </summary>
        const string List = "[Option]\r\nAssetsVersion=3\r\nAssetsUrl=http://x/files/\r\n[Assets]\r\n_a_3.u3d=AAA,10\r\n_b_3.u3d=bbb,20\r\n_c_3.u3d=ccc,30\r\n_d_3.u3d=ddd,\r\n[Url]\r\nAssetsVersion=9\r\n";

        [Fact]
        public void IniSectionsAreReadOnlyWithinTheirSection()
        {
            // The same ref variable is reused on purpose. The third lookup must reset it to empty
            // rather than leave the "9" from the lookup before it.
            string value = null;
            MyIniFile.GetSectionsValue(List, "Option", "AssetsVersion", ref value);
            Assert.Equal("3", value);
            // AssetsVersion appears in two sections, and each lookup must return its own section's
            // value ("3", then "9"), so a lookup has to stop at the end of its section.
            MyIniFile.GetSectionsValue(List, "Url", "AssetsVersion", ref value);
            Assert.Equal("9", value);
            MyIniFile.GetSectionsValue(List, "Option", "VersionUrl", ref value);
            Assert.Equal(string.Empty, value);

            var items = new Dictionary<string, string>();
            // Values are returned unsplit, as "md5,size" text. The keys are expected in the order
            // they appear in the file.
            MyIniFile.GetAllSectionsItems(List, "Assets", ref items);
            Assert.Equal(new[] { "_a_3.u3d", "_b_3.u3d", "_c_3.u3d", "_d_3.u3d" }, items.Keys.ToArray());
            Assert.Equal("bbb,20", items["_b_3.u3d"]);

            // A value keeps its own '=', and a line without one is passed over.
            MyIniFile.GetAllSectionsItems("[Url]\r\ncom.fish.hall=https://x/app?id=7&v=2\r\nnote\r\n", "Url", ref items);
            // After this read the dictionary holds only the Url item, so entries from the earlier
            // Assets read do not survive a second call.
            Assert.Equal(new Dictionary<string, string> { ["com.fish.hall"] = "https://x/app?id=7&v=2" }, items);
        }

        [Fact]
        public void UpdateSelectsMissingAndChangedFilesOnly()
        {
            // A fresh component, with its comparison run directly rather than from a frame.
            var update = new GameObject("update").AddComponent<GameCentreUpdate>();
            // Without the server's list the hall goes on with its own files.
            GameCentreUpdate.m_strServerGameVersion = string.Empty;
            update.CompareVersionFile();
            // The private UpdateFinish flag is read by reflection. It becomes true when there is
            // no server list to compare against.
            Assert.True((bool)typeof(GameCentreUpdate).GetField("UpdateFinish", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(update));
            GameCentreUpdate.m_strServerGameVersion = List;
            // The local list is at AssetsVersion 2 and the server at 3, so the server is newer and
            // a file-by-file comparison takes place.
            GameCentreUpdate.m_strLocalGameVersion = List.Replace("AssetsVersion=3", "AssetsVersion=2");
            // Local entries are keyed without the version suffix. "aaa" differs from the server's
            // "AAA" only in case; "old" differs from "bbb"; _c has no local entry at all.
            update.m_LocalResVersion["_a.u3d"] = new HotUpdateFileInfo { md5 = "aaa" };
            update.m_LocalResVersion["_b.u3d"] = new HotUpdateFileInfo { md5 = "old" };

            update.CompareVersionFile();
            update.StopTimeoutCheck();

            // The private fileInfo2Update maps each file to fetch to the size parsed from its list
            // entry: "bbb,20" gives 20 and "ccc,30" gives 30.
            var selected = (Dictionary<string, int>)typeof(GameCentreUpdate).GetField("fileInfo2Update", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(update);
            // _a matches regardless of case, _d has no size and is skipped.
            Assert.Equal(new Dictionary<string, int> { ["_b.u3d"] = 20, ["_c.u3d"] = 30 }, selected);
        }

        [Fact]
        public void EncryptionMarkerIsAddedOnceAndMadeFromTheFileName()
        {
            // A 64-byte file holding the bytes 0 to 63, named like a hall bundle.
            string file = Path.Combine(Root, "_bgm.u3d");
            byte[] content = Enumerable.Range(0, 64).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(file, content);

            EncryptionFile.SaveEncryption(file);
            byte[] marked = File.ReadAllBytes(file);
            // A second save must leave the file byte-for-byte unchanged, so an existing marker is
            // detected rather than added twice.
            EncryptionFile.SaveEncryption(file);

            Assert.Equal(marked, File.ReadAllBytes(file));
            // The marker is exactly as long as the file name: 64 + 8 ("_bgm.u3d") = 72 bytes.
            Assert.Equal(content.Length + "_bgm.u3d".Length, marked.Length);
            // The marker can be stripped either from a path or from a name plus bytes already in
            // memory.
            Assert.Equal(content, EncryptionFile.LoadEncryption(file));
            Assert.Equal(content, EncryptionFile.LoadEncryption("_bgm.u3d", marked));
            // Because the marker is derived from the file name, loading the same bytes under
            // another name does not give back the original content.
            Assert.NotEqual(content, EncryptionFile.LoadEncryption("_luascripts.u3d", marked.Concat(new byte[3]).ToArray()).Take(64));
        }
    }

    public class BootServerTests
    {
        /// <summary>
        /// True once any Text under the centre panel shows the update-failed message.
        /// </summary>
        static bool Failed() => GameObject.Find("UIS/Canvas/Panel/panel_center").GetComponentsInChildren<Text>().Any(t => t.text == "更新资源失败!");

        [Fact]
        public void AHallFileThatDiffersFromItsListedMd5IsNotInstalled()
        {
            Hall.Boot();
            // Saved so the finally block can restore the shared static path and server list for
            // later tests.
            string path = GameCentreUpdate.m_strGameAssetPath, list = GameCentreUpdate.m_strServerGameVersion;
            // Downloads go to a separate md5 folder, so the hall's own asset files stay untouched.
            string dir = Path.Combine(Hall.Root, "md5") + "/";
            Directory.CreateDirectory(dir);
            var update = new GameObject("update").AddComponent<GameCentreUpdate>();
            update.enabled = false;
            // Sets the server list, runs the comparison, then calls the private DownLoadRes by
            // reflection to start fetching the selected files.
            void Download(string serverList)
            {
                GameCentreUpdate.m_strServerGameVersion = serverList;
                update.CompareVersionFile();
                typeof(GameCentreUpdate).GetMethod("DownLoadRes", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(update, null);
            }
            // Removes AskPanel dialogs so that a failure message left from an earlier step cannot
            // satisfy the next Failed() wait.
            void ClearAskPanels()
            {
                foreach (Transform t in GameObject.Find("UIS/Canvas/Panel/panel_center").transform.Cast<Transform>().ToList())
                    if (t.name.StartsWith("AskPanel")) UnityEngine.Object.DestroyImmediate(t.gameObject);
            }
            try
            {
                GameCentreUpdate.m_strGameAssetPath = dir;
                // Every 32-hex-digit MD5 in the list is replaced with zeros, so no downloaded file
                // can match its listed checksum.
                Download(System.Text.RegularExpressions.Regex.Replace(list, "=[0-9a-f]{32},", "=" + new string('0', 32) + ","));
                // Polls in 0.1 steps, up to 10. It ends early either on the failure message or on
                // more than one file appearing, so an installed file fails the next assertion
                // quickly instead of timing out.
                Assert.True(Hall.RunUntil(() => Failed() || Directory.GetFiles(dir).Length > 1, 0.1f, 10));
                Assert.Empty(Directory.GetFiles(dir));

                // A file that cannot be written ends the update too.
                ClearAskPanels();
                // Each entry name loses its _digits version part, so "_luascripts_3.u3d=" gives
                // "_luascripts.u3d". A directory with that name then blocks writing the file to
                // the same path.
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(list, @"^(\w+)_\d+(\.u3d)=", System.Text.RegularExpressions.RegexOptions.Multiline))
                    Directory.CreateDirectory(dir + m.Groups[1].Value + m.Groups[2].Value);
                Download(list);
                Assert.True(Hall.RunUntil(Failed, 0.1f, 10));
            }
            finally
            {
                // Runs even when an assertion fails, so the update and its dialogs do not leak
                // into other tests.
                update.StopTimeoutCheck();
                GameCentreUpdate.m_strGameAssetPath = path;
                GameCentreUpdate.m_strServerGameVersion = list;
                UnityEngine.Object.Destroy(update.gameObject);
                ClearAskPanels();
            }
        }

        [Fact]
        public void SlowCheckSendsASignedFaultReportAndLogsTheReply()
        {
            Hall.Boot();
            int before;
            // Earlier reports for 30004 are counted first, so only the one this test triggers is
            // examined. ServerLog is read under its lock, as everywhere in these tests.
            lock (Hall.ServerLog) before = Hall.ServerLog.Count(l => l.StartsWith("fault report 30004"));

            // Check 30005 has a limit of 100000 and ends at once, so it must not be reported.
            UnityToLua.MonitorStart("player1", 30005, "room ", 100000);
            UnityToLua.MonitorEnd("player1", 30005, "quick", false);
            // Check 30004 has a limit of 50, then the thread sleeps 80 ms before it ends, so the
            // elapsed time passes the limit and exactly one report is expected.
            UnityToLua.MonitorStart("player1", 30004, "login ", 50);
            System.Threading.Thread.Sleep(80);
            UnityToLua.MonitorEnd("player1", 30004, "slow", false);
            // The success replies are counted before waiting, so the wait needs a new one.
            int replies = Hall.Log.Count(l => l == "上报数据成功");

            Assert.True(Hall.RunUntil(() => Hall.Log.Count(l => l == "上报数据成功") > replies));
            lock (Hall.ServerLog)
            {
                Assert.DoesNotContain(Hall.ServerLog, l => l.StartsWith("fault report 30005"));
                // Skip(before) drops reports left by earlier tests.
                string[] reports = Hall.ServerLog.Where(l => l.StartsWith("fault report 30004")).Skip(before).ToArray();
                Assert.Single(reports);
                Assert.Contains("slow", reports[0]);
                Assert.Contains("player1", reports[0]);
            }
        }

        [Fact]
        public void NewerBigVersionOffersThePackageAndOkDownloadsIt()
        {
            Hall.Boot();
            string apk = GameCentreUpdate.m_strGameAssetPath + StandIn.ContentPacker.ApkName;
            // Big version 2 on the server against app version 1.0.3, so a new package should be
            // offered. Both values are put back in finally.
            GameCentreUpdate.s_BigVersion = 2;
            Application.version = "1.0.3";
            try
            {
                APKUpdate.Instance.GetAPKVersionFiles();
                // The ask panel may appear either as a clone or under its plain name, so both are
                // accepted.
                Assert.True(Hall.RunUntil(() => GameObject.Find("UIS/Canvas/Panel/panel_center/AskPanel(Clone)") != null || GameObject.Find("UIS/Canvas/Panel/panel_center/AskPanel") != null));
                // The newest AskPanel is taken, since earlier ones may still be present.
                Transform panel = GameObject.Find("UIS/Canvas/Panel/panel_center").transform.Cast<Transform>().Last(t => t.name.StartsWith("AskPanel"));
                Assert.Equal("检测到新版本，是否下载安装？", panel.Find("Message").GetComponent<Text>().text);

                panel.Find("ok").GetComponent<Button>().onClick.Invoke();

                Assert.True(Hall.RunUntil(() => File.Exists(apk)));
                // The saved package must match the size of the file the server holds.
                Assert.Equal(new FileInfo(Path.Combine(Hall.Root, "server", "files", "app", StandIn.ContentPacker.ApkName)).Length, new FileInfo(apk).Length);
                Assert.True(APKUpdate.m_bQuitAPP);
            }
            finally
            {
                Application.version = "1.0";
                GameCentreUpdate.s_BigVersion = 1;
                APKUpdate.m_bQuitAPP = false;
            }
        }
    }
}
