/*
 * Connects the game to a native WeChat layer in both directions. Editor2Json packs a request into
 * a JSON dictionary and SendAndroidMessage hands it to the Android activity or to a native iOS
 * function. Replies arrive as JSON strings in unityToken, unityInfo, unityRefresh, unityAllInfo
 * and ResultAndType, which parse them with MiniJSON and keep the credentials and profile in
 * instance fields. Only unityInfo and unityAllInfo pass a profile on to
 * WeiXinUtl.WeiXinInfoCallBack, so unityToken has to run before unityInfo for that call to carry
 * the token. Plugins and Unity2Java call static Java methods through the AndroidBehaviour base.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using MiniJSON;
using System.Runtime.InteropServices;

public class QPWX : AndroidBehaviour<QPWX>
{
    /// <summary>
    /// Holds the last serialized request, which SendAndroidMessage sends as it stands; Editor2Json
    /// fills it just before calling it.
    /// </summary>
    private string QPJson;
    private string _token;
    private string _refresh_token;
    private string _openid;
    private string _unionid;
    private string _nickname;
    private string _headimgurl;
    public string Type = "friend";
    public string Way = "Picture";
    public string Url = "Url";
    public string Title = "Title";
    public string Text = "Text";
    public string Path = "Path";
    public string ReToken = "ReToken";

    /// <summary>
    /// "__Internal" binds to native code linked into the app, so SendAndroidMessage calls Unity2OC
    /// only when running on IPhonePlayer.
    /// </summary>
    [DllImport("__Internal")]
    private static extern void Unity2OC(string QPJson);

    [DllImport("__Internal")]
    private static extern bool CheckWeChatUseable();

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// All nine keys are always sent, empty or not. Login requests fill only the last three, and
    /// shares fill Url, Title, Text and Path instead.
    /// </summary>
    public void Editor2Json(string Type, string Way, string Url, string Title, string Text, string Path, string OpenId, string AccessToken, string RefreshToken)
    {
        Dictionary<string, object> QPData = new Dictionary<string, object>();
        QPData.Add("Type", Type);
        QPData.Add("Way", Way);
        QPData.Add("Url", Url);
        QPData.Add("Title", Title);
        QPData.Add("Text", Text);
        QPData.Add("Path", Path);
        QPData.Add("OpenId", OpenId);
        QPData.Add("AccessToken", AccessToken);
        QPData.Add("RefreshToken", RefreshToken);

        // For WeiXinInvite this gives, for example, {"Type":"friend","Way":"Web","Url":...} with
        // empty strings for the unused keys.
        QPJson = MiniJSON.Json.Serialize(QPData);
        SendAndroidMessage();
    }

    public void SendAndroidMessage()
    {
        //获取当前时间 
        DateTime currentTime = DateTime.Now;
        //型化输出 
        Debug.Log("发起微信申请请求： " + currentTime.ToString());
        Debug.Log("微信开始");
        // In the Unity editor nothing is sent, so no reply callback ever runs there.
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            return;
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            using AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            using AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            // Calls a Java method named WeiXin on the current activity, passing the JSON string as
            // its only argument.
            jo.Call("WeiXin", QPJson);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Unity2OC(QPJson);
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Every listed key must be present: a missing key throws from the dictionary indexer before
    /// any field is set, and a reply that isn't a JSON object leaves parsedObject null. expires_in
    /// and scope are read but not kept.
    /// </summary>
    void unityToken(string unityToken)
    {
        //获取当前时间 
        DateTime currentTime = DateTime.Now;
        //型化输出 
        Debug.Log("unityToken请求返回： " + currentTime.ToString());
        Debug.Log("打印unityToken");
        var parsedObject = Json.Deserialize(unityToken) as Dictionary<string, object>;
        string access_token = parsedObject["access_token"].ToString();
        string expires_in = parsedObject["expires_in"].ToString();
        string refresh_token = parsedObject["refresh_token"].ToString();
        string openid = parsedObject["openid"].ToString();
        string scope = parsedObject["scope"].ToString();
        string unionid= parsedObject["unionid"].ToString();
        Debug.Log("refresh_token~~~~~~~~~~~~~~");
        print(parsedObject);
        // Only stores the credentials and notifies nobody; unityInfo later reads _token and
        // _refresh_token from here.
        _token = access_token;
        _refresh_token = refresh_token;
        _openid = openid;
        _unionid = unionid;
    }

    //获取到微信的个人信息
    void unityInfo(string unityInfo)
    {
        //获取当前时间 
        DateTime currentTime = DateTime.Now;
        //型化输出 
        Debug.Log("unityInfo请求返回： " + currentTime.ToString());
        Debug.Log("打印unityInfo  " + unityInfo);
        // Reads the same profile keys as unityAllInfo but takes its tokens from what unityToken or
        // unityRefresh stored earlier.
        var parsedObject = Json.Deserialize(unityInfo) as Dictionary<string, object>;
            string openid = parsedObject["openid"].ToString();
            string nickname = parsedObject["nickname"].ToString();
            string sex = parsedObject["sex"].ToString();
            string language = parsedObject["language"].ToString();
            string city = parsedObject["city"].ToString();
            string province = parsedObject["province"].ToString();
            string country = parsedObject["country"].ToString();
            string headimgurl = parsedObject["headimgurl"].ToString();
            string privilege = parsedObject["privilege"].ToString();
        string unionid= parsedObject["unionid"].ToString();
        Debug.Log("nickname"+ nickname);
        print(parsedObject);
        _unionid = unionid;
        _openid = openid;
        _nickname = nickname;
        _headimgurl = headimgurl;
        // Passes the fields rather than the locals, so the tokens come from earlier replies.
        WeiXinUtl.WeiXinInfoCallBack(_token, _refresh_token, _openid, _unionid, _nickname, _headimgurl);
    }

    /// <summary>
    /// Every read comes before any assignment, so a reply with a missing key drops into the empty
    /// catch and leaves all three fields at their previous values.
    /// </summary>
    void unityRefresh(string unityRefresh)
    {
        //获取当前时间 
        DateTime currentTime = DateTime.Now;
        //型化输出 
        Debug.Log("unityRefresh请求返回： " + currentTime.ToString());
        Debug.Log("打印unityRefresh");
        try
        {
            var parsedObject = Json.Deserialize(unityRefresh) as Dictionary<string, object>;
            string access_token = parsedObject["access_token"].ToString();
            string expires_in = parsedObject["expires_in"].ToString();
            string refresh_token = parsedObject["refresh_token"].ToString();
            string openid = parsedObject["openid"].ToString();
            string scope = parsedObject["scope"].ToString();
            Debug.Log("access_token");
            print(parsedObject);
            _token = access_token;
            _refresh_token = refresh_token;
            _openid = openid;
        }
        catch
        {

        }
    }

    /// <summary>
    /// Carries the tokens and the profile in one reply, so unlike unityInfo it does not depend on
    /// an earlier unityToken call.
    /// </summary>
    void unityAllInfo(string allinfo)
    {
        //获取当前时间 
        DateTime currentTime = DateTime.Now;
        //型化输出 
        Debug.Log("unityAllInfo： " + currentTime.ToString());
        Debug.Log("打印unityAllInfo");
        var parsedObject = Json.Deserialize(allinfo) as Dictionary<string, object>;
        string openid = parsedObject["openid"].ToString();
        string nickname = parsedObject["nickname"].ToString();
        string sex = parsedObject["sex"].ToString();
        string language = parsedObject["language"].ToString();
        string city = parsedObject["city"].ToString();
        string province = parsedObject["province"].ToString();
        string country = parsedObject["country"].ToString();
        string headimgurl = parsedObject["headimgurl"].ToString();
        string privilege = parsedObject["privilege"].ToString();
        string unionid = parsedObject["unionid"].ToString();
        string access_token = parsedObject["access_token"].ToString();
        string refresh_token = parsedObject["refresh_token"].ToString();
        Debug.Log("nickname" + nickname);
        _unionid = unionid;
        _openid = openid;
        _nickname = nickname;
        _headimgurl = headimgurl;
        _token = access_token;
        _refresh_token = refresh_token;
        WeiXinUtl.WeiXinInfoCallBack(_token, _refresh_token, _openid, _unionid, _nickname, _headimgurl);
    }

    /// <summary>
    /// ShareType and errCode are compared as strings, with "0" meaning success. A failed Login goes
    /// to Lua through WeiXinProcessErr. A successful "friends" share clears the flag set by
    /// WeiXinUtl.WeiXinShareGameResult. Every other combination, including a successful Login, is
    /// only logged here.
    /// </summary>
    void ResultAndType(string unityResultType)
    {
        //获取当前时间 
        DateTime currentTime = DateTime.Now;
        //型化输出 
        Debug.Log("resultType请求返回： " + currentTime.ToString());
        Debug.Log("打印resultType  " + unityResultType);
        var parsedObject = Json.Deserialize(unityResultType) as Dictionary<string, object>;
        string ShareType = parsedObject["ShareType"].ToString();
        string errCode = parsedObject["errCode"].ToString();
        if (ShareType == "Login" && errCode != "0")
        {
            WeiXinUtl.WeiXinProcessErr(errCode);
        }
        else if (ShareType == "friends" && errCode == "0")
        {
            Debug.Log("打印resultType friends " );
            if (WeiXinUtl.bLastSharedGameResult)
            {
                WeiXinUtl.bLastSharedGameResult = false;
            }
        }
        else if(ShareType == "friend" && errCode == "0")
        {
            Debug.Log("打印resultType friend " );
        }
        Debug.Log("errCode" + errCode);
        print(parsedObject);
    }

    public void Plugins()
    {
        print("插件开始调用");
        // Calls the static Java method WXCALL with "Login" and false through Unity2Java.
        Unity2Java("WXCALL", "Login", false);
    }

    /// <summary>
    /// Supplies the fully qualified Java class name to the AndroidBehaviour base.
    /// </summary>
    protected override string javaClassName
    {
        get
        {
            return "com.moon.xzdd122.task.QP2UNITY";
        }
    }

    /// <summary>
    /// Forwards the method name and its two arguments to CallStatic on the shared instance.
    /// </summary>
    public static void Unity2Java(string method, string message, bool isLong)
    {
        instance.CallStatic(method, message, isLong);
    }

    public bool CheckWXUseable()
    {
        Debug.Log("QPWX CheckWXUseable");
        // Calls the native iOS symbol with no platform check of its own; WeiXinUtl.CheckWXUseable
        // makes the platform choice.
        bool useable = CheckWeChatUseable();
        Debug.Log("QPWX CheckWXUseable" + useable);
        return useable;
    }

    public void WebCallBack()
    {

    }

    public void WebViewDone()
    {
        print("WebViewDone..@@@@@@");
        // Asks Lua to run OnMenuBack when the web view closes.
        UnityToLua.CallLua ("OnMenuBack");
    }
}
