/*
 * Tests for the UI tween components, checking each tween's values after set numbers of fixed
 * frames. ComponentHost builds a component on an inactive object with a RectTransform, lets the
 * test configure it, then activates it. It advances time by calling EngineLoop.Step once per 0.25
 * s frame, and resets Time.timeScale on both construction and disposal. Each test builds its
 * tweens with Make, steps them with Frames, and asserts values along the way. At speed 0.5 the
 * asserts expect half of the way after one second, which is four frames.
 */
using System;
using Syvoto;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Components set up as their prefabs would be, then run over frames of 0.25 s.</summary>
    public abstract class ComponentHost : TestHost
    {
        /// <summary>
        /// Time.timeScale is static and a test may set it to 0, so every test starts again from 1.
        /// </summary>
        protected ComponentHost(bool bootHall = false) : base(bootHall) { Time.timeScale = 1; }

        /// <summary>The component is added to an inactive object and set up before it wakes, as a prefab's is.</summary>
        protected static T Make<T>(Action<T> setup = null, GameObject parent = null, params Type[] extra) where T : Component
        {
            // The RectTransform is added up front so that tests can cast transform to
            // RectTransform and set sizeDelta during setup.
            var g = new GameObject(typeof(T).Name, typeof(RectTransform));
            if (parent != null) g.transform.SetParent(parent.transform, false);
            // The object is deactivated before any component is added, so setup runs before the
            // component's activation code sees its fields.
            g.SetActive(false);
            // Extra components, such as the CanvasGroup an alpha tween drives, are added before T
            // is.
            foreach (Type t in extra) g.AddComponent(t);
            T c = g.AddComponent<T>();
            setup?.Invoke(c);
            g.SetActive(true);
            return c;
        }

        /// <summary>
        /// n frames of the default dt cover n / 4 seconds, so Frames(4) is one second.
        /// </summary>
        protected static void Frames(int n, float dt = 0.25f) { for (int i = 0; i < n; i++) EngineLoop.Step(dt); }

        public override void Dispose()
        {
            // This reset comes before base.Dispose, which only restores the paths and destroys the
            // scene objects.
            Time.timeScale = 1;
            base.Dispose();
        }
    }

    public class TweenTests : ComponentHost
    {
        [Fact]
        public void AlphaPlaysOnceForwardThenBackward()
        {
            // A delay of 0.5 s is two frames. At speed 0.5, four more frames reach half the way
            // and eight reach the end.
            var tween = Make<UITweenAlpha>(t => { t.playType = TweenType.once; t.beginAlpha = 0; t.targetAlpha = 1; t.delay = 0.5f; t.speed = 0.5f; }, null, typeof(CanvasGroup));
            CanvasGroup group = tween.GetComponent<CanvasGroup>();
            // After the two delay frames the tween reports that it is playing.
            Frames(2);
            Assert.True(tween.isplay);
            Frames(4);
            Assert.Equal(0.5f, group.alpha, 4);
            Frames(4);
            Assert.Equal(1f, group.alpha, 4);
            Assert.False(tween.isplay);

            // Play(false) runs from target back to begin and waits out the same delay, hence 2 + 4
            // frames to reach 0.5.
            tween.Play(false);
            Frames(2 + 4);
            Assert.Equal(0.5f, group.alpha, 4);
            Frames(4);
            Assert.Equal(0f, group.alpha, 4);
            Assert.False(tween.isplay);

            // Going from 0.8 down to 0.2, the halfway point is again 0.5.
            var fade = Make<UITweenAlpha>(t => { t.playType = TweenType.once; t.beginAlpha = 0.8f; t.targetAlpha = 0.2f; t.delay = 0.5f; t.speed = 0.5f; }, null, typeof(CanvasGroup));
            Frames(2 + 4);
            Assert.Equal(0.5f, fade.GetComponent<CanvasGroup>().alpha, 4);
            Frames(4);
            Assert.Equal(0.2f, fade.GetComponent<CanvasGroup>().alpha, 4);
        }

        [Fact]
        public void AlphaFollowsGameTimeOnlyWhenAskedTo()
        {
            // With game time stopped, only a tween that ignores the time scale can move.
            Time.timeScale = 0;
            var real = Make<UITweenAlpha>(t => { t.beginAlpha = 0; t.targetAlpha = 1; t.delay = 0; t.speed = 0.5f; }, null, typeof(CanvasGroup));
            var game = Make<UITweenAlpha>(t => { t.beginAlpha = 0; t.targetAlpha = 1; t.delay = 0; t.speed = 0.5f; t.IgnoreTimeScale = false; }, null, typeof(CanvasGroup));
            // One start frame plus four frames gives the real-time tween 0.5, while the one told
            // to follow game time stays at 0.
            Frames(5);
            Assert.Equal(0.5f, real.GetComponent<CanvasGroup>().alpha, 4);
            Assert.Equal(0f, game.GetComponent<CanvasGroup>().alpha, 4);
        }

        [Fact]
        public void SizeLoopRestartsAtTheEnd()
        {
            var tween = Make<UITweenSize>(t =>
            {
                ((RectTransform)t.transform).sizeDelta = new Vector2(100, 50);
                t.playType = TweenType.loop; t.targetSize = new Vector2(300, 50); t.delay = 0; t.Speed = 0.5f;
            });
            var rect = (RectTransform)tween.transform;
            // One start frame plus one second takes the width halfway from 100 to 300, which is
            // 200. The height is untouched.
            Frames(1 + 4);
            Assert.Equal(new Vector2(200, 50), rect.sizeDelta);
            Frames(3);
            Assert.True(rect.sizeDelta.x > 280);
            // Reaching the end of a loop snaps the size back to its start, and the next second
            // repeats the first half.
            Frames(1);
            Assert.Equal(new Vector2(100, 50), rect.sizeDelta);
            Frames(4);
            Assert.Equal(new Vector2(200, 50), rect.sizeDelta);
        }

        [Fact]
        public void AnchoredPositionPingPongTurnsAtBothEnds()
        {
            var tween = Make<UITweenAnchoredPosition3D>(t => { t.playType = TweenType.pingPang; t.targetPosition = new Vector3(0, 80, 0); t.delay = 0; t.Speed = 0.5f; });
            var rect = (RectTransform)tween.transform;
            // One start frame plus two seconds reaches 80. The path then runs back through 40 to 0
            // and turns forward again.
            Frames(1 + 8);
            Assert.Equal(new Vector3(0, 80, 0), rect.anchoredPosition3D);
            Frames(4);
            Assert.Equal(new Vector3(0, 40, 0), rect.anchoredPosition3D);
            Frames(4);
            Assert.Equal(Vector3.zero, rect.anchoredPosition3D);
            Frames(4);
            Assert.Equal(new Vector3(0, 40, 0), rect.anchoredPosition3D);

            // Enabled again after a once play, it plays from its first start.
            var once = Make<UITweenAnchoredPosition3D>(t => { t.playType = TweenType.once; t.targetPosition = new Vector3(0, 80, 0); t.delay = 0; t.Speed = 0.5f; });
            // The once tween finishes at 80. Toggling it off and on restarts it, so after one
            // second it is back at 40.
            Frames(1 + 8);
            once.gameObject.SetActive(false);
            once.gameObject.SetActive(true);
            Frames(1 + 4);
            Assert.Equal(new Vector3(0, 40, 0), ((RectTransform)once.transform).anchoredPosition3D);
        }

        [Fact]
        public void PositionMovesToItsTargetAndChasesAMovingOne()
        {
            var tween = Make<UITweenPosition>(t => { t.playType = TweenType.once; t.tagetPosition = new Vector3(100, 0, 0); t.Speed = 0.5f; });
            var rect = (RectTransform)tween.transform;
            // With no delay and no start frame, one second here already gives half of 100.
            Frames(4);
            Assert.Equal(new Vector3(50, 0, 0), rect.anchoredPosition3D);
            Frames(5);
            Assert.Equal(new Vector3(100, 0, 0), rect.anchoredPosition3D);
            // Once the target is reached, isbegin reads false.
            Assert.False(tween.isbegin);

            var target = new GameObject("target");
            target.transform.localPosition = new Vector3(0, 100, 0);
            var chaser = new GameObject("chaser");
            chaser.SetActive(false);
            var chase = chaser.AddComponent<UITweenPosition>();
            chase.tagetObj = target.transform;
            chaser.SetActive(true);
            // The chaser heads for the target's local position, reaching 50 of its 100 after one
            // second. When the target moves to 300, the chaser arrives there four frames later.
            Frames(4);
            Assert.Equal(new Vector3(0, 50, 0), chaser.transform.localPosition);
            target.transform.localPosition = new Vector3(0, 300, 0);
            Frames(4);
            Assert.Equal(new Vector3(0, 300, 0), chaser.transform.localPosition);
        }

        [Fact]
        public void RotationTurnsToItsTarget()
        {
            var tween = Make<UITweenRotation>(t => { t.tagetRotation = new Vector3(0, 0, 90); t.delay = 0; t.Speed = 0.5f; });
            Frames(1 + 4);
            // Halfway to 90 degrees is 45. Euler angles are compared to three places.
            Assert.Equal(45f, tween.transform.localEulerAngles.z, 3);
            Frames(4);
            Assert.Equal(90f, tween.transform.localEulerAngles.z, 3);
            Assert.False(tween.isplay);

            // Enabled again, it turns from its first start.
            tween.gameObject.SetActive(false);
            // Reactivation starts the turn again from the first start, so one second later it is
            // back at 45.
            tween.gameObject.SetActive(true);
            Frames(1 + 4);
            Assert.Equal(45f, tween.transform.localEulerAngles.z, 3);
        }

        [Fact]
        public void ScaleGrowsThenDestroysItselfWhenAsked()
        {
            // The scale goes from 1 to 3, so it passes 2 halfway.
            var tween = Make<UITweenScale>(t => { t.tagetScale = new Vector3(3, 3, 1); t.Speed = 0.5f; t.finishDestroy = true; });
            GameObject g = tween.gameObject;
            Frames(4);
            Assert.Equal(new Vector3(2, 2, 1), g.transform.localScale);
            Frames(4);
            Assert.Equal(new Vector3(3, 3, 1), g.transform.localScale);
            Frames(2);
            // The g == null check uses UnityEngine.Object equality, which counts a destroyed
            // object as null.
            Assert.True(g == null);
        }

        [Fact]
        public void CurvesAddTheirOffsetsToThePath()
        {
            var tween = Make<UITweenCurvesPosition>(t =>
            {
                t.tagetPosition = new Vector3(0, 40, 0); t.Speed = 0.5f; t.finishDestroy = true;
                // The curve rises from 0 at both ends to 1 at its midpoint, so its offset peaks
                // halfway along.
                t.curve1 = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
            });
            GameObject g = tween.gameObject;
            Frames(1 + 4);
            // Halfway: half the way up, plus curve1's peak times five times the distance, to the side.
            Assert.Equal(new Vector3(200, 20, 0), g.transform.localPosition);
            Frames(4);
            Assert.Equal(new Vector3(0, 40, 0), g.transform.localPosition);
            Frames(2);
            Assert.True(g == null);

            // Enabled again after it ended, it waits out its delay and plays again.
            var again = Make<UITweenCurvesPosition>(t => { t.tagetPosition = new Vector3(0, 40, 0); t.Speed = 0.5f; t.dela = 1; });
            // Four delay frames and nine more end the move at 40. After reactivation, the tween
            // waits four frames again and then moves for one second, which puts it at 20.
            Frames(4 + 9);
            Assert.Equal(new Vector3(0, 40, 0), again.transform.localPosition);
            again.gameObject.SetActive(false);
            again.gameObject.SetActive(true);
            Frames(4 + 4);
            Assert.Equal(new Vector3(0, 20, 0), again.transform.localPosition);
        }
    }
}
