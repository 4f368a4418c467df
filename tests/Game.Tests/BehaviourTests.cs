using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LayoutTests : ComponentHost
    {
        /// <summary>
        /// Layout facts change the static Screen size and mouse position. Dispose puts them back to
        /// 1920×1080 and zero before the host's own cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            Screen.width = 1920; Screen.height = 1080;
            Input.mousePosition = Vector3.zero;
            base.Dispose();
        }

        [Fact]
        public void PointStretchesItsXToTheScreensAspect()
        {
            var point = Make<UIpoint>(p => { p.transform.localPosition = new Vector3(150, 20, 0); p.isUpdate = true; });
            // At 1920×1080 the expected x is 150 × (1920/1080) / 1.5 ≈ 177.778, checked to three
            // decimals. At 2160×1080 the aspect is 2, so 150 × 2 / 1.5 gives exactly 200 while y
            // and z stay put.
            Frames(1);
            Assert.Equal(150 * (1920f / 1080f) / 1.5f, point.transform.localPosition.x, 3);
            Screen.width = 2160;
            Frames(1);
            Assert.Equal(new Vector3(200, 20, 0), point.transform.localPosition);
        }

        /// <summary>
        /// Builds a canvas from a JSON prefab holding a CanvasScaler with a 1280×720 reference
        /// resolution plus a UIScaleAdaptor, instantiates it and returns the adaptor. Each call
        /// makes a fresh canvas.
        /// </summary>
        static UIScaleAdaptor Adaptor() => ((GameObject)UnityEngine.Object.Instantiate(Prefab.Parse(
            "{\"name\":\"Canvas\",\"components\":[{\"type\":\"CanvasScaler\",\"fields\":{\"referenceResolution\":[1280,720]}},{\"type\":\"UIScaleAdaptor\",\"fields\":{\"canvasScaler\":\"\"}}]}"))).GetComponent<UIScaleAdaptor>();

        [Fact]
        public void ScaleAdaptorMatchesTheLongerSideAndSharesItWithScreenWide()
        {
            // 2340×1080 is about 2.17:1, wider than the 1280×720 reference at about 1.78:1. The
            // fact expects the scaler to match height (1), and expects ScreenWide's statics to
            // report matching on and the reference size.
            Screen.width = 2340; Screen.height = 1080;
            UIScaleAdaptor wide = Adaptor();
            Assert.Equal(1f, wide.GetComponent<CanvasScaler>().matchWidthOrHeight);
            Assert.Equal(1.5f, ScreenWide.GetScreenDis(), 4);
            Assert.True(ScreenWide.bmatchWidthOrHeight);
            Assert.Equal(new Vector2(1280, 720), ScreenWide.rects);

            // 1280×1024 is about 1.25:1, narrower than the reference. Matching is expected to flip
            // to width (0), and the shared ScreenWide flag follows the newest adaptor.
            Screen.width = 1280; Screen.height = 1024;
            UIScaleAdaptor tall = Adaptor();
            Assert.Equal(0f, tall.GetComponent<CanvasScaler>().matchWidthOrHeight);
            Assert.Equal(1f, UIScaleAdaptor.GetDis, 4);
            Assert.False(ScreenWide.bmatchWidthOrHeight);
        }

        [Fact]
        public void TipLabelWidthFollowsItsText()
        {
            var tip = Make<TipLabel>(t => { t.TextLable = t.gameObject.AddComponent<Text>(); t.TextLable.text = "abcd"; t.image = (RectTransform)t.transform; });
            Frames(1);
            // With four characters the label is 150×60, and with eight it is 250×60. Four extra
            // characters add 100 to the width and leave the height unchanged.
            Assert.Equal(new Vector2(150, 60), tip.image.sizeDelta);
            tip.TextLable.text = "abcdefgh";
            Frames(1);
            Assert.Equal(new Vector2(250, 60), tip.image.sizeDelta);
        }

        [Fact]
        public void ListItemsShrinkWithDistanceInsideTheLimit()
        {
            var list = Make<UIItemSizeList>(l =>
            {
                l.parent = l.transform;
                // Two children sit at x 250 and x 600, under the list's own transform as parent.
                l.childs_trans = new[] { 250f, 600f }.Select(x => { var c = new GameObject("c" + x); c.transform.SetParent(l.transform); c.transform.localPosition = new Vector3(x, 0, 0); return c.transform; }).ToArray();
            });
            Frames(1);
            // The nearer child at 250 is expected at half scale in x and y with z left at 1, while
            // the child at 600 keeps full scale.
            Assert.Equal(new Vector3(0.5f, 0.5f, 1), list.childs_trans[0].localScale);
            Assert.Equal(Vector3.one, list.childs_trans[1].localScale);
        }

        [Fact]
        public void DraggedObjectFollowsThePointerWithinTheLimit()
        {
            // An 800×600 rect that both panel kinds clamp their dragged object against.
            RectTransform limit = (RectTransform)new GameObject("limit", typeof(RectTransform)).transform;
            limit.sizeDelta = new Vector2(800, 600);
            var drag = Make<UIDragPanel>(d => { d.LimitRect = limit; d.DragObj = (RectTransform)new GameObject("obj", typeof(RectTransform)).transform; });
            var hdrag = Make<HUIDragPanel>(d => { d.LimitRect = limit; d.DragObj = (RectTransform)new GameObject("hobj", typeof(RectTransform)).transform; });
            // A pointer at the middle of the 1920×1080 screen maps to the middle of the limit,
            // (400, 300).
            Input.mousePosition = new Vector3(960, 540, 0);
            drag.OnDrag(new PointerEventData());
            hdrag.OnDrag(new PointerEventData());
            Assert.Equal(new Vector2(400, 300), drag.DragObj.anchoredPosition);
            Assert.Equal(new Vector2(400, 300), hdrag.DragObj.anchoredPosition);
            // A pointer past the right edge and below the bottom is clamped to the limit's corner
            // at (800, 0).
            Input.mousePosition = new Vector3(2400, -100, 0);
            drag.OnDrag(new PointerEventData());
            hdrag.OnDrag(new PointerEventData());
            Assert.Equal(new Vector2(800, 0), drag.DragObj.anchoredPosition);
            Assert.Equal(new Vector2(800, 0), hdrag.DragObj.anchoredPosition);
        }

        [Fact]
        public void InputSetAppliesItsLineTypeAndMovesToTheEnd()
        {
            // The text is set in the setup callback before the first frame. After that frame the
            // caret should sit at the end of "hello", position 5.
            var set = Make<InputSet>(s => { s.GetComponent<InputField>().text = "hello"; s.linetype = InputField.LineType.MultiLineNewline; });
            Frames(1);
            InputField field = set.GetComponent<InputField>();
            Assert.Equal(InputField.LineType.MultiLineNewline, field.lineType);
            Assert.Equal(5, field.caretPosition);
        }
    }

    /// <summary>
    /// Target for SendMessageTo. Its private methods are reached only by name through SendMessage,
    /// and each one appends a tag with the value it got, so the fact can check both order and
    /// argument kind.
    /// </summary>
    public class Receiver : MonoBehaviour
    {
        public readonly List<string> got = new List<string>();
        void Ping() => got.Add("ping");
        void Score(int n) => got.Add("int " + n);
        void Say(string s) => got.Add("string " + s);
        void Take(GameObject g) => got.Add("object " + g.name);
    }

    public class BehaviourTests : ComponentHost
    {
        public BehaviourTests() : base(true) { }

        [Fact]
        public void WordMessagesShowInTurnForThreeSecondsEach()
        {
            var words = Make<WordMessage>(w => { w.showText = w.gameObject.AddComponent<Text>(); w.CG = w.gameObject.AddComponent<CanvasGroup>(); });
            // Two messages are queued at once. The first shows on the first frame and stays
            // through frame 12. The second is up by frame 15 at full alpha. By frame 28 the text
            // is empty and the group has faded to 0.
            words.ShowMes("first");
            words.ShowMes("second");
            Frames(1);
            Assert.Equal("first", words.showText.text);
            Frames(11);
            Assert.Equal("first", words.showText.text);
            Frames(3);
            Assert.Equal("second", words.showText.text);
            Assert.Equal(1f, words.CG.alpha);
            Frames(13);
            Assert.Equal("", words.showText.text);
            Assert.Equal(0f, words.CG.alpha);
        }

        [Fact]
        public void SmallBehavioursDoTheirOneThing()
        {
            // The spinner starts inactive. After one frame, the static WaitStatus switches the
            // instance's object on and then off.
            var waiting = Make<Waiting>(w => { w.obj = new GameObject("spinner"); w.obj.SetActive(false); });
            Frames(1);
            Waiting.WaitStatus(true);
            Assert.True(waiting.obj.activeSelf);
            Waiting.WaitStatus(false);
            Assert.False(waiting.obj.activeSelf);

            // Two timers of 0.5 each. The one left enabled should have its object destroyed within
            // three frames, and the one disabled right after enabling keeps its object active.
            var gone = Make<DestroyYieldGC>(d => d.timer = 0.5f);
            GameObject goneObj = gone.gameObject;
            gone.Enable();
            var kept = Make<DestroyYieldGC>(d => d.timer = 0.5f);
            kept.Enable();
            kept.Disable();
            Frames(3);
            // The GameObject is kept in a local because a destroyed object compares equal to null
            // through the engine's == operator.
            Assert.True(goneObj == null);
            Assert.True(kept.gameObject.activeSelf);

            // The Animator is added alongside TXAnim, and animName is expected to be playing
            // before any frame runs.
            var tx = Make<TXAnim>(t => t.animName = "boom", null, typeof(Animator));
            Assert.Equal("boom", tx.GetComponent<Animator>().playing);

            var anim = Make<AnimationCtrl>();
            GameObject animObj = anim.gameObject;
            // The object must outlive the OnAnimationEnd message and be gone after one frame, as a
            // deferred destroy behaves.
            anim.SendMessage("OnAnimationEnd");
            Assert.True(animObj != null);
            Frames(1);
            Assert.True(animObj == null);
        }

        [Fact]
        public void SendMessageToSendsEachKindOfValue()
        {
            var receiver = new GameObject("receiver").AddComponent<Receiver>();
            var sender = Make<SendMessageTo>(s => { s.tager = receiver.gameObject; });
            // Each pass sets every value field but picks one MesType, so the receiver shows that
            // only the chosen kind is sent: nothing, 7, "hi" or the receiver itself.
            foreach (var (kind, fn) in new[] { (MesType.default_, "Ping"), (MesType.int_, "Score"), (MesType.string_, "Say"), (MesType.object_, "Take") })
            {
                sender.MessageType = kind; sender.functionName = fn; sender.int_ = 7; sender.string_ = "hi"; sender.object_ = receiver.gameObject;
                sender.SendMessage("OnClick");
            }
            // With an empty function name the click sends nothing, so the receiver still holds
            // exactly four entries.
            sender.functionName = string.Empty;
            sender.SendMessage("OnClick");
            Assert.Equal(new[] { "ping", "int 7", "string hi", "object receiver" }, receiver.got);
        }

        [Fact]
        public void VolumesAreClampedSavedValuesReadAndVibrateMutesAndRestores()
        {
            try
            {
                // Out-of-range volumes are clamped: 2 becomes 1 and -1 becomes 0.
                SoundControl.SetBackMusicVolume(2);
                SoundControl.SetSoundVolume(-1);
                Assert.Equal(1f, SoundControl.musicVolume);
                Assert.Equal(0f, SoundControl.soundVolume);

                // Saved volumes are stored as strings under the keys the new SoundControl names,
                // and are expected to be read on its first frame.
                PlayerPrefs.SetString("snd", "0.25");
                PlayerPrefs.SetString("mus", "0.75");
                Make<SoundControl>(s => { s.soundSaveName = "snd"; s.musicSaveName = "mus"; }, null, typeof(AudioSource));
                Frames(1);
                Assert.Equal(0.25f, SoundControl.soundVolume);
                Assert.Equal(0.75f, SoundControl.musicVolume);
                // With isSound false, the sync gives its AudioSource the music volume, 0.75.
                var sync = Make<SoundVolumeSync>(s => s.isSound = false);
                Frames(1);
                Assert.Equal(0.75f, sync.GetComponent<AudioSource>().volume);

                OptionItem Option(OptionItem.OptionType type) => Make<OptionItem>(o =>
                {
                    o.Type = type;
                    o.TG = o.gameObject.AddComponent<Toggle>();
                    o.Sd = o.gameObject.AddComponent<Slider>();
                });
                OptionItem music = Option(OptionItem.OptionType.music);
                // Moving the music slider to 0.3 and applying sets the music volume and leaves the
                // toggle on.
                music.Sd.value = 0.3f;
                music.SetValue();
                Assert.Equal(0.3f, SoundControl.musicVolume);
                Assert.True(music.TG.isOn);

                // The vibrate option restores from these keys. Muting drops both volumes to 0, and
                // turning it back on brings music to 0.8 and effects to 1, because 1.7 is clamped.
                PlayerPrefs.SetString("MusicVolumnKey", "0.8");
                PlayerPrefs.SetString("EffectVolumnKey", "1.7");
                OptionItem vibrate = Option(OptionItem.OptionType.Vibrate);
                vibrate.TG.isOn = false;
                vibrate.SetValue();
                Assert.Equal(0f, SoundControl.musicVolume);
                Assert.Equal(0f, SoundControl.soundVolume);
                vibrate.TG.isOn = true;
                vibrate.SetValue();
                Assert.Equal(0.8f, SoundControl.musicVolume);
                Assert.Equal(1f, SoundControl.soundVolume);
            }
            finally
            {
                // The volumes are static, so they go back to 1 whatever the fact left them at.
                SoundControl.SetBackMusicVolume(1);
                SoundControl.SetSoundVolume(1);
                // Only the hall's SoundControl starts again (SendMessage would restart Main too).
                typeof(SoundControl).GetMethod("Start", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(GameObject.Find("GameCentre").GetComponent<SoundControl>(), null);
            }
        }

        [Fact]
        public void ButtonsReportPointerEventsToLuaWithAClickSound()
        {
            var button = Make<UnityButtonToLua>(b => { b.m_panelName = "Shop"; b.m_CtrlName = "Buy"; });
            // Each pointer event reaches Lua as a CallUIEvent line with the event name, panel and
            // control. After the click, the last logged line is the click sound.
            button.OnPointerDown(new PointerEventData());
            Assert.Equal("gcmain.lua CallUIEvent(Down, Shop, Buy)", Hall.Log.Last(l => l.StartsWith("gcmain.lua CallUIEvent(")));
            button.OnPointerClick(new PointerEventData());
            Assert.Equal("gcmain.lua CallUIEvent(Click, Shop, Buy)", Hall.Log.Last(l => l.StartsWith("gcmain.lua CallUIEvent(")));
            Assert.Equal("PlayClipAtPoint sound_ui_click", Hall.Log.Last());
        }

        [Fact]
        public void MainWritesTheLogToAFreshFileEachStart()
        {
            Main hallMain = GameObject.Find("GameCentre").GetComponent<Main>();
            // The hall's Main is switched off so that only the new Main writes the log, and the
            // finally block switches it back on.
            hallMain.enabled = false;
            try
            {
                string file = Path.Combine(Application.persistentDataPath, "outLog.txt");
                // Stale content proves the new Main starts the file fresh instead of appending to
                // it.
                File.WriteAllText(file, "last run\n");
                Make<Main>();
                Frames(1);
                Debug.Log("line one");
                Debug.Log("line two");
                Frames(1);
                string[] lines = File.ReadAllLines(file);
                Assert.DoesNotContain("last run", lines);
                // Line one must appear, and it must come before the last occurrence of line two.
                Assert.True(Array.IndexOf(lines, "line one") >= 0 && Array.IndexOf(lines, "line one") < Array.LastIndexOf(lines, "line two"));
            }
            finally { hallMain.enabled = true; }
        }

        [Fact]
        public void LogSystemKeepsLinesUntilItsBufferPasses2048Characters()
        {
            string file = Path.Combine(Root, "log", "debug.log");
            try
            {
                // Flushes first so that lines buffered by earlier facts don't reach this file.
                LogSystem.Flush();
                LogSystem.SetSavePath(file);
                LogSystem.Log("short line");
                // The ten characters of "short line" stay in the buffer, so nothing is written
                // yet.
                Assert.False(File.Exists(file));
                // 10 + 2040 = 2050 characters passes 2048, so both lines land in the file
                // together.
                LogSystem.Log(new string('y', 2040));
                Assert.Contains("short line", File.ReadAllText(file));
                Assert.Contains(new string('y', 2040), File.ReadAllText(file));
            }
            finally { LogSystem.SetSavePath(Path.Combine(Hall.Root, "device", "DebugLog.log")); }
        }

        [Fact]
        public void TimeControlKeepsACalendarAndRunsTicks()
        {
            var time = new TimeControl();
            time.UpdateTime();
            Assert.Equal("2020-01-02", time.NowTimeString);
            // With TimePause on, one step of 1 followed by two updates should leave NowTime at the
            // checked value and the unscaled count at 2.
            time.TimePause = true;
            EngineLoop.Step(1f);
            time.UpdateTime();
            time.UpdateTime();
            Assert.Equal(737301UL, time.NowTime);
            Assert.Equal(2UL, time.NowTimeUnscaled);

            int fired = 0, removed = 0;
            CallbackEvent later = () => removed++;
            // The 0.5 tick should fire once the summed steps reach 0.5, and a second UpdateTick at
            // the same time must not fire it again. The 10 tick is removed before it can fire.
            time.AddTick(() => fired++, 0.5f);
            time.AddTick(later, 10f);
            time.RemoveTick(later);
            EngineLoop.Step(0.25f);
            time.UpdateTick();
            Assert.Equal(0, fired);
            Assert.Equal(0, removed);
            EngineLoop.Step(0.25f);
            time.UpdateTick();
            time.UpdateTick();
            Assert.Equal(1, fired);
        }

        [Fact]
        public void WebViewsGetMarginsFromTheScreenFitOnDevicesAndOnlyLogElsewhere()
        {
            // The wide screen and the 1280×720 adaptor canvas set the shared screen-fit values
            // that the margins below depend on.
            Screen.width = 2340; Screen.height = 1080;
            UnityEngine.Object.Instantiate(Prefab.Parse("{\"name\":\"Canvas\",\"components\":[{\"type\":\"CanvasScaler\",\"fields\":{\"referenceResolution\":[1280,720]}},{\"type\":\"UIScaleAdaptor\",\"fields\":{\"canvasScaler\":\"\"}}]}"));
            var activity = Make<BYActivity>(a => a.rect = new Vector4(10, 20, 30, 40), null, typeof(WebViewBehavior));
            var web = Make<WebLoad>(w => w.rect = new Vector4(10, 20, 30, 40), null, typeof(WebViewBehavior));
            // Off device, Load only logs a notice and leaves the view's url unset.
            activity.Load("http://127.0.0.1/a");
            Assert.Null(activity.GetComponent<WebViewBehavior>().url);
            Assert.Equal("请发布到真机预览 Load", Hall.Log.Last());
            try
            {
                // As Android, the same rect (10, 20, 30, 40) gives different margins for the two
                // components, and the checked values are in whole pixels.
                Application.platform = RuntimePlatform.Android;
                activity.Load("http://127.0.0.1/a");
                web.Load("http://127.0.0.1/b");
                Assert.Equal(new[] { 225, 30, 255, 60 }, activity.GetComponent<WebViewBehavior>().margins);
                Assert.Equal(new[] { 18, 30, 54, 40 }, web.GetComponent<WebViewBehavior>().margins);
                Assert.True(web.GetComponent<WebViewBehavior>().visible);
                activity.Close();
                Assert.False(activity.GetComponent<WebViewBehavior>().visible);
            }
            finally
            {
                // Platform and screen size are shared statics, so they are restored for later
                // facts.
                Application.platform = RuntimePlatform.LinuxPlayer;
                Screen.width = 1920; Screen.height = 1080;
            }
        }
    }
}
