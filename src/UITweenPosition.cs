/*
 * Moves an object toward tagetPosition, driving anchoredPosition3D when it has a RectTransform and
 * localPosition otherwise, with the fraction read from an AnimationCurve at elapsed time times
 * Speed. OnEnable clears isbegin and calls Play. Play takes the current position as the start,
 * picks up tagetObj's position when one is set, rewinds through ResetToStart and starts playing
 * with no delay. Update then steps the tween each frame and follows tagetObj if it moves. Once
 * mode stops at the curve's end, loop mode rewinds, and ping-pong mode reverses the clock.
 */
using UnityEngine;
using FENVEVEX;
using Syvoto;

[AddComponentMenu("HY/公用函数/移动动画UITweenPosition")]
public class UITweenPosition : MonoBehaviour
{
    public TweenType playType;
    public Vector3 tagetPosition;
    public Transform tagetObj;
    private bool finishDestroy;

    private RectTransform RectT;
    private Vector3 beginposition;
    private Vector3 end_position;

    /// <summary>
    /// Public so callers can see whether a play is running; Play does nothing while it is true.
    /// </summary>
    public bool isbegin;
    private float curveSpeed;
    private float timeSpeed;

    public  AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    [Range(0, 2)]
    public float Speed = 0.5f;
    public bool IgnoreTimeScale = true;
    private float pingpangDirection = 1;
    void Awake()
    {
        try
        {
            // Without a RectTransform the field stays null, and every move falls back to
            // transform.localPosition.
            RectT = transform.GetComponent<RectTransform>();
        }
        catch
        {
        }
    }
    /// <summary>
    /// Update reads tagetPosition every frame, so a new point takes effect mid-play; while tagetObj
    /// is set, that object's position overwrites it.
    /// </summary>
    public void SetPoint(float x, float y, float z)
    {
        tagetPosition = new Vector3(x, y, z);
    }
    void OnEnable()
    {
        // Clearing the flag first makes every enable restart the tween, even one cut off mid-play.
        isbegin = false;
        Play();
    }
    public void Play()
    {
        if (isbegin)
            return;
        if (RectT != null)
        {
            // The start is re-read on each Play, so a replay begins wherever the object is now.
            beginposition = RectT.anchoredPosition3D;
        }
        else
        {
            beginposition = transform.localPosition;
        }

        if (tagetObj != null)
        {
            tagetPosition = tagetObj.localPosition;
        }
        end_position = tagetPosition * curve[curve.length - 1].value;

        ResetToStart();
        isbegin = true;
    }
    void Update()
    {
        if (!isbegin)
            return;
        if (tagetObj != null)
        {
            if (tagetPosition != tagetObj.localPosition)
            {
                tagetPosition = tagetObj.localPosition;
                end_position = tagetPosition * curve[curve.length - 1].value;
            }
        }
        switch (playType)
        {
            case TweenType.once:
                // Steps until the value equals the last key's value exactly; with the default
                // curve and Speed 0.5 that takes 2 seconds.
                if (curveSpeed != curve[curve.length - 1].value)
                {
                    if (IgnoreTimeScale)
                        timeSpeed += Time.unscaledDeltaTime;
                    else
                        timeSpeed += Time.deltaTime;
                    curveSpeed = curve.Evaluate(timeSpeed * Speed);
                    if (RectT != null)
                    {
                        RectT.anchoredPosition3D = beginposition + (tagetPosition - beginposition) * curveSpeed;
                    }
                    else
                    {
                        transform.localPosition = beginposition + (tagetPosition - beginposition) * curveSpeed;
                    }
                }
                else
                {
                    // Lowering the flag lets a later Play start again.
                    isbegin = false;
                    if (finishDestroy)
                    {
                        Destroy(gameObject);
                    }
                }
                break;
            case TweenType.loop:
                if (IgnoreTimeScale)
                    timeSpeed += Time.unscaledDeltaTime;
                else
                    timeSpeed += Time.deltaTime;
                curveSpeed = curve.Evaluate(timeSpeed * Speed);
                if (RectT != null)
                {
                    RectT.anchoredPosition3D = beginposition + (tagetPosition - beginposition) * curveSpeed;
                }
                else
                {
                    transform.localPosition = beginposition + (tagetPosition - beginposition) * curveSpeed;
                }
                if (curveSpeed == curve[curve.length - 1].value)
                {
                    // The loop rewinds to the start captured by the last Play.
                    ResetToStart();
                }
                break;
            case TweenType.pingPang:
                if (IgnoreTimeScale)
                    timeSpeed += pingpangDirection * Time.unscaledDeltaTime;
                else
                    timeSpeed += pingpangDirection * Time.deltaTime;
                curveSpeed = curve.Evaluate(timeSpeed * Speed);
                if (RectT != null)
                {
                    RectT.anchoredPosition3D = beginposition + (tagetPosition - beginposition) * curveSpeed;
                }
                else
                {
                    transform.localPosition = beginposition + (tagetPosition - beginposition) * curveSpeed;
                }
                // Ping-pong turns at the last key's value and turns back at the first key's.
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
    public void ResetToStart()
    {
        if (RectT != null)
        {
            RectT.anchoredPosition3D = beginposition;
        }
        else
        {
            transform.localPosition = beginposition;
        }
        curveSpeed = 0;
        timeSpeed = 0;
    }
}
