/*
 * Animates a RectTransform's sizeDelta from the size it had at Awake to targetSize, with the
 * fraction taken from an AnimationCurve at elapsed time times Speed. A call to Play fixes the
 * direction for once mode. After delay seconds, ResetStart snaps the size to one end, resets the
 * clock and sets isplay so that Update starts stepping. Once mode ends at either end of the curve,
 * loop mode snaps back through ResetStart, and ping-pong mode flips the sign of the time step.
 */
using UnityEngine;
using FENVEVEX;
using Syvoto;

namespace Syvoto
{
    [AddComponentMenu("HY/Tween/UITweenSize")]
    public class UITweenSize : MonoBehaviour
    {
        public TweenType playType;
        public RectTransform TargetObj;
        public Vector2 targetSize;

        public bool isplay;
        private Vector2 beginSize;
        /// <summary>
        /// Weight given to targetSize: 0 leaves beginSize and 1 gives targetSize.
        /// </summary>
        private float curveSpeed;
        private float timeSpeed;
        public    AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        public float delay = 1;
        [Range(0, 10)]
        public float Speed = 0.5f;

        public bool IgnoreTimeScale = true;
        private int onceDirection = 1;
        /// <summary>
        /// Sign of the ping-pong time step; ResetStart does not touch it, so it keeps its value
        /// across restarts.
        /// </summary>
        private float pingpangDirection = 1;

        void Awake()
        {            
            if (TargetObj == null)
                TargetObj = transform.GetComponent<RectTransform>();
            // The size is captured once, so a restart begins from the same sizeDelta.
            beginSize = TargetObj.sizeDelta;
        }
        void OnEnable()
        {
            // Each enable asks for a forward play, which is skipped while one is running.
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
                    curveSpeed = curve.Evaluate(timeSpeed * Speed);
                    // Example: beginSize (100,50), targetSize (200,50) and value 0.25 give
                    // (125,50).
                    TargetObj.sizeDelta = beginSize + (targetSize - beginSize) * curveSpeed;
                    if ((onceDirection == 1) && (curveSpeed >= curve[curve.length - 1].value) || (onceDirection == -1) && (curveSpeed <= curve[0].value))
                        isplay = false;
                    break;
                case TweenType.loop:
                    if (IgnoreTimeScale)
                        timeSpeed +=  Time.unscaledDeltaTime;
                    else
                        timeSpeed +=  Time.deltaTime;
                    curveSpeed = curve.Evaluate(timeSpeed * Speed);
                    TargetObj.sizeDelta = beginSize + (targetSize - beginSize) * curveSpeed;
                    // The loop returns through ResetStart, which follows onceDirection, so after
                    // Play(false) each loop restarts from targetSize.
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
                    TargetObj.sizeDelta = beginSize + (targetSize - beginSize) * curveSpeed;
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
        /// <summary>
        /// Runs after Play's delay and at each loop end. Forward play starts at beginSize with the
        /// clock at 0; backward play starts at targetSize with the clock at 1 / Speed, the time at
        /// which the default curve reaches 1.
        /// </summary>
        public void ResetStart()
        {
            if (onceDirection == 1)
            {
                TargetObj.sizeDelta = beginSize;
                curveSpeed = 0;
                timeSpeed = 0;
            }
            else
            {
                TargetObj.sizeDelta = targetSize;
                curveSpeed = 1;
                timeSpeed = 1 / Speed;
            }
            isplay = true;
        }
    }
}
