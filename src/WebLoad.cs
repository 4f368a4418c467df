/*
 * Opens a URL in a WebViewBehavior on the same object, but only on Android or iOS; other platforms
 * just log a message. Margins come from rect: x and z are scaled by ScreenWide's x factor, y by
 * its y factor, and w is used unscaled.
 */
using UnityEngine;

public class WebLoad : MonoBehaviour
{
    [TextArea(5, 5)]
    public string URL = "http://www.portal.example";
    private WebViewCallback m_callback;
    public Vector4 rect;

    public void Load(string url)
    {
        Debug.Log("转转乐地址：" + url);
        if (MethodLibrary.GetPlatform() == RuntimePlatform.Android || MethodLibrary.GetPlatform() == RuntimePlatform.IPhonePlayer)
        {
            this.m_callback = new WebViewCallback();
            // Without a WebViewBehavior component nothing is shown, though a new callback object
            // is still created.
            WebViewBehavior component = base.GetComponent<WebViewBehavior>();
            if (component != null)
            {
                component.LoadURL(url);
                Vector2 vec = ScreenWide.GetScreenWide();
                component.SetMargins((int)(rect.x * vec.x), (int)(rect.y * vec.y), (int)(rect.z * vec.x), (int)rect.w);
                component.SetVisibility(true);
                component.setCallback(this.m_callback);
            }
        }
        else
        {
            Debug.Log("请发布到真机预览");
        }
    }
}
