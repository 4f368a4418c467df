/*
 * These tests load the fishing panels scene over the booted hall and drive its panels. The
 * constructor points Application.dataPath at the served files, loads the scene with the local game
 * port and the ad image URL, and steps frames without game time until the login link connects.
 * Tests call panel methods directly, then Open() steps a frame and lists what panel_center holds.
 * Log checks skip lines written before the constructor ran. Dispose restores time scale,
 * disconnects, then runs many frames before the base cleanup finishes.
 */
using System;
using System.IO;
using System.Linq;
using FENVEVEX;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The fishing panels scene as the start loads it, over the booted hall (these tests run last).</summary>
    public class FishingPanelsTests : TestHost
    {
        /// <summary>
        /// The scene's panel controller, returned by LoadFishingScene and used to reach
        /// panel_center and panel_centerfront.
        /// </summary>
        readonly UIPanelControl control;
        readonly int start;

        public FishingPanelsTests() : base(true)
        {
            // Marks where this test's log lines begin, so checks can skip earlier tests' output.
            start = Hall.Log.Count;
            Application.dataPath = Path.Combine(Hall.Root, "server");
            control = Program.LoadFishingScene("127.0.0.1", Hall.Server.GamePort, Hall.Server.BaseUrl + "/files/Res/Android/login_ad.jpg");
            // One frame lets the scene finish its first setup before connecting.
            EngineLoop.Step(0.02f);
            // Frames run without game time until the login's link is up, so its 3-second connect tick cannot fire first.
            Hall.RunUntil(() => ClientConnect.Instance.Connected, 0f);
        }

        public override void Dispose()
        {
            // One test sets time scale to 0, which would stall every later frame step.
            Time.timeScale = 1;
            if (ClientConnect.Instance.IsConnected()) ClientConnect.Instance.DisConnect();
            // The short pause comes after disconnecting. The loop that follows then runs 400 × 0.1
            // = 40 seconds of game time after the base cleanup.
            System.Threading.Thread.Sleep(100);
            base.Dispose();
            for (int i = 0; i < 400; i++) EngineLoop.Step(0.1f);
        }

        /// <summary>
        /// Panel switches take effect after a frame, so Open() steps one before reading the child
        /// names.
        /// </summary>
        string[] Open() { EngineLoop.Step(0.02f); return control.panel_center.Cast<Transform>().Select(t => t.name).ToArray(); }
        /// <summary>
        /// The last match is taken, because a panel can stay open beneath a newer one, as the store
        /// does under the pay type panel.
        /// </summary>
        T Panel<T>() where T : Component => control.panel_center.GetComponentsInChildren<T>().Last();

        [Fact]
        public void ButtonsWalkFromPanelToPanel()
        {
            Assert.Equal(new[] { "UIS/buyu_Login" }, Open());
            Panel<BYLogin>().FastGame();
            Assert.Equal(new[] { "UIS/buyu_Main" }, Open());

            Panel<BYMain>().Room();
            Assert.Equal(new[] { "UIS/buyu_Room" }, Open());
            Panel<BYRoom>().UserStore();
            Panel<BYStore>().Buy();
            // Buy opens the pay type panel on top of the store instead of replacing it.
            Assert.Equal(new[] { "UIS/buyu_Store", "UIS/buyu_PayType" }, Open());
            Panel<BYPayType>().Close();
            Panel<BYStore>().Back();
            Panel<BYRoom>().UserEmail();
            Assert.Equal(new[] { "UIS/buyu_Email" }, Open());
            Panel<BYEmail>().Back();
            Panel<BYRoom>().back();
            Assert.Equal(new[] { "UIS/buyu_Main" }, Open());

            Panel<BYMain>().UserInfo();
            Open();
            BYUserInfo info = Panel<BYUserInfo>();
            info.ChangePassword();
            // ChangePassword only shows a confirmation inside the user info panel; SureChange then
            // opens the password panel.
            Assert.True(info.askchangepassword.activeSelf);
            info.SureChange();
            Assert.Equal(new[] { "UIS/buyu_Password" }, Open());
            Panel<BYChangePassword>().Back();
            Panel<BYMain>().UserInfo();
            Open();
            Panel<BYUserInfo>().AccountProtection();
            Assert.Equal(new[] { "UIS/buyu_AccountProtactionAsk" }, Open());
            Panel<BYAccountProtactionAsk>().PhoneAsk();
            Assert.Equal(new[] { "UIS/buyu_PhoneAsk" }, Open());
            Panel<BYAccountProtactionAsk>().BackAsk();
            Assert.Equal(new[] { "UIS/buyu_AccountProtactionAsk" }, Open());
            Panel<BYAccountProtactionAsk>().Backmenu();
            Assert.Equal(new[] { "UIS/buyu_UserInfo" }, Open());
            Panel<BYUserInfo>().Back();

            Panel<BYMain>().Help();
            Open();
            BYHelp help = Panel<BYHelp>();
            help.GameToggeChange(2);
            // Choosing toggle 2 leaves only the third help object active.
            Assert.Equal(new[] { false, false, true }, help.objs.Select(o => o.activeSelf));
            help.Back();
            Panel<BYMain>().MoreGame();
            Open();
            BYMoreGame more = Panel<BYMoreGame>();
            more.ShowGame();
            Assert.True(more.showgame.activeSelf);
            more.CloseShow();
            Assert.False(more.showgame.activeSelf);
            more.BackMenu();
            Assert.Equal(new[] { "UIS/buyu_Main" }, Open());

            Panel<BYMain>().Room();
            Open();
            var item = new GameObject("2");
            // An item named "2" centres the room list, putting its scrollbar at 0.5.
            Panel<BYRoom>().ismove(item);
            Assert.Equal(0.5f, Panel<BYRoom>().siCenter.scrollbar.value);
            UnityEngine.Object.Destroy(item);
        }

        [Fact]
        public void LoginConnectsAndReachesTheHallsScriptsUntilQuit()
        {
            // The Waiting indicator is visible while the login link is pending.
            GameObject indicator = GameObject.Find("Waiting").transform.Find("indicator").gameObject;
            Assert.True(indicator.activeSelf);
            Assert.True(Hall.RunUntil(() => Hall.Log.Skip(start).Contains("gcmain.lua OnConnected()")));
            Assert.Equal(Hall.Server.GamePort, ClientConnect.Instance.Port);

            // Empty fields send nothing; a name and a password go to the scripts.
            int calls = Hall.Log.Count(l => l.StartsWith("gcmain.lua "));
            indicator.SetActive(false);
            BYLogin login = Panel<BYLogin>();
            login.userName.text = "player";
            login.Login();
            // A name without a password sends no login call and leaves the indicator hidden.
            Assert.Equal(calls, Hall.Log.Count(l => l.StartsWith("gcmain.lua ")));
            Assert.False(indicator.activeSelf);
            login.userPassword.text = "secret";
            login.Login();
            Assert.StartsWith("gcmain.lua (Login, {player, secret, ", Hall.Log.Last(l => l.StartsWith("gcmain.lua ")));
            // A sent login shows the indicator again.
            Assert.True(indicator.activeSelf);
            // A failed login hides the indicator.
            UIManager.MessageHashDistribute(UIButtonType.bt_Login, new object[] { -1 });
            Assert.False(indicator.activeSelf);

            // A login panel opened later uses the same game server.
            ClientConnect.Instance.Port = 0;
            UIManager.MessageHashDistribute(UIButtonType.bt_ChangeAccount);
            EngineLoop.Step(0.02f);
            // The reopened login panel sets the port back to the game server's.
            Assert.Equal(Hall.Server.GamePort, ClientConnect.Instance.Port);

            // Quitting is broadcast to every object, and the scripts receive OnDisconnect.
            EngineLoop.Broadcast("OnApplicationQuit");
            Assert.Equal("gcmain.lua OnDisconnect()", Hall.Log.Last(l => l.StartsWith("gcmain.lua ")));
            Assert.False(ClientConnect.Instance.IsConnected());
            // Only lines logged since the constructor are searched.
            Assert.DoesNotContain(Hall.Log.Skip(start), l => l.Contains("NullReferenceException"));
        }

        [Fact]
        public void TypedAddressConnectsAndANonNumericPortThrowsFirst()
        {
            var client = new GameObject("client").AddComponent<UIClient>();
            // Builds each InputField on its own RectTransform child under the client.
            InputField Field(string name) { var g = new GameObject(name, typeof(RectTransform)); g.transform.SetParent(client.transform); return g.AddComponent<InputField>(); }
            client.ipText = Field("ip");
            client.portText = Field("port");
            client.ipText.text = "127.0.0.1";
            client.portText.text = "port";
            int port = ClientConnect.Instance.Port;
            // "port" is not numeric, so parsing throws FormatException. The port is unchanged
            // afterwards, so it was not assigned before the parse.
            Assert.Throws<FormatException>(() => client.GetButtonAction(UIButtonType.bt_Connect, null));
            Assert.Equal(port, ClientConnect.Instance.Port);

            client.userName = Field("name");
            client.userPassword = Field("password");
            client.userName.text = "player";
            client.userPassword.text = "secret";
            client.GetButtonAction(UIButtonType.bt_Login, null);
            // Unlike BYLogin's call, this path sends only the name and password.
            Assert.Equal("gcmain.lua (Login, {player, secret})", Hall.Log.Last(l => l.StartsWith("gcmain.lua ")));
        }

        [Fact]
        public void TimeScaleTogglesAndDownloadSavesThePicture()
        {
            // Each bt_timescale message toggles the time scale between 0 and 1.
            UIManager.MessageHashDistribute(UIButtonType.bt_timescale);
            Assert.Equal(0f, Time.timeScale);
            UIManager.MessageHashDistribute(UIButtonType.bt_timescale);
            Assert.Equal(1f, Time.timeScale);

            // Downloads the ad picture from the local server and saves it as PNG under
            // persistentDataPath.
            UIManager.MessageHashDistribute(UIButtonType.bt_download);
            string saved = Path.Combine(Application.persistentDataPath, "mypic_png.png");
            Assert.True(Hall.RunUntil(() => File.Exists(saved)));
            // Runs another 0.1 of game time in 0.02 steps, so the debug panel shows the download
            // result.
            Hall.RunUntil(() => false, 0.02f, 0.1);
            Text log = control.panel_centerfront.GetComponentInChildren<UIDeBug>().showText;
            Assert.Contains("【下载成功！】", log.text);
            // The logged size is height 9 and width 16.
            Assert.Contains("高:9，宽:16", log.text);
            var source = StbImageSharp.ImageResult.FromMemory(File.ReadAllBytes(Path.Combine(Hall.Root, "server", "files", "Res", "Android", "login_ad.jpg")), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            // Compares the decoded RGBA pixels, so the saved PNG must hold the same image as the
            // served JPEG.
            Assert.Equal(source.Data, StbImageSharp.ImageResult.FromMemory(File.ReadAllBytes(saved), StbImageSharp.ColorComponents.RedGreenBlueAlpha).Data);
            File.Delete(saved);
        }

        [Fact]
        public void DebugPanelColoursAlternateAndDropTheOldestPastItsLimit()
        {
            UIDeBug panel = control.panel_centerfront.GetComponentInChildren<UIDeBug>();
            UIDeBug.Log("first");
            UIDeBug.Log("second");
            EngineLoop.Step(0.02f);
            string[] lines = panel.showText.text.Split('\n').Where(l => l.Length > 0).ToArray();
            string a = lines[lines.Length - 2], b = lines[lines.Length - 1];
            Assert.EndsWith("first</color>", a);
            Assert.EndsWith("second</color>", b);
            // Successive lines alternate colour: exactly one of the two uses yellow, and cyan
            // appears on one of them.
            Assert.NotEqual(a.Contains("#ffff00"), b.Contains("#ffff00"));
            Assert.True(a.Contains("#00ffff") || b.Contains("#00ffff"));

            UIDeBug.LogError("broken");
            EngineLoop.Step(0.02f);
            // After the error is logged, the text starts with a timestamp in the current hour, and
            // the error is shown in red.
            Assert.StartsWith(DateTime.Now.ToString("HH:"), panel.showText.text);
            Assert.Contains("<color=#ff0000>broken\n", panel.showText.text);

            for (int i = 0; i < 200; i++) UIDeBug.Log("line " + i);
            EngineLoop.Step(0.02f);
            // 200 more lines keep the text near 4000 characters. The oldest entries are dropped,
            // while the newest line stays.
            Assert.InRange(panel.showText.text.Length, 3900, 4100);
            Assert.DoesNotContain("first</color>", panel.showText.text);
            Assert.Contains("line 199</color>", panel.showText.text);
        }
    }
}
