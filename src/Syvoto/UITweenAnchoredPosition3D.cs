/*
 * Tweens a RectTransform's anchoredPosition3D between the point read at Awake and targetPosition,
 * scaling the gap by an AnimationCurve sampled at elapsed time times Speed. Play records the
 * direction and schedules ResetStart after delay. ResetStart then places the object at one end,
 * seeds the clock and raises isplay, and from then on Update moves it each frame. playType selects
 * a single run that stops at an end of the curve, a loop that jumps back, or a ping-pong that
 * reverses the clock.
 */
using UnityEngine;
using UnityEngine.UI;
using FENVEVEX;
using Syvoto;

namespace Syvoto
{
    [AddComponentMenu("HY/Tween/UITweenAnchoredPosition3D")]
    public class UITweenAnchoredPosition3D : MonoBehaviour
    {
        public TweenType playType;
        public RectTransform TargetObj;
        public Vector3 targetPosition;

        /// <summary>
        /// Raised by ResetStart and lowered when a once tween ends; while it is up, Play does
        /// nothing.
        /// </summary>
        public bool isplay;
        private Vector3 beginPosition;
        private float curveSpeed;
        /// <summary>
        /// Elapsed seconds, counted down as well as up; the curve is sampled at this value times
        /// Speed.
        /// </summary>
        private float timeSpeed;
        //speed loop curve value
        public  AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        public float delay = 1;
        [Range(0, 10)]
        public float Speed = 0.5f;

        public bool IgnoreTimeScale = true;
        /// <summary>
        /// Either +1 or -1; it gives the sign of the time step in once mode and picks which end
        /// ResetStart jumps to.
        /// </summary>
        private int onceDirection = 1;
        private float pingpangDirection = 1;

        void Awake()
        {            
            if (TargetObj == null)
                TargetObj = transform.GetComponent<RectTransform>();
            // The start point is captured once, so a restart begins from the same point.
            beginPosition = TargetObj.anchoredPosition3D;
        }
        void OnEnable()
        {
            Play(true);
        }
        /// <summary>
        /// true 播放正向,false播放反向.
        /// </summary>
        /// <param name="T"></param>
        public void Play(bool T)
        {
            if (isplay)
                return;
            if (T)
                onceDirection = 1;
            else
                onceDirection = -1;

            // ResetStart is looked up by name, so renaming it stops the delayed start without any
            // compile error.
            Invoke("ResetStart", delay);
        }

        void Update()
        {
            if (!isplay)
                return;
            switch (playType)
            {
                case TweenType.once:
                    if (IgnoreTimeScale)
                        timeSpeed += onceDirection * Time.unscaledDeltaTime;
                    else
                        timeSpeed += onceDirection * Time.deltaTime;
                    // With the default curve and Speed 0.5 the run lasts 2 seconds; at timeSpeed 1
                    // the sample is 0.5 and the object is halfway.
                    curveSpeed = curve.Evaluate(timeSpeed * Speed);
                    TargetObj.anchoredPosition3D = beginPosition + (targetPosition - beginPosition) * curveSpeed;
                    // Forward play stops once the value reaches the last key's value, and backward
                    // play once it falls to the first key's; the final position has already been
                    // written this frame.
                    if ((onceDirection == 1) && (curveSpeed >= curve[curve.length - 1].value) || (onceDirection == -1) && (curveSpeed <= curve[0].value))
                        isplay = false;
                    break;
                case TweenType.loop:
                    if (IgnoreTimeScale)
                        timeSpeed += Time.unscaledDeltaTime;
                    else
                        timeSpeed += Time.deltaTime;
                    curveSpeed = curve.Evaluate(timeSpeed * Speed);
                    TargetObj.anchoredPosition3D = beginPosition + (targetPosition - beginPosition) * curveSpeed;
                    if (curveSpeed == curve[curve.length - 1].value)
                    {
                        ResetStart();
                    }
                    break;
                case TweenType.pingPang:
                    if (IgnoreTimeScale)
                        timeSpeed += pingpangDirection * Time.unscaledDeltaTime;
                    else
                        timeSpeed += pingpangDirection * Time.deltaTime;
                    curveSpeed = curve.Evaluate(timeSpeed * Speed);
                    TargetObj.anchoredPosition3D = beginPosition + (targetPosition - beginPosition) * curveSpeed;
                    // The direction turns at the last key's value and turns back at the first
                    // key's, so the clock swings between them.
                    if (curveSpeed == curve[curve.length - 1].value)
                    {
                        pingpangDirection = -1;
                    }

                    else if (curveSpeed == curve[0].value)
                    {
                        pingpangDirection = 1;
                    }
                    break;
                default:
                    break;
            }
        }
        public void ResetStart()
        {
            // Backward play starts at targetPosition with the clock at 1 / Speed, where the
            // default curve reaches 1; Speed 0.5 gives a clock of 2.
            if (onceDirection == 1)
            {
                TargetObj.anchoredPosition3D = beginPosition;
                curveSpeed = 0;
                timeSpeed = 0;
            }
            else
            {
                TargetObj.anchoredPosition3D = targetPosition;
                curveSpeed = 1;
                timeSpeed = 1 / Speed;
            }
            isplay = true;
        }
    }
}
