// Kogarasi.WebView stand-in: the device's web view is not here; each call is logged.
using UnityEngine;

namespace Kogarasi.WebView
{
    /// <summary>
    /// Keeps the settings and the callback only; no load event ever reaches the callback.
    /// </summary>
    public interface IWebViewCallback
    {
        void onLoadStart(string url);
        void onLoadFinish(string url);
        void onLoadFail(string url);
    }
}

public class WebViewBehavior : MonoBehaviour
{
    public string url { get; private set; }
    public int[] margins { get; private set; }
    public bool visible { get; private set; }
    Kogarasi.WebView.IWebViewCallback callback;
    public void LoadURL(string u) { url = u; Debug.Log("WebView.LoadURL " + u); }
    public void SetMargins(int left, int top, int right, int bottom) { margins = new[] { left, top, right, bottom }; Debug.Log("WebView.SetMargins " + string.Join(",", margins)); }
    public void SetVisibility(bool v) { visible = v; Debug.Log("WebView.SetVisibility " + v); }
    public void setCallback(Kogarasi.WebView.IWebViewCallback c) => callback = c;
}
