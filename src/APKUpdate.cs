/*
 * Checks whether the installed app's major version is behind the server's and, if so, walks the
 * user through updating. GetAPKVersionFiles reads the local major version and starts a coroutine
 * that fetches the versioned asset list. CompareBigVersion then either hands control to the
 * hall-update phase or reads an install URL from the list's [Option] section. On iOS, a lagging
 * version instead leads to an App Store link read from a local ini file. Elsewhere the package is
 * downloaded with BestHTTP, with progress polled each frame through shared counters, and then
 * installed. MyIniFile supplies the line-based ini parsing that both routes use.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;
using System.Collections.Generic;
using BestHTTP;
using System;
using System.IO;

public class APKUpdate : MonoBehaviour
{
    public delegate void HandleFinishDownload(HTTPRequest www);

    /// <summary>
    /// Set once by Init. Later Init calls keep the first component, even when passed a different
    /// GameObject.
    /// </summary>
    public static APKUpdate Instance;
    private static GameObject m_gameObject;

    /// <summary>
    /// When true, GetAPKVersionFiles uses a fixed local major version of 2 instead of parsing
    /// Application.version.
    /// </summary>
    private static bool m_BigVersionTest = false;
	
	private string m_strInstallURL = string.Empty;
    /// <summary>
    /// Raised while a package download runs. Update polls progress only while it is set, and both
    /// the success callback and the failure branch of DownLoad clear it.
    /// </summary>
    private bool m_bDownloadAPKProgress = false;
    /// <summary>
    /// Last path segment of the install URL. It serves both as the saved resource name for a
    /// download and as the file name for the local-package check.
    /// </summary>
    public static string m_strInstallAPKFileName = string.Empty;
    public static bool m_bQuitAPP = false;

    private Dictionary<string, string> LocalResVersion = new Dictionary<string, string>();
    private Dictionary<string, string> ServerResVersion = new Dictionary<string, string>();


    /// <summary>
    /// Major version of the running app, set by GetAPKVersionFiles. DownLoadAPKVersionFile and
    /// CompareBigVersion compare it with GameCentreUpdate.s_BigVersion, so GetAPKVersionFiles must
    /// run first.
    /// </summary>
    private int m_nLocalGameBigVersion;

    public static void Init(GameObject gameObject)
    {
        m_gameObject = gameObject;
        if (Instance == null)
        {
            Instance = m_gameObject.AddComponent<APKUpdate>();
        }
    }

    public void Update()
    {
        if (m_bDownloadAPKProgress)
        {
            RefreshDownloadProgress();
        }
    }

    private void RefreshDownloadProgress()
    {
        // Guards against division by zero before the first progress report; e.g. 512 of 2048 bytes
        // gives 0.25.
        float progress = downloadLength > 0 ? (float)downloaded / downloadLength : 0;

        Debug.Log("APK RefreshDownloadProgress: "+ progress);

        GameCentreUpdate.SetHallProgress(progress);
    }

    public void GetAPKVersionFiles()
    {
        if (m_BigVersionTest)
        {
            m_nLocalGameBigVersion = 2;
        }
        else
        {
            Debug.Log("GetAPKVersionFiles: ApplicationVersion=" + Application.version);
            // Takes the part before the first dot, e.g. "3.1.0" gives 3. int.Parse throws
            // FormatException if that part is not a number.
            m_nLocalGameBigVersion = int.Parse(Application.version.Split('.')[0]);
        }

        LogSystem.Log("------Application.version: "+ m_nLocalGameBigVersion);

        StartCoroutine(DownLoadAPKVersionFile());
    }

    private IEnumerator DownLoadAPKVersionFile() 
    {
        // app store 更新
        if (MethodLibrary.GetPlatform() == RuntimePlatform.IPhonePlayer && m_nLocalGameBigVersion < GameCentreUpdate.s_BigVersion)
        {
            // Only iOS with an older major version reaches here. The box offers the App Store
            // route, and the coroutine stops without fetching the asset list.
            ShowMessageBox msgBox = new ShowMessageBox("版本已更新，前往APP Store更新下载", false);
            msgBox.SetCallBackOK(() => { OnClickOKUpdateAppStore(msgBox); });
            msgBox.SetCallBackCancel(() => { OnClickCancel(msgBox); });
            yield break;
        }

        GameCentreUpdate.SetLoadingText("获取游戏版本信息...");
        // Inserts the asset version before the extension of the list name, e.g. a list named
        // list.txt at version 5 becomes list_5.txt.
        string curVerFileName = GetFileNameWithVerNumber(GameCentreInit.UPDATE_ASSETS_LIST, GameCentreUpdate.s_AssetsVersion);
        // 获取资源版本信息
        string assetsUrl = GameCentreUpdate.m_strDownLoadAddress + curVerFileName;
        string newAssetsUrl;
        string hostname;
        // Resolves the URL through HTTPDNS into a rewritten URL plus the original hostname. The
        // Host header added below carries that hostname with the request sent to the rewritten
        // address.
        UnityToLua.GetIpByHTTPDNSAsync(assetsUrl, out newAssetsUrl, out hostname);

        Uri uri = new Uri(newAssetsUrl);
        HTTPRequest request = new HTTPRequest(uri);

        request.AddHeader("Host", hostname);

        request.Send();
        // HTTPRequest can be yielded in a coroutine, so this waits until the request completes.
        yield return StartCoroutine(request);

        // Response is only read when the state is Finished; the && short-circuit keeps a request
        // that did not finish from reaching IsSuccess.
        if (request.State == HTTPRequestStates.Finished && request.Response.IsSuccess)
        {
            // The raw text is kept as ini data, and CompareBigVersion reads the install URL from
            // it.
            GameCentreUpdate.m_strServerGameVersion = request.Response.DataAsText;
            CompareBigVersion();
        }
        else
        {
            Debug.Log("DownLoad UPDATE_ASSETS_LIST  error:" + newAssetsUrl);
            GameCentreUpdate.Instance.ShowMessageBlackPanel("未能获取到版本信息！", 1);
            // A failed fetch is not fatal: after the notice, the update flow continues with the
            // hall-update phase.
            GameCentreUpdate.SetGamePhase(GamePhase.GamePhase_HallUpdate);
           
        }

        request.Dispose();
        request = null;
    }

	public void CompareBigVersion()
    {
        // Only a strictly lower local major version triggers an update. Equal or higher versions
        // go on to hall update.
        if (m_nLocalGameBigVersion < GameCentreUpdate.s_BigVersion)
        {
            LogSystem.Log("====APKVersion 版本不一致.Server:" + GameCentreUpdate.s_BigVersion + " Local:" + m_nLocalGameBigVersion);
            // Reads VersionUrl from the [Option] section. If the key is absent, m_strInstallURL is
            // left empty.
            MyIniFile.GetSectionsValue(GameCentreUpdate.m_strServerGameVersion, "Option", "VersionUrl", ref m_strInstallURL);
			
			LogSystem.Log("BigVersion Url:" + m_strInstallURL);
			GameCentreUpdate.SetHallProgress(1.0f);//隐藏更新进度条
            CheckUsingLocalAPKorDownload();
        }
        else
        {
            LogSystem.Log("====APKVersion 版本一致无需更新.Server:" + GameCentreUpdate.s_BigVersion + " Local:" + m_nLocalGameBigVersion);
            GameCentreUpdate.SetGamePhase(GamePhase.GamePhase_HallUpdate);
        }
    }
	
	private void CheckUsingLocalAPKorDownload()
    {
        // An empty URL ends the flow here silently, with no phase change and no message box.
        if (m_strInstallURL == string.Empty)
        {
            return;
        }
        Debug.Log("CheckUsingLocalAPKorDownload m_strInstallURL:" + m_strInstallURL);

        string[] strarr = m_strInstallURL.Split('/');
        if (strarr != null && strarr.Length >= 1)
        {
            // Takes the last '/'-separated segment, e.g. path/game.apk gives game.apk.
            m_strInstallAPKFileName = strarr[strarr.Length - 1];
        }
        else
        {
            LogSystem.Log("Error CheckUsingLocalAPKorDownload m_strInstallURL:" + m_strInstallURL);
            return;
        }

        // ExecInstallAPK later installs from this path, so it must be set before either install
        // route runs.
        m_strLocalInstallFilePath = GameCentreUpdate.m_strGameAssetPath + m_strInstallAPKFileName;
        Debug.Log("DownLoadAPK m_strLocalInstallFilePath:  " + m_strLocalInstallFilePath);

        // A package already on disk is offered for install directly; otherwise the user is asked
        // to download it. Cancelling either box quits the app.
        if (File.Exists(m_strLocalInstallFilePath))
        {
            ShowMessageBox msgBox = new ShowMessageBox("检测到新版本已下载，是否安装？", false);
            msgBox.SetCallBackOK(() => { OnClickOKInstallLocalAPK(msgBox); });
            msgBox.SetCallBackCancel(() => { OnClickCancel(msgBox); });
        }
        else
        {
            ShowMessageBox msgBox = new ShowMessageBox("检测到新版本，是否下载安装？", false);
            msgBox.SetCallBackOK(() => { OnClickOKDown(msgBox); });
            msgBox.SetCallBackCancel(() => { OnClickCancel(msgBox); });
        }
    }

    private void OnClickCancel(ShowMessageBox msgBox)
    {
        Application.Quit();
    }

    public static void OnClickOKInstallLocalAPK(ShowMessageBox msgBox)
    {
        msgBox.OnClickCancel(null);
        ExecInstallAPK(); // 安装APK (安卓系统时否 适配器)
    }

    private static string m_strLocalInstallFilePath  = string.Empty;
    public static readonly string APPSTOREURL_FILENAME = "AppStoreUrl.ini";
    string strLocalAppStoreFilePath = string.Empty;

    WWW wwwLocalAppStoreUrlFile = null;
    public void OnClickOKUpdateAppStore(ShowMessageBox msgBox)
    {
        msgBox.OnClickCancel(null);

        // The existence check uses the plain path, while the WWW load uses the same path with
        // GameCentreUpdate's file prefix added in front.
        strLocalAppStoreFilePath = GameCentreUpdate.ABC.GetGameAssetPath(1) + APPSTOREURL_FILENAME;

        if (!File.Exists(strLocalAppStoreFilePath))
        {
            MessageBlackPanel.GetInstance().ShowMessageBlackPanel("无法找到安装文件,请到AppStore执行更新", 60);
            return;
        }

        strLocalAppStoreFilePath = GameCentreUpdate.GetFilePrefixStr() + GameCentreUpdate.ABC.GetGameAssetPath(1) + APPSTOREURL_FILENAME;

        StartCoroutine(GetLocalAppStoreUrlFile());
    }

    private IEnumerator GetLocalAppStoreUrlFile()
    {
        wwwLocalAppStoreUrlFile = new WWW(strLocalAppStoreFilePath);

        yield return wwwLocalAppStoreUrlFile;

        if (wwwLocalAppStoreUrlFile.isDone)
        {
            if (string.IsNullOrEmpty(wwwLocalAppStoreUrlFile.error))
            {
                string strText = wwwLocalAppStoreUrlFile.text;

                Dictionary<string, string> sectionDic = new Dictionary<string, string>();
                MyIniFile.GetAllSectionsItems(strText, "Url", ref sectionDic);
                // Looks up the running app's bundle identifier among the keys of the [Url]
                // section. With no matching entry, nothing is opened and no message is shown.
                if (sectionDic.ContainsKey(Application.bundleIdentifier))
                {
                    Application.OpenURL(sectionDic[Application.bundleIdentifier]);
                    sectionDic.Clear();
                }
            }
            else
            {
                // Here OK quits the app, just as cancelling does on the other update boxes.
                ShowMessageBox box = new ShowMessageBox("无法找到安装文件,请到AppStore执行更新", true);
                box.SetCallBackOK(() => { OnClickCancel(box); });
            }
        }

        wwwLocalAppStoreUrlFile.Dispose();
    }

    private static void ExecInstallAPK()
    {
		Debug.Log ("ExecInstallAPK: " + m_strLocalInstallFilePath);
			
		m_bQuitAPP = true;

		// Installs from the path built by CheckUsingLocalAPKorDownload; if that has not run, the
		// path is still empty.
		UnityToLua.InstallAPK(m_strLocalInstallFilePath);
    }

    private void OnClickOKDown(ShowMessageBox msgBox)
    {
        msgBox.OnClickCancel(null);
        DownLoadAPK(); //下载 APK
    }

    private void DownLoadAPK()
    {
        // An empty file name means no URL was parsed, so nothing is downloaded.
        if (m_strInstallAPKFileName == string.Empty)
        {
            return;
        }
        Debug.Log("DownLoadAPK m_strInstallURL:" + m_strInstallURL);
		m_bDownloadAPKProgress = true;
		// Resets the bar, which CompareBigVersion filled to 1.0, before download progress starts
		// feeding it.
		GameCentreUpdate.SetHallProgress(0);
		GameCentreUpdate.SetLoadingText("下载新版本安装包...");
		StartCoroutine(DownLoad(m_strInstallURL, delegate(HTTPRequest www)
	    {
            // 下载APK
            m_bDownloadAPKProgress = false;
			// Hands the downloaded bytes to ReplaceLocalRes under the APK file name. On success
			// this callback also disposes the request, because DownLoad disposes it only on
			// failure.
			GameCentreUpdate.ReplaceLocalRes(m_strInstallAPKFileName, www.Response.Data);
            httpRequest.Dispose();
            httpRequest = null;
            ExecInstallAPK(); // 安装APK (安卓系统时否 适配器)
	    }));
    }

    private HTTPRequest httpRequest;
    private int downloaded = 0;
    private int downloadLength = 0;
    /// <summary>
    /// Uses the same HTTPDNS and Host-header steps as DownLoadAPKVersionFile. Unlike it, the
    /// request is kept in a field and progress is recorded in downloaded and downloadLength, which
    /// Update reads each frame.
    /// </summary>
    private IEnumerator DownLoad(string url, HandleFinishDownload finishFun)
    {
        string assetsUrl = url;
        string newAssetsUrl;
        string hostname;
        UnityToLua.GetIpByHTTPDNSAsync(assetsUrl, out newAssetsUrl, out hostname);

        Uri uri = new Uri(newAssetsUrl); 
        httpRequest = new HTTPRequest(uri);
        // Runs as data arrives and only records the byte counts; the UI is updated in
        // RefreshDownloadProgress.
        httpRequest.OnProgress = (HTTPRequest request, int _downloaded, int _downloadLength) => {
            Debug.Log("downloaded:" + downloaded + "/downloadLength:" + downloadLength);
            downloaded = _downloaded;
            downloadLength = _downloadLength;
        };

        httpRequest.AddHeader("Host", hostname);
        httpRequest.Send();
        yield return StartCoroutine(httpRequest);

        if (httpRequest.State == HTTPRequestStates.Finished && httpRequest.Response.IsSuccess)
        {
            // The callback receives the request still open and is responsible for disposing it.
            finishFun(httpRequest);
		}else{
			GameCentreUpdate.ShowErrByMessageBox("下载安装包失败!请重试", true);
			m_bDownloadAPKProgress = false;
			httpRequest.Dispose();
			httpRequest = null;
		}
    }
	
	/// <summary>
	/// Inserts _N before the last dot, e.g. ("list.txt", 5) gives "list_5.txt" and ("a.b.ini", 2)
	/// gives "a.b_2.ini". A null name returns an empty string. A name with no dot makes LastIndexOf
	/// return -1, and Insert then throws ArgumentOutOfRangeException.
	/// </summary>
	public static string GetFileNameWithVerNumber(string fileName, int nVerNumber)
    {
        if (fileName == null)
        {
            return string.Empty;
        }

        string fileNameNew = fileName;
        int index = fileNameNew.LastIndexOf('.');
        string str_version = string.Format("_{0}", nVerNumber);
        fileNameNew = fileNameNew.Insert(index, str_version);
        return fileNameNew;
    }
}

/// <summary>
/// Parses ini text held in a string. Lines are split on '\r' and then trimmed, so \r\n and \r
/// endings both work, but text using only \n is not split into lines.
/// </summary>
public class MyIniFile
{
    /// <summary>
    /// Clears the list, then adds every trimmed line containing both '[' and ']', brackets
    /// included, e.g. "[Option]".
    /// </summary>
    public static void GetAllSections(string fileStrs, ref List<string> strs)
    {
        strs.Clear();

        string[] szStr = fileStrs.Split('\r');

        for (int i = 0; i < szStr.Length; i++)
        {
            if (szStr[i].Contains("[") && szStr[i].Contains("]"))
            {
                strs.Add(szStr[i].Trim());
            }
        }
    }

    /// <summary>
    /// Fills dic with the key=value lines under [sections] up to the next line holding both
    /// brackets. The header line is matched only after the item check, so it is never read as an
    /// item, and a repeat of the same header resumes collection. Keys and values keep any spaces
    /// around '=', so "a = b" gives key "a " and value " b". A repeated key keeps its last value.
    /// </summary>
    public static void GetAllSectionsItems(string fileStrs, string sections, ref Dictionary<string, string> dic)
    {
        dic.Clear();
        string[] szStr = fileStrs.Split('\r');

        bool bChecksection = false;
        for (int i = 0; i < szStr.Length; i++)
        {
            if (bChecksection)
            {
                if (szStr[i].Contains("[") && szStr[i].Contains("]"))
                {
                    bChecksection = false;
                }
                else if (szStr[i].Contains("="))
                {
                    // Only the first '=' splits the key from the value, which may hold more.
                    string[] strKeyValue = szStr[i].Trim().Split(new char[] { '=' }, 2);
                    if (dic.ContainsKey(strKeyValue[0]))
                    {
                        dic[strKeyValue[0]] = strKeyValue[1];
                    }
                    else
                    {
                        dic.Add(strKeyValue[0], strKeyValue[1]);
                    }
                }
            }
            if (szStr[i].Trim().Equals("[" + sections + "]"))
            {
                bChecksection = true;
            }
        }
    }

    /// <summary>
    /// Returns the first line under [sections] that contains key= with that text removed, e.g.
    /// VersionUrl=path/game.apk gives path/game.apk. The value stays empty when no such line
    /// exists.
    /// </summary>
    public static void GetSectionsValue(string fileStrs, string sections, string key, ref string value)
    {
        value = string.Empty;
        string[] szStr = fileStrs.Split('\r');

        bool bChecksection = false;
        for (int i = 0; i < szStr.Length; i++)
        {
            if (bChecksection)
            {
                if (szStr[i].Contains("[") && szStr[i].Contains("]"))
                {
                    bChecksection = false;
                }
                else if (szStr[i].Trim().Length > 0 && szStr[i].Trim().Contains(key + "="))
                {
                    value = szStr[i].Trim().Replace(key +"=", string.Empty);
                    break;
                }
            }
            if (szStr[i].Trim().Equals("[" + sections + "]"))
            {
                bChecksection = true;
            }
        }
    }
}
