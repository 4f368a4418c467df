/*
 * Fades a CanvasGroup's alpha between beginAlpha and targetAlpha, both set in the inspector, by
 * the value of an AnimationCurve at elapsed time times speed. Play chooses forward or backward and
 * schedules ResetStart after delay. ResetStart writes the starting alpha, sets the clock and
 * raises isplay, which lets Update step the fade each frame. No start value is read from the
 * object, so beginAlpha itself is the start. Once mode stops at an end of the curve, loop mode
 * restarts, and ping-pong mode runs the clock back and forth.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// must have a CanvasGroup component
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
[AddComponentMenu("HY/Tween/UITweenAlpha")]
public class UITweenAlpha : MonoBehaviour
{
    public TweenType playType;
    public CanvasGroup CGroup;
    [Range(0, 1)]
    public float beginAlpha;
    [Range(0, 1)]
    public float targetAlpha;

    public bool isplay;
    private float curveSpeed;
    private float timeSpeed;
    //speed loop curve value
    public  AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    public float delay = 1;
    [Range(0, 10)]
    public float speed = 0.5f;

    public bool IgnoreTimeScale = true;

    private float pingpangDirection = 1;
    private int onceDirection = 1;

    void Awake()
    {
        // RequireComponent keeps a CanvasGroup on this object, so this fallback finds one when
        // none was assigned.
        if (CGroup == null)
            CGroup = transform.GetComponent<CanvasGroup>();
    }
    void OnEnable()
    {
        // Enabling starts a forward fade unless one is still running.
        Play(true);
    }
    /// <summary>
    /// true 播放正向,false播放反向.
    /// </summary>
    /// <param name="T"></param>
    public void Play(bool T)
    {
        // Play is ignored while a fade runs, so a call to reverse must wait for it to end.
        if (isplay)
            return;
        if (T)
            onceDirection = 1;
        else
            onceDirection = -1;

        // The delay is measured by Invoke, not by IgnoreTimeScale, so it follows Time.timeScale.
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
                // With the default curve and speed 0.5, the sample after 1 second is 0.5, so begin
                // 0 and target 1 give alpha 0.5.
                curveSpeed = curve.Evaluate(timeSpeed * speed);
                if (CGroup != null)
                {
                    // Rising fades climb from beginAlpha by the gap times the curve. Falling fades
                    // drop from beginAlpha by the gap times the curve. For example, begin 0.8 and
                    // target 0.2 give 0.8 - 0.6 * c.
                    if (targetAlpha >= beginAlpha)
                        CGroup.alpha = beginAlpha + (targetAlpha - beginAlpha) * curveSpeed;
                    else
                        CGroup.alpha = beginAlpha - (beginAlpha - targetAlpha) * curveSpeed;
                }
                // Forward fades end when the value reaches the last key's value, and backward ones
                // when it drops to the first key's.
                if ((onceDirection == 1) && (curveSpeed >= curve[curve.length - 1].value) || (onceDirection == -1) && (curveSpeed <= curve[0].value))
                    isplay = false;

                break;
            case TweenType.loop:
                if (IgnoreTimeScale)
                    timeSpeed += Time.unscaledDeltaTime;
                else
                    timeSpeed += Time.deltaTime;
                curveSpeed = curve.Evaluate(timeSpeed * speed);
                if (CGroup != null)
                {
                    if (targetAlpha >= beginAlpha)
                        CGroup.alpha = beginAlpha + (targetAlpha - beginAlpha) * curveSpeed;
                    else
                        CGroup.alpha = beginAlpha - (beginAlpha - targetAlpha) * curveSpeed;
                }
                // At the curve's end, ResetStart snaps alpha to beginAlpha or targetAlpha, chosen
                // by onceDirection, and resets the clock.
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
                curveSpeed = curve.Evaluate(timeSpeed * speed);
                if (CGroup != null)
                {
                    if (targetAlpha >= beginAlpha)
                        CGroup.alpha = beginAlpha + (targetAlpha - beginAlpha) * curveSpeed;
                    else
                        CGroup.alpha = beginAlpha - (beginAlpha - targetAlpha) * curveSpeed;
                }
                // Ping-pong reverses at the last key's value and again at the first key's.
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
        if (onceDirection == 1)
        {
            CGroup.alpha = beginAlpha;
            curveSpeed = 0;
            timeSpeed = 0;
        }
        else
        {
            // Backward fades begin at targetAlpha with the clock at 1 / speed, where the default
            // curve is at 1; speed 0.5 puts the clock at 2 seconds.
            CGroup.alpha = targetAlpha;
            curveSpeed = 1;
            timeSpeed = 1 / speed;
        }
        isplay = true;
    }
}
