/*
 * These tests exercise fishing play components inside the booted hall. The constructor registers a
 * "pics" bundle built from an in-memory zip of small PNGs, and Dispose removes it along with any
 * "effects" bundle a test adds. Each test creates components with Make, runs Frames, and checks
 * positions, rotations and activity. Reports to the scripts are counted as "gcmain.lua" lines in
 * the hall log. The bullet hit test also sets shared game-package statics and restores them in its
 * finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Fishing play behaviours in the booted hall, with a game's picture bundle where they load one.</summary>
    public class FishingPlayTests : ComponentHost
    {
        public FishingPlayTests() : base(true)
        {
            // Texture widths are 4 plus the name length, so "bg_0" is 8×4 and "ball_2" is 10×4.
            var pics = new Dictionary<string, byte[]>();
            foreach (string name in new[] { "bg_0", "bg_3", "ball_0", "ball_2" })
                pics["assets/pics/" + name + ".png"] = new Texture2D(4 + name.Length, 4).EncodeToPNG();
            AssetsBundleControl.GameAssetsDic["pics"] = Bundle(pics);
        }

        public override void Dispose()
        {
            AssetsBundleControl.GameAssetsDic.Remove("pics");
            AssetsBundleControl.GameAssetsDic.Remove("effects");
            base.Dispose();
        }

        /// <summary>
        /// Builds an AssetBundle from name/bytes pairs. The zip is written with leaveOpen set to
        /// true and disposed before ms.ToArray(), so the stream holds the finished archive and is
        /// still readable.
        /// </summary>
        static AssetBundle Bundle(Dictionary<string, byte[]> entries)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                foreach (var e in entries)
                    using (Stream s = zip.CreateEntry(e.Key).Open()) s.Write(e.Value, 0, e.Value.Length);
            return AssetBundle.LoadFromMemory(ms.ToArray());
        }

        /// <summary>
        /// Counts hall log lines starting with the given prefix.
        /// </summary>
        static int Count(string line) => Hall.Log.Count(l => l.StartsWith(line));

        [Fact]
        public void FishSwimsTurnsDiesAndReportsClicks()
        {
            // Fish 7 is alive, with move speed 100, rotate speed 2 and a target rotation of 90°
            // yaw.
            var fish = Make<FishAction>(f => { f.name = "7"; f.isDie = false; f.moveSpeed = 100; f.rotateSpeed = 2; f.tagerRotation = new Vector3(0, 90, 0); }, null, typeof(Collider));
            Frames(1);
            // After one frame the fish has moved 25 along z and turned part of the way toward 90°,
            // and it keeps turning over the next frames.
            Assert.Equal(25f, fish.transform.localPosition.z, 3);
            float yaw = fish.transform.localEulerAngles.y;
            Assert.InRange(yaw, 1f, 89f);
            Frames(4);
            Assert.True(fish.transform.localEulerAngles.y > yaw);

            int doubles = Count("gcmain.lua OnDoubleClickFish(7");
            fish.OnPointerClick(new PointerEventData());
            // A single click reports nothing; only the second click sends OnDoubleClickFish.
            Assert.Equal(doubles, Count("gcmain.lua OnDoubleClickFish(7"));
            fish.OnPointerClick(new PointerEventData());
            Assert.Equal(doubles + 1, Count("gcmain.lua OnDoubleClickFish(7"));
            fish.OnPointerDown(new PointerEventData());
            // A pointer down on a fish goes to the scripts as a Down event on the fight panel's
            // back button.
            Assert.Equal("gcmain.lua CallUIEvent(Down, FightPanel, BackPic/backbutton)", Hall.Log.Last(l => l.StartsWith("gcmain.lua CallUIEvent(")));

            // At x 3000 the fish is past its bounds, so the next frame reports OnFishDie(7, 0)
            // once and hides it.
            fish.transform.localPosition = new Vector3(3000, 0, 0);
            int died = Count("gcmain.lua OnFishDie(7, 0)");
            Frames(1);
            Assert.Equal(died + 1, Count("gcmain.lua OnFishDie(7, 0)"));
            Assert.False(fish.gameObject.activeSelf);

            // With a die animation the fish hides a second after BeDie; without one, at once.
            var animated = Make<FishAction>(f =>
            {
                f.name = "8";
                var body = new GameObject("body");
                body.transform.SetParent(f.transform, false);
                // The body's Animator gets a "die" parameter, so BeDie can set it.
                body.AddComponent<Animator>().parameters = new[] { new AnimatorControllerParameter { name = "die" } };
            }, null, typeof(Collider));
            animated.BeDie();
            Assert.True(animated.GetComponentInChildren<Animator>().GetBool("die"));
            // BeDie sets "die" and turns off the collider straight away.
            Assert.False(animated.GetComponent<Collider>().enabled);
            Frames(3);
            Assert.True(animated.gameObject.activeSelf);
            // Three frames leave the fish shown and two more hide it, in line with the one-second
            // delay.
            Frames(2);
            Assert.False(animated.gameObject.activeSelf);
            var plain = Make<FishAction>(f => f.name = "9", null, typeof(Collider));
            plain.BeDie();
            Assert.False(plain.gameObject.activeSelf);
        }

        /// <summary>
        /// Creates a bullet at a position and yaw. Own bullets show sprite 0 and others' bullets
        /// show sprite 1, as the asserts below check.
        /// </summary>
        BulletAction Bullet(Vector3 at, float yaw, bool others = false) => Make<BulletAction>(b =>
        {
            ((RectTransform)b.transform).anchoredPosition3D = at;
            b.transform.localEulerAngles = new Vector3(0, yaw, 0);
            b.others = others;
            b.image = b.GetComponent<Image>();
            b.bulletSprites = new[] { Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero), Sprite.Create(new Texture2D(3, 3), new Rect(0, 0, 3, 3), Vector2.zero) };
        }, null, typeof(Image));

        [Fact]
        public void BulletBouncesAtTheBoundsAndFollowsItsFish()
        {
            // Heading 90° at x 600, the bullet reverses to 270° and ends the frame at x 548.
            BulletAction side = Bullet(new Vector3(600, 0, 0), 90);
            Frames(1);
            Assert.Equal(270f, side.transform.localEulerAngles.y, 3);
            Assert.Equal(548f, ((RectTransform)side.transform).anchoredPosition3D.x, 3);
            Assert.Same(side.bulletSprites[0], side.image.sprite);

            // Heading 0° at z 400, the bullet reverses to 180° and ends at z 300.
            BulletAction top = Bullet(new Vector3(0, 0, 400), 0, true);
            Frames(1);
            Assert.Equal(180f, top.transform.localEulerAngles.y, 3);
            Assert.Equal(300f, ((RectTransform)top.transform).anchoredPosition3D.z, 3);
            Assert.Same(top.bulletSprites[1], top.image.sprite);

            // Fish 12 has speed 0, so the chasing bullet turns toward a fixed point.
            var fish = Make<FishAction>(f => { f.name = "12"; f.isDie = false; f.moveSpeed = 0; ((RectTransform)f.transform).anchoredPosition3D = new Vector3(500, 0, 300); }, null, typeof(Collider));
            BulletAction chaser = Bullet(new Vector3(100, 0, 100), 0);
            chaser.TargObj = fish.gameObject;
            Frames(1);
            Vector3 toFish = (fish.transform.position - chaser.transform.position);
            toFish.y = 0;
            // Height is ignored, and the bullet's forward must lie within 1° of the flat direction
            // to the fish.
            Assert.True(Vector3.Angle(chaser.transform.forward, toFish) < 1f);
        }

        [Fact]
        public void OwnBulletHitsReportTheFishAndSpawnTheHitEffect()
        {
            // The effects bundle holds one prefab, TX_bullet, described as JSON with a
            // RectTransform.
            AssetsBundleControl.GameAssetsDic["effects"] = Bundle(new Dictionary<string, byte[]>
            {
                ["assets/effects/TX_bullet.prefab"] = System.Text.Encoding.UTF8.GetBytes("{\"name\":\"TX_bullet\",\"components\":[{\"type\":\"RectTransform\"}]}"),
            });
            // Hit effects are placed under this Bullets object, so its first child is the spawned
            // effect.
            var bullets = new GameObject("Bullets", typeof(RectTransform));
            bullets.transform.SetParent(GameObject.Find("UIS/Canvas/Panel").transform, false);
            // In-game state for game 998, with TX_bullet mapped to the "effects" package. The
            // finally block undoes every one of these settings.
            UnityToLuaGCFrame.m_gInGame = true;
            AssetsBundleControl.m_nGameID = 998;
            UnityToLuaGCFrame.packageDic[998] = new List<string>();
            UnityToLuaGCFrame.gamePackageNameDic["TX_bullet"] = "effects";
            PackageManager.SetGameID(998);
            try
            {
                var fish = Make<FishAction>(f => { f.name = "13"; f.isDie = false; f.moveSpeed = 0; ((RectTransform)f.transform).anchoredPosition3D = new Vector3(500, 0, 300); }, null, typeof(Collider));
                BulletAction own = Bullet(new Vector3(480, 0, 300), 90);
                own.name = "b1";
                own.TargObj = fish.gameObject;
                BulletAction other = Bullet(new Vector3(480, 0, 300), 90, true);
                other.TargObj = fish.gameObject;
                Frames(1);
                int hits = Count("gcmain.lua OnBulletHitFish(b1");

                // An own bullet's hit sends one OnBulletHitFish, hides the bullet and places
                // TX_bullet at the fish's position (500, 0, 300).
                own.SendMessage("OnTriggerEnter", fish.GetComponent<Collider>());
                Assert.Equal(hits + 1, Count("gcmain.lua OnBulletHitFish("));
                Assert.False(own.gameObject.activeSelf);
                Transform effect = bullets.transform.GetChild(0);
                Assert.Equal("TX_bullet", effect.name);
                Assert.Equal(new Vector3(500, 0, 300), ((RectTransform)effect).anchoredPosition3D);

                // The effect goes back to the pool, and the other player's hit reuses it without telling Lua.
                effect.SendMessage("Recycle");
                other.SendMessage("OnTriggerEnter", fish.GetComponent<Collider>());
                Assert.Equal(hits + 1, Count("gcmain.lua OnBulletHitFish("));
                Assert.False(other.gameObject.activeSelf);
                // The same Transform is still the first child, so the recycled effect was reused
                // rather than created again.
                Assert.Same(effect, bullets.transform.GetChild(0));
            }
            finally
            {
                UnityToLuaGCFrame.m_gInGame = false;
                AssetsBundleControl.m_nGameID = 0;
                UnityToLuaGCFrame.packageDic.Remove(998);
                UnityToLuaGCFrame.gamePackageNameDic.Remove("TX_bullet");
                PackageManager.SetGameID(1);
                Object.Destroy(bullets);
            }
        }

        [Fact]
        public void MonstersMoveTurnDrawTheirLineAndReportClicks()
        {
            // Moving toward +x at (100,0,0) flips the x scale to −1. Two frames at speed 2 reach x
            // 75.
            var animal = Make<MonsterEvent>(m => { m.m_MonsterType = (int)MonsterTypeEnum.SeaAnimal; m.m_MoveSpeed = 2; });
            animal.MoveTo("(100,0,0)");
            Assert.Equal(new Vector3(-1, 1, 1), animal.transform.localScale);
            Frames(2);
            Assert.Equal(75f, animal.transform.localPosition.x, 3);
            animal.MoveBy("(0,10,0)");
            Frames(1);
            // MoveBy (0,10,0) for one frame adds 5 to y, and x stays at 75.
            Assert.Equal(new Vector3(75, 5, 0), animal.transform.localPosition);

            // For a RepelSpider, the LineRenderer draws from twice the screen height down to y 72,
            // at z −100.
            var spider = Make<MonsterEvent>(m => { m.m_MonsterType = (int)MonsterTypeEnum.RepelSpider; m.m_MoveSpeed = 2; m.m_Id = 5; }, null, typeof(LineRenderer));
            Frames(1);
            spider.MoveTo("(0,-50,0)");
            Frames(1);
            LineRenderer line = spider.GetComponent<LineRenderer>();
            Assert.Equal(new Vector3(0, Screen.height * 2, -100), line.GetPosition(0));
            Assert.Equal(new Vector3(0, 72, -100), line.GetPosition(1));

            int clicks = Count("gcmain.lua OnMonsterClicked(5");
            // A click counts only while the handler is registered; after
            // UnRegisterButtonClickEvent the count stays the same.
            spider.RegisterButtonClickEvent();
            spider.GetComponent<EventTrigger>().OnPointerClick(new PointerEventData());
            Assert.Equal(clicks + 1, Count("gcmain.lua OnMonsterClicked(5"));
            spider.UnRegisterButtonClickEvent();
            spider.GetComponent<EventTrigger>().OnPointerClick(new PointerEventData());
            Assert.Equal(clicks + 1, Count("gcmain.lua OnMonsterClicked(5"));
        }

        [Fact]
        public void LockLineSpacesItsItemsTowardsTheTarget()
        {
            var target = new GameObject("fish");
            // The target is 100 ahead along z.
            target.transform.position = new Vector3(0, 0, 100);
            var lockLine = Make<ShowLock>(s =>
            {
                s.StartObj = new GameObject("start").transform;
                s.TargetObj = target.transform;
                s.obj = new GameObject("line");
                s.targetba = new GameObject("mark").transform;
                s.items = Enumerable.Range(0, 4).Select(i => new GameObject("i" + i).transform).ToArray();
            });
            Frames(1);
            Assert.True(lockLine.isLocking);
            // The four items are spaced evenly toward the target, so item 3 sits at 3/4 of 100,
            // which is 75.
            Assert.Equal(new Vector3(0, 0, 75), lockLine.items[3].position);
            Assert.Equal(new Vector3(0, 0, 100), lockLine.targetba.position);
            Assert.Equal(Vector3.forward, lockLine.StartObj.forward);

            // A hidden target ends the lock and hides the line object.
            target.SetActive(false);
            Frames(1);
            Assert.False(lockLine.isLocking);
            Assert.False(lockLine.obj.activeSelf);
        }

        [Fact]
        public void WaveSwapsTheBackgroundsAndPlays()
        {
            var wave = Make<WaveAnim>(w =>
            {
                w.Anim = w.gameObject.AddComponent<Animator>();
                foreach (string side in new[] { "back", "front" })
                {
                    var pic = new GameObject(side, typeof(RectTransform));
                    pic.transform.SetParent(w.transform, false);
                    var images = new GameObject("images", typeof(RectTransform));
                    images.transform.SetParent(pic.transform, false);
                    images.AddComponent<Image>();
                    // Each side needs an "images" child with an Image, which PlayAnim moves
                    // between the two sides.
                    if (side == "back") w.backpic = (RectTransform)pic.transform; else w.frontpic = (RectTransform)pic.transform;
                }
            });
            Transform oldFront = wave.frontpic.Find("images"), oldBack = wave.backpic.Find("images");
            wave.PlayAnim(3);
            // PlayAnim swaps the image children between back and front and gives the image moved
            // to the back the bg_3 picture. It then sizes the front to 1400×640 and plays "wave".
            Assert.Same(wave.backpic, oldFront.parent);
            Assert.Same(wave.frontpic, oldBack.parent);
            Assert.Equal("bg_3", oldFront.GetComponent<Image>().sprite.name);
            Assert.Equal(new Vector2(1400, 640), wave.frontpic.sizeDelta);
            Assert.Equal("wave", wave.Anim.playing);
            // Index 9 has no picture in the bundle, and the result is bg_0.
            wave.PlayAnim(9);
            Assert.Equal("bg_0", oldBack.GetComponent<Image>().sprite.name);
        }

        [Fact]
        public void BallsShrinkAndSinkAwayFromTheCentreAndAClickCentresThem()
        {
            // A list of five items with a "tagpoint" and a "content" child. Slot "2" sits 20 to
            // the right.
            var root = Make<ScrollbarItemCenter>(c => { c.itemCount = 5; c.scrollbar = c.gameObject.AddComponent<Scrollbar>(); });
            new GameObject("tagpoint", typeof(RectTransform)).transform.SetParent(root.transform, false);
            var content = new GameObject("content", typeof(RectTransform));
            content.transform.SetParent(root.transform, false);
            var slot = new GameObject("2", typeof(RectTransform));
            slot.transform.SetParent(content.transform, false);
            slot.transform.localPosition = new Vector3(20, 0, 0);
            var ball = Make<BallItemStatus>(b => { b.ballimage = b.gameObject.AddComponent<Image>(); b.buttonItem = b.gameObject.AddComponent<Button>(); }, slot);
            Frames(1);
            // The ball takes its picture from its slot's name, giving ball_2. The checks expect
            // scale 1.6 and y 30 at this distance from the centre.
            Assert.Equal("ball_2", ball.ballimage.sprite.name);
            Assert.Equal(new Vector3(1.6f, 1.6f, 0), ball.transform.localScale);
            Assert.Equal(30f, ball.transform.localPosition.y, 3);

            ball.buttonItem.onClick.Invoke();
            Assert.Equal(2, root.currentIndex);
            // The click centres item 2 of 5, putting the scrollbar at 0.5.
            Assert.Equal(0.5f, root.scrollbar.value);
        }
    }
}
