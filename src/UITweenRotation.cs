/*
 * Rotates a transform by blending localEulerAngles between the angles read at Awake and
 * tagetRotation, weighted by an AnimationCurve at elapsed time times Speed. Play sets the
 * direction and schedules ResetStart after delay. ResetStart writes the start angles, sets the
 * clock and raises isplay so that Update turns the object each frame. Once mode stops at an end of
 * the curve, loop mode restarts, and ping-pong mode runs back and forth.
 */
using UnityEngine;
using FENVEVEX;

[AddComponentMenu("HY/Tween/UITweenRotation")]
public class UITweenRotation : MonoBehaviour
{
    public TweenType playType;

    /// <summary>
    /// If left unset, Awake fills this with this object's own transform.
    /// </summary>
    public Transform TargetObj;

    public Vector3 tagetRotation;

    public bool isplay;
    private Vector3 beginrotation;
    private float curveSpeed;
    private float timeSpeed;
    public  AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    public float delay = 1;
    [Range(0, 10)]
    public float Speed = 0.5f;
    public bool IgnoreTimeScale = true;

    private int onceDirection = 1;
    private float pingpangDirection = 1;

    void Awake()
    {
        if (TargetObj == null)
            TargetObj = transform;
        // Euler angles are read back once, so the start may be a normalized form of the angle,
        // for example 350 rather than -10.
        beginrotation = TargetObj.localEulerAngles;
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
        // A running rotation ignores Play, so its direction cannot be changed mid-turn.
        if (isplay)
            return;
        if (T)
            onceDirection = 1;
        else
            onceDirection = -1;

        // After delay seconds of scaled time, Invoke calls ResetStart by name.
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
                // Each axis is blended on its own, so begin 0 and target 360 on y turn a full
                // revolution rather than standing still.
                TargetObj.localEulerAngles = beginrotation + (tagetRotation - beginrotation) * curveSpeed;
                // Forward play ends at the last key's value and backward play at the first key's;
                // the final angles are already written this frame.
                if ((onceDirection == 1) && (curveSpeed >= curve[curve.length - 1].value) || (onceDirection == -1) && (curveSpeed <= curve[0].value))
                    isplay = false;
                break;
            case TweenType.loop:
                if (IgnoreTimeScale)
                    timeSpeed += Time.unscaledDeltaTime;
                else
                    timeSpeed += Time.deltaTime;
                curveSpeed = curve.Evaluate(timeSpeed * Speed);
                TargetObj.localEulerAngles = beginrotation + (tagetRotation - beginrotation) * curveSpeed;
                if (curveSpeed == curve[curve.length - 1].value)
                {
                    // ResetStart jumps back to the end chosen by onceDirection.
                    ResetStart();
                }
                break;
            case TweenType.pingPang:
                if (IgnoreTimeScale)
                    timeSpeed += pingpangDirection * Time.unscaledDeltaTime;
                else
                    timeSpeed += pingpangDirection * Time.deltaTime;
                curveSpeed = curve.Evaluate(timeSpeed * Speed);
                TargetObj.localEulerAngles = beginrotation + (tagetRotation - beginrotation) * curveSpeed;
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
            TargetObj.localEulerAngles = beginrotation;
            curveSpeed = 0;
            timeSpeed = 0;
        }
        else
        {
            TargetObj.localEulerAngles = tagetRotation;
            curveSpeed = 1;
            // Backward play starts at tagetRotation with the clock at 1 / Speed, the time at which
            // the default curve reaches 1.
            timeSpeed = 1 / Speed;
        }
        isplay = true;
    }
}
