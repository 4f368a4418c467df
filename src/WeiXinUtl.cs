/*
 * Offers static WeChat operations to the rest of the game on top of one QPWX component. Login,
 * invite and screenshot-share requests become QPWX.Editor2Json calls, and results come back
 * through WeiXinInfoCallBack and WeiXinProcessErr, which forward them to Lua with
 * UnityToLua.CallLua. All state is static: wechatObj comes from a GameObject named "QPWX", found
 * in Start or in CheckWXUseable. WeiXinShareGameResult only stores its parameters and sets a flag;
 * an active instance's Update then runs the capture coroutine, which writes the JPEG and sends the
 * share.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WeiXinUtl : MonoBehaviour
{
    private static QPWX wechatObj;
    private static string _token = string.Empty;
    private static string _refresh_token = string.Empty;
    private static string _openid = string.Empty;
    private static string _unionid = string.Empty;
    private static string _nickname = string.Empty;
    private static string _headimgurl = string.Empty;
    /// <summary>
    /// The login type from WeiXinLogin, sent back to Lua as the first argument of OnWeiXinResponse,
    /// for example 2 becomes "2".
    /// </summary>
    private static int _cbType = 0;

    private static Dictionary<int, int> _MapWeiXinShare = new Dictionary<int, int>();

    /// <summary>
    /// Defaults for the next screenshot share, replaced by WeiXinShareGameResult before each
    /// capture.
    /// </summary>
    static string sType = "friend";
    static int nDbtype = 1;
    static int picquality = 32;
    static string picfilepath = string.Empty;
    static string title = string.Empty;
    /// <summary>
    /// Set when a game-result share starts and cleared by QPWX.ResultAndType when a "friends" share
    /// reports errCode "0".
    /// </summary>
    public static bool bLastSharedGameResult = false;

    // Use this for initialization
    void Start()
    {
        // GameObject.Find matches only active objects with exactly this name.
        wechatObj = GameObject.Find("QPWX").GetComponent<QPWX>();
        if (wechatObj == null)
            Debug.Log("wechatObj start is nil");
        else
            Debug.Log("wechatObj Start GameObject.Find");
        GameObject uis = GameObject.Find("UIS");
        if (uis == null)
        {
            print(" UIS is null");
        }
    }

    public static void Test()
    {
        Debug.Log("WeiXinUtl Test !!!!!!!!!!!!!!!!!!!!");
    }

    /// <summary>
    /// First fetches the component, then adds one if it is missing. The native check runs only on
    /// IPhonePlayer and OSXEditor; every other platform reports true.
    /// </summary>
    public static bool CheckWXUseable()
    {

        Debug.Log("--------AOAO");
        if (wechatObj == null)
        {
            Debug.Log("wechatObj is nil");
            wechatObj = GameObject.Find("QPWX").GetComponent<QPWX>();
        }
            
        if (wechatObj == null)
        {
            Debug.Log("wechatObj is nil111111");
            wechatObj = GameObject.Find("QPWX").AddComponent<QPWX>();
        }

        if (wechatObj == null)
            Debug.Log("wechatObj is nil2222");
        Debug.Log("------RuntimePlatform");
        if (Application.platform == RuntimePlatform.IPhonePlayer
            || Application.platform == RuntimePlatform.OSXEditor)
        {
            Debug.Log("------RuntimePlatform 1111111");
            return wechatObj.CheckWXUseable();
        }
        return true;
    }

    public static void ShowTip(string str, int ntick = 1)
    {
        // Lua receives the duration as a string, for example 2 is sent as "2".
        UnityToLua.CallLua("ShowTip", str, string.Empty+ntick);
    }

    //获取到微信的个人信息
    public void WeiXinInfoCallBack()   //给lua返回用户的账户信息
    {
        ShowTip(GameTip.WEIXIN_PROCESS_END, 1);
        Debug.Log("WeiXinUtl WeiXinInfoCallBack");
        // Sends the values saved by the last static WeiXinInfoCallBack, or empty strings if none
        // have arrived yet.
        UnityToLua.CallLua("OnWeiXinResponse", string.Empty + _cbType, _token, _refresh_token, _openid, _unionid, _nickname, _headimgurl);
    }

    /// <summary>
    /// Credentials are saved before Lua is called so the next WeiXinLogin can send them, and kept
    /// for the parameterless callback.
    /// </summary>
    public static void WeiXinInfoCallBack(string token, string refresh_token, string openid, string unionid, string nickname, string headimgurl)   //给lua返回用户的账户信息
    {
        _token = token;
        _refresh_token = refresh_token;
        _openid = openid;
        _unionid = unionid;
        _nickname = nickname;
        _headimgurl = headimgurl;
        UnityToLua.SetUserInfo("Refresh_Token", refresh_token);
        UnityToLua.SetUserInfo("Access_Token", token);
        UnityToLua.SetUserInfo("OpenId", openid);
        ShowTip(GameTip.WEIXIN_PROCESS_END, 1);
        Debug.Log("WeiXinUtl WeiXinInfoCallBack");
        // The argument order, type first and headimgurl last, must match the Lua OnWeiXinResponse
        // handler.
        UnityToLua.CallLua("OnWeiXinResponse", string.Empty + _cbType, token, refresh_token, openid, unionid, nickname, headimgurl);
    }

    public static void WeiXinProcessErr(string str)
    {
        UnityToLua.CallLua("OnWeiXinProcessErr", str);
    }

    /// <summary>
    /// wechatObj must already be set by Start or CheckWXUseable. isClear sends empty credentials
    /// instead of the saved ones.
    /// </summary>
    public static void WeiXinLogin(int type, bool isClear = false)
    {
        print("WeiXinLogin!!!!!");
        _cbType = type;
        // Reads back the keys that WeiXinInfoCallBack stored after the previous login.
        string refresh_token = UnityToLua.GetUserInfo("Refresh_Token");
        string token = UnityToLua.GetUserInfo("Access_Token");
        string openid = UnityToLua.GetUserInfo("OpenId");
        if (isClear)
        {
            openid = string.Empty;
            token = string.Empty;
            refresh_token = string.Empty;
        }
        // Sends a "Login" request with the content fields empty and the credentials in the last
        // three slots.
        wechatObj.Editor2Json("Login", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, openid, token, refresh_token);
    }

    public static void WeiXinShare(int nType, string title, string text, string imageName, string url, int nDbtype)
    {
    }

    public static void WeiXinInvite(string title, string text, string url)
    {
        // An invite is a "friend" share of Way "Web" with the link, title and text; its result
        // arrives in QPWX.ResultAndType.
        wechatObj.Editor2Json("friend", "Web", url, title, text, string.Empty, string.Empty, string.Empty, string.Empty);
    }

    // 牌局结果分享
    public static void WeiXinShareGameResult(int type_, string title_, int picquality_, int nDbtype_)
    {
        bLastSharedGameResult = true;
        Debug.Log("WeiXinShareGameResult");
        picfilepath = UnityToLua.GetWritePath() + "Screenshot.jpg";
        title = title_;
        // 1 means "friend" and any other value means "friends"; only a "friends" success clears
        // bLastSharedGameResult.
        sType = type_ == 1 ? "friend" : "friends";
        nDbtype = nDbtype_;
        picquality = picquality_;
        // The flag is consumed by Update on the next frame, because capturing the screen needs a
        // running coroutine.
        screenshot = true;
    }

    static bool screenshot = false;
    /// <summary>
    /// The flag is cleared before the coroutine starts, so each request gives one capture. Two
    /// requests in the same frame give one capture that uses the later parameters.
    /// </summary>
    void Update()
    {
        if (screenshot)
        {
            screenshot = false;
            StartCoroutine(GetCaptureScreen());
        }
    }

    public IEnumerator GetCaptureScreen()
    {
        Debug.Log("GetCaptureScreen");
        // ReadPixels must wait until rendering for the frame has finished, or it reads an
        // incomplete image.
        yield return new WaitForEndOfFrame(); 
        //创建一个2D纹理来保存屏幕截图 
        int width = Screen.width;
        int height = Screen.height;
        // RGB24 has no alpha, which suits the JPG encoding that follows.
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false);

        //从屏幕读取像素
        texture.ReadPixels(new Rect(0, 0, width, height), 0, 0, true);
        //将屏幕截图转换为字节数组
        texture.Apply();
        // EncodeToJPG takes quality from 1 to 100; the default here is 32.
        byte[] bytes = texture.EncodeToJPG(picquality);
        UnityToLua.WriteBytes(picfilepath, bytes);
        Destroy(texture);
        Debug.Log("截屏完成：" + picfilepath);

        ShowTip(GameTip.WEIXIN_WAITING, 2);
        // The share passes the saved file's path in Path, with Way "Picture" and the stored title.
        wechatObj.Editor2Json(sType, "Picture", string.Empty, title, string.Empty, picfilepath, string.Empty, string.Empty, string.Empty);
    }
}
