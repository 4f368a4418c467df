using UnityEngine;

/// <summary>
/// The screen fit that UIScaleAdaptor computes, under the names the web views use.
/// </summary>
public static class ScreenWide
{
    /// <summary>True when the layout matched the screen's height (the screen is wider than the reference).</summary>
    public static bool bmatchWidthOrHeight
    {
        get { return UIScaleAdaptor.MatchedHeight; }
    }

    /// <summary>The reference resolution.</summary>
    public static Vector2 rects
    {
        get { return UIScaleAdaptor.GetStandardScResolution; }
    }

    public static float GetScreenDis()
    {
        return UIScaleAdaptor.GetDis;
    }

    /// <summary>Screen size over the reference size, per axis.</summary>
    public static Vector2 GetScreenWide()
    {
        Vector2 r = UIScaleAdaptor.GetStandardScResolution;
        return new Vector2(Screen.width / r.x, Screen.height / r.y);
    }
}
