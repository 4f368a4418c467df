/*
 * Runs the hall's start-up sequence: a logo, then a loading panel, a version query, an optional
 * APK update, a per-file hot update, and finally loading the hall bundle. Update() is a per-frame
 * state machine over the static m_enGamePhase. SetGamePhase switches phase and resets the loading
 * text and progress, and most phases wait for m_fHallDownloadResProgress to reach 1, which
 * CheckVersion, SetHallProgress or the download path set. The hot update parses the local and
 * server asset lists, queues every file whose MD5 differs or is missing, and downloads the queue
 * one file at a time. Each file is checked and saved, and the local list is overwritten only at
 * the end. A System.Timers timer watches for stalled progress and raises a flag that Update turns
 * into an error box.
 */
using LuaInterface;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Net;
using System.Net.Security;
using System.Timers;
using System;
using BestHTTP;

public class GameCentreUpdate : MonoBehaviour {

	public static bool s_bPreset2ndGame = false;
	/// <summary>
	/// Index into both Configs and updateApp_web, so valid values are 0 to 3; 2 selects the third
	/// entry of each.
	/// </summary>
	public static int s_nURLEnvironment = 2; 

	/// <summary>
	/// 内网_程序,内网_测试,外网,外网HD
	/// </summary>
	public static Config[] Configs = new Config[]{
		new Config ("内网_程序", "https://dev.hall-update.example/DownLoads/UpdateServer/files/","192.168.7.8",9999,1),
		new Config ("内网_测试","https://test.hall-update.example/downloads/hall/","192.168.3.2",8688,1),
		new Config ("外网_正式包","https://downloads.hall-update.example/MobileHall/","g1.hall-game.example",8688,10000),
		new Config ("外网_HD包","https://downloads.hall-update.example/MobileHall/","g1.hall-game.example",8688,20001),
	};
	/// <summary>
	/// 内网_程序,内网_测试,外网（外网HD包和外网使用的是同一个api）
	/// </summary>
	public static string[] updateApp_web = new string[]{
		"http://192.168.1.223:40002/api/",
		"http://192.168.1.223:40002/api/",
		"https://api.hall-game.example/api/",
		"https://api.hall-game.example/api/"
	};
	/// <summary>
	/// Filled from the server list's Option/AssetsUrl in CompareVersionFile, then extended with "1"
	/// and the platform folder; each download URL is this plus a file's downloadName.
	/// </summary>
	private string m_assetsUrl = string.Empty;
	public static string[] urlUpdateSvrArray = new string[]{
		"192.168.7.8:9999",
		"192.168.3.2:8688",
		"g1.hall-game.example:8688",
	};
	/// <summary>
	/// When true, the ConnectUpdateServer phase goes straight to HallUpdate without APKUpdate.
	/// </summary>
	public static bool s_bSkipAPKUpdate = false;
	/// <summary>
	/// When true, GetLocalVersionFile marks the update finished without comparing lists, so no file
	/// is downloaded.
	/// </summary>
	public static bool s_bSkipHotUpdate = false;
	public static bool useHTTPDNS = true;   //是否使用HTTPDNS
	/// <summary>
	/// Gates CheckPing; when false it neither resolves the host nor starts pinging.
	/// </summary>
	public static bool s_bPingCheck = true;  //下载前是否ping两个域名
	public static GameCentreUpdate Instance = null;
	/// <summary>
	/// Set by StartDownLoad and not cleared in this class, so the HallUpdate phase starts the hot
	/// update only once per run.
	/// </summary>
	private static bool m_bDownLoading	= false;

	//GameCentreInit.Init中设定
	public static string m_strGameAssetPath 			= string.Empty;		//可写目录 unity在iOS/android中的可写可读的位置，资源包下载和保存目录
	public static string m_strDownLoadAddress 		= string.Empty;		//资源下载地址

	/// <summary>
	/// Raw text of the local asset list, an ini-style document whose Option section holds
	/// AssetsVersion and whose Assets section lists files.
	/// </summary>
	public static string m_strLocalGameVersion    	= string.Empty;	//本地配置文件
	/// <summary>
	/// Must be filled with the server's list text before CompareVersionFile runs; if it is empty,
	/// the update is skipped and local files are kept.
	/// </summary>
	public static string m_strServerGameVersion   	= string.Empty;	//服务器上databasic_uis的配置文件
	public static int m_myPlatformID = 1;
	public static List<int> m_nGameList = new List<int>();
	public static List<int> m_listGameNewVersion = new List<int>();
	/// <summary>
	/// Set by CompareVersion once the lists differ; it makes GetLocalVersionFile call DownLoadRes
	/// instead of completing the progress, and it is cleared on timeout.
	/// </summary>
	private static bool	m_bNeedToHotUpdate 		= false;

	public List < string >  m_listFileList 		= new List<string>();
	/// <summary>
	/// Maps each local file name that needs downloading to its server-side size in bytes.
	/// </summary>
	private Dictionary <string, int> fileInfo2Update = new Dictionary<string, int>();
	/// <summary>
	/// Download queue built from fileInfo2Update's keys; element 0 is always the file currently
	/// being fetched.
	/// </summary>
	private List<string> fileInfo2UpdateKeyList;
	private string m_curDownloadingfile;
	private int m_listFileCount = 0;
	/// <summary>
	/// Sum of all queued sizes, while m_hotUpdateFileSizeCurrent counts the bytes of files already
	/// finished; both feed CountHotUpdateProgress.
	/// </summary>
	private int m_hotUpdateFileSizeSum = 0;
	private int m_hotUpdateFileSizeCurrent = 0;

	private static GamePhase 			m_enGamePhase			= GamePhase.GamePhase_None;				//游戏的状态
	private GameObject			m_uiPanelLOGO;		//LOGO画面
	private static GameObject			m_uiPanelLoading		= null;		//loading画面

    //进度条信息
    private static Slider checkSlider;   // 进度条
    private static Text checkText;       // 当前操作
    private static Text versionText;     // 版本号
    private static Text ProgressText;    // 进度
	private static Image handleImg;      // greenBall 

    //大厅更新信息
    public static float m_fHallDownloadResProgress = 0f;
	/// <summary>
	/// Last whole percentage seen by OnTimedEvent; a rise above it counts as progress and resets
	/// the stall clock.
	/// </summary>
	private static int  m_LastCheckProgress = 0;
	/// <summary>
	/// Seconds without progress, grown each frame by CountHotUpdateProgress and zeroed by
	/// OnTimedEvent.
	/// </summary>
	private static float m_noProgressElapsedTime = 0f;
	private System.Timers.Timer timeoutTimer;
	/// <summary>
	/// Written on the timer's thread and read by CountHotUpdateProgress on the main thread.
	/// </summary>
	private bool m_bTimeout = false;

	private HTTPRequest httpRequest;
	/// <summary>
	/// Bytes received so far for the current file, reported by BestHTTP's OnProgress callback.
	/// </summary>
	private int downloaded = 0;
	private int downloadLength = 0;

	private bool m_LogoAniTick = true;
	public DownloadMode downloadMode;
	private string  m_pathLocalVersionFile = string.Empty;
    /// <summary>
    /// Both this and a progress of 1 are required before Update moves on to loading the hall
    /// bundle.
    /// </summary>
    private bool UpdateFinish = false;

	/// <summary>
	/// Stays -1 until CheckVersion stores the server's reply; IsGotServerVersion tests this field
	/// alone.
	/// </summary>
	public static int s_BigVersion = -1;                     // 大厅大版本
	public static int s_AssetsVersion = -1;                  // 大厅小版本


    public delegate void HandleFinishDownload(HTTPRequest www);

	static string ipServer = string.Empty;
    public static  AssetsBundleControl ABC;

	private  WWW wwwLocalVersionFile;
	/// <summary>
	/// Keyed by local file name, meaning the list key with its "_suffix" removed, as built by
	/// ParseVersionFileInfo.
	/// </summary>
	public Dictionary <string, HotUpdateFileInfo> m_LocalResVersion = new Dictionary <string, HotUpdateFileInfo> ();
	private Dictionary <string, string> AssetResVersion = new Dictionary <string, string> ();
	public Dictionary <string, HotUpdateFileInfo> m_ServerResFileVersion = new Dictionary <string, HotUpdateFileInfo> ();


    /// <summary>
    /// 根据环境选择下载网址
    /// </summary>
    /// <returns></returns>
	public static Config GetCurrentConfig()
    {
        // An s_nURLEnvironment outside 0 to 3 throws IndexOutOfRangeException here.
        return Configs[s_nURLEnvironment];
    }
		
    void OnDestroy()
    {
	}

	/// <summary>
	/// Keeps Update in the ShowLOGO phase for three seconds, after which StartLoading replaces the
	/// logo.
	/// </summary>
	IEnumerator yieldWaitingStartLogo()
	{
		m_LogoAniTick = true;
		yield return new WaitForSeconds(3);
		m_LogoAniTick = false;
	}
    void Start()
    {
        // Instance is only set while still null, so the first component to start stays the shared
        // one.
        if (null == Instance)
        {
            Instance = gameObject.GetComponent<GameCentreUpdate>();
        }
        
        // Platform ID is 2 on Android and 1 everywhere else, and it is sent to the update server.
        ABC = gameObject.GetComponent<AssetsBundleControl>();
        if (Application.platform == RuntimePlatform.Android)
        {
            m_myPlatformID = 2;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer) 
        {
            m_myPlatformID = 1;
        }
        else
        {
            m_myPlatformID = 1;
        }

        PackageManager.Init();

        // 加载基本图包
        StartCoroutine(AssetsBundleControl.LoadWWWAssets(AssetsBundleControl.GetStreamingAssetsWWWPath() + 1 + "/" + AssetsBundleControl.strBasicUISName + ".u3d", (www) => {
            if(www.bytes == null)
                LogSystem.Log("IS NULL IS NULL");
            ABC.LoadBasicAssets(www.bytes);
            
            LogSystem.Log("加载Logo界面了呢");
            m_uiPanelLOGO = UnityToLuaGCFrame.CreatResouce("basic_uis/StartLogo", "UIS/Canvas/Panel/panel_center", "(0,0,0)", "(1, 1, 1)", "(0,0,0)", true, false);
            if (null != m_uiPanelLOGO)
            {
                // The phase only becomes ShowLOGO when the logo panel was created; otherwise
                // Update stays in the None phase and nothing further starts.
                SetGamePhase(GamePhase.GamePhase_ShowLOGO);
                StartCoroutine("yieldWaitingStartLogo");
            }
            else
            {
                LogSystem.Log("NULL OBJ m_uiPanelLOGO = UnityToLua.CreatResouce basic_uis/StartLogo");
            }

			// 过场背景
    		GameObject gameCenterPanelBG = UnityToLuaGCFrame.CreatResouce("basic_uis/GameCenterPanelBG", "UIS/Canvas/Panel/panel_down", "(0,0,0)", "(1, 1, 1)", "(0,0,0)", true, false);
    		if (null == gameCenterPanelBG)
            {
    			LogSystem.Log("NULL OBJ gameCenterPanelBG = UnityToLua.CreatResouce basic_uis/GameCenterPanelBG");
    		}
			// HD包大厅更换背景图
			else if (UnityToLua.GetIsIOSHD()){
				Sprite spHD = UnityToLuaGCFrame.LoadResouceBySprite ("basic_uis/pic_HD");
				gameCenterPanelBG.transform.Find ("Image").GetComponent<Image> ().sprite = spHD;
                Sprite spHD_foreground = UnityToLuaGCFrame.LoadResouceBySprite("basic_uis/pic_HD_foreground");
                gameCenterPanelBG.transform.Find("FrontBg").GetComponent<Image>().sprite = spHD_foreground;

                gameCenterPanelBG.transform.Find("zhuzi").gameObject.SetActive(false);
            }
		}));
       
    }

    void OnGUI()
    {
    }

	/// <summary>
	/// Pressing OK closes the box and, unless bQuitApp is false, quits the application.
	/// </summary>
	public static void ShowErrByMessageBox(string errMsgText, bool bQuitApp = true)
	{
		ShowMessageBox msgBox = new ShowMessageBox(errMsgText, true);  
		msgBox.SetCallBackOK(() => {
			msgBox.OnClickCancel(null);
			if(bQuitApp)
                Application.Quit();
		});
	}

	public void ShowMessageBlackPanel( string errMsgText, int nWaitingSec = 1 )
	{
		MessageBlackPanel.GetInstance().ShowMessageBlackPanel(errMsgText, nWaitingSec);
	}

    void Update()
    {
        // Runs once per frame; each branch below waits on progress or flags set elsewhere before
        // calling SetGamePhase.
        if (GamePhase.GamePhase_ShowLOGO == m_enGamePhase)			//logo放完开始loading，初始化检查条
        {
            if (m_LogoAniTick) return;
            StartLoading();
        }
		else if ( GamePhase.GamePhase_HallInit == m_enGamePhase )		//下载大厅loading图
		{
			// The HallInit phase waits for progress to reach 1. It then queries the update server
			// with the current environment's IP, port, the constant 1, the platform ID and the API
			// base.
			if ( m_fHallDownloadResProgress >= 1.0f )
			{
				SetGamePhase(GamePhase.GamePhase_ConnectUpdateServer);
				ConnectUpdate.Instance.ConnectUpdateServer(Configs[s_nURLEnvironment].AssetsServerIP,Configs[s_nURLEnvironment].AssetsServerPort, 1,m_myPlatformID,updateApp_web[s_nURLEnvironment]);
				ShowProgress();
			}
		}
		else if (GamePhase.GamePhase_ConnectUpdateServer == m_enGamePhase)		//拉取版本信息界面
		{
            ShowProgress();
            // SetGamePhase reset progress to 0, so this waits for CheckVersion or SetHallProgress
            // to raise it to 1.
            if (m_fHallDownloadResProgress >= 1.0f)
            {
                // With no server version reply (s_BigVersion still -1), APK checking is skipped
                // but the hot update still runs.
                if (!IsGotServerVersion())
                {
                    LogSystem.Log("获取服务器版本信息失败！跳过版本更新！");
                    Instance.ShowMessageBlackPanel("获取版本信息失败！", 1);
                    SetGamePhase(GamePhase.GamePhase_HallUpdate);
                    return;
                }

                if (s_bSkipAPKUpdate)              
                {
                    SetGamePhase(GamePhase.GamePhase_HallUpdate);
                }
                else
                {
                    //获取APK相关的下载信息并下载
                    APKUpdate.Init(gameObject);
                    APKUpdate.Instance.GetAPKVersionFiles();
                    SetGamePhase(GamePhase.GamePhase_HallAPKUpdate);
                }
            }
		}
        else if (GamePhase.GamePhase_HallAPKUpdate == m_enGamePhase)      //大厅APK下载界面,(所有子游戏)
        {
            ShowProgress();
        }
        else if (GamePhase.GamePhase_HallUpdate == m_enGamePhase)     //大厅下载界面
        {
            // The first HallUpdate frame starts the hot update; later frames only track it.
            if (!m_bDownLoading)
            {
                StartDownLoad();
            }

            // Until both progress and UpdateFinish are complete, progress is recomputed from
            // downloaded bytes.
            if (m_fHallDownloadResProgress >= 1.0f && UpdateFinish)
            {
                StartLoadHallBundle();
            }
            else
            {
                CountHotUpdateProgress();
            }

            ShowProgress();
        }
		else if ( GamePhase.GamePhase_LoadHallBundle == m_enGamePhase )		//大厅资源包加载界面
		{
			ShowProgress();
		}
		else if ( GamePhase.GamePhase_InHall == m_enGamePhase )		//大厅界面
		{
			ShowProgress();
		}
    }
		
	public static void SetHallProgress( float fHallProgress )
	{
		m_fHallDownloadResProgress = fHallProgress;
		ShowProgress();
	}

	//刷新显示即加载资源文件
	public static void SetGamePhase( GamePhase gamePhase )
	{
		// Each phase entry below resets the loading text and the bar; phases not listed only
		// change the stored value.
		m_enGamePhase = gamePhase;
		if ( GamePhase.GamePhase_ConnectUpdateServer == m_enGamePhase )
		{
			if(s_bSkipAPKUpdate && s_bSkipHotUpdate)
				SetLoadingText("正在进入大厅……");
			else
                SetLoadingText("获取最新版本信息……");
            SetHallProgress( 0f );
		}
		else if( GamePhase.GamePhase_HallUpdate == m_enGamePhase )
		{
			SetLoadingText("大厅检测更新中……");
			SetVersionText();
            SetHallProgress( 0f );
		}
		else if ( GamePhase.GamePhase_LoadHallBundle == m_enGamePhase )
		{
			AssetsBundleControl.ReLoadAssets = true;
			SetLoadingText("正在进入大厅……");
			SetVersionText();
			SetHallProgress( 0f );
		}
		else if (GamePhase.GamePhase_InHall == m_enGamePhase)//大厅页面
		{
            // Entering the hall removes the .apk files left in the writable asset folder.
            DeleteLastAPK();
		}
	}
    //版本显示
    public static void SetVersionText()
    {
		string assetsVersion = "";
		MyIniFile.GetSectionsValue(m_strLocalGameVersion, "Option", "AssetsVersion", ref assetsVersion);
		// The major version is the first dot-separated part of Application.version, so "3.2.1"
		// with s_AssetsVersion 15 shows "3.15". A non-numeric first part makes int.Parse throw.
		int bigVersion = int.Parse(Application.version.Split('.')[0]);
        versionText.text = "版本号:" + bigVersion.ToString() + "." + s_AssetsVersion.ToString();
		UnityToLua.VersionText = bigVersion.ToString () + "." + s_AssetsVersion.ToString ();
        // Assumes the loading panel exists, which only holds after StartLoading succeeded.
        m_uiPanelLoading.transform.FindChild("VersionTxt").gameObject.SetActive(true);
    }

	public static void SetLoadingText( string loadingText )
	{
		// Null text components and empty strings are ignored, leaving the current text in place.
		if (checkText != null)
		{
            if (loadingText != string.Empty)
            {
                checkText.text = loadingText;
            }
		}
	}  

	public static void ShowProgress()
	{
		// Does nothing before StartLoading has created the loading panel.
		if (null != m_uiPanelLoading)
		{
            //更新进度条
            checkSlider.value = m_fHallDownloadResProgress;
            // The percentage is truncated, so 0.456 shows "45%".
            string ratioStr = (int)(checkSlider.value * 100) + "%";
            ProgressText.text = ratioStr;

			// The handle ball is hidden at full progress and shown again when the bar restarts
			// below 1.
			if (checkSlider.value >= 1.0f)
			{
				handleImg.gameObject.SetActive(false);
			}
			else
			{
				if (!handleImg.gameObject.activeSelf)
				{
					handleImg.gameObject.SetActive(true);
				}
			}
		}
	}

	public static void DestroyPanelLoading()
	{
		// Clears the static reference so ShowProgress stops touching the destroyed panel.
		UnityToLua.DestroyGameObject(m_uiPanelLoading);
		m_uiPanelLoading = null;
		UnityToLua.UnloadAssets ();
	}

	private void StartLoading()
	{
		// Called from Update each frame once the logo time is over. If the Loading panel cannot be
		// created, it returns without changing phase, so the next frame tries again.
		UnityToLua.DestroyGameObject(m_uiPanelLOGO);
		UnityToLua.UnloadAssets();
		m_uiPanelLoading = UnityToLuaGCFrame.CreatResouce("basic_uis/Loading", "UIS/Canvas/Panel/panel_center", "(0,0,0)", "(1, 1, 1)", "(0,0,0)", true, false);

		if (null == m_uiPanelLoading)
		{
			Debug.LogError("NULL OBJ UnityToLua.CreatResouce basic_uis/Loading");
			return;
		}
         
        // 找到loading界面的Slider、checkTxt、progress、VersionTxt、Slider/Handle Slide Area/Handle
		checkSlider = m_uiPanelLoading.transform.FindChild("Slider").transform.GetComponent<Slider>();
		checkText = m_uiPanelLoading.transform.FindChild("checkTxt").transform.GetComponent<Text>();
        ProgressText = m_uiPanelLoading.transform.FindChild("progress").transform.GetComponent<Text>();
		handleImg = m_uiPanelLoading.transform.FindChild("Slider/Handle Slide Area/Handle").transform.GetComponent<Image>();
        versionText = m_uiPanelLoading.transform.FindChild("VersionTxt").transform.GetComponent<Text>();
        
        // 赋值
        checkSlider.value = 0f; 
        checkText.text = "运行环境初始化……"; 
        ProgressText.text = "0%";
 
		Transform advertImg = m_uiPanelLoading.transform.FindChild("advertImg");
		UnityToLua.SetAdvertImage(advertImg.gameObject);
		// For example, with Android this requests DefaultURL + "Res/Android/login_ad.jpg" and
		// caches it at the default ad picture path.
		string adUrl = Configs[s_nURLEnvironment].DefaultURL + "Res" + GetPlatformStr() + "login_ad.jpg";
		string strFilePath = LuaConst.luaDir + UnityToLua.DEFAULT_AD_PIC_FILE;    
		UnityToLua.GetFromURL(adUrl, null, advertImg.gameObject, strFilePath);    

        // With the production config this yields ".../MobileHall/1/Android/"; it is the base
        // address for resource downloads.
        m_strDownLoadAddress = Configs[s_nURLEnvironment].DefaultURL + 1 + GetPlatformStr();
        LogSystem.Log("=====m_strDownLoadAddress : " + m_strDownLoadAddress);

        SetGamePhase(GamePhase.GamePhase_HallInit);  

        GameCentreInit.Init(gameObject);      // 进入GameCentreInit页面
                                              
        // Written after GameCentreInit.Init returns, so any progress that call set synchronously
        // is replaced by 0.01.
        m_fHallDownloadResProgress = 0.01f;
    }

    public static void CheckVersion(int BVersion, int AVersion)
    {
		// Receives the version server's reply; setting progress to 1 releases the
		// ConnectUpdateServer phase in Update.
		LogSystem.Log ("版本服务器返回 BigVersion= " + BVersion  + "  AssetsVersion= " + AVersion);
		s_BigVersion = BVersion;
        s_AssetsVersion = AVersion;
        
        m_fHallDownloadResProgress = 1f;
    }

    public static bool IsGotServerVersion()
    {
        return s_BigVersion >= 0;
    }

	public void	StartLoadHallBundle()
	{
		SetGamePhase(GamePhase.GamePhase_LoadHallBundle);
		HallLoadingProgress.Init(gameObject);
	}

    //单版本更新，获取本地的游戏配置文件，
    private void StartDownLoad()
    {
		// Set before any work so the next Update frame does not start a second download while the
		// coroutine runs.
		m_bDownLoading = true;
        m_pathLocalVersionFile = m_strGameAssetPath + GameCentreInit.UPDATE_ASSETS_LIST;
		bool bIsExistPath = Directory.Exists(m_strGameAssetPath);
        if (!bIsExistPath)      // 如果取不到路径，则创建目录
		{
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(m_strGameAssetPath);
                dInfo.Create();
            }
            catch (Exception ex)
            {
                // A failed directory creation is only logged; later reads fall back to an empty
                // local list and later writes fail on their own.
                LogSystem.Log(" StartDownLoad Create DirectoryInfo failed: " + ex.Message);
            }
        }

        StartCoroutine(GetLocalVersionFile());
    }

	IEnumerator GetLocalVersionFile()
	{
		// Reads the local list through WWW with a file URL. A missing file gives an error, which
		// leaves m_LocalResVersion empty, so every server file counts as missing.
		wwwLocalVersionFile = new WWW ( GetFilePrefixStr() + m_strGameAssetPath + GameCentreInit.UPDATE_ASSETS_LIST);
		yield return wwwLocalVersionFile;

		if (wwwLocalVersionFile.isDone)
		{
	        if (string.IsNullOrEmpty(wwwLocalVersionFile.error))       //记录当前游戏配置文件的版本号
	        {
	            m_strLocalGameVersion = wwwLocalVersionFile.text;
	            ParseVersionFileInfo(m_strLocalGameVersion, m_LocalResVersion);
	        }

	        // When skipping, m_bNeedToHotUpdate stays false, so the branch below completes the
	        // progress.
	        if (!s_bSkipHotUpdate)
	        {
			    CompareVersionFile();
	        }
	        else
	        {
	            UpdateFinish = true;
	        }

			if (!m_bNeedToHotUpdate)
			{
				SetHallProgress(1f);
			}
			else
			{
				DownLoadRes();
			}
		}

        // 无论是下载资源还是更新资源，最后都要dispose
		wwwLocalVersionFile.Dispose (); 
	}

	public static string GetFilePrefixStr()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
            return "file://";
        }
        else
        {
            return "File://";
        }
    }

    // 根据platform不同行走不同的资源路径of IOS && Android
	public static string GetPlatformStr()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			return "/Android/";
		}
		else if ((Application.platform == RuntimePlatform.IPhonePlayer) || (Application.platform == RuntimePlatform.OSXEditor))
		{
			return "/ios/";
		}
		else
		{
            return "/Android/";
		}
	}

    // ================版本比较================
	public void CompareVersionFile()
	{
        // Three early exits mark the update finished without downloading: no server list,
        // identical list text, or equal AssetsVersion strings.
        if (string.IsNullOrEmpty(m_strServerGameVersion))        // 没取到的错误判断和处理
        {
            LogSystem.Log("==Error CompareVersionFile m_strServerGameVersion IsNullOrEmpty.");
            // Without the server's list the hall goes on with its local files.
            UpdateFinish = true;
			return;
        }

        // 如果两版本的字符串完全一致，则无需更新
		if (m_strServerGameVersion.CompareTo(m_strLocalGameVersion) == 0)
        {
            UpdateFinish = true;
			LogSystem.Log("====CompareVersionFile 版本一致无需更新.");
			return;
		}

		string strServerAVersion = string.Empty;
        string strLocalAVersion = string.Empty;
        MyIniFile.GetSectionsValue(m_strServerGameVersion, "Option", "AssetsVersion", ref strServerAVersion);
        MyIniFile.GetSectionsValue(m_strLocalGameVersion, "Option", "AssetsVersion", ref strLocalAVersion);

        // 版本一致则无更新
        if (strLocalAVersion.CompareTo(strServerAVersion) == 0)
        {
            UpdateFinish = true;
            return;
        }

		// Only reached when AssetsVersion differs; the URL gets "1" and the platform folder, for
		// example ".../1/ios/".
		MyIniFile.GetSectionsValue(m_strServerGameVersion, "Option", "AssetsUrl", ref m_assetsUrl);
        m_assetsUrl = m_assetsUrl + 1 + GetPlatformStr();

        ParseVersionFileInfo(m_strServerGameVersion, m_ServerResFileVersion);
		CompareVersion();
    }

    /// <summary>
    /// Adds or replaces entries in dict from the Assets section; empty content leaves dict
    /// unchanged.
    /// </summary>
    private void ParseVersionFileInfo(string content, Dictionary<string, HotUpdateFileInfo> dict)
    {
        if (string.IsNullOrEmpty(content))
            return;

        Dictionary<string, string> allItemsDict = new Dictionary<string, string>();
        MyIniFile.GetAllSectionsItems(content, "Assets", ref allItemsDict);
        foreach (KeyValuePair<string, string> it in allItemsDict)
        {
            // A key such as "hall_12.u3d" is cut at its last '_' to "hall", then given back its
            // extension from the last '.', giving "hall.u3d". Keys with no '_', or starting with
            // it, are skipped.
            int splitCharPos = it.Key.LastIndexOf('_');
            if (splitCharPos <= 0)
            {
                LogSystem.Log("ParseVersionFileInfo localFileName err:" + it.Key);
                continue;
            }

            string localFileName = it.Key.Substring(0, splitCharPos);
            splitCharPos = it.Key.LastIndexOf('.');
            if (splitCharPos > 0)
                localFileName = localFileName + it.Key.Substring(splitCharPos);

            // Values are "md5,size"; entries with fewer than two fields or a size of zero or less
            // are skipped, and a non-numeric size makes int.Parse throw.
            string[] valuesArray = it.Value.Split(new char[] { ',' });
            if (valuesArray == null || valuesArray.Length < 2)
                continue;

            HotUpdateFileInfo fileInfo = new HotUpdateFileInfo();
            fileInfo.md5 = valuesArray[0];
            if (!string.IsNullOrEmpty(valuesArray[1]))
            {
                fileInfo.fileSize = int.Parse(valuesArray[1]);
            }
            if (fileInfo.fileSize <= 0)
            {
                Debug.Log("ParseVersionFileInfo fileSize <= 0 :" + valuesArray[0]);
                continue;
            }

            // The full key, suffix included, is kept as the name to request from the server.
            fileInfo.downloadName = it.Key;

            // A later key that maps to the same local name replaces the earlier one.
            if (dict.ContainsKey(localFileName))
                dict.Remove(localFileName);
            if (localFileName != APKUpdate.APPSTOREURL_FILENAME) //此文件只是用来保存最新的下载地址，不进入资源校验
                dict.Add(localFileName, fileInfo);
        }
    }

    /// <summary>
    /// Queues each server file that is missing locally or whose MD5 differs, ignoring case; files
    /// only present locally are left alone.
    /// </summary>
    private void CompareVersion()
    {
        fileInfo2Update.Clear();
        foreach (KeyValuePair<string, HotUpdateFileInfo> it in m_ServerResFileVersion)
        {
            string fileName = it.Key;
            string serverMd5 = it.Value.md5;
            int fileSize = it.Value.fileSize;

            if (!m_LocalResVersion.ContainsKey(fileName))
            {//本地缺失
                fileInfo2Update.Add(fileName, fileSize);
                m_hotUpdateFileSizeSum += fileSize;
                continue;
            }

            string localMd5 = m_LocalResVersion[fileName].md5;
            if (!serverMd5.Equals(localMd5, StringComparison.CurrentCultureIgnoreCase))
            {
                fileInfo2Update.Add(fileName, fileSize);
                m_hotUpdateFileSizeSum += fileSize;
                continue;
            }
        }
        m_listFileCount = fileInfo2Update.Count;
        LogSystem.Log("====CompareVersion m_listFileCount: " + m_listFileCount + " FileSizeSum: " + m_hotUpdateFileSizeSum);

        foreach (KeyValuePair<string, int> it in fileInfo2Update)
        {
            LogSystem.Log("2 update: " + it.Key + " size: " + it.Value + " downloadName: " + m_ServerResFileVersion[it.Key].downloadName);
        }
        
        // The key list fixes the download order and is consumed from its front by DownLoadRes.
        fileInfo2UpdateKeyList = new List<string>(fileInfo2Update.Keys);
        m_bNeedToHotUpdate = true;
		// Starts stall detection; StopTimeoutCheck ends it when the queue empties or a stall is
		// found.
		StartTimeoutCheck();
    }

	private void DownLoadRes() 
	{
        // An empty queue also occurs when AssetsVersion differs but every MD5 matches; then only
        // the local list is rewritten. The list is written last, so an interrupted update leaves
        // the old list and the comparison is repeated on the next run.
        if (fileInfo2UpdateKeyList.Count == 0)
        {
            UpdateFinish = true;
			m_fHallDownloadResProgress = 1.0f;
			StopTimeoutCheck();
			LogSystem.Log ("=====updateLocalFile");// 本地版本号更新
			UpdateLocalVersionFile(m_pathLocalVersionFile, m_strServerGameVersion);
            return;
        }
        
        m_curDownloadingfile = fileInfo2UpdateKeyList[0];
        Debug.Log("DownLoadRes: " + m_ServerResFileVersion[m_curDownloadingfile].downloadName + " : " + fileInfo2Update[m_curDownloadingfile]);
        httpRequest = null;
        // The request uses the server's downloadName, while the file is saved under its local
        // name.
        StartCoroutine(DownLoad(m_assetsUrl + m_ServerResFileVersion[m_curDownloadingfile].downloadName, (www) =>
        {
            // The queue head and byte count advance before verification, so the progress bar
            // counts this file even if saving then fails.
            fileInfo2UpdateKeyList.RemoveAt(0);
            m_hotUpdateFileSizeCurrent += fileInfo2Update[m_curDownloadingfile];
            downloaded = 0;
            // A file whose MD5 differs from the server's list, or that cannot be written, ends the
            // update as a failed download, and the local list stays the old one.
            bool saved = GetDataMd5(www.Response.Data).Equals(m_ServerResFileVersion[m_curDownloadingfile].md5, StringComparison.OrdinalIgnoreCase)
                && ReplaceLocalRes(m_curDownloadingfile, www.Response.Data);
            httpRequest.Dispose();
            httpRequest = null;
            if (!saved)
            {
                ShowErrByMessageBox("更新资源失败!", true);
                return;
            }

            // The next file starts from inside this completion callback, so downloads run strictly
            // one after another.
            DownLoadRes();
        }));
    }

	public void CountHotUpdateProgress()
	{
		if(m_bNeedToHotUpdate)
		{
			if (fileInfo2UpdateKeyList.Count != 0)
			{
				// 下载中更新热更新进度
				m_fHallDownloadResProgress = ((float)m_hotUpdateFileSizeCurrent + (float)downloaded) / m_hotUpdateFileSizeSum;
				m_noProgressElapsedTime += Time.deltaTime;
                if (m_bTimeout)
                {
		            ShowErrByMessageBox("下载资源已超时!请重试!", true);
				    // Clearing the flag stops this method, so the error box is raised only once.
				    m_bNeedToHotUpdate = false;
                }
			}
		}
	}

    #region Operate FileHelper
    public static void UpdateLocalVersionFile(string fileSavePath, string savingContent)
    {
        try
        {
            // File.Create truncates an existing file; failures are only logged, and the old
            // content may already be gone.
            FileStream fileSaving = File.Create(fileSavePath);
            byte[] data = Encoding.UTF8.GetBytes(savingContent);
            fileSaving.Write(data, 0, data.Length);
            fileSaving.Flush();
            fileSaving.Close();
        }
        catch (Exception ex)
        {
            LogSystem.Log(ex.ToString());
        }
    }

    /// <summary>
    /// Returns false for names with a ".." segment or on any I/O exception; otherwise the target is
    /// replaced in full.
    /// </summary>
    public static bool ReplaceLocalRes(string fileName, byte[] data)
    {
        try
        {
            if (!IsRelativeAssetName(fileName))
            {
                LogSystem.Log("ReplaceLocalRes invalid file name: " + fileName);
                return false;
            }
            string fileSavePath = m_strGameAssetPath + fileName;
            using FileStream fileSaving = File.Create(fileSavePath);
            fileSaving.Write(data, 0, data.Length);
            fileSaving.Flush();
            fileSaving.Close();
            return true;
        }
        catch (Exception ex)
        {
            LogSystem.Log(ex.ToString());
            return false;
        }
    }

	public static void DeleteLocalRes(string fileName)
	{
        try
        {
            if (!IsRelativeAssetName(fileName))
            {
                LogSystem.Log("DeleteLocalRes invalid file name: " + fileName);
                return;
            }
            string fileSavePath = m_strGameAssetPath + fileName;
            if (File.Exists(fileSavePath))
            {
                File.Delete(fileSavePath);
            }
        }
		catch(Exception ex)
		{
            LogSystem.Log(ex.ToString());
        }
	}

    /// <summary>
    /// Rejects null, empty, or any name containing a ".." segment split on '/' or '\'; so "ui/../x"
    /// fails, while "a..b" passes.
    /// </summary>
    private static bool IsRelativeAssetName(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
            return false;
        foreach (string segment in fileName.Split(new char[] { '/', '\\' }))
        {
            if (segment == "..")
                return false;
        }
        return true;
    }

    #endregion

    /// <summary>
    /// Produces 32 lowercase hex characters, the same form as GetDataMd5.
    /// </summary>
    public static string GetFileMd5(string file)
    {
        FileStream fileLocal = new FileStream(file, FileMode.Open);
        MD5 md5 = new MD5CryptoServiceProvider();
        byte[] md5Info = md5.ComputeHash(fileLocal);
        fileLocal.Close();

        StringBuilder sbInfoMd5 = new StringBuilder();
        for (int i = 0; i < md5Info.Length; i++)
        {
            sbInfoMd5.Append(md5Info[i].ToString("x2"));
        }
        return sbInfoMd5.ToString();
    }

    public static string GetDataMd5(byte[] data)
    {
        return Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
    }

	public static void DeleteLastAPK()
	{
		DirectoryInfo outSideDir = new DirectoryInfo(m_strGameAssetPath);  
		FileInfo[] outSideFiles = outSideDir.GetFiles();  
		foreach (FileInfo fileInfo in outSideFiles)  
		{  
			// Compares the extension with the culture-aware string.Compare, so ".APK" does not
			// match; subfolders are not scanned.
			if(0==string.Compare(".apk", fileInfo.Extension))
			{
				fileInfo.Delete();
			}
		} 
	}

	IEnumerator DownLoad(string url, HandleFinishDownload finishFun)
	{
		string newAssetsUrl;
		string hostname;
		// Resolves the URL to an address-based URL plus the original host name; the Host header
		// below keeps the server seeing that name.
		UnityToLua.GetIpByHTTPDNSAsync(url,out newAssetsUrl,out hostname);

		Uri uri = new Uri(newAssetsUrl);

		httpRequest = new HTTPRequest(uri);
		// Feeds byte counts to CountHotUpdateProgress while the body arrives.
		httpRequest.OnProgress = delegate(HTTPRequest request, int _downloaded, int _downloadLength)
		{
			downloaded = _downloaded;
			downloadLength = _downloadLength;
		};
		httpRequest.AddHeader ("Host", hostname);
		httpRequest.Send();

		// Waits on the request as a nested coroutine until BestHTTP finishes it.
		yield return StartCoroutine(httpRequest);
		if ((httpRequest.State == HTTPRequestStates.Finished) && httpRequest.Response.IsSuccess)
		{
			finishFun(httpRequest);
		}
		else
		{
			// On failure finishFun is not called, so the queue stops here and the app quits after
			// OK.
			ShowErrByMessageBox("更新资源失败!", true);
		}
	}


	public void StartTimeoutCheck()
	{
		// Fires every 3 seconds on a thread-pool thread, not the Unity main thread.
		timeoutTimer = new System.Timers.Timer();
		timeoutTimer.Elapsed+=new ElapsedEventHandler(OnTimedEvent);
		timeoutTimer.Interval=3000;
		timeoutTimer.Enabled=true;
		timeoutTimer.Start();
	}
	public void StopTimeoutCheck()
	{
		// The timer's own thread stops it too.
		lock (this)
		{
			if (timeoutTimer != null)
			{
				timeoutTimer.Stop();
				timeoutTimer.Dispose();
				timeoutTimer = null;
			}
		}
	}
	/// <summary>
	/// Runs on the timer thread. If the whole percentage has not risen and m_noProgressElapsedTime
	/// has reached 20 seconds, it sets the timeout flag and stops itself.
	/// </summary>
	private void OnTimedEvent(object source, ElapsedEventArgs e)
	{
		int currCheckProgress = (int)(m_fHallDownloadResProgress*100);
		if(currCheckProgress > m_LastCheckProgress)
		{
			m_LastCheckProgress = currCheckProgress;
			m_noProgressElapsedTime = 0;
		}
		else
		{
			if(m_noProgressElapsedTime >= 20)
			{
				m_bTimeout = true;
				StopTimeoutCheck();
			}
		}
	}
	/// <summary>
	/// Hostname2IP
	/// </summary>
	/// <returns>The ip.</returns>
	/// <param name="hostname">Hostname.</param>
	public static string  Hostname2ip(string hostname)
	{
		// An IP literal is returned in normalized form; a host name returns its first DNS address.
		// Any failure is rethrown as a generic exception without the original one.
		try
		{
			IPAddress ip;
			if (IPAddress.TryParse(hostname, out ip))//ip地址
			{
				return ip.ToString();
			}
			else
				return Dns.GetHostEntry(hostname).AddressList[0].ToString();
		}
		catch(Exception)
		{
			throw new Exception ("IP Address Error");
		}
	}
	/// <summary>
	/// Checks the ping.
	/// </summary>
	/// <param name="hostname">域名.</param>
	public static void CheckPing(string hostname, int port)
	{
		if(s_bPingCheck)
		{
			// Resolves once, then pings every 3 seconds starting after 0.1 seconds through
			// InvokeRepeating on the shared Instance.
			ipServer = Hostname2ip(hostname);
			GameCentreUpdate.Instance.InvokeRepeating("PingServer", 0.1f, 3f);
		}
	}

	public void PingServer()
	{
		GameCentreUpdate.Instance.StartCoroutine("pingIP");
	}

	/// <summary>
	/// Pings the IP. 
	/// </summary>
	/// <returns>The IP.</returns>
    public IEnumerator pingIP()
	{
		// Yields frame by frame until the ping completes, then frees it; the round-trip time is
		// not read.
		Ping pingServer = new Ping(ipServer);
		while (!pingServer.isDone)
		{
			yield return null;
		}
		pingServer.DestroyPing();
	}

	/// <summary>
	/// Advances the queue like the callback in DownLoadRes, but saves without an MD5 check and
	/// continues whether or not the write succeeded.
	/// </summary>
	private void OnDownLoadResFinished(HTTPRequest www)
	{
		fileInfo2UpdateKeyList.RemoveAt(0);
		m_hotUpdateFileSizeCurrent += fileInfo2Update[m_curDownloadingfile];
		ReplaceLocalRes(m_curDownloadingfile, www.Response.Data);
		httpRequest.Dispose();
		httpRequest = null;

		DownLoadRes();
	}
}
