/*
 * Moves this transform's local position along a bent path. basecurve carries it from its Awake
 * position to tagetPosition, while curve1, curve2 and curve3 add offsets on x, y and z scaled by
 * dis. Each enable zeroes the clock and starts DoAction, which raises isbegin after dela seconds;
 * Update then advances the clock by scaled frame time. When tagetObj is set, its local position
 * becomes the target and is re-read every frame.
 */
using UnityEngine;
using System.Collections;
using FENVEVEX;

[AddComponentMenu("HY/公用函数/曲线运动动画UITweenCurvesPosition")]
public class UITweenCurvesPosition : MonoBehaviour
{
    public AnimationCurve basecurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    /// <summary>
    /// These default to flat at 0, so the path stays straight until the curves are edited.
    /// </summary>
    public AnimationCurve curve1 = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
    public AnimationCurve curve2 = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
    public AnimationCurve curve3 = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));    
    [Range(0, 2)]
    public float Speed = 0.5f;    
    public TweenType playType;
    public Vector3 tagetPosition; 
    public Transform tagetObj;
    /// <summary>
    /// Seconds before motion starts; the absolute value is used, so -2 waits 2 seconds.
    /// </summary>
    public float dela;
    /// <summary>
    /// In once mode, the whole GameObject is destroyed after the end is reached.
    /// </summary>
    public bool finishDestroy = false;

    private float pingpangDirection = 1;

    private Vector3 beginposition;
    private Vector3 end_position;
    private bool isbegin;
    private float curveSpeed;
    private float curveSpeed1;
    private float curveSpeed2;
    private float curveSpeed3;
    private float timeSpeed;
    /// <summary>
    /// Offset scale of five times the start-to-target distance: targets 10 units apart give 50, so
    /// a curve value of 0.1 shifts that axis by 5 units.
    /// </summary>
    private float dis;

    void Awake()
    {
        // Read only here, so every replay starts from where the object stood at Awake.
        beginposition = transform.localPosition;

        if (tagetObj != null)
        {
            tagetPosition = tagetObj.localPosition;
        }
        end_position = tagetPosition * basecurve.keys[basecurve.length - 1].value;
        dis = Vector3.Distance(tagetPosition, beginposition) * 5;
    }
    void OnEnable()
    {
        try
        {
            // Each enable replays from the start after the delay.
            isbegin = false;
            timeSpeed = 0;
            curveSpeed = 0;
            StartCoroutine("DoAction");
        }
        catch
        {

        }
    }
    IEnumerator DoAction()
    {
        // WaitForSeconds follows Time.timeScale, so a paused game holds back the start.
        yield return new WaitForSeconds(Mathf.Abs(dela));
        isbegin = true;
    }
    void Update()
    {
        // This runs before the isbegin check, so the target is tracked during the delay as well.
        if (tagetObj != null)
        {
            if (tagetPosition != tagetObj.localPosition)
            {
                tagetPosition = tagetObj.localPosition;
                end_position = tagetPosition * basecurve.keys[basecurve.length - 1].value;
                dis = Vector3.Distance(tagetPosition, beginposition) * 5;
            }
        }       

        if (!isbegin)
            return;
        switch (playType)
        {
            case TweenType.once:
                // Steps until the base value equals the last key's value exactly; from then on,
                // each frame takes the else branch.
                if (curveSpeed != basecurve.keys[basecurve.length - 1].value)
                {
                    timeSpeed += Time.deltaTime;
                    curveSpeed = basecurve.Evaluate(timeSpeed * Speed);
                    curveSpeed1 = curve1.Evaluate(timeSpeed * Speed);
                    curveSpeed2 = curve2.Evaluate(timeSpeed * Speed);
                    curveSpeed3 = curve3.Evaluate(timeSpeed * Speed);                    
                    // Example: with the default base curve halfway, start (0,0,0), target (10,0,0)
                    // and all offsets at 0, the position is (5,0,0).
                    transform.localPosition = beginposition + (tagetPosition - beginposition) * curveSpeed  + new Vector3(curveSpeed1, curveSpeed2, curveSpeed3) * dis;
                }
                else
                {
                    if (finishDestroy)
                    {
                        Destroy(this.gameObject);
                    }
                }
                break;
            case TweenType.loop:
                timeSpeed += Time.deltaTime;
                curveSpeed = basecurve.Evaluate(timeSpeed * Speed);
                curveSpeed1 = curve1.Evaluate(timeSpeed * Speed);
                curveSpeed2 = curve2.Evaluate(timeSpeed * Speed);
                curveSpeed3 = curve3.Evaluate(timeSpeed * Speed);
                transform.localPosition = beginposition + (tagetPosition - beginposition) * curveSpeed  + new Vector3(curveSpeed1, curveSpeed2, curveSpeed3) * dis;                
                
                if (curveSpeed == basecurve.keys[basecurve.length - 1].value)
                {
                    // Rewinds the position and the clock, but curveSpeed keeps the end value until
                    // the next frame samples the curve again.
                    ResetToStart();
                }
                break;
            case TweenType.pingPang:
                timeSpeed += pingpangDirection * Time.deltaTime;
                curveSpeed = basecurve.Evaluate(timeSpeed * Speed);
                curveSpeed1 = curve1.Evaluate(timeSpeed * Speed);
                curveSpeed2 = curve2.Evaluate(timeSpeed * Speed);
                curveSpeed3 = curve3.Evaluate(timeSpeed * Speed);
                transform.localPosition = beginposition + (tagetPosition - beginposition) * curveSpeed  + new Vector3(curveSpeed1, curveSpeed2, curveSpeed3) * dis;                
                if (curveSpeed == basecurve.keys[basecurve.length - 1].value)
                {
                    pingpangDirection = -1;
                }

                else if (curveSpeed == basecurve.keys[0].value)
                {
                    pingpangDirection = 1;
                }
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Leaves isbegin and the ping-pong direction unchanged.
    /// </summary>
    public void ResetToStart()
    {
        transform.localPosition = beginposition;
        timeSpeed = 0;
    }
}
