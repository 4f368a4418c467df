/*
 * Sends client fault reports to a server over HTTP GET. Callers enqueue reports through the static
 * AddRequest. Each Update of an active instance takes one report, builds a signed URL carrying the
 * fault id, game id, timestamp and a URL-escaped JSON details block, and sends it with a callback
 * that logs whether the server accepted it. The queue is static, so reports wait until an instance
 * is running.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using LitJson;
using System;

public class PerfMonitorManager : MonoBehaviour
{
    static Queue<RequestInfo> lstRequests = new Queue<RequestInfo>();
    struct RequestInfo
    {
        public string UserID;
        public int faultid;
        public string desc;
        public RequestInfo(string _userID, int _faultid, string _desc)
        {
            this.UserID = _userID;
            this.faultid = _faultid;
            this.desc = _desc;
        }
    }
    /// <summary>
    /// Indexed by GameCentreUpdate.s_nURLEnvironment, so that value must stay within this array's
    /// five entries.
    /// </summary>
    public static string[] UploadBugAddress = new string[]
        {
            //开发内网
            "http://192.168.1.51:7012/Services/api.ashx",
            "http://192.168.1.51:7012/Services/api.ashx",
            //正式 
            "http://upload.example/Services/api.ashx",
            //qa
            "http://192.168.1.51:7012/Services/api.ashx",
            //正式
            "http://upload.example/Services/api.ashx",
        };
    public static string SECURITY_KEY = "YOUR_SECURITY_KEY";

    public static long GetTimeStamp()
    {
        // Subtracting the epoch converted to local time from local now gives seconds since the
        // Unix epoch; ticks are 100 ns, hence the division by 10,000,000.
        DateTime dt1970 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
        long t = (DateTime.Now.Ticks - dt1970.Ticks) / 10000000;
        return t;
    }
    public static void AddRequest(string UserID, int faultid, string desc)
    {
        lstRequests.Enqueue(new RequestInfo(UserID, faultid, desc));
    }
    void Update()
    {
        if (lstRequests.Count == 0)
        {
            return;
        }
        // Only one report is sent per frame, which spreads a burst of reports over several frames.
        RequestInfo request = lstRequests.Dequeue();
        RequestUploadBug(request.UserID, request.faultid, request.desc);
    }
    void RequestUploadBug(string UserID, int faultid, string desc)
    {
        long time_now = GetTimeStamp();
        string device = UnityToLua.GetDeviceInfo();
        if (string.IsNullOrEmpty(device))
        {
            device = Application.platform.ToString();
        }
        // Descriptions of 256 characters or more are cut to the first 256, e.g. 300 characters
        // become 256.
        if (desc.Length >= 256)
        {
            Debug.Log("待截取，原始长度:" + desc.Length + ", desc:" + desc);
            desc = desc.Substring(0, 256);
        }
        Debug.Log(string.Format("===数据上报 id:{0} desc:{1} device:{2}, time={3}, platform={4}", faultid, desc, device, System.DateTime.Now, GameCentreUpdate.Configs[GameCentreUpdate.s_nURLEnvironment].name));
        int index = GameCentreUpdate.s_nURLEnvironment;
        string baseSiteURL = UploadBugAddress[index];
        string method = "clientfaultupload";
        Config cf = GameCentreUpdate.Configs[GameCentreUpdate.s_nURLEnvironment];
        int gameid = cf.GameID;
        JsonData jdata = new JsonData();
        jdata["desc"] = desc;
        jdata["device"] = device;
        jdata["userid"] = UserID;
        string strjdata = jdata.ToJson();
        string desc1 = WWW.EscapeURL(strjdata);
        // The signature is an MD5 of handle, fault id, game id, timestamp and key concatenated in
        // that order with no separators, so changing the order or any of these fields changes the
        // signature.
        string sign = UnityToLua.GetMD5String(method + faultid.ToString() + gameid.ToString() + time_now.ToString() + SECURITY_KEY);
        string sUrl = string.Format("{0}?handle={1}&faultid={2}&gameid={3}&faulttime={4}&details={5}&datatype=json&sign={6}",
            baseSiteURL,
            method,
            faultid,
            gameid,
            time_now,
            desc1,
            sign);
        Debug.Log("sUrl:" + sUrl);
        UnityToLua.GetFromURLAction(sUrl, this.RequestUploadBugCallback, null, string.Empty);
    }

    void RequestUploadBugCallback(WWW www)
    {
        if (string.IsNullOrEmpty(www.error))
        {
            JsonData jd = JsonMapper.ToObject(www.text);
            // Success is a result value equal to the string "0"; anything else logs the server's
            // message.
            if (jd["result"]["value"].Equals((JsonData)"0"))
            {
                Debug.Log("上报数据成功");
            }
            else
            {
                Debug.Log("上报数据失败1: " + jd["result"]["message"]);
            }
        }
        else
        {
            Debug.Log("上报数据失败2: " + www.error);
        }
    }
}
