/*
 * Calls the scripting API from Lua in the booted hall and checks its effects on the scene, the
 * log, files and statics. Most tests run a chunk through luaMgr.DoString, then read values back
 * with a "return" chunk, count gcmain.lua log lines, or step the frame loop. Objects are handed to
 * Lua by setting globals on luaMgr. Tests that change shared state, such as the game pool, the
 * canvas scale or the in-game flags, restore it in finally or destroy what they built, since the
 * hall stays up for later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LuaInterface;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The scripting API driven from Lua in the started hall, as its scripts call it.</summary>
    public class ScriptingApiTests
    {
        public ScriptingApiTests() { Hall.Boot(); }

        static void Lua(string chunk) => UnityToLua.luaMgr.DoString(chunk);
        static object Value(string expr) => UnityToLua.luaMgr.DoString("return " + expr)[0];
        static int Count(string line) => Hall.Log.Count(l => l.StartsWith(line));
        static string Url(string path) => Hall.Server.BaseUrl + path;
        /// <summary>
        /// Reads the private QPJson field by reflection and parses it, giving the last request the
        /// QPWX component built.
        /// </summary>
        static Dictionary<string, object> Request(QPWX qp) =>
            (Dictionary<string, object>)MiniJSON.Json.Deserialize((string)typeof(QPWX).GetField("QPJson", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(qp));
        /// <summary>
        /// Steps 0.05 s at a time until t reaches seconds: Frames(1.1f) runs about 22 frames, with
        /// the float sum deciding the last one.
        /// </summary>
        static void Frames(float seconds) { for (float t = 0; t < seconds; t += 0.05f) EngineLoop.Step(0.05f); }

        [Fact]
        public void TicksReachLuaOnceOrRepeatedlyUntilUnregistered()
        {
            int once = Count("gcmain.lua TickNotify(901, true)"), repeat = Count("gcmain.lua TickNotify(902, false)");
            // 901 fires once after 0.3 s. 902 repeats every 0.2 s, about 5 times in 1.1 s, so
            // anything from 3 to 6 is accepted.
            Lua("UnityToLua.RegsiterTick(901, 0.3, true) UnityToLua.RegsiterTick(902, 0.2, false)");
            Frames(1.1f);
            Assert.Equal(once + 1, Count("gcmain.lua TickNotify(901, true)"));
            int fired = Count("gcmain.lua TickNotify(902, false)") - repeat;
            Assert.InRange(fired, 3, 6);

            // UnRegsiterTick answers true for a registered id. The 0.3 s after it lets any firing
            // already due happen before the count is taken.
            Assert.True((bool)Value("UnityToLua.UnRegsiterTick(902)"));
            Frames(0.3f);
            int after = Count("gcmain.lua TickNotify(902, false)");
            Frames(1f);
            Assert.Equal(after, Count("gcmain.lua TickNotify(902, false)"));

            // A repeating tick whose callback fails fires again once the callback works.
            Lua("__concat = table.concat table.concat = function() error('tick failed') end UnityToLua.RegsiterTick(903, 0.2, false)");
            Frames(0.5f);
            Lua("table.concat = __concat");
            Frames(0.5f);
            Assert.True(Count("gcmain.lua TickNotify(903, false)") > 0);
            Lua("UnityToLua.UnRegsiterTick(903)");
        }

        [Fact]
        public void ScriptMistakesAreLuaErrorsAndTheScriptGoesOn()
        {
            var host = new GameObject("mistakes");
            UnityToLua.luaMgr["__d"] = host.AddComponent<DestroyYieldGC>();
            // Each mistake runs under pcall and its message is kept; the chunk must still reach
            // LogError afterward.
            object[] errors = UnityToLua.luaMgr.DoString(@"
local Debug = luanet.import_type('UnityEngine.Debug')
local function err(f, ...) local ok, e = pcall(f, ...) return ok and 'no error' or tostring(e) end
UnityToLua.RegsiterTick(7303, 1, true)
local r = { err(UnityToLua.RegsiterTick, 7303, 1, true), err(UnityToLua.GetUserInfo), err(UnityToLuaGCFrame.AddAccountData, 'key'),
  err(WeiXinUtl.WeiXinInvite, 'only the title'), err(function() __d.timer = 'soon' end) }
UnityToLua.UnRegsiterTick(7303)
Debug.LogError('after the mistakes')
return table.unpack(r)");
            // Registering 7303 a second time names the id in the error.
            Assert.Contains("7303", (string)errors[0]);
            Assert.Equal("invalid arguments to method: UnityToLua.GetUserInfo", errors[1]);
            Assert.Equal("invalid arguments to method: UnityToLuaGCFrame.AddAccountData", errors[2]);
            Assert.Equal("invalid arguments to method: WeiXinUtl.WeiXinInvite", errors[3]);
            Assert.Contains("number expected, got string", (string)errors[4]);
            Assert.Contains("after the mistakes", Hall.Log);

            // The same Lua function, crossing again through an EventObject's -, removes its delegate.
            var ev = new EventObject(typeof(Action));
            UnityToLua.luaMgr["__ev"] = ev;
            // Both + and - receive the same global function, so the delegate made for it can be
            // matched on removal.
            Lua("function __handler() end __ev = __ev + __handler");
            Delegate added = DelegateFactory.CreateDelegate(typeof(Action), ev.func);
            Lua("__ev = __ev - __handler");
            // After the -, removing the delegate built for ev.func returns null, because the
            // single delegate it held was removed.
            Assert.Null(DelegateFactory.RemoveDelegate(added, ev.func));
            UnityEngine.Object.Destroy(host);
        }

        [Fact]
        public void DownloadsShowWriteAndReportTheirReplies()
        {
            var target = new GameObject("pic", typeof(RectTransform), typeof(RawImage));
            string file = Path.Combine(Hall.Root, "ad-copy.jpg");
            UnityToLua.luaMgr["__pic"] = target;
            int replies = Count("gcmain.lua OnUrlReponse(");
            // Fetches the same URL twice: the first call saves to file, and the second passes a
            // single space where the path goes.
            Lua($"UnityToLua.GetFromURL('{Url("/files/Res/Android/login_ad.jpg")}', 'onPic', __pic, '{file}')");
            Lua($"UnityToLua.GetFromURL('{Url("/files/Res/Android/login_ad.jpg")}', 'onNoFile', __pic, ' ')");
            Assert.True(Hall.RunUntil(() => Count("gcmain.lua OnUrlReponse(") >= replies + 2));
            // The RawImage receives the downloaded texture, which is 16 pixels wide.
            Assert.Equal(16, target.GetComponent<RawImage>().texture.width);
            Assert.True(File.Exists(file));
            Assert.Contains(Hall.Log, l => l.StartsWith("gcmain.lua OnUrlReponse(onPic, UnityEngine.WWW"));

            // A running download reports its progress and can be stopped.
            string slow = Url("/slow/Res/Android/login_ad.jpg?ms=3000");
            Lua($"UnityToLua.GetFromURL('{slow}', 'onSlow', nil, ' ')");
            EngineLoop.Step(0.05f);
            // Progress below 1 after one frame shows the download still running. Once stopped it
            // reads 1.0, and a second StopUrl finds nothing to stop.
            Assert.True(Convert.ToDouble(Value($"UnityToLua.GetUrlProgress('{slow}')")) < 1);
            Assert.True((bool)Value($"UnityToLua.StopUrl('{slow}')"));
            Assert.Equal(1.0, Convert.ToDouble(Value($"UnityToLua.GetUrlProgress('{slow}')")));
            Assert.False((bool)Value($"UnityToLua.StopUrl('{slow}')"));

            // Posted forms call back on success and on failure.
            replies = Count("gcmain.lua OnUrlReponse(");
            Lua($"UnityToLua.GetFromPostURL('{Url("/form")}', 'onPost', 'nick', 'fish king')");
            Lua($"UnityToLua.GetFromPostURL('{Url("/missing")}', 'onPostFail', '', '')");
            Assert.True(Hall.RunUntil(() => Count("gcmain.lua OnUrlReponse(") >= replies + 2));
            // /missing fails, yet its callback still comes, naming the WWW object in the log line.
            Assert.Contains(Hall.Log, l => l.StartsWith("gcmain.lua OnUrlReponse(onPostFail, UnityEngine.WWW"));

            // The payment reply goes to Lua with its order id (the billing stand-in answers unpaid).
            Lua($"UnityToLua.PostMsgToWeb('{Url("/pay")}', 'orderId=A100&amount=6')");
            // The order id is taken from the posted "orderId=A100" and logged as the callback's
            // last argument.
            Assert.Contains(Hall.Log, l => l.StartsWith("gcmain.lua onQzsdkH5PayRsp(") && l.Contains("\"status\":\"unpaid\"") && l.EndsWith(", A100)"));
            // With "OpenURL" as the message, the URL is opened instead of posted, and
            // Application.openedURLs records it.
            Lua("UnityToLua.PostMsgToWeb('https://example.org/shop', 'OpenURL')");
            Assert.Equal("https://example.org/shop", Application.openedURLs.Last());
            UnityEngine.Object.Destroy(target);
        }

        [Fact]
        public void StoredDataComesBackAsStored()
        {
            // A second AddAccountData for the same key replaces the first; a key never stored
            // gives an empty string.
            Lua("UnityToLuaGCFrame.AddAccountData('name', 'fisher') UnityToLuaGCFrame.AddAccountData('name', 'captain')");
            Assert.Equal("captain", Value("UnityToLuaGCFrame.GetAccountData('name')"));
            Assert.Equal("", Value("UnityToLuaGCFrame.GetAccountData('none')"));

            // The buffer holds a zero byte and byte 255, so the comparison is done inside Lua,
            // where the bytes compare as a string.
            Lua("UnityToLuaGCFrame.SetAccountByteBuffer('pb', 'a\\0b\\255') __b = UnityToLuaGCFrame.GetAccountByteBuffer('pb')");
            Assert.Equal(true, Value("__b == 'a\\0b\\255'"));

            Lua("UnityToLua.SetUserInfo('OpenId', 'wx-42')");
            Assert.Equal("wx-42", Value("UnityToLua.GetUserInfo('OpenId')"));
            // SetUserInfo is saved to PlayerPrefs.txt as the key, a tab, then the value.
            Assert.Contains("OpenId\twx-42", File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt")));

            // Uses forward slashes so the path needs no escaping inside the Lua string.
            string file = Path.Combine(Hall.Root, "save", "acc.dat").Replace('\\', '/');
            Lua($"UnityToLua.SaveFileByXXTea('{file}', 'user=1;gold=99')");
            Assert.Equal("user=1;gold=99", Value($"UnityToLua.LoadFileByXXTea('{file}')"));

            // GetMD5: MD5 of the lower-cased text, Base64 of that hex, then MD5 again.
            string first = SocketSend.Md5Encrypt("abc");
            Assert.Equal(first, Value("UnityToLua.GetMD5String('abc')"));
            Assert.Equal(SocketSend.Md5Encrypt(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(first))), Value("UnityToLua.GetMD5('ABC')"));
        }

        [Fact]
        public void ObjectsComeFromTheBundlesThroughThePool()
        {
            const string centre = "UIS/Canvas/Panel/panel_center";
            // Vectors are passed as "(x,y,z)" strings: position, then scale, then euler angles.
            Lua($"__a = UnityToLuaGCFrame.CreatResouce('basic_uis/Tip', '{centre}', '(10,20,0)', '(2,2,1)', '(0,0,90)', true, false)");
            var a = (GameObject)Value("__a");
            Assert.Equal(centre, "UIS/Canvas/Panel/" + a.transform.parent.name);
            Assert.Equal(new Vector3(10, 20, 0), a.transform.localPosition);
            Assert.Equal(new Vector3(2, 2, 1), a.transform.localScale);
            // Compared to 3 decimal places because the angle is read back from a rotation.
            Assert.Equal(90f, a.transform.localEulerAngles.z, 3);

            // A recycled object is handed out again.
            a.SendMessage("Recycle");
            Lua($"__b = UnityToLuaGCFrame.CreatResouce('basic_uis/Tip', '{centre}', '(0,0,0)', '(1,1,1)', '(0,0,0)', true, false)");
            Assert.Same(a, Value("__b"));

            Assert.IsType<GameObject>(Value("UnityToLuaGCFrame.LoadResouce('basic_uis/Waiting')"));
            Assert.Equal(32, ((Sprite)Value("UnityToLuaGCFrame.LoadResouceBySprite('basic_uis/pic_HD')")).texture.width);
            Assert.Equal(18, ((Texture)Value("UnityToLuaGCFrame.LoadResouceByTexture('basic_uis/pic_HD')")).height);
            var copy = (GameObject)Value("UnityToLuaGCFrame.CreatGameObject(__a, '(5,6,7)')");
            Assert.Equal(new Vector3(5, 6, 7), copy.transform.position);

            Lua("UnityToLua.SetRectPosition(__a.transform, '(1,2,3)') UnityToLua.SetLocalScale(__a.transform, '(3,3,3)')");
            Assert.Equal(new Vector3(1, 2, 3), a.GetComponent<RectTransform>().anchoredPosition3D);
            Assert.Equal(new Vector3(3, 3, 3), a.transform.localScale);
            Lua("UnityToLua.TransformLookAt(__a.transform, '(1,2,13)')");
            Assert.Equal(new Vector3(0, 0, 1), a.transform.forward);

            Lua("__logo = UnityToLuaGCFrame.CreatResouce('basic_uis/StartLogo', 'UIS/Canvas/Panel/panel_center', '(0,0,0)', '(1,1,1)', '(0,0,0)', true, false)");
            Lua("UnityToLua.SetAnimInter(__logo.transform, 'state', 3) UnityToLua.SetAnimBool(__logo.transform, 'open', true)");
            var anim = ((GameObject)Value("__logo")).GetComponent<Animator>();
            Assert.Equal(3, anim.GetInteger("state"));
            Assert.True(anim.GetBool("open"));

            // A parent destroyed and made again under the same path is found again.
            var holder = new GameObject("holder");
            holder.transform.SetParent(GameObject.Find(centre).transform, false);
            Lua($"__h = UnityToLuaGCFrame.CreatResouce('basic_uis/Tip', '{centre}/holder', '(0,0,0)', '(1,1,1)', '(0,0,0)', true, false)");
            // DestroyImmediate is used so the next Find meets only the new holder; the second
            // CreatResouce must then look the path up again.
            UnityEngine.Object.DestroyImmediate(holder);
            holder = new GameObject("holder");
            holder.transform.SetParent(GameObject.Find(centre).transform, false);
            Lua($"__h = UnityToLuaGCFrame.CreatResouce('basic_uis/Tip', '{centre}/holder', '(0,0,0)', '(1,1,1)', '(0,0,0)', true, false)");
            Assert.Same(holder.transform, ((GameObject)Value("__h")).transform.parent);
            UnityEngine.Object.Destroy(holder);

            Lua("UnityToLuaGCFrame.DestoryAllChildren(__a.transform)");
            // The children are gone only after a frame, hence the step before counting.
            EngineLoop.Step(0.02f);
            Assert.Equal(0, a.transform.childCount);
            UnityEngine.Object.Destroy(a);
            UnityEngine.Object.Destroy(copy);
            UnityEngine.Object.Destroy((GameObject)Value("__logo"));
            EngineLoop.Step(0.02f);
        }

        [Fact]
        public void GamePoolFillsOverFramesAndPlayGameScalesTheCanvas()
        {
            // An in-memory zip with two prefabs under assets/fx, loaded below as the game's "fx"
            // bundle.
            var zip = new MemoryStream();
            using (var a = new System.IO.Compression.ZipArchive(zip, System.IO.Compression.ZipArchiveMode.Create, true))
                foreach (string n in new[] { "fishA", "fishB" })
                    using (var w = new StreamWriter(a.CreateEntry("assets/fx/" + n + ".prefab").Open()))
                        w.Write("{\"name\":\"" + n + "\",\"components\":[{\"type\":\"RectTransform\"}]}");
            AssetsBundleControl.GameAssetsDic["fx"] = AssetBundle.LoadFromMemory(zip.ToArray());
            // Sets the statics by hand to the state entering game 997 would leave, with a 1280x720
            // game scale.
            UnityToLuaGCFrame.m_gInGame = true;
            AssetsBundleControl.m_nGameID = 997;
            UnityToLuaGCFrame.packageDic[997] = new List<string>();
            UnityToLuaGCFrame.m_dicHasInittedGamePackage[997] = false;
            UnityToLuaGCFrame.m_gameScale[997] = new Vector2(1280, 720);
            PackageManager.SetGameID(997);
            GameObject canvas = GameObject.Find("UIS/Canvas/");
            try
            {
                // Queues two prefabs for the pool, then makes the end call that starts filling it.
                Lua("UnityToLuaGCFrame.AddToPackgeFromGame('fx', 'fishA') UnityToLuaGCFrame.AddToPackgeFromGame('fx', 'fishB') UnityToLuaGCFrame.AddToPackgeFromGameEnd()");
                Assert.False((bool)Value("UnityToLuaGCFrame.HasInittedGamePackage()"));
                Frames(0.05f);
                // After one frame only fishA is pooled; after 0.15 s more, both are, and the
                // package counts as initialised.
                Assert.Equal(new[] { "fishA" }, UnityToLuaGCFrame.packageDic[997]);
                Frames(0.15f);
                Assert.True((bool)Value("UnityToLuaGCFrame.HasInittedGamePackage()"));
                Assert.Equal(new[] { "fishA", "fishB" }, UnityToLuaGCFrame.packageDic[997]);
                var fish = (GameObject)Value("UnityToLuaGCFrame.CreatResouce('fishB', 'UIS/Canvas/Panel/panel_center', '(0,0,0)', '(1,1,1)', '(0,0,0)', true, false)");
                Assert.NotNull(fish.GetComponent<PackageItem>());
                // With the pooled one out, a second comes from the game's bundle.
                var second = (GameObject)Value("UnityToLuaGCFrame.CreatResouce('fishB', 'UIS/Canvas/Panel/panel_center', '(0,0,0)', '(1,1,1)', '(0,0,0)', true, false)");
                Assert.NotSame(fish, second);

                // PlayGame applies the game's 1280x720 to the scaler and to the images panel and
                // hides panel_down. The pooled fish handed out earlier is destroyed one frame
                // later.
                Lua("UnityToLuaGCFrame.PlayGame()");
                Assert.Equal(new Vector2(1280, 720), canvas.GetComponent<CanvasScaler>().referenceResolution);
                Assert.Equal(new Vector2(1280, 720), GameObject.Find("UIS/Canvas/Panel/panel_centerfront/images").GetComponent<RectTransform>().sizeDelta);
                Assert.Null(GameObject.Find("UIS/Canvas/Panel/panel_down"));
                EngineLoop.Step(0.02f);
                Assert.True(fish == null);

                Lua("UnityToLua.ClearResource()");
                // ClearResource empties the pool, so fishA is no longer found.
                Assert.Null(PackageManager.GetObj("fishA"));
            }
            finally
            {
                // Restores game id 1 and the hall's 1920x1080 layout, so later tests see the hall
                // as it was booted.
                UnityToLuaGCFrame.m_gInGame = false;
                AssetsBundleControl.m_nGameID = 0;
                AssetsBundleControl.GameAssetsDic.Remove("fx");
                PackageManager.SetGameID(1);
                canvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
                GameObject.Find("UIS/Canvas/Panel/panel_centerfront/images").GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
                canvas.transform.Find("Panel/panel_down").gameObject.SetActive(true);
            }
        }

        [Fact]
        public void BlackPanelHidesAfterItsSecondsAndSoundsPlay()
        {
            // With 1 second, the panel still shows at 0.5 s and is hidden by 1.2 s; with 0 it
            // stays until HideMessageBlackPanel is called.
            Lua("UnityToLuaGCFrame.ShowMessageBlackPanel('wait a moment', 1)");
            GameObject panel = GameObject.Find("UIS/Canvas/Panel/panel_centerfront/Waiting");
            Assert.Equal("wait a moment", panel.transform.Find("message").GetComponent<Text>().text);
            Frames(0.5f);
            Assert.True(panel.activeSelf);
            Frames(0.7f);
            Assert.False(panel.activeSelf);
            Lua("UnityToLuaGCFrame.ShowMessageBlackPanel('until hidden', 0) UnityToLua.HideMessageBlackPanel()");
            Assert.False(panel.activeSelf);

            AudioSource source = GameObject.Find("GameCentre").GetComponent<AudioSource>();
            Lua("UnityToLua.PlayMainMusic() UnityToLua.PlaySound('sound_ui_click', true)");
            // Music plays through GameCentre's AudioSource, while sounds are logged as
            // PlayClipAtPoint with the clip name.
            Assert.Equal("main", source.played.Last().name);
            Assert.Equal("PlayClipAtPoint sound_ui_click", Hall.Log.Last(l => l.StartsWith("PlayClipAtPoint")));
        }

        [Fact]
        public void SmallQueriesAnswerFromTheRunningApp()
        {
            Assert.Equal(13L, Value("UnityToLua.GetPlatform()"));
            Assert.Equal(true, Value("UnityToLua.IsNetAvailable()"));
            Assert.Equal(2L, Value("UnityToLua.GetConnectType()"));
            Assert.Equal(Application.persistentDataPath, Value("UnityToLua.GetWritePath()"));
            Assert.Equal(Application.persistentDataPath, Value("UnityToLua.GetBasePath()"));
            Assert.Equal(10000L, Value("UnityToLua.GetMarketID()"));
            Assert.Equal(false, Value("UnityToLua.GetIsIOSHD()"));
            Assert.Equal(false, Value("UnityToLua.IsInGame()"));
            // A missing method gives nil rather than an error.
            Assert.Null(Value("UnityToLua.CallMethod('Game', 'Missing')"));

            int entered = Count("gcmain.lua OnEnterRoom()");
            Lua("UnityToLua.OnEnterRoom()");
            Assert.Equal(entered + 1, Count("gcmain.lua OnEnterRoom()"));

            int refreshed = Count("gcmain.lua OnRefreshServerList(");
            Lua("UnityToLua.RetryGetWebSGInfo()");
            // Fetches the server list again; the callback gets 1 and the first server.
            Assert.True(Hall.RunUntil(() => Count("gcmain.lua OnRefreshServerList(") > refreshed));
            Assert.Equal("gcmain.lua OnRefreshServerList(1, " + Hall.Server.ServerList[0] + ")", Hall.Log.Last(l => l.StartsWith("gcmain.lua OnRefreshServerList(")));

            string log = Path.Combine(Hall.Root, "logs", "game.log").Replace('\\', '/');
            Lua($"UnityToLua.SetLogSavePath('{log}')");
            // 2100 characters are written whole to the log file set just above.
            LogSystem.Log(new string('x', 2100));
            Assert.Contains(new string('x', 2100), File.ReadAllText(log));
        }

        [Fact]
        public void RegisteredWrapsWorkFromLuaAndReportMistakesAsLuaErrors()
        {
            var host = new GameObject("wraps");
            UnityToLua.luaMgr["__d"] = host.AddComponent<DestroyYieldGC>();
            // A 0.5 s timer with hide set: after 0.7 s of frames the host object is inactive.
            Lua("__d.timer = 0.5 __d.hide = true __d:Enable()");
            Assert.Equal(0.5, Convert.ToDouble(Value("__d.timer")));
            Frames(0.7f);
            Assert.False(host.activeSelf);

            var field = new GameObject("input", typeof(RectTransform)).AddComponent<InputField>();
            UnityToLua.luaMgr["__e"] = field.gameObject.AddComponent<EmojiFilter>();
            UnityToLua.luaMgr["__field"] = field;
            // OnInputChange removes the two emoji escapes, leaving "fish king".
            Lua("__e.input = __field __field.text = 'fish\\u{1F41F} king\\u{2764}' __e:OnInputChange()");
            Assert.Equal("fish king", field.text);

            var ev = new EventObject(typeof(Action));
            UnityToLua.luaMgr["__ev"] = ev;
            Lua("__ev = __ev + function() end");
            // Each + or - on an EventObject records its op.
            Assert.Equal(EventOp.Add, ev.op);
            Lua("__ev = __ev - function() end");
            Assert.Equal(EventOp.Sub, ev.op);

            var drag = field.gameObject.AddComponent<UnityDragButtonToLua>();
            UnityToLua.luaMgr["__drag"] = drag;
            UnityToLua.luaMgr["__pointer"] = new PointerEventData();
            // The fields are set from Lua, then OnDrag reports Drag to CallUIEvent with the panel
            // and control names.
            Lua("__drag.m_panelName = 'Bag' __drag.m_CtrlName = 'Slot1' __drag:OnDrag(__pointer)");
            Assert.Equal("Bag", Value("__drag.m_panelName"));
            Assert.Equal("gcmain.lua CallUIEvent(Drag, Bag, Slot1)", Hall.Log.Last(l => l.StartsWith("gcmain.lua CallUIEvent(")));

            // Wrong argument counts raise Lua errors that pcall catches.
            Lua("__ok, __err = pcall(function() __drag:OnPointerClick() end)");
            Assert.Equal(false, Value("__ok"));
            Assert.Contains("no overload for method takes '1' arguments", (string)Value("__err"));
            Lua("__ok, __err = pcall(function() __d:Enable(1) end)");
            Assert.Equal(false, Value("__ok"));
            UnityEngine.Object.Destroy(host);
            UnityEngine.Object.Destroy(field.gameObject);
        }

        [Fact]
        public void LuaTestComponentRunsItsChunkAtStart()
        {
            var host = new GameObject("ULuaTest").AddComponent<ULuaTest>();
            int said = Count("Exception");
            // ULuaTest runs its chunk on the first frame, and no new log line starting with
            // "Exception" may follow.
            EngineLoop.Step(0.02f);
            Assert.Equal(said, Count("Exception"));
            UnityEngine.Object.Destroy(host.gameObject);
        }

        [Fact]
        public void DelegatesCallTheirLuaFunctions()
        {
            Lua("__sum = 0 function __adder(a, b) __sum = __sum + a + b end");
            LuaFunction add = UnityToLua.luaMgr.GetFunction("__adder");
            var twice = (Action<int, int>)DelegateFactory.CreateDelegate(typeof(Action<int, int>), add);
            // The delegate calls __adder, so 2 + 3 adds 5 to __sum.
            twice(2, 3);
            Assert.Equal(5L, Value("__sum"));

            ((Action)DelegateFactory.CreateDelegate(typeof(Action)))();
            // Asking for Action<string> throws a LuaException that names the type.
            var ex = Assert.Throws<LuaException>(() => DelegateFactory.CreateDelegate(typeof(Action<string>), add));
            Assert.Contains("System.Action<System.String>", ex.Message);

            Delegate both = Delegate.Combine(twice, DelegateFactory.CreateDelegate(typeof(Action<int, int>), add));
            // Removing by the Lua function drops one of the two copies, so one call adds 1 + 1 and
            // takes __sum from 5 to 7.
            Delegate one = DelegateFactory.RemoveDelegate(both, add);
            Assert.Single(one.GetInvocationList());
            ((Action<int, int>)one)(1, 1);
            Assert.Equal(7L, Value("__sum"));
        }

        [Fact]
        public void QrCodeDecodesBackToItsText()
        {
            var sprite = (Sprite)Value("CreateQRCode.createQRCode('https://example.org/invite?id=77')");
            Assert.Equal(256, sprite.texture.width);
            Color32[] px = sprite.texture.GetPixels32();
            // Three bytes per pixel (r, g, b): 256 x 256 pixels give 196608 bytes for the RGB24
            // source.
            byte[] rgb = px.SelectMany(c => new[] { c.r, c.g, c.b }).ToArray();
            var reader = new ZXing.BarcodeReaderGeneric();
            var result = reader.Decode(new ZXing.RGBLuminanceSource(rgb, 256, 256, ZXing.RGBLuminanceSource.BitmapFormat.RGB24));
            Assert.Equal("https://example.org/invite?id=77", result.Text);
        }

        [Fact]
        public void MessagingAppRequestsAndRepliesReachLua()
        {
            Assert.Equal(true, Value("WeiXinUtl.CheckWXUseable()"));
            // OpenId is set first because the login request carries it.
            Lua("UnityToLua.SetUserInfo('OpenId', 'o1') WeiXinUtl.WeiXinLogin(2, false)");
            var qp = GameObject.Find("QPWX").GetComponent<QPWX>();
            var login = Request(qp);
            Assert.Equal("Login", login["Type"]);
            Assert.Equal("o1", login["OpenId"]);
            Lua("WeiXinUtl.WeiXinInvite('Come fish', 'Join me', 'https://example.org/r')");
            Assert.Equal("https://example.org/r", Request(qp)["Url"]);

            int replies = Count("gcmain.lua OnWeiXinResponse(");
            // A login reply sent to the QPWX object by name; its nickname reaches Lua and its
            // refresh token is saved in user info.
            GameObject.Find("QPWX").SendMessage("unityAllInfo", "{\"access_token\":\"t9\",\"refresh_token\":\"r9\",\"openid\":\"o9\",\"unionid\":\"u9\",\"nickname\":\"Finn\",\"headimgurl\":\"h9\",\"sex\":1,\"language\":\"en\",\"city\":\"c\",\"province\":\"p\",\"country\":\"n\",\"privilege\":[]}");
            Assert.True(replies + 1 == Count("gcmain.lua OnWeiXinResponse("), string.Join("\n", Hall.Log.Skip(Hall.Log.Count - 12)));
            Assert.Contains("Finn", Hall.Log.Last(l => l.StartsWith("gcmain.lua OnWeiXinResponse(")));
            Assert.Equal("r9", UnityToLua.GetUserInfo("Refresh_Token"));
            // WeiXinInfoCallBack, given no new data, sends a second response that still contains
            // Finn.
            GameObject.Find("QPWX").SendMessage("WeiXinInfoCallBack");
            Assert.Equal(replies + 2, Count("gcmain.lua OnWeiXinResponse("));
            Assert.Contains("Finn", Hall.Log.Last(l => l.StartsWith("gcmain.lua OnWeiXinResponse(")));

            int errors = Count("gcmain.lua OnWeiXinProcessErr(");
            // errCode -2 with ShareType Login goes to OnWeiXinProcessErr.
            GameObject.Find("QPWX").SendMessage("ResultAndType", "{\"errCode\":\"-2\",\"ShareType\":\"Login\"}");
            Assert.Equal(errors + 1, Count("gcmain.lua OnWeiXinProcessErr("));

            string shot = UnityToLua.GetWritePath() + "Screenshot.jpg";
            Lua("WeiXinUtl.WeiXinShareGameResult(1, 'Big catch', 50, 0)");
            // The screenshot is written within a frame, and the share request then uses the
            // Picture way.
            Frames(0.1f);
            Assert.True(File.Exists(shot));
            Assert.Equal("Picture", Request(qp)["Way"]);
        }

        [Fact]
        public void DeviceRepliesReachLuaAndAndroidCallsGoToTheJavaSide()
        {
            GameObject centre = GameObject.Find("GameCentre");
            int pays = Count("gcmain.lua OnPayResponse(");
            // Pay replies sent to GameCentre by name reach the scripts as OnPayResponse.
            centre.SendMessage("OnAliPayResponse", "9000");
            Assert.True(Count("gcmain.lua OnPayResponse(") > pays);

            int back = Count("gcmain.lua OnMenuBack()");
            // Escape held in keysUp for one frame produces one OnMenuBack.
            Input.keysUp.Add(KeyCode.Escape);
            EngineLoop.Step(0.02f);
            Input.keysUp.Clear();
            Assert.Equal(back + 1, Count("gcmain.lua OnMenuBack()"));

            int paid = Count("gcmain.lua Game.OnPayResponse(");
            centre.GetComponent<Main>().SendMessage("OnPayResponse", "ok");
            Assert.Equal(paid + 1, Count("gcmain.lua Game.OnPayResponse(ok)"));
            string log = Path.Combine(Hall.Root, "pause.log");
            LogSystem.SetSavePath(log);
            LogSystem.Log("before pause");
            // Pausing writes the log to the file set above. After the resume, Game.OnPause and
            // Game.OnResume are both logged.
            EngineLoop.Broadcast("OnApplicationPause", true);
            Assert.Contains("before pause", File.ReadAllText(log));
            EngineLoop.Broadcast("OnApplicationPause", false);
            Assert.Contains("gcmain.lua Game.OnPause()", Hall.Log);
            Assert.Contains("gcmain.lua Game.OnResume()", Hall.Log);

            // These calls go to the Java activity and are logged with their arguments.
            Lua("UnityToLua.PhoneCall('10086') UnityToLua.InstallAPK('a.apk')");
            Assert.Contains("AndroidJava com.unity3d.player.UnityPlayerActivity.PhoneCall(10086)", Hall.Log);
            Assert.Contains("AndroidJava com.unity3d.player.UnityPlayerActivity.InstallAPK(a.apk)", Hall.Log);
        }
    }
}
