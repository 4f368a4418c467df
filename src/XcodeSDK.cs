/*
 * Wraps native iOS functions reached through P/Invoke and exposes them as instance methods. The
 * init, test, save, read, battery and device-info wrappers call the native side only when running
 * as the iPhone player, and otherwise do nothing or return a default. One shared instance is kept
 * in a static field that a component assigns at startup.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class XcodeSDK
{
    /// <summary>
    /// Null until XcodeSDKManager.Awake assigns it, so callers must run after that.
    /// </summary>
    public static XcodeSDK Instance;

    /// <summary>
    /// __Internal binds to code statically linked into the iOS player build, not to a separate
    /// library.
    /// </summary>
    [DllImport("__Internal")]
    private static extern void SDKInit(string callbackPath);
    [DllImport("__Internal")]
    private static extern void PressTestButton();
    [DllImport("__Internal")]
    private static extern void SaveUserData(string data);
    [DllImport("__Internal")]
    private static extern string GetUserData();
    [DllImport("__Internal")]
    private static extern string DeletUserData();
    [DllImport("__Internal")]
    private static extern float GetBattery();
    [DllImport("__Internal")]
    private static extern string GetIOSDevices();
    [DllImport("__Internal")]
    private static extern void SetHTTPDNSHostFilterIOS(string lstPreResolve, string lstDegradation);
    [DllImport("__Internal")]
    private static extern string GetIpByHTTPDNSAsyncIOS(string url);
    public XcodeSDK()
    {
    }

    public void Init(string callback)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            SDKInit(callback);
        }
    }

    public void TestButton()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            PressTestButton();
        }
    }

    public void SaveData(string data)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            SaveUserData(data);
        }
    }

    public string GetData()
    {
        // Off iOS this empty string is returned, which callers cannot tell apart from no saved
        // data.
        string data = string.Empty;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            data = GetUserData();
        }

        return data;
    }
    public float GetMobileBattery()
    {
        // Off iOS the method reports 1f without a native query.
        float level = 1f;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            level = GetBattery();
        }
        return level;
    }
    public string GetDevicesInfo()
    {
        string phoneType = string.Empty;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            phoneType = GetIOSDevices();
        }
        Debug.Log("GetDevicesInfo==" + phoneType);
        return phoneType;
    }

    public void SetHTTPDNSHostFilter(string lstPreResolve, string lstDegradation)
    {
        SetHTTPDNSHostFilterIOS(lstPreResolve, lstDegradation);
    }
    public string GetIpByHTTPDNSAsync(string url)
    {
        return GetIpByHTTPDNSAsyncIOS(url);
    }
}
