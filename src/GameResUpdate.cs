/*
 * Downloads each game's asset bundles on demand, one game at a time. PushGameId queues game ids in
 * the static m_nGameList. Update takes one when nothing is downloading, and ConnectToUpdate asks
 * the update server for versions. CheckVersion either falls back to complete local files or sets a
 * flag that makes Update fetch the server's asset list. That list is compared with the local list
 * or with MD5s of the local files, and DownLoadRes fetches the differing files in sequence. A
 * timer thread flags stalls, and Update turns that flag into an abort.
 */
using LuaInterface;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BestHTTP;
using System.IO;
using System.Runtime;
using System.Timers;

public class GameResUpdate : MonoBehaviour
{
    /// <summary>
    /// Set by the stall timer's thread or by a file that fails its check; Update reads it and
    /// aborts the current game.
    /// </summary>
    private bool m_bTimeout = false;
    private System.Timers.Timer timeoutTimer = null;
    /// <summary>
    /// Bytes of the current file received so far; the request's progress callback writes it, and it
    /// is reset to 0 after each file.
    /// </summary>
    private int downloaded;
    private int downloadLength;
    
    /// <summary>
    /// Overall fraction 0..1 of the current game's download; Update writes it and the stall timer
    /// samples it.
    /// </summary>
    public static float m_fDownloadResProgress = 0f;
    private static int m_LastCheckProgress = 0;
    
    private static float m_noProgressElapsedTime = 0.0f;

    /// <summary>
    /// Game currently being updated; 0 means none, and it also makes a late download callback do
    /// nothing.
    /// </summary>
    public static int m_nDownLoadingGameID = 0;
    public static bool m_bDownLoadingUI = false;

    /// <summary>
    /// True from dequeueing until the game finishes or fails; while set, Update starts no other
    /// game.
    /// </summary>
    private static bool m_bDownLoading = false;
    /// <summary>
    /// Set by the static CheckVersion so the list download is started later from Update, on the
    /// instance that can run coroutines.
    /// </summary>
    private static bool m_bDownLoadApkVersionFile = false;
    /// <summary>
    /// Set by ForceStopUpdate and cleared by Update once the abort is done.
    /// </summary>
    private static bool m_bForceStopCurrent = false;

    //资源下载地址
    private string m_assetsUrl = string.Empty;
    public string m_strGameAssetPath = string.Empty;

    private string m_pathLocalVersionFile = string.Empty;
    private string m_strLocalGameVersion = string.Empty;
    public static string m_strServerGameVersion = string.Empty;
    /// <summary>
    /// Server file list keyed by file name without its version suffix; the download name is kept in
    /// each entry.
    /// </summary>
    public Dictionary<string, HotUpdateFileInfo> m_ServerResFileVersion = new Dictionary<string, HotUpdateFileInfo>();
    public Dictionary<string,HotUpdateFileInfo> m_LocalResVersion = new Dictionary<string, HotUpdateFileInfo>();

    private Dictionary<string, string> LocalResVersion = new Dictionary<string,string>();
    /// <summary>
    /// Games whose assets count as current for this session; GameNeedUpdate answers from it.
    /// </summary>
    public static List<int> m_listGameNewVersion = new List<int>();
    //本地与发布资源不相同，列表文件NAME->文件大小
    private Dictionary<string,int> fileInfo2Update = new Dictionary<string,int>();

    int m_listFileCount = 0;
    /// <summary>
    /// Total bytes of all files to fetch; Update reports progress only while this is above 0.
    /// </summary>
    int m_hotUpdateFileSizeSum = 0;
    /// <summary>
    /// Bytes of files already finished, not counting the one in flight.
    /// </summary>
    int m_hotUpdateFileSizeCurrent = 0;
    private string m_curDownloadingfile;

    private AssetsBundleControl ABC;
    List<string> fileInfo2UpdateKeyList;
    /// <summary>
    /// Pending game ids, each mapped to whether its download shows progress UI.
    /// </summary>
    public static Dictionary<int,bool> m_nGameList = new Dictionary<int,bool>();

    public static int s_BigVersion = -1;
    public static int s_AssetsVersion = -1;

    private Text LoadingText;
    private GameObject uiPanelLoading;

    private int nIdx;
    private WWW wwwLocalVersionFile;

    /// <summary>
    /// Runs on a thread-pool thread each Interval ms. Progress is compared in whole percent, so a
    /// tick without a rise of at least one percent adds 3 s at 3000 ms. Five such ticks in a row
    /// reach 15 s and flag a timeout. Example: 0.456 gives 45, and staying at 45 for five ticks
    /// times out.
    /// </summary>
    void OnTimedEvent(object source, ElapsedEventArgs e)
    {
        int percent = (int)(m_fDownloadResProgress * 100);
        if( percent > m_LastCheckProgress )
        {
            m_LastCheckProgress = percent;

            m_noProgressElapsedTime = 0f;
        }
        else
        {
            m_noProgressElapsedTime += (float)((System.Timers.Timer)source).Interval / 1000f;
            if(m_noProgressElapsedTime >= 15.0f)
            {
                m_bTimeout = true;
                StopTimeoutCheck();
                return;
            }
        }
    }

    /// <summary>
    /// Resets the stall counters so each game starts from zero. Each call replaces the timeoutTimer
    /// reference, so StopTimeoutCheck then reaches only the newest timer.
    /// </summary>
    public void StartTimeoutCheck()
    {
        m_fDownloadResProgress = 0f;
        m_LastCheckProgress = 0;
        m_noProgressElapsedTime = 0f;
        timeoutTimer = new System.Timers.Timer();  

        timeoutTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);  

        timeoutTimer.Interval = 3000;  

        timeoutTimer.Enabled = true;  

        timeoutTimer.Start();
    }

    /// <summary>
    /// Stops and disposes the timer once; later calls find null and do nothing.
    /// </summary>
    public void StopTimeoutCheck()
    {
        // The timer's own thread stops it too.
        lock (this)
        {
            if( timeoutTimer != null )
            {
                timeoutTimer.Stop();
                timeoutTimer.Dispose();
                timeoutTimer = null;
            }
        }
    }

    /// <summary>
    /// The update server addresses games with an offset of 1000, e.g. game 12 is sent as 1012.
    /// </summary>
    private int GetUpdateServerResGameId()
    {
        return 1000 + m_nDownLoadingGameID;
    }

    /// <summary>
    /// False only for games already finished, or accepted from local files, during this session.
    /// </summary>
    public static bool GameNeedUpdate(int nGameId)
    {
        if(m_listGameNewVersion.Contains(nGameId))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Empties the queue and flags the current download; the abort itself happens on the next
    /// Update.
    /// </summary>
    public static void ForceStopUpdate()
    {
        m_nGameList.Clear();
        m_bForceStopCurrent = true;
    }

    /// <summary>
    /// A UI request replaces everything: it cancels the current download and clears the queue so
    /// this game runs next. A background request is queued once. If the game is already queued
    /// without UI, it is switched to UI and Lua gets progress 0.
    /// </summary>
    public static void PushGameId(int nGameId,bool bUI)
    {
        if(bUI)
        {
            ForceStopUpdate();
            m_nGameList.Add(nGameId,bUI);
        }
        else
        {
            if(!m_nGameList.ContainsKey(nGameId))
            {
                m_nGameList.Add(nGameId,bUI);

                if(bUI)
                {
                    UnityToLua.CallLua("OnDownLoadProgress", nGameId, 0);
                }
            }
            else
            {
                if(!m_nGameList[nGameId])
                {
                    m_nGameList[nGameId] = true;

                    UnityToLua.CallLua("OnDownLoadProgress", nGameId, 0);
                }
                else
                {
                    if(bUI)
                    {
                        // 为了解决第一次更新游戏 进度条UI重入BUG 材质图集
                        m_nGameList.Remove(nGameId);
                        UnityToLua.CallLua("OnDownLoadProgress", nGameId, -1);
                    }
                }
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        ABC = this.GetComponent<AssetsBundleControl>();
    }
    
    // Update is called once per frame
    void Update()
    {
        // Abort path: stops the file coroutine and timer, sends Lua progress -1, and clears
        // per-game state so the next queued game can start. Only a timeout shows a message; a
        // forced stop does not.
        if(m_bForceStopCurrent || m_bTimeout)
        {
            if (m_downLoadCoroutine != null)
                StopCoroutine(m_downLoadCoroutine);
            StopTimeoutCheck();

            UnityToLua.CallLua("OnDownLoadProgress", m_nDownLoadingGameID, -1);

            if(m_bTimeout)
            {
                UnityToLuaGCFrame.ShowMessageBlackPanel(FrameTips.m_strDownLoadGameResTimeOut,1);
            }
            m_bTimeout = false;

            m_bForceStopCurrent = false;
            m_bDownLoading = false;
            m_hotUpdateFileSizeSum = 0;
            m_nDownLoadingGameID = 0;
            
            return;
        }

        // 开始连线HTTPDNS 先下载版本文件
        if(m_bDownLoadApkVersionFile)
        {
            // Cleared before the call so each CheckVersion reply starts one list download.
            m_bDownLoadApkVersionFile = false;
            GetAPKVersionFiles();

            if(m_bDownLoadingUI)
            {
                UnityToLuaGCFrame.ShowMessageBlackPanel(FrameTips.m_strDownLoadApkVersionFile,60);
            }
        }

        if(m_nGameList.Count > 0)
        {
            if(!m_bDownLoading)
            {
                // Takes whichever entry the dictionary enumerates first, then removes it, so each
                // queued game is started once.
                foreach( KeyValuePair<int, bool> kp in m_nGameList )
                {
                    m_nDownLoadingGameID = kp.Key;
                    m_bDownLoadingUI = kp.Value;
                    break;
                }

                m_nGameList.Remove(m_nDownLoadingGameID);
                
                ConnectToUpdate();               
            }
        }

        //回调资源热更新进度条的值到CS    
        if(m_hotUpdateFileSizeSum > 0)
        {
            // Finished files plus the current file's received bytes, e.g. 400 done and 100
            // received of 1000 total gives 0.5.
            float progress = (m_hotUpdateFileSizeCurrent + downloaded) / (float)m_hotUpdateFileSizeSum;
            m_fDownloadResProgress = progress;
            if(m_bDownLoadingUI)
                UnityToLua.CallLua("OnDownLoadProgress",m_nDownLoadingGameID,progress);            
        }
    }

    /// <summary>
    /// Handles the server's version reply. If both values are -1 and the local manifest and every
    /// bundle it lists exist, the game is marked current and its bundles are loaded. If those files
    /// are not all present, the state is cleared and an error is shown. Any other pair is stored,
    /// and the list download is requested through m_bDownLoadApkVersionFile.
    /// </summary>
    public static void CheckVersion(int BVersion, int AVersion)
    {
        LogSystem.Log("版本服务器返回 BigVersion= " + BVersion + "  AssetsVersion= " + AVersion);

        if (BVersion == -1 && AVersion == -1)	// 改-1表示连接失败
        {
            UnityToLuaGCFrame.HideMessageBlackPanel();
            if(CheckGameResWhenTimeOut())
            {
                m_bDownLoading = false;
                
                m_listGameNewVersion.Add(m_nDownLoadingGameID);

                AssetsBundleControl.m_nGameID = m_nDownLoadingGameID;
                AssetsBundleControl.m_bLoadGameAB = true;

                m_nDownLoadingGameID = 0;
            }
            else
            {
                m_bDownLoading = false;
                m_nDownLoadingGameID = 0;
                m_bDownLoadingUI = false;
                UnityToLuaGCFrame.ShowMessageBlackPanel(FrameTips.m_strConnectToUpdateServerError, 2);
            }
				
        }
        else
        {
            s_BigVersion = BVersion;
            s_AssetsVersion = AVersion;

            m_bDownLoadApkVersionFile = true;
        }

    }

    /// <summary>
    /// Loads the game's manifest bundle from the Lua directory and checks that each bundle it names
    /// exists as a file; only presence is checked, not content.
    /// </summary>
    public static bool CheckGameResWhenTimeOut()
    {
        //本地保存路径 Lua目录/游戏ID/ + assetbundle文件名
        string persistentPath = LuaConst.luaDir;
        string gameAssetPath = persistentPath + m_nDownLoadingGameID + "/";
        string bundleName = gameAssetPath + GameCentreInit.STREAMING_ASSETS_NAME;
        if( !File.Exists(bundleName) )
        {
            return false;
        }

        AssetBundle bundle = AssetBundle.LoadFromMemory(EncryptionFile.LoadEncryption(bundleName));
        if( null == bundle )
        {
            return false;
        }

        AssetBundleManifest manifest = (AssetBundleManifest)bundle.LoadAsset("AssetBundleManifest");
        string[] dependencies = manifest.GetAllAssetBundles();
        for (int i = 0; i < dependencies.Length; i++)
        {
            if(!File.Exists(gameAssetPath + dependencies[i]))
            {
                // 依赖包缺失
                bundle.Unload(true);

                return false;
            }
        }

        // The manifest bundle is unloaded on both the success and the missing-file path once it
        // was loaded.
        bundle.Unload(true);

        return true;
    }

    #region DownLoadHotfixRes
    //连接Update服务器
    private void ConnectToUpdate()
    {
        // Marks the game as downloading before the request, so Update does not dequeue another
        // game while the reply is pending.
        ConnectUpdate.Instance._bGameResUpdate = true;
        m_bDownLoading = true;
        
        string[] useinfo = GameCentreUpdate.urlUpdateSvrArray[GameCentreUpdate.s_nURLEnvironment].Split(':');

        Config cf = GameCentreUpdate.Configs[GameCentreUpdate.s_nURLEnvironment];
        ConnectUpdate.Instance.ConnectUpdateServer(
            cf.AssetsServerIP,
            cf.AssetsServerPort,
            GetUpdateServerResGameId(),
            GameCentreUpdate.m_myPlatformID,
            GameCentreUpdate.updateApp_web[GameCentreUpdate.s_nURLEnvironment]
            );

        // 第一次进度条会在检测版本有没有更新处显示
        if(m_bDownLoadingUI)
            UnityToLuaGCFrame.ShowMessageBlackPanel(FrameTips.m_strDownLoadApkVersionFile, 60);
    }

    //下载当前APK对应的资源列表
    public void GetAPKVersionFiles()
    {
        StartCoroutine(DownLoadAPKVersionFile());
    }

    /// <summary>
    /// Inserts "_N" before the last dot, e.g. "list.txt" with 5 gives "list_5.txt". Null gives an
    /// empty string. The name must contain a dot, since Insert cannot take index -1.
    /// </summary>
    public static string GetFileNameWithVerNumber(string fileName, int nVerNumber)
    {
        if (fileName == null)
            return string.Empty;

        string retFileName = fileName;
        int index = retFileName.LastIndexOf('.');
        string insertStr = string.Format("_{0}",nVerNumber);
        retFileName = retFileName.Insert(index,insertStr);

        return retFileName;
    }

    //实际去文件服下载版本文件
    IEnumerator DownLoadAPKVersionFile()
    {
        string curVerFileName = GetFileNameWithVerNumber(GameCentreInit.UPDATE_ASSETS_LIST, s_AssetsVersion);
        // URL is DefaultURL, then the game id, then the platform part, then the versioned list
        // name.
        string assetsUrl = GameCentreUpdate.Configs[GameCentreUpdate.s_nURLEnvironment].DefaultURL + m_nDownLoadingGameID + GameCentreUpdate.GetPlatformStr() + curVerFileName;

        // 开始解析域名IP
        string newAssetsUrl;
        string hostname;
        // HTTPDNS swaps the host for an IP address; the Host header keeps the original name on the
        // request.
        UnityToLua.GetIpByHTTPDNSAsync(assetsUrl,out newAssetsUrl,out hostname);
        Uri uri = new Uri(newAssetsUrl);
        HTTPRequest request = new HTTPRequest(uri);
        request.AddHeader("Host", hostname);

        request.Send();
            
        // HTTPRequest is enumerable, so this waits until the request ends.
        yield return StartCoroutine(request);

        if(request.State == HTTPRequestStates.Finished && request.Response.IsSuccess)
        {
            // The raw list text is kept; it is compared with the local list and, once every file
            // is saved, written as the new local list.
            m_strServerGameVersion = request.Response.DataAsText;
            StartDownLoad();
        }
        else
        {
            LogSystem.Log("DownLoad UPDATE_ASSETS_LIST  error:\n" + request.ToString());

            // A failed list download frees the downloader for the next queued game.
            m_bDownLoading = false;
            m_nDownLoadingGameID = 0;
            m_bDownLoadingUI = false;
            UnityToLuaGCFrame.ShowMessageBlackPanel(FrameTips.m_strDownLoadApkVersionFileError,2);
        }

        request.Dispose();
        request = null;
    }

    //初始化本地资源
    private void StartDownLoad()
    {
        m_bDownLoading = true;
        
        //本地AB资源目录
        m_strGameAssetPath = ABC.GetGameAssetPath(m_nDownLoadingGameID);
        m_pathLocalVersionFile = m_strGameAssetPath + GameCentreInit.UPDATE_ASSETS_LIST;

        // A failure to create the folder is only logged and the flow continues.
        if(!Directory.Exists(m_strGameAssetPath))
        {
            try
            {
                DirectoryInfo info = new DirectoryInfo(m_strGameAssetPath);
                info.Create();
            }
            catch(Exception e)
            {
                LogSystem.Log(" StartDownLoad Create DirectoryInfo failed: " + e.Message);
            }
        }
        UnityToLuaGCFrame.HideMessageBlackPanel();
        StartCoroutine(GetLocalVersionFile());
    }

    IEnumerator GetLocalVersionFile()
    {
        m_LocalResVersion.Clear();
        // The local list is read through WWW with a file URL prefix.
        wwwLocalVersionFile = new WWW(GetFilePrefixStr() + m_strGameAssetPath + GameCentreInit.UPDATE_ASSETS_LIST);

        yield return wwwLocalVersionFile;

        if(wwwLocalVersionFile.isDone)
        {
            // A readable local list is parsed like the server's. If it cannot be read, each
            // top-level file in the folder is hashed and keyed by name with only md5 set. The
            // local text then stays empty, so the whole-text comparison cannot match.
            if(string.IsNullOrEmpty(wwwLocalVersionFile.error))
            {
                //从本地文件解析出资源文件列表
                m_strLocalGameVersion = wwwLocalVersionFile.text;
                ParseVersionFileInfo(m_strLocalGameVersion,m_LocalResVersion);
            }
            else
            {
                // 如果本地版本文件读取失败 则计算本地文件的MD5
                m_strLocalGameVersion = string.Empty;
                DirectoryInfo theFolder = new DirectoryInfo(m_strGameAssetPath);
                FileInfo[] fileInfo = theFolder.GetFiles();
                foreach(FileInfo nextFile in fileInfo)
                {
                    //文件名.扩展名        md5
                    string md5 = GameCentreUpdate.GetFileMd5(nextFile.FullName);
                    HotUpdateFileInfo hot = default(HotUpdateFileInfo);
                    hot.md5 = md5;

                    m_LocalResVersion.Add(nextFile.Name, hot);
                }
            }

            // CompareVersionFile either fills fileInfo2UpdateKeyList or leaves it null, and
            // DownLoadRes treats null as finished.
            CompareVersionFile();

            m_hotUpdateFileSizeCurrent = 0;
            DownLoadRes();            
        }

        wwwLocalVersionFile.Dispose();
    }

    public void CompareVersionFile()
    {
        // The list is rebuilt below only when the versions differ; otherwise nothing is left to download.
        fileInfo2UpdateKeyList = null;
        // An empty server list ends the comparison with nothing queued.
        if (string.IsNullOrEmpty(m_strServerGameVersion))
        {
            LogSystem.Log("==Error CompareVersionFile m_strServerGameVersion IsNullOrEmpty.");
            return;
        }

        if (m_strServerGameVersion.CompareTo(m_strLocalGameVersion) == 0)
        {
            LogSystem.Log("====CompareVersionFile 版本一致无需更新.");
            return;
        }

        //版本号
        string serverAssetsVersion = string.Empty;
        string localAssetsVersion = string.Empty;
        MyIniFile.GetSectionsValue(m_strServerGameVersion,"Option", "AssetsVersion", ref serverAssetsVersion);
        MyIniFile.GetSectionsValue(m_strLocalGameVersion,"Option", "AssetsVersion",ref localAssetsVersion);
        // Equal AssetsVersion values in the Option section count as current even when the list
        // texts differ.
        if (localAssetsVersion.CompareTo(serverAssetsVersion) == 0)
        {
            //无需更新
            return;
        }

        MyIniFile.GetSectionsValue(m_strServerGameVersion,"Option","AssetsUrl", ref m_assetsUrl);

        // Each file URL is this base followed by the file's versioned download name.
        m_assetsUrl = m_assetsUrl + GameCentreUpdate.GetPlatformStr();

        //从版本文件内容解析出资源文件列表
        ParseVersionFileInfo(m_strServerGameVersion,m_ServerResFileVersion);
        CompareVersion();
	}

    //获取文件前缀
    private string GetFilePrefixStr()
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

    //从版本文件内容解析出资源文件列表
    private void ParseVersionFileInfo(string content, Dictionary<string, HotUpdateFileInfo> dict)
    {
        // Cleared first, so empty content leaves an empty dictionary.
        dict.Clear();

        if (string.IsNullOrEmpty(content))
            return;

        Dictionary<string, string> allItemsDict = new Dictionary<string, string>();
        MyIniFile.GetAllSectionsItems(content,"Assets", ref allItemsDict);
        foreach (KeyValuePair<string, string> keyValue in allItemsDict)
        {
            // The part from the last '_' up to the extension is dropped: "cochgame_v1.ipk" is
            // stored as "cochgame.ipk". A key without '_', or with '_' first, is skipped.
            int index = keyValue.Key.LastIndexOf('_');    // 寻找'_ver'的下标  example :  cochgame_v1.ipk
            if (index <= 0)
            {
                LogSystem.Log("ParseVersionFileInfo localFileName err:" + keyValue.Key);
                continue;
            }
            string fileExtension = Path.GetExtension(keyValue.Key);
            string realFileName = keyValue.Key.Substring(0, index) + fileExtension;	
            
            string[] subItems = keyValue.Value.Split(',');
            // Values have the form "md5,size"; entries with fewer than two fields are skipped.
            if (subItems != null && subItems.Length >= 2)
            {
                HotUpdateFileInfo info = new HotUpdateFileInfo();
                info.md5 = subItems[0];
                
                // 后台管理工具没有fileSize的信息时候 subItems[1]==""
                // 此时跳过该文件
                if(!string.IsNullOrEmpty(subItems[1]))
                {
                    // A non-numeric size makes int.Parse throw; an empty or non-positive size
                    // skips the entry.
                    info.fileSize = int.Parse(subItems[1]);
                }

                if( info.fileSize <= 0 )
                {
                    Debug.Log("ParseVersionFileInfo fileSize <= 0 :" + subItems[0]);
                    continue;
                }
                
                info.downloadName = keyValue.Key;
                // Two keys reducing to the same name make Add throw. Example: value "<md5>,2048"
                // stores size 2048 with download name "cochgame_v1.ipk".
                dict.Add(realFileName, info);
            }
        }
    }

    private void CompareVersion()
    {
        fileInfo2Update.Clear();
        m_hotUpdateFileSizeSum = 0;

        // Queues each server file that is missing locally or whose MD5 differs, ignoring case.
        // Local files absent from the server list are left alone. Example: changed files of 300
        // and 700 bytes give a sum of 1000.
        foreach (KeyValuePair<string, HotUpdateFileInfo> currentItem in m_ServerResFileVersion)
        {
            string serverFileName = currentItem.Key;
            string serverVersionCode = currentItem.Value.md5;
            int serverFileSize = currentItem.Value.fileSize;
            if (!m_LocalResVersion.ContainsKey(serverFileName))
            {
                // 本地无该文件
                fileInfo2Update.Add(serverFileName, serverFileSize);
                m_hotUpdateFileSizeSum += serverFileSize;
            }
            else
            {
                string localVersionCode = m_LocalResVersion[serverFileName].md5;
                if (!serverVersionCode.Equals(localVersionCode, StringComparison.CurrentCultureIgnoreCase))
                {
                    fileInfo2Update.Add(serverFileName, serverFileSize);
                    m_hotUpdateFileSizeSum += serverFileSize;
                }
            }
        }
        
        m_listFileCount = fileInfo2Update.Count;

        foreach( KeyValuePair<string,int> kv in fileInfo2Update )
        {
            LogSystem.Log("2 update: " + kv.Key + " size: " + kv.Value + " downloadName: " + m_ServerResFileVersion[kv.Key].downloadName);
        }

        // DownLoadRes consumes this snapshot from the front, one file per download.
        fileInfo2UpdateKeyList = new List<string>(fileInfo2Update.Keys);

        // The stall timer covers the whole file sequence from here on.
        StartTimeoutCheck();
    }

    /// <summary>
    /// Replaces the file's content with the UTF-8 text, creating the file when missing; any
    /// exception is logged and swallowed.
    /// </summary>
    public static void UpdateLocalVersionFile(string fileSavePath, string savingContent)
    {
        try
        {
            FileStream fileStream = null;
            if (!File.Exists(fileSavePath))
            {
                fileStream = new FileStream(fileSavePath, FileMode.OpenOrCreate);
            }
            else
            {
                fileStream = new FileStream(fileSavePath, FileMode.Truncate);
            }

            byte[] array = Encoding.UTF8.GetBytes(savingContent);
            fileStream.Write(array, 0, array.Length);

            fileStream.Flush();
            fileStream.Close();
        }
        catch (Exception e)
        {
            LogSystem.Log(e.ToString());
        }
    }

    //资源热更新
    private void DownLoadRes()
    {
        // An empty or null list means the game is complete. The server list becomes the local list
        // only here, after every file was saved, so an interrupted update compares again next
        // time. Bundles are loaded only when this game is the one last clicked.
        if (fileInfo2UpdateKeyList == null || fileInfo2UpdateKeyList.Count == 0)
        {
            StopTimeoutCheck();

            m_bDownLoading = false;            
            m_hotUpdateFileSizeSum = 0;
            m_bDownLoadingUI = false;
            
            //本游戏列表资源下载完成
            m_listGameNewVersion.Add(m_nDownLoadingGameID);
            UnityToLua.CallLua("OnDownLoadProgress",m_nDownLoadingGameID,-1);
            UpdateLocalVersionFile(m_pathLocalVersionFile, m_strServerGameVersion);

            if(m_nDownLoadingGameID == UnityToLuaGCFrame.m_iLastClickedGameId)
            {
                LogSystem.Log("DownLoadResEnd:" + m_nDownLoadingGameID);
                AssetsBundleControl.m_nGameID = m_nDownLoadingGameID;
                AssetsBundleControl.m_bLoadGameAB = true;
            }
            
            return;
        }

        m_curDownloadingfile = fileInfo2UpdateKeyList[0];
        // Files are fetched one at a time: the callback removes the head, checks and writes it,
        // then calls DownLoadRes for the next. A failed HTTP request never calls back, so only the
        // stall timer ends such an update.
        m_downLoadCoroutine = StartCoroutine(DownLoad(m_assetsUrl + m_ServerResFileVersion[m_curDownloadingfile].downloadName, (w) => 
        {
            // Replies arriving after an abort are ignored.
            if(m_nDownLoadingGameID == 0 || m_bForceStopCurrent)
            {
                return;
            }

            fileInfo2UpdateKeyList.RemoveAt(0);
            m_hotUpdateFileSizeCurrent += fileInfo2Update[m_curDownloadingfile];
            // Resetting downloaded stops Update from counting the finished file twice, since its
            // size is now in m_hotUpdateFileSizeCurrent.
            downloaded = 0;

            // A file whose MD5 differs from the server's list, or that cannot be written, ends the
            // update as a failed download, and the local list stays the old one.
            bool saved = GameCentreUpdate.GetDataMd5(w.Response.Data).Equals(m_ServerResFileVersion[m_curDownloadingfile].md5, StringComparison.OrdinalIgnoreCase)
                && ReplaceLocalRes(m_curDownloadingfile, w.Response.Data);

            httpRequest.Dispose();
            httpRequest = null;
            if (!saved)
            {
                m_bTimeout = true;
                return;
            }
            DownLoadRes();
        }));
    }

    // 写入更新文件
    //替换本地资源文件
    private bool ReplaceLocalRes(string fileName, byte[] data)
    {
        FileStream fileStream = null;
        try
        {
            string savePath = m_strGameAssetPath + fileName;
            // Names that resolve outside the game folder, for example through "..", are refused.
            if (!IsPathInsideFolder(m_strGameAssetPath, savePath))
            {
                LogSystem.Log("ReplaceLocalRes invalid file name: " + fileName);
                return false;
            }

            if (!File.Exists(m_strGameAssetPath + fileName))
            {
                fileStream = new FileStream(m_strGameAssetPath + fileName, FileMode.OpenOrCreate);
            }
            else
            {
                fileStream = new FileStream(m_strGameAssetPath + fileName, FileMode.Truncate);
            }

            fileStream.Write(data, 0, data.Length);

            fileStream.Flush();
            fileStream.Close();
            return true;
        }
        catch (Exception e)
        {
            LogSystem.Log(e.ToString());
            return false;
        }
        finally
        {
            // Closing in finally also covers a failed Write; a second Close after success has no
            // effect.
            if (fileStream != null)
            {
                fileStream.Close();
            }
        }
    }

    private static bool IsPathInsideFolder(string folder, string path)
    {
        // Both paths are made absolute. A separator is appended so a root of "/a/game1" does not
        // accept "/a/game10/x". The comparison is ordinal, so a case difference counts as outside.
        string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
        {
            root += Path.DirectorySeparatorChar;
        }
        string full = Path.GetFullPath(path);
        return full.StartsWith(root, StringComparison.Ordinal);
    }

    /// <summary>
    /// Request for the file in flight; the DownLoadRes callback disposes it.
    /// </summary>
    HTTPRequest httpRequest;
    /// <summary>
    /// Kept so the abort path in Update can stop the running download.
    /// </summary>
    Coroutine m_downLoadCoroutine;
    //动态更新，下载
    public delegate void HandleFinishDownload(HTTPRequest www);
    IEnumerator DownLoad(string url,HandleFinishDownload finishFun)
    {
        // 开始解析域名IP
        string newAssetsUrl;
        string hostname;
        UnityToLua.GetIpByHTTPDNSAsync(url,out newAssetsUrl,out hostname);

        Uri uri = new Uri(newAssetsUrl);
        httpRequest = new HTTPRequest(uri);

        // Feeds downloaded, which Update adds into the overall progress.
        httpRequest.OnProgress = (request, _downloaded, _downloadLength) => {
            downloaded = _downloaded;
            downloadLength = _downloadLength;
        };
        httpRequest.AddHeader("Host", hostname);
        httpRequest.Send();

        yield return StartCoroutine(httpRequest);

        // finishFun runs only on success; any other outcome ends here without a call.
        if(httpRequest.State == HTTPRequestStates.Finished && httpRequest.Response.IsSuccess)
        {
            finishFun(httpRequest);
        }
    }
    #endregion
}
