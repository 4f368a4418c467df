/*
 * Scales this transform from the scale it had at Awake toward tagetScale, with the weight taken
 * from an AnimationCurve at elapsed time times Speed. Each enable clears isbegin and calls Play,
 * which rewinds through ResetToStart and starts at once; Update then steps the scale each frame.
 * Once mode ends at the curve's last key value and can destroy the object, loop mode rewinds, and
 * ping-pong mode reverses the clock.
 */
using UnityEngine;
using FENVEVEX;

[AddComponentMenu("HY/公用函数/缩放动画UITweenScale")]
public class UITweenScale : MonoBehaviour
{
    public TweenType playType;
    public Vector3 tagetScale;
    public bool finishDestroy = false;

    /// <summary>
    /// Read only in Awake, so every replay starts from the same scale.
    /// </summary>
    private Vector3 oldscale;
    private Vector3 beginscale;
    private Vector3 end_scale;
    private bool isbegin;
    private float curveSpeed;
    private float timeSpeed;

    public AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    [Range(0, 2)]
    public float Speed = 0.5f;

    public bool IgnoreTimeScale = true;
    private float pingpangDirection = 1;

    void Awake()
    {
        oldscale = transform.localScale;

    }
    void OnEnable()
    {
        // Clearing the flag first makes each enable restart, even mid-play.
        isbegin = false;
        Play();
    }

    public void Play()
    {
        if (isbegin)
            return;
        beginscale = oldscale;
        end_scale = tagetScale * curve.keys[curve.length - 1].value;

        ResetToStart();
        isbegin = true;
    }
    void Update()
    {
        if (!isbegin)
            return;
        switch (playType)
        {
            case TweenType.once:
                // Keeps stepping until the value equals the last key's value exactly; with the
                // default curve and Speed 0.5 that takes 2 seconds.
                if (curveSpeed != curve.keys[curve.length - 1].value)
                {
                    if (IgnoreTimeScale)
                        timeSpeed += Time.unscaledDeltaTime;
                    else
                        timeSpeed += Time.deltaTime;
                    curveSpeed = curve.Evaluate(timeSpeed * Speed);
                    // Example: begin (1,1,1), target (2,2,2) and value 0.5 give (1.5,1.5,1.5).
                    transform.localScale = beginscale + (tagetScale - beginscale) * curveSpeed;
                }
                else
                {
                    // The flag drops before any destroy, so Play can run the tween again later.
                    isbegin = false;
                    if (finishDestroy)
                    {
                        Destroy(this.gameObject);
                    }
                }
                break;
            case TweenType.loop:
                if (IgnoreTimeScale)
                    timeSpeed += Time.unscaledDeltaTime;
                else
                    timeSpeed += Time.deltaTime;
                curveSpeed = curve.Evaluate(timeSpeed * Speed);
                transform.localScale = beginscale + (tagetScale - beginscale) * curveSpeed;

                if (curveSpeed == curve.keys[curve.length - 1].value)
                {
                    ResetToStart();
                }
                break;
            case TweenType.pingPang:
                if (IgnoreTimeScale)
                    timeSpeed += pingpangDirection * Time.unscaledDeltaTime;
                else
                    timeSpeed += pingpangDirection * Time.deltaTime;
                curveSpeed = curve.Evaluate(timeSpeed * Speed);
                transform.localScale = beginscale + (tagetScale - beginscale) * curveSpeed;

                if (curveSpeed == curve.keys[curve.length - 1].value)
                {
                    pingpangDirection = -1;
                }

                else if (curveSpeed == curve.keys[0].value)
                {
                    pingpangDirection = 1;
                }
                break;
            default:
                break;
        }
    }
    public void ResetToStart()
    {
        // Uses oldscale, which Play also copies into beginscale, so both hold the same start.
        transform.localScale = oldscale;
        curveSpeed = 0;
        timeSpeed = 0;
    }
}
