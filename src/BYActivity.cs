/*
 * Shows a page in a native web view on Android and iOS, while on other platforms Load and Close
 * only log. Load stores the URL and loads it into the WebViewBehavior on this object. It then sets
 * margins scaled from the design-space rect, shows the view and attaches a callback that logs load
 * start, finish and failure. Close only hides the view.
 */
using UnityEngine;
using Kogarasi.WebView;

public class BYActivity : MonoBehaviour
{
    public Vector4 rect;
    private WebViewCallback m_callback;
    [TextArea(5, 5)]
    public string URL = "http://www.game-portal.example";
    public bool isMargin = true;

    public void Load(string url)
    {
        URL = url;
        Debug.Log("转转乐地址：" + url);
        if (MethodLibrary.GetPlatform() == RuntimePlatform.Android || MethodLibrary.GetPlatform() == RuntimePlatform.IPhonePlayer)
        {
            m_callback = new WebViewCallback();
            WebViewBehavior webView = GetComponent<WebViewBehavior>();
            if (webView != null)
            {
                Resolution resolution = Screen.currentResolution;
                webView.LoadURL(url);
                Vector4 margin = rect;
                float dis = ScreenWide.GetScreenDis();
                // rect holds left, top, right and bottom in design units, each multiplied by dis.
                // When bmatchWidthOrHeight is set, the unused screen width is split evenly onto
                // the left and right margins; otherwise the unused height goes to top and bottom.
                // Example: width 2400, rects.x 1920 and dis 1 give offsetX 240, so margin.x 10
                // becomes a left margin of 250.
                if (ScreenWide.bmatchWidthOrHeight)
                {
                    float offsetX = (Screen.width - ScreenWide.rects.x * dis) / 2f;
                    webView.SetMargins((int)(offsetX + margin.x * dis), (int)(margin.y * dis), (int)(offsetX + margin.z * dis), (int)(margin.w * dis));
                }
                else
                {
                    float offsetY = (Screen.height - ScreenWide.rects.y * dis) / 2f;
                    webView.SetMargins((int)(margin.x * dis), (int)(offsetY + margin.y * dis), (int)(margin.z * dis), (int)(offsetY + margin.w * dis));
                }
                webView.SetVisibility(true);
                webView.setCallback(m_callback);
            }
        }
        else
        {
            Debug.Log("请发布到真机预览 Load");
        }
    }

    public void Close()
    {
        if (MethodLibrary.GetPlatform() == RuntimePlatform.Android || MethodLibrary.GetPlatform() == RuntimePlatform.IPhonePlayer)
        {
            WebViewBehavior webView = GetComponent<WebViewBehavior>();
            if (webView != null)
            {
                webView.SetVisibility(false);
            }
        }
        else
        {
            Debug.Log("请发布到真机预览 Close");
        }
    }
}

class WebViewCallback : IWebViewCallback
{
    public void onLoadStart(string url)
    {
        Debug.Log("call onLoadStart : " + url);
    }

    public void onLoadFinish(string url)
    {
        Debug.Log("call onLoadFinish : " + url);
    }

    public void onLoadFail(string url)
    {
        Debug.Log("call onLoadFail : " + url);
    }
}
