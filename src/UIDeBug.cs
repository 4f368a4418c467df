/*
 * Shows a scrollable in-game log and a frame-rate counter. The static Log and LogError write into
 * one shared rich-text string while an instance is enabled. They set a flag that the next Update
 * uses to push the text into showText and reset the scrollbar. Update also averages frame rates
 * over windows of fpstimeshow seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;

public class UIDeBug : MonoBehaviour
{
    public Text showText;
    public Text fpsText;
    public Scrollbar scroll;
    static string logStr = string.Empty;
    static bool show = false;
    static string suffix = string.Empty;
    static bool canGetMes = false;
    static int logCount = 0;
    public float fpstimeshow = 1.0f;
    private float timeleft;
    private float accum = 0;
    private float frames = 0;


    void OnEnable()
    {
        // Keeps the height at 640 and scales the width by the screen's aspect, e.g. a 1920×1080
        // screen gives about 1138×640.
        GetComponent<RectTransform>().sizeDelta = new Vector2(640 * Screen.width / (Screen.height * 1f), 640);
        canGetMes = true;
    }
    void OnDisable()
    {
        canGetMes = false;
    }
    public static void Log(string str)
    {
        if (!canGetMes)
        {
            return;
        }
        logCount++;
        // Alternating counts colour entries yellow and cyan so adjacent lines stand apart; the
        // counter resets after passing 1000.
        if (logCount % 2 == 0)
        {
            logStr = logStr + System.DateTime.Now.ToString("HH:mm:ss.fff") + "=>" + "<color=#ffff00>" + str + "</color>" + "\n";
            if (logCount > 1000)
            {
                logCount = 0;
            }
        }
        else
        {
            logStr = logStr + System.DateTime.Now.ToString("HH:mm:ss.fff") + "=>" + "<color=#00ffff>" + str + "</color>" + "\n";
        }
        if (logStr.Length > 4000)
        {
            // Past 4000 characters, the text is cut from the start up to and including the first
            // "=>".
            logStr = logStr.Remove(0, logStr.IndexOf("=>") + 2);
        }
        show = true;
    }
    public static void LogError(string str)
    {
        UnityEngine.Debug.LogError(str);
        if (!canGetMes)
        {
            return;
        }
        // Skipping one frame reports the caller of LogError, whose file and line are appended to
        // the entry.
        StackTrace trace = new StackTrace(1, true);
        suffix = "\n" + trace.GetFrame(0).GetFileName() + ":" + trace.GetFrame(0).GetFileLineNumber();
        // Errors are prepended rather than appended, and trimming for them cuts from the last "=>"
        // to the end.
        logStr = System.DateTime.Now.ToString("HH:mm:ss.fff") + "=>" + "<color=#ff0000>" + str + suffix + "</color>" + "\n" + logStr;
        if (logStr.Length > 4000)
        {
            logStr = logStr.Remove(logStr.LastIndexOf("=>"));
        }

        show = true;
    }
    void Update()
    {
        timeleft -= Time.unscaledDeltaTime;
        // Rates are summed per frame and averaged over the window, in real time, so a paused game
        // still counts. For example, 60 frames at 1/60 s shows 60.00.
        accum += 1 / Time.unscaledDeltaTime;
        ++frames;
        if (timeleft < 0)
        {
            timeleft = fpstimeshow;
            fpsText.text = (accum / frames).ToString("f2");
            accum = 0;
            frames = 0;
        }
        if (show && showText != null)
        {
            showText.text = logStr;
            show = false;
            scroll.value = 0;

        }
    }
    public void CleanStr()
    {
        logStr = string.Empty;
        show = true;
    }
}
