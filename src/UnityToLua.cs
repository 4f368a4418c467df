/*
 * Connects the Unity host to a Lua runtime. It builds, disposes and rebuilds the LuaState for the
 * lobby or for a chosen game, and exposes static helpers that Lua scripts call for sockets,
 * timers, web requests, files, device queries and native Android or iOS actions. Lua asks for
 * GET/POST requests and timers through static queues, and FixedUpdate starts each of them as a
 * coroutine. Results return to Lua through CallLua, which goes through two dispatcher functions
 * cached after each script load. Static flags such as isConnected are turned by Update into single
 * Lua calls. CallLua relies on those cached dispatchers, so a Lua state must be started and its
 * main script loaded before any of these paths fire.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using LuaInterface;
using LitJson;

/// <summary>
/// A single instance is expected on the same GameObject as AssetsBundleControl; Start publishes it
/// through Instance, which stays null until then.
/// </summary>
public class UnityToLua : MonoBehaviour
{
    public bool 真机 = true; //测试掉线需要将此变量设置为真
    public static UnityToLua Instance = null;

    public static string VersionText = string.Empty;

    //用于加载Lua的管理器
    public static LuaState luaMgr = null;

    //用来实时刷新Lua的循环体
    public static LuaLooper loop = null;
    /// <summary>
    /// Created in Start, so MonitorStart and MonitorEnd need Start to have run first.
    /// </summary>
    public static PerfMonitor monitor;

    private static Transform Tpack;
    private static string Packname;


    /// <summary>
    /// One registered timer: nId is handed back to Lua, fTime is the wait in seconds, bOnce makes
    /// it fire a single time, and bExecuted marks that a TickNotify coroutine is already waiting
    /// for it.
    /// </summary>
    class stTickInfo
    {
        public int nId = -1;
        public float fTime = 0.0f;
        public bool bOnce = false;
        public bool bExecuted = false;
    }

    int fish_i = 0;

    /// <summary>
    /// Keyed by the tick id. RegsiterTick uses Add, so registering an id that is still present
    /// throws ArgumentException.
    /// </summary>
    static Dictionary<int, stTickInfo> m_dictTicks = new Dictionary<int, stTickInfo>();


    /// <summary>
    /// Appended straight to LuaConst.luaDir in SetAdvertImage, so the leading slash serves as the
    /// path separator.
    /// </summary>
    public static readonly string DEFAULT_AD_PIC_FILE = "/adv.jpg";

    /// <summary>
    /// Both dispatchers belong to the current LuaState and are fetched again by
    /// GetGCFrameLuaFunction after every new script load, because the previous state is disposed by
    /// CloseLua.
    /// </summary>
    static LuaFunction LFunctionSimpleInterface = null;
    static LuaFunction LFunctionUniInterface = null;

    /// <summary>
    /// Joined into a comma-separated string in Start and passed, with the degradation list, to the
    /// native DNS layer through SetHTTPDNSHostFilter.
    /// </summary>
    private static List<string> lstPreResolveHost = new List<string>()
    { "www.lobby-host.example", "test-d.lobby-host.example", "dev-d.lobby-host.example", "d.lobby-host.example", "m.lobby-host.example", "mdq.lobby-host.example", "mapi.lobby-host.example", "mpay.lobby-host.example", "downloads.x.lobby-host.example" };
    private static List<string> lstDegradationHost = new List<string>(){
			"api.fallback-host.example"
		};
    /// <summary>
    /// GetIpByHTTPDNSAsync returns this as an int: 0 for anything that is not http or https, 1 for
    /// http, 2 for https.
    /// </summary>
    private enum UrlType
    {
        localUrl,
        httpUrl,
        httpsUrl
    }

    /// <summary>
    /// Must run after DoFile, because these global functions only exist once the main script has
    /// defined them. CallLua goes through SimpleInterface or UniInterface depending on the
    /// overload.
    /// </summary>
    void GetGCFrameLuaFunction()
    {

        LFunctionUniInterface = luaMgr.GetFunction("UniInterface", true);
        LFunctionSimpleInterface = luaMgr.GetFunction("SimpleInterface", true);

    }

    //初始化加载第三方扩展库
    void OpenLibs()
    {
        // Native extension libraries are opened on the fresh state before LuaBinder binds the C#
        // types in CreateLuaObjects.
        luaMgr.OpenLibs(LuaDLL.luaopen_pb);
        luaMgr.OpenLibs(LuaDLL.luaopen_lpeg);
        luaMgr.OpenLibs(LuaDLL.luaopen_cjson);
        luaMgr.OpenLibs(LuaDLL.luaopen_cjson_safe);
        luaMgr.OpenLibs(LuaDLL.luaopen_bit);
        luaMgr.OpenLibs(LuaDLL.luaopen_socket_core);
    }
    //初始化Lua中的所有内容
    public void InitLua()
    {
        // The old state and its looper are disposed first, so at most one LuaState and one looper
        // are live at a time.
        CloseLua();
        CreateLuaObjects();
        luaMgr.Start();

        luaMgr.DoFile("gcluaframe/gc/gcmain.lua");

        GetGCFrameLuaFunction();
        // The cast hands the server list to the params overload as the args array itself, so
        // UniInterface receives the name plus that array.
        CallLua("StartWithSG", (object[])ConnectUpdate.getWebSg());

        // The loading panel is removed only after the Lua side has been started.
        GameCentreUpdate.DestroyPanelLoading();
    }
    public void CloseLua()
    {
        if (loop != null)
        {
            // The looper is taken down before the state it references is disposed.
            Destroy(GetComponent("LuaLooper"));
            gameObject.GetComponent<LuaLooper>().Destroy();
            loop.Destroy();
            // Clearing the statics makes a second CloseLua call do nothing.
            loop = null;
        }
        if (luaMgr != null)
        {
            luaMgr.Dispose();
            luaMgr = null;
        }
    }
    //初始化Lua内部参数
    public void CreateLuaObjects()
    {
        // Order matters: new state, native libs, empty stack, C# bindings, coroutine support, then
        // a looper pointed at the state. Starting the state and loading a script are left to the
        // caller, so search bundles can be added in between.
        luaMgr = new LuaState();
        OpenLibs();
        luaMgr.LuaSetTop(0);
        LuaBinder.Bind(luaMgr);
        LuaCoroutine.Register(luaMgr, this);

        loop = gameObject.AddComponent<LuaLooper>();
        loop.luaState = luaMgr;
    }
    //启动游戏并跳转到相应场景
    public void InitGameLua()
    {
        // Marks the app as in-game before the account record is saved, so the record sees the new
        // state.
        UnityToLuaGCFrame.m_gInGame = true;
        AccountManager.AManager.Record();

        GameResUpdate.ForceStopUpdate();  //异常处理，理论上不应该出现游戏更新时候直接进入游戏

        UnityToLuaGCFrame.gamePackageNameDic.Clear();
        UnityToLuaGCFrame.package2InitKeyList.Clear();
        // The first entry for a game id starts as false, and an existing value is kept unchanged.
        if (!UnityToLuaGCFrame.m_dicHasInittedGamePackage.ContainsKey(AssetsBundleControl.m_nGameID))
        {
            UnityToLuaGCFrame.m_dicHasInittedGamePackage[AssetsBundleControl.m_nGameID] = false;
        }

        // Game ids other than 1 switch the platform identity to the game; BackToGameCenter
        // switches back with id 1.
        PackageManager.SetGameID(AssetsBundleControl.m_nGameID);  //根据游戏ID设置当前平台identity
        // Makes sure a package list exists for this game id before the game's Lua code runs.
        if (!UnityToLuaGCFrame.packageDic.ContainsKey(AssetsBundleControl.m_nGameID))
        {
            UnityToLuaGCFrame.packageDic.Add(AssetsBundleControl.m_nGameID, new List<string>());
        }
        // Clears the lobby content from the centre panel so the game can fill it.
        UnityToLuaGCFrame.DestoryAllChildren(GameObject.Find("UIS/Canvas/Panel/panel_center").transform);
        
        // The Lua path is set to the game id while the game script loads and is reset to 0 once
        // StartGame returns.
        AssetsBundleControl.SetLuaPath(AssetsBundleControl.m_nGameID);
        CloseLua();
        PlayMainMusic();
        CreateLuaObjects();
        // The game's script bundle and the shared tolua bundle are added before Start and DoFile
        // so that the game's requires resolve inside them.
        LuaFileUtils.Instance.AddSearchBundle(AssetsBundleControl.GameAssetsDic["luascripts"]);
        LuaFileUtils.Instance.AddSearchBundle(AssetsBundleControl.AssetsDic["tolualua"]);
        luaMgr.Start();
        luaMgr.DoFile(AssetsBundleControl.m_strGameLuaEntry);
        GetGCFrameLuaFunction();
        // The one-string overload routes through SimpleInterface.
        CallLua("StartGame");
       
        AssetsBundleControl.SetLuaPath(0);
    }
    /// <summary>
    /// Mirrors InitGameLua in reverse: Lua path 1, lobby identity 1, the lobby script bundle and
    /// the lobby main script, then two resume calls into Lua.
    /// </summary>
    public void BackToGameCenter()
    {
        AssetsBundleControl.SetLuaPath(1);

        UnityToLuaGCFrame.m_gInGame = false;
        AccountManager.AManager.Record();

        PackageManager.SetGameID(1);  //设置当前平台identity 界面
        UnityToLuaGCFrame.DestoryAllChildren(GameObject.Find("UIS/Canvas/Panel/panel_center").transform);  //删除游戏相关内容	
        PlayMainMusic();
        CloseLua();
        CreateLuaObjects();
        LuaFileUtils.Instance.AddSearchBundle(AssetsBundleControl.AssetsDic["_luascripts"]);
        LuaFileUtils.Instance.AddSearchBundle(AssetsBundleControl.AssetsDic["tolualua"]);
        luaMgr.Start();
        luaMgr.DoFile("GCLuaFrame/GC/GcMain.Lua");
        GetGCFrameLuaFunction();
        CallLua("ResumeGameCenter");
        AssetsBundleControl.SetLuaPath(0);
        // Called after the Lua path has been reset to 0, and it passes the current server list
        // through UniInterface.
        CallLua("ResumeGameCenterWithSG", (object[])ConnectUpdate.getWebSg());

        // The old reference resolution is read only for the log. The canvas and the images panel
        // are set back to 1920x1080, and the bottom panel is shown again.
        CanvasScaler canvasScaler = GameObject.Find("UIS/Canvas/").GetComponent<CanvasScaler>();
        if (canvasScaler != null)
        {
            float width = canvasScaler.referenceResolution.x;
            float height = canvasScaler.referenceResolution.y;
            Debug.Log("InitLua() width:" + width + "height:" + height);
            canvasScaler.referenceResolution = new Vector2(1920, 1080);
        }
        RectTransform rt = GameObject.Find("UIS/Canvas/Panel/panel_centerfront/images").GetComponent<RectTransform>();
        if (rt != null)
            rt.sizeDelta = new Vector2(1920, 1080);
        GameObject.Find("UIS/Canvas/").transform.Find("Panel/panel_down").gameObject.SetActive(true);


    }
    void Awake()
    {
        // Runs before any Start, registering the lobby under id 1, the same id BackToGameCenter
        // gives to PackageManager.
        UnityToLuaGCFrame.packageDic.Add(1, new List<string>()); //将大厅的serverbase加入平台list中
    }
    // Use this for initialization
    void Start()
    {
        monitor = new PerfMonitor();
        AssetsBundleControl assetsBundle = GetComponent<AssetsBundleControl>();
        // Gives AssetsBundleControl a back reference to this bridge.
        assetsBundle.UTL = this;
        Instance = this;

        // With two hosts "a" and "b" the joined value is "a,b". The native side receives this
        // format for both lists.
        string pre = string.Join(",", lstPreResolveHost.ToArray());
        string deg = string.Join(",", lstDegradationHost.ToArray());
        Debug.Log("Set HTTPDNS HostFilter  LIST::" + pre + "; " + deg);
        // Has an effect only on Android and iOS, see SetHTTPDNSHostFilter.
        SetHTTPDNSHostFilter(pre, deg);
    }

    void OnApplicationFocus(bool bFocus)
    {

    }
    //定义连接OnConnected
    public static bool isConnected = false;
    public static bool connectTimeout = false;
    public static bool isDisConnected = false;

    public static void Log(string strMess)
    {
    }


    /// <summary>
    /// On pause the log buffer is flushed. On resume the app quits if an APK update has set
    /// APKUpdate.m_bQuitAPP.
    /// </summary>
    void OnApplicationPause(bool bPause)
    {
        Debug.Log("--------OnApplicationPause---" + bPause);
        if (bPause)
        {
            LogSystem.Flush();
            Debug.Log("游戏暂停 一切停止");
        }
        else
        {
            Debug.Log("游戏开始  万物生机");
            if (APKUpdate.m_bQuitAPP)
            {
                Application.Quit();
            }
        }
    }

    /// <summary>
    /// Each flag is cleared before its Lua call, so one raise yields one call. If several are set
    /// in the same frame they run in this order: disconnect, connect, timeout, server-list refresh.
    /// </summary>
    void Update()
    {
        if (isDisConnected)
        {
            isDisConnected = false;
            CallLua("OnDisconnect");
        }
        if (isConnected)
        {
            isConnected = false;
            CallLua("OnConnected");
            Debug.Log("连接服务器成功！");
        }
        if (connectTimeout)
        {
            connectTimeout = false;
            CallLua("ConnectTimeOut");
            Debug.LogError("连接服务器失败, 重试！");
        }

        if (canRefreshServerList)
        {
            canRefreshServerList = false;
            Debug.Log("call_OnRefreshServerList:" + string.Join(",", ConnectUpdate.getWebSg()));
            CallLua("OnRefreshServerList", (object[])ConnectUpdate.getWebSg());
        }
    }

    void LateUpdate()
    { }

    /// <summary>
    /// One queued GET. backFuncName names the Lua callback, backAction is a C# callback, TextureObj
    /// receives the image and DownloadPath receives the raw bytes.
    /// </summary>
    class stURLInfo
    {
        public string URL = string.Empty;
        public string backFuncName = string.Empty;
        public Action<WWW> backAction = null;
        public GameObject TextureObj;
        public string DownloadPath = string.Empty;
    }
    /// <summary>
    /// Filled by GetFromURL and GetFromURLAction, and drained by FixedUpdate.
    /// </summary>
    static List<stURLInfo> m_lstURLS = new List<stURLInfo>();

    /// <summary>
    /// One queued POST carrying at most one form field.
    /// </summary>
    public class stPostURLInfo
    {
        public string URL = string.Empty;
        public string backFuncName = string.Empty;
        public string fieldName = string.Empty;
        public string fieldValue = string.Empty;

    }
    static List<stPostURLInfo> m_lstPostURLS = new List<stPostURLInfo>();

    /// <summary>
    /// GetConnected reads this and clears it, so a forced disconnect is reported exactly once.
    /// </summary>
    public static bool m_bForceDisconnected = false;

    /// <summary>
    /// Queued requests each get their own coroutine and the queue is then cleared, so each request
    /// starts once. A request queued from Lua is therefore issued at the next fixed step, not
    /// immediately.
    /// </summary>
    void FixedUpdate()
    {
        if (m_lstURLS.Count > 0)
        {
            for (int i = 0; i < m_lstURLS.Count; ++i)
            {
                StartCoroutine(AskUrl(m_lstURLS[i]));
            }
            m_lstURLS.Clear();
        }

        if (m_dictTicks.Count > 0)
        {
            // StartCoroutine runs TickNotify up to its first yield, which only changes the entry's
            // bExecuted field and not the dictionary, so the enumeration stays valid. Example: a
            // repeating tick with fTime 1.0 waits one second, fires, and clears bExecuted. It is
            // restarted on the next fixed step, so its real period is one second plus up to one
            // fixed step.
            foreach (int k in m_dictTicks.Keys)
            {
                if (!m_dictTicks[k].bExecuted)
                {
                    StartCoroutine(TickNotify(k));
                }
            }
        }

        if (m_lstPostURLS.Count > 0)
        {
            for (int i = 0; i < m_lstPostURLS.Count; ++i)
            {
                StartCoroutine(AskPostUrl(m_lstPostURLS[i]));
            }
            m_lstPostURLS.Clear();
        }
    }


    /// <summary>
    /// Runs one timer cycle; bExecuted is set before the wait so FixedUpdate does not start a second
    /// coroutine for the same key while this one is waiting.
    /// </summary>
    IEnumerator TickNotify(int key)
    {
        if (m_dictTicks.ContainsKey(key))
        {
            m_dictTicks[key].bExecuted = true;
            yield return new WaitForSeconds(m_dictTicks[key].fTime);
            // The tick may be unregistered during the wait, so the indexer below can throw; the
            // exception is caught and that cycle ends silently. A callback's error is logged, and a
            // repeating tick is scheduled again.
            try
            {
                CallLua("TickNotify", m_dictTicks[key].nId, m_dictTicks[key].bOnce);
                // A one-shot tick removes itself after firing, and a repeating tick clears
                // bExecuted so the next FixedUpdate schedules it again.
                if (m_dictTicks[key].bOnce)
                {
                    m_dictTicks.Remove(key);
                }
                else
                {
                    m_dictTicks[key].bExecuted = false;
                }
            }
            catch (Exception e)
            {
                if (m_dictTicks.ContainsKey(key))
                {
                    Debug.LogError(e.ToString());
                    if (!m_dictTicks[key].bOnce)
                        m_dictTicks[key].bExecuted = false;
                }
            }
        }
    }

    /// <summary>
    /// Overload choice decides the dispatcher. CallLua("X", a, b) matches the two-object overload
    /// exactly and goes flat to SimpleInterface. CallLua("X", a) or four strings fall to the params
    /// overload and reach UniInterface as ("X", args array).
    /// </summary>
    public static object[] CallLua(string sFuncName)
    {
        return LFunctionSimpleInterface.Call(new object[] { sFuncName });
    }

    public static object[] CallLua(string sFuncName, object para1, object para2)
    {
        return LFunctionSimpleInterface.Call(new object[] { sFuncName, para1, para2 });
    }

    /// <summary>
    /// Only exactly three string arguments match this overload. Any other string count except seven
    /// goes through the params overload instead.
    /// </summary>
    public static object[] CallLua(string sFuncName, string para1, string para2, string para3)
    {
        return LFunctionSimpleInterface.Call(new object[] { sFuncName, para1, para2, para3 });
    }

    public static object[] CallLua(string sFuncName, string para1, string para2, string para3, string para4, string para5, string para6, string para7)
    {

        Debug.Log("WeiXinUtl CallLua" + sFuncName);
        return LFunctionSimpleInterface.Call(new object[] { sFuncName, para1, para2, para3, para4, para5, para6, para7 });
    }

    /// <summary>
    /// Args are nested as one array element, so the Lua side receives them as a single table-like
    /// value, not as separate arguments.
    /// </summary>
    public static object[] CallLua(string sFuncName, params object[] args)
    {
        return LFunctionUniInterface.Call(new object[] { sFuncName, args });
    }

    public static void ClearResource()
    {
        PackageManager.ClearObjs();
    }

    /// <summary>
    /// Takes effect at the next FixedUpdate, which starts the first wait.
    /// </summary>
    public static void RegsiterTick(int id, float t, bool once)
    {
        stTickInfo tick = new stTickInfo
        {
            fTime = t,
            bOnce = once,
            nId = id,
        };

        m_dictTicks.Add(id, tick);
    }

    /// <summary>
    /// Returns true only when the id was present. A coroutine already waiting for this tick ends
    /// through TickNotify's catch path.
    /// </summary>
    public static bool UnRegsiterTick(int id)
    {
        if (m_dictTicks.ContainsKey(id))
        {
            m_dictTicks.Remove(id);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Passes the file name to the Java activity method of the same name; there is no platform
    /// check here, unlike RemoveApp.
    /// </summary>
    public static void InstallAPK(string filename)
    {
        UnityToLuaGCFrame.m_JavaActivity.Call("InstallAPK", new object[] { filename });
    }

    /// <summary>
    /// Does nothing outside Android.
    /// </summary>
    public static void RemoveApp(string packageName)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            UnityToLuaGCFrame.m_JavaActivity.Call("RemoveApp", new object[] { packageName });
        }
    }
    public static int GetPlatform()
    {
        return (int)MethodLibrary.GetPlatform();
    }

    /// <summary>
    /// Stored in PlayerPrefs, so the value persists between runs. GetUserInfo returns the
    /// PlayerPrefs default for a key never set.
    /// </summary>
    public static void SetUserInfo(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    public static string GetUserInfo(string key)
    {
        return PlayerPrefs.GetString(key);
    }

    /// <summary>
    /// 通过url获得url对应图片
    /// 功能点:在lua初始化界面用它获得用户头像
    /// </summary>
    /// <param name="_url">_url.</param>
    /// <param name="_backFunc">_back func.</param>
    /// <param name="_textureObj">_texture object.</param>
    public static void GetFromURL(string _url, string _backFunc, GameObject _textureObj, string _downloadPath)
    {
        stURLInfo url = new stURLInfo
        {
            URL = _url,
            backFuncName = _backFunc,
            TextureObj = _textureObj,
            DownloadPath = _downloadPath
        };
        // Only queued here; the request starts on the next FixedUpdate, and on success the Lua
        // function OnUrlReponse gets backFuncName and the WWW object.
        m_lstURLS.Add(url);
    }

    /// <summary>
    /// The action is invoked after the request whether it succeeded or failed, and before the WWW
    /// is disposed.
    /// </summary>
    public static void GetFromURLAction(string _url, Action<WWW> _backAction, GameObject _textureObj, string _downloadPath)
    {
        stURLInfo url = new stURLInfo
        {
            URL = _url,
            backFuncName = string.Empty,
            backAction = _backAction,
            TextureObj = _textureObj,
            DownloadPath = _downloadPath
        };
        m_lstURLS.Add(url);

    }

    /// <summary>
    /// true plays a one-shot sound by name, false switches the background music to that name.
    /// </summary>
    public static void PlaySound(string name, bool isSound)
    {
        if (isSound)
        {
            SoundControl.PlaySound(name);
        }
        else
        {
            SoundControl.PlayBackMusicName(name);
        }
    }

    public static string LoadFileByXXTea(string strFile)
    {

        return XXTeaFile.LoadFileByXXTea(strFile);
    }

    public static void SaveFileByXXTea(string strFile, string strBody)
    {
        XXTeaFile.SaveFileByXXTea(strFile, strBody);
    }

    public static void PhoneCall(string strNumber)
    {
        UnityToLuaGCFrame.m_JavaActivity.Call("PhoneCall", new object[] { strNumber });
    }

    /// <summary>
    /// Returns an empty string on platforms other than Android and iOS.
    /// </summary>
    public static string GetDeviceInfo()
    {
        string strInfos = string.Empty;
        if (Application.platform == RuntimePlatform.Android)
        {
            strInfos = UnityToLuaGCFrame.m_JavaActivity.Call<String>("GetDeviceInfo");
        }
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            strInfos = XcodeSDK.Instance.GetDevicesInfo();
        }
        return strInfos;
    }

    /// <summary>
    /// Payment calls forward their arguments, in order, to the Java activity; the float price
    /// travels boxed in the argument array.
    /// </summary>
    public static void SetAliPayInfo(string sPartner, string sSeller, string sPrivate)
    {
        UnityToLuaGCFrame.m_JavaActivity.Call("SetAliPayInfo", new object[] { sPartner, sSeller, sPrivate });
    }

    public static void RequestAlixPay(string id, string subject, string body, float price, string notify_url)
    {
        Debug.Log("RequestAlixPay~!!!!!");
        UnityToLuaGCFrame.m_JavaActivity.Call("RequestAlixPay", new object[] { id, subject, body, price, notify_url });
    }

    public static void RequestUnionPay(string orderid, string TN, string ItemName, float price)
    {
        Debug.Log("RequestUnionPay~!!!!!");
        UnityToLuaGCFrame.m_JavaActivity.Call("RequestUnionPay", new object[] { orderid, TN, ItemName, price });
    }

    public static void RequestWeixinPay(string orderid, string name, float cost, string orderAmount, string mark, string notify_url, string sBusinessID, string sBusinessKey)
    {
        Debug.Log("RequestWeixinPay~!!!!!");
        UnityToLuaGCFrame.m_JavaActivity.Call("RequestWeixinPay", new object[] { orderid, name, cost, orderAmount, mark, notify_url, sBusinessID, sBusinessKey });
    }

    /// <summary>
    /// With no argument this forces the next GetConnected to report 0.
    /// </summary>
    public static void SetForceDisconnected(bool bValue = true)
    {
        m_bForceDisconnected = bValue;
    }

    /// <summary>
    /// Returns -1 with no network, 0 when forced or not connected, 1 when connected. Example: after
    /// SetForceDisconnected() on a live socket, the first call returns 0 and the next returns 1.
    /// </summary>
    public static int GetConnected()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return -1;
        }

        if (m_bForceDisconnected)
        {
            m_bForceDisconnected = false;
            return 0;
        }

        if (ClientConnect.Instance.IsConnected())
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// 断开连接Socket
    /// </summary>
    /// <returns></returns>
    public static void DisConnect()
    {
        ClientConnect.Instance.DisConnect();
    }

    #region 自动更新
    /// <summary>
    /// Queues a game only when it needs an update, is not the one downloading now, and is not
    /// already in the pending list, so repeated calls do not queue it twice.
    /// </summary>
    public static void AutoUpdateGame(int nGameId)
    {
        if (GameResUpdate.GameNeedUpdate(nGameId))
        {
            if (GameResUpdate.m_nDownLoadingGameID != nGameId && !GameResUpdate.m_nGameList.ContainsKey(nGameId))
            {
                GameResUpdate.PushGameId(nGameId, false);   //执行加入的方法
            }
        }
    }

    /// <summary>
    /// 判断是否在游戏内
    /// </summary>
    /// <returns></returns>
    public static bool IsInGame()
    {
        return UnityToLuaGCFrame.m_gInGame;
    }

    public static void PlayMainMusic()
    {
        SoundControl.PlayBackMusicName("main");
    }




    /// <summary>
    /// 判线是否判断存在
    /// </summary>
    /// <returns></returns>
    public static bool IsGameExist(int nGameId)
    {
        return true;
    }
    #endregion

    public static void OnEnterRoom()
    {
        CallLua("OnEnterRoom");
    }

    //设置大小为大厅大小
    public static void SetAdvertImage(GameObject gObject)
    {
        string filePath = LuaConst.luaDir + DEFAULT_AD_PIC_FILE;
        if (!File.Exists(filePath))
        {
            return;
        }
        Texture2D texture = new Texture2D(1920,1080);
        texture.LoadImage(File.ReadAllBytes(filePath));
        gObject.GetComponent<RawImage>().texture = texture;
    }

    /// <summary>
    /// Logs the first four arguments, so fewer than four throws IndexOutOfRangeException.
    /// </summary>
    public static void Test(params object[] datas)
    {
        Debug.Log(datas[0]);
        Debug.Log(datas[1]);
        Debug.Log(datas[2]);
        Debug.Log(datas[3]);
    }

    public static void Test2(string strTest, int a, int b, int c)
    { }

    public static void UniWebShowAlertInWebview(float time, bool first)
    {
        Debug.Log("UniWebShowAlertInWebview:");
    }
    public static void HideMessageBlackPanel()
    {
        UnityToLuaGCFrame.HideMessageBlackPanel();
    }
    /// <summary>
    /// The vector string is parsed by MethodLibrary.StrToVec3. The target must have a
    /// RectTransform.
    /// </summary>
    public static void SetRectPosition(Transform target, string vec)
    {
        target.GetComponent<RectTransform>().anchoredPosition3D = MethodLibrary.StrToVec3(vec);
    }
    public static void SetLocalScale(Transform target, string vec)
    {
        target.localScale = MethodLibrary.StrToVec3(vec);
    }
    public static void SetLocalPosition(Transform target, string vec)
    {
        target.localPosition = MethodLibrary.StrToVec3(vec);
    }
    /// <summary>
    /// Copies the world rotation, not the local one.
    /// </summary>
    public static void SetRotation(Transform target, Transform from)
    {
        target.rotation = from.rotation;
    }

    /// <summary>
    /// The parsed vector is a world-space point to face.
    /// </summary>
    public static void TransformLookAt(Transform target, string vec)
    {
        target.LookAt(MethodLibrary.StrToVec3(vec));
    }

    /// <summary>
    /// The animator helpers require an Animator on the target itself, not on a child.
    /// </summary>
    public static void SetAnimInter(Transform target, string _name, int value)
    {
        target.GetComponent<Animator>().SetInteger(_name, value);
    }

    public static void SetAnimBool(Transform target, string _name, bool value)
    {
        target.GetComponent<Animator>().SetBool(_name, value);
    }

    public static void SetAnimTrigger(Transform target, string _name)
    {
        target.GetComponent<Animator>().SetTrigger(_name);
    }

    public static string GetBasePath()
    {
        return MethodLibrary.ApplicationPath();
    }

    /// <summary>
    /// Only Android opens a web view; on other platforms the method just prints.
    /// </summary>
    public static void OpenUrlWithWebView(string _url)
    {
        print("尝试用webview打开网页~！！");
        if (Application.platform == RuntimePlatform.Android)
        {
            print("安卓平台，使用java接口进行webview方式打开网页~！");
            UnityToLuaGCFrame.m_JavaActivity.Call("OpenUrlByWebView", new object[] { _url });
            print("0000000000000000");

        }
        print("11111111111111111");
    }

    public static void CloseUrlForWebView()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            UnityToLuaGCFrame.m_JavaActivity.Call("CloseUrlForWebView");
        }
    }

    /// <summary>
    /// Queued like GetFromURL and started on the next FixedUpdate.
    /// </summary>
    public static void GetFromPostURL(string _url, string _backFunc, string _fieldName, string _fieldValue)
    {
        stPostURLInfo postUrl = new stPostURLInfo
        {
            URL = _url,
            backFuncName = _backFunc,
            fieldName = _fieldName,
            fieldValue = _fieldValue
        };

        m_lstPostURLS.Add(postUrl);
    }

    /// <summary>
    /// Tracks in-flight POSTs only; GetUrlProgress and StopUrl look at UrlProgress and never at
    /// this list.
    /// </summary>
    static List<WWW> PostUrlProgress = new List<WWW>();
    IEnumerator AskPostUrl(stPostURLInfo st)
    {
        WWWForm form = new WWWForm();
        if (!string.IsNullOrEmpty(st.fieldName))
        {
            form.AddField(st.fieldName, st.fieldValue);
        }
        WWW www = new WWW(st.URL, form);
        PostUrlProgress.Add(www);
        yield return www;
        PostUrlProgress.Remove(www);

        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
        }
        else
        {
            Debug.LogError("PostUrl Error：" + www.error);
        }
        if (!string.IsNullOrEmpty(st.backFuncName))
        {
            object[] objs = { st.backFuncName, www };
            CallLua("OnUrlReponse", objs);
        }
        www.Dispose();
    }

    /// <summary>
    /// The content "OpenURL" makes the URL open in the system browser instead. Any other content is
    /// sent as a blocking UTF-8 form POST. A non-empty reply is parsed as JSON, and orderId is
    /// taken from it when present, otherwise passed as empty. An empty reply produces no Lua call.
    /// </summary>
    public static void PostMsgToWeb(string _url, string _content)
    {
        if (_content == "OpenURL")
        {
            print("url===" + _url);
            Application.OpenURL(_url);
            return;
        }

        Encoding encoding = Encoding.UTF8;
        byte[] bytesToPost = encoding.GetBytes(_content);
        HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(_url);
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";
        Stream requestStream = request.GetRequestStream();
        requestStream.Write(bytesToPost, 0, bytesToPost.Length);
        requestStream.Close();
        HttpWebResponse response = (HttpWebResponse)request.GetResponse();
        StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
        string sReal = sr.ReadToEnd();
        sr.Close();
        Debug.LogError("支付返回数据:" + sReal);
        if (sReal != string.Empty)
        {
            JsonData js = JsonMapper.ToObject(sReal);
            IDictionary jsonDict = js as IDictionary;
            string orderId = string.Empty;
            if (jsonDict.Contains("orderId"))
            {
                orderId = js["orderId"].ToString();
                Debug.LogError("支付返回 orderId:" + orderId);
            }
            else
            {
                Debug.LogError("没有这个值");
            }
            CallLua("onQzsdkH5PayRsp", sReal, orderId);
        }
    }

    /// <summary>
    /// 根据包名检查当前app是否安装
    /// </summary>
    public static int CheckHasInstallAPK(string strPackageName)
    {
        int is_install = 0;
        if (MethodLibrary.GetPlatform() == RuntimePlatform.Android)

        {
            is_install = UnityToLuaGCFrame.m_JavaActivity.Call<int>("CheckHasInstallAPK", new object[] { strPackageName });
        }
        return is_install;
    }

    /// <summary>
    /// 异步 
    /// </summary>
    /// <param name="st">st.</param>
    IEnumerator AskUrl(stURLInfo st)
    {
        WWW www = new WWW(st.URL);
        UrlProgress.Add(www);
        yield return www;
        UrlProgress.Remove(www);
        print("www.error=" + www.error);
        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            print("www.isDone");
            if (st.TextureObj != null)
            {
                st.TextureObj.GetComponent<RawImage>().texture = www.texture;
            }
            print("www.error=" + www.error);
            if (!string.IsNullOrEmpty(st.DownloadPath)
                && st.DownloadPath != " ")
            {
                if (Application.platform == RuntimePlatform.WindowsEditor)
                {
                    DirectoryInfo info = new DirectoryInfo(Application.dataPath);
                    string strPath_2 = info.Parent.Parent.FullName;
                    string strName = strPath_2 + st.DownloadPath;
                    File.WriteAllBytes(strName, www.bytes);
                }
                else
                {
                    File.WriteAllBytes(st.DownloadPath, www.bytes);
                }
            }
            if (!string.IsNullOrEmpty(st.backFuncName))
            {
                object[] objs = { st.backFuncName, www };
                CallLua("OnUrlReponse", objs);
            }
        }
        else
        {
            Debug.LogError("下载出错：" + st.URL);
            Debug.LogError("下载出错：" + www.error);
        }
        if (st.backAction != null)
        {
            st.backAction(www);
        }
        www.Dispose();
    }

    /// <summary>
    /// Holds in-flight GETs from AskUrl so that Lua can poll them or cancel them by URL.
    /// </summary>
    static List<WWW> UrlProgress = new List<WWW>();
    /// <summary>
    /// Matches the exact URL string and returns the first hit's progress. It returns 1 when nothing
    /// matches, so finished, cancelled and unknown URLs all look complete.
    /// </summary>
    public static float GetUrlProgress(string sUrl)
    {
        if (UrlProgress.Count > 0)
        {
            for (int u = 0; u < UrlProgress.Count; ++u)
            {
                if (sUrl.Equals(UrlProgress[u].url))
                {
                    return UrlProgress[u].progress;
                }
            }
        }
        return 1;
    }

    /// <summary>
    /// Disposes and removes only the first in-flight GET with that URL, returning true. AskUrl's
    /// own Remove later finds nothing to remove.
    /// </summary>
    public static bool StopUrl(string sUrl)
    {
        if (UrlProgress.Count > 0)
        {
            int nindex = -1;
            for (int u = 0; u < UrlProgress.Count; ++u)
            {
                if (sUrl.Equals(UrlProgress[u].url))
                {
                    UrlProgress[u].Dispose();
                    nindex = u;
                    break;
                }
            }
            if (nindex >= 0)
            {
                UrlProgress.RemoveAt(nindex);
                return true;
            }
        } 

        return false;
    }



    public static void LauchApp(string packageName, string className)
    {
        print("LauchApp:" + packageName);
        UnityToLuaGCFrame.m_JavaActivity.Call("LauchApp", new object[] { packageName, className });
    }

    public static void SetTextColor(Text t, Color color)
    {
        t.color = color;
    }


    /// <summary>
    /// Two-pass hash: MD5 of the lowercased input, then the UTF-8 bytes of that result
    /// Base64-encoded and hashed again. GetMD5String does a single pass without lowercasing.
    /// </summary>
    public static string GetMD5(string str)
    {

        string firstMd5 = SocketSend.Md5Encrypt(str.ToLower());
        string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(firstMd5));
        return SocketSend.Md5Encrypt(base64);
    }

    public static string GetAppDataPath()
    {
        return MethodLibrary.ApplicationPath();
    }

    /// <summary>
    /// Returns NetworkReachability as an int: 0 not reachable, 1 carrier data, 2 local area
    /// network.
    /// </summary>
    public static int GetConnectType()
    {
        return (int)Application.internetReachability;
    }

    public static string GetMD5String(string str)
    {
        return SocketSend.Md5Encrypt(str);
    }

    //释放lua对象
    public static void UnloadAssets()
    {
        GC.Collect();
        Resources.UnloadUnusedAssets();
        if (luaMgr != null)
        {
            luaMgr.LuaGC(LuaGCOptions.LUA_GCCOLLECT);
        }
    }

    public static void RetryGetWebSGInfo()
    {
        ConnectUpdate.Instance.RetryGetWebSG();
    }

    /// <summary>
    /// Set by RefreshServerList and consumed by the next Update, which then passes the current
    /// server list to Lua.
    /// </summary>
    static bool canRefreshServerList = false;
    public static void RefreshServerList()
    {
        canRefreshServerList = true;
    }

    public static void DestroyGameObject(GameObject obj)
    {
        Destroy(obj);
    }

    /// <summary>
    /// IP and port are assigned before ConnectServer so that the connection uses them.
    /// </summary>
    public static void ConnectServer(string ip, int port)
    {
        ClientConnect.Instance.IP = ip;
        ClientConnect.Instance.Port = port;
        ClientConnect.Instance.ConnectServer();
    }

    public static void SetLogSavePath(string strPath)
    {
        LogSystem.SetSavePath(strPath);
    }

    public static void SendGameMessage(int nMsg, int nRoomId)
    {
        SocketSend.SendGameMessage(nMsg, nRoomId);
    }

    public static void SendFrameMessage(int nMsg, int nServerType, int nServerID)
    {
        SocketSend.SendFrameMessage(nMsg, nServerType, nServerID);
    }


    /// <summary>
    /// Looks up "module.func" in the current state. Returns null when there is no state or the
    /// function is not found, and otherwise returns the call's results.
    /// </summary>
    public static object[] CallMethod(string module, string func, params object[] args)
    {
        if (luaMgr == null)
        {
            return null;
        }

        LuaFunction luafunc = luaMgr.GetFunction(module + "." + func, true);
        if (luafunc != null)
        {
            return luafunc.Call(args);
        }
        return null;
    }

    /// <summary>
    /// 是否登录游戏
    /// </summary>
    /// <returns></returns>
    public static bool IsInBriveBexCenter()
    {
        return true;
    }

    /// <summary>
    /// Expects a file path and creates its parent folder: for "a/b/c.txt" it ensures "a/b" exists.
    /// </summary>
    public static void CreateDirectory(string path)
    {
        string dir = Path.GetDirectoryName(path);
        if (!Directory.Exists(dir))
            Directory.CreateDirectory(dir);
    }

    /// <summary>
    /// Creates the folder first so that the write does not fail on a missing directory.
    /// </summary>
    public static void WriteBytes(string path, byte[] content)
    {
        CreateDirectory(path);
        File.WriteAllBytes(path, content);
    }

    public static bool IsNetAvailable()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return false;
        }
        return true;
    }

    public static string GetWritePath()
    {
        return Application.persistentDataPath;
    }

    public static int GetMarketID()
    {
        return GameCentreUpdate.GetCurrentConfig().Market;
    }

    /// <summary>
    /// Compares the bundle identifier against one fixed identifier.
    /// </summary>
    public static bool GetIsIOSHD()
    {
        return Application.bundleIdentifier == "com.moon.gamecenterHD";
    }

    /// <summary>
    /// Forwards both comma-separated lists to the native layer on Android and iOS; it does nothing
    /// elsewhere.
    /// </summary>
    public static void SetHTTPDNSHostFilter(string lstPreResolve, string lstDegradation)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            UnityToLuaGCFrame.m_JavaActivity.Call("SetHTTPDNSHostFilter", lstPreResolve, lstDegradation);
        }
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            XcodeSDK.Instance.SetHTTPDNSHostFilter(lstPreResolve, lstDegradation);
        }
    }

    public static int GetIpByHTTPDNSAsync(string originalUrl, out string newUrl, out string hostname)
    {
        Debug.Log("-----GetIpByHTTPDNSAsync:" + Application.platform.ToString());
        newUrl = originalUrl;
        Uri uri = new Uri(originalUrl);
        hostname = uri.Host;
        UrlType type = UrlType.localUrl;

        if (uri.AbsoluteUri.StartsWith("https", StringComparison.OrdinalIgnoreCase))
        {
            type = UrlType.httpsUrl;
        }
        else if (uri.AbsoluteUri.StartsWith("http", StringComparison.OrdinalIgnoreCase))
        {
            type = UrlType.httpUrl;
        }
        
        if (Application.platform == RuntimePlatform.Android)
        {
            if (type == UrlType.httpUrl || type == UrlType.httpsUrl)
            {
                print("--------------------UnityToLuaGCFrame.m_JavaActivity.Call<String>GetIpByHTTPDNSAsync");
                newUrl = UnityToLuaGCFrame.m_JavaActivity.Call<String>("GetIpByHTTPDNSAsync", originalUrl);
                print("--------------------UnityToLuaGCFrame.m_JavaActivity.Call<String>GetIpByHTTPDNSAsyncEND");
            }
        }
        else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            Debug.Log("---------OSEditor");
            //转换域名为IP
            if(hostname.Equals("test-d.lobby-host.example",StringComparison.OrdinalIgnoreCase))
            {
                newUrl = originalUrl.Replace(hostname, "203.0.113.10");
            }else if(hostname.Equals("d.lobby-host.example",StringComparison.OrdinalIgnoreCase))
            {
                newUrl = originalUrl.Replace(hostname, "203.0.113.11");
            } else if (hostname.Equals("downloads.x.lobby-host.example", StringComparison.OrdinalIgnoreCase))
            {
                newUrl = originalUrl.Replace(hostname, "203.0.113.12");
            }
                
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (type == UrlType.httpUrl || type == UrlType.httpsUrl)
            {
                newUrl = XcodeSDK.Instance.GetIpByHTTPDNSAsync(originalUrl);
            }
        }

        return (int)type;
    }

    /// <summary>
    /// The int is cast to PerfMonitor.FaultID without a range check; MonitorEnd uses the same cast.
    /// </summary>
    public static void MonitorStart(string UserID, int faultid, string msg, int MaxTicks)
    {
        monitor.Start((PerfMonitor.FaultID)faultid, msg, UserID, MaxTicks);
    }
    public static void MonitorEnd(string UserID, int faultid, string msg, bool needUpdate)
    {
        monitor.End((PerfMonitor.FaultID)faultid, msg, needUpdate, UserID);
    }
    public void AddFunction()
    {

    }
}
