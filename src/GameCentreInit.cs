/*
 * Copies the preset asset bundles from StreamingAssets into writable per-ID asset folders, one ID
 * at a time: Hall, then Game, then Game2 when a second game is preset. Update starts the next ID
 * only while no copy is in progress. For each ID the manifest bundle is decrypted and read to
 * build a file list, and the files are fetched one by one with WWW and written through
 * GameCentreUpdate.ReplaceLocalRes while hall progress is updated. Init must run first, because it
 * creates the component and sets m_assetPath.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
public class GameCentreInit : MonoBehaviour
{

    public static GameCentreInit Instance;

    public static string pathGC = Application.dataPath + "/StreamingAssets/" + 1 + "/";
    public static readonly string STREAMING_ASSETS_NAME = "StreamingAssets.u3d";

    public static readonly string UPDATE_ASSETS_LIST = "AssetsList.ini";

    private static GameObject m_gameObject = null;

    /// <summary>
    /// Copying starts with the hall folder.
    /// </summary>
    private static AssetInitID m_enAssetInitID = AssetInitID.AssetInitID_Hall;
    private static bool m_bHasFinishedAssetInit = false;

    /// <summary>
    /// True from StartCopyOneAssetID until SetNextAssetInitID, which keeps Update from starting a
    /// second copy.
    /// </summary>
    private bool m_bInProcess = false;
    /// <summary>
    /// Share of the progress bar for each ID: 0.5, or 0.33 when a second game is preset.
    /// </summary>
    private static float m_ProgressPerGame = 0.5f;

    private string m_pathLocalVersionFile = string.Empty;
	public static string[] s_strsHallStreamingAssetsManif = null;
    private Dictionary<string, string> AssetResVersion = new Dictionary<string, string>();
    public List<string> m_assetFileList2Copy = new List<string>();

    public static string m_assetPath = string.Empty;

    //刚刚开始copy资散，总共需要copy的文件数
    private int m_assetFile2CopyCount = 0;
    /// <summary>
    /// Progress already credited to completed IDs; each file copy adds a fraction on top of it.
    /// </summary>
    private float m_CurAssetIDProgress = 0;
    private WWW m_wwwAssetCopy;
    public AssetBundleCreateRequest bundleCR;

    public delegate void HandleFinishDownload(WWW www);

    public static void Init(GameObject gameObject)
    {
        m_gameObject = gameObject;
        if (GameCentreInit.Instance == null)
        {
            GameCentreInit.Instance = m_gameObject.AddComponent<GameCentreInit>();
        }
        if (GameCentreUpdate.s_bPreset2ndGame)
            m_ProgressPerGame = 0.33f;

        m_assetPath = Application.streamingAssetsPath + "/";
    }
    public void Update()
    {
        // Stops driving copies once initialisation has finished or the ID has reached End.
        if (Instance != null && !m_bHasFinishedAssetInit && m_enAssetInitID != AssetInitID.AssetInitID_End)
        {
            CopySubfoldersInTurn();
        }
    }

    private void CopySubfoldersInTurn()
    {
        if (!m_bInProcess)
            StartCopyOneAssetID();
    }

    /// <summary>
    /// 设置下一个文件夹应进行资源拷贝
    /// </summary>
    private void SetNextAssetInitID()
    {
        Debug.Log(" SetNextAssetInitID  m_enAssetInitID: " + (int)m_enAssetInitID);
        // Example without a second game: Hall done gives 0.5, and Game done calls FinishAssetInit,
        // which sets 1. With a second game: 0.33, 0.66, then Game2 done gives 1.
        m_bInProcess = false;
        if ((int)m_enAssetInitID == 0)
            m_enAssetInitID = AssetInitID.AssetInitID_Hall;
        else if (m_enAssetInitID == AssetInitID.AssetInitID_Hall)					//大厅Res拷贝完成
        {
            m_enAssetInitID = AssetInitID.AssetInitID_Game;
            m_CurAssetIDProgress += m_ProgressPerGame;			//0.5 或 0.33
            GameCentreUpdate.SetHallProgress(m_CurAssetIDProgress);
        }
        else if (m_enAssetInitID == AssetInitID.AssetInitID_Game) 				//1号游戏文件Res拷贝完成
        {
            if (GameCentreUpdate.s_bPreset2ndGame)
            {
                m_enAssetInitID = AssetInitID.AssetInitID_Game2;
                m_CurAssetIDProgress += m_ProgressPerGame;			//0.5 + 0.33 或 0.5+0.5
                GameCentreUpdate.SetHallProgress(m_CurAssetIDProgress);
            }
            else
                FinishAssetInit();
        }
        else if (m_enAssetInitID == AssetInitID.AssetInitID_Game2)
        {
            FinishAssetInit();
        }
    }

    //所有预装的文件夹资源拷贝完成
    private void FinishAssetInit()
    {
        m_enAssetInitID = AssetInitID.AssetInitID_End;
        m_CurAssetIDProgress = 1;
        GameCentreUpdate.SetHallProgress(m_CurAssetIDProgress);
        // Leaves the shared asset path pointing at the game-1 folder once every ID is done.
        GameCentreUpdate.m_strGameAssetPath = GameCentreUpdate.ABC.GetGameAssetPath(1);
        m_bHasFinishedAssetInit = true;
    }

    private void StartCopyOneAssetID()
    {
        m_bInProcess = true;
        // The copy callbacks later read this same static path to build the MD5 file path.
        GameCentreUpdate.m_strGameAssetPath = GameCentreUpdate.ABC.GetGameAssetPath((int)m_enAssetInitID);

        // A failure to create the folder is only logged, and copying goes on.
        if (!System.IO.Directory.Exists(GameCentreUpdate.m_strGameAssetPath))
        {
            try
            {
                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(GameCentreUpdate.m_strGameAssetPath);
                dirInfo.Create();
            }
            catch (Exception ex)
            {
                LogSystem.Log("StartCopyOneAssetID Create GameCentreUpdate.m_strGameAssetPath Error: " + ex.Message);
            }
        }

        m_pathLocalVersionFile = GameCentreUpdate.m_strGameAssetPath + UPDATE_ASSETS_LIST;
        // AssetsList.ini is the last file copied for an ID, so its presence means that ID finished
        // earlier and can be skipped. An interrupted copy has no ini yet and is redone.
        if (System.IO.File.Exists(m_pathLocalVersionFile))
        {
            SetNextAssetInitID();
        }
        else
        {
            StartCoroutine(GetManifestFileInAsset());
        }
    }

    private IEnumerator GetManifestFileInAsset()
    {
        LogSystem.Log("GetManifestFileInAsset GetManifestFileInAsset");
        string filePath = AssetsBundleControl.GetStreamingAssetsWWWPath()+(int)m_enAssetInitID + "/" + STREAMING_ASSETS_NAME;
        StartCoroutine(AssetsBundleControl.LoadWWWAssets(filePath,
            new AssetsBundleControl.HandleFinishDownload((WWW w) =>
            {
                // If the manifest bundle does not load, an error box is shown and the chain ends
                // here. m_bInProcess stays true, so Update starts no further ID.
                AssetBundle m_AssetsBundle = AssetBundle.LoadFromMemory(EncryptionFile.LoadEncryption(STREAMING_ASSETS_NAME, (w.bytes)));
                if (m_AssetsBundle == null)
                {
                    GameCentreUpdate.ShowErrByMessageBox("获取安装包预置文件信息失败!", true);
                    return;
                }
                else
                {
                    LogSystem.Log(" AssetsBundle对的 ");
                }
                // 获取文件版本
				AssetBundleManifest assetBundleManifest = (AssetBundleManifest)m_AssetsBundle.LoadAsset("AssetBundleManifest");
				string[] assetsBundlesList = assetBundleManifest.GetAllAssetBundles();						//包括依赖的bundle的总包的资源列表
                Debug.Log((int)m_enAssetInitID + "===GetManifestFileInAsset: " + MethodLibrary.ArrayToString(assetsBundlesList));
                m_assetFileList2Copy.Clear();
                foreach (var ite in assetsBundlesList)
                {
                    // The basic UI bundle is left out of the copy list.
                    if (string.Compare(ite, AssetsBundleControl.strBasicUISName) == 0)
                        continue;

                    LogSystem.Log(ite);
                    m_assetFileList2Copy.Add(ite);
                }
                // Unload(false) frees the bundle but keeps the manifest object already loaded from
                // it.
                m_AssetsBundle.Unload(false);

                m_assetFileList2Copy.Add(STREAMING_ASSETS_NAME);
                // The ini is added last so that it becomes the completion marker checked in
                // StartCopyOneAssetID.
                m_assetFileList2Copy.Add(UPDATE_ASSETS_LIST);
                m_assetFile2CopyCount = m_assetFileList2Copy.Count;
                if (m_enAssetInitID == AssetInitID.AssetInitID_Hall)
                {
                    s_strsHallStreamingAssetsManif = assetsBundlesList;
				}
                CopyOneHallFile();
            })));
        yield break;
    }


    /// <summary>
    /// Copies the head of the list and then calls itself from the download callback, so the files
    /// are copied strictly one after another for every ID. Example: a 0.5 share with 10 files gives
    /// progress 0 + 0.5 × 4 / 10 = 0.2 after four hall files.
    /// </summary>
    private void CopyOneHallFile()
    {
     if (m_assetFileList2Copy.Count == 0)
        {
            LogSystem.Log("CopyOneHallFile 00000");
            SetNextAssetInitID();
            return;
        }
        string file = m_assetFileList2Copy[0];
        string path = m_assetPath + (int)m_enAssetInitID + "/" + file;
        
        StartCoroutine(DownLoad(path, 
            delegate(WWW w)
            {
                GameCentreUpdate.ReplaceLocalRes(file, w.bytes);

                // Records an MD5 only for hall files, and not for the ini, in GameCentreUpdate's
                // local version table.
                if(m_enAssetInitID == AssetInitID.AssetInitID_Hall)
                {
                    HotUpdateFileInfo m_LocalWebVersionInfo = new HotUpdateFileInfo();
                    m_LocalWebVersionInfo.md5 = GameCentreUpdate.GetFileMd5( GameCentreUpdate.m_strGameAssetPath + file);
                    if (file.ToString() != UPDATE_ASSETS_LIST)
                    {
                        GameCentreUpdate.Instance.m_LocalResVersion.Add(file, m_LocalWebVersionInfo);
                    }
                }

                m_assetFileList2Copy.RemoveAt(0);
                GameCentreUpdate.SetHallProgress(m_CurAssetIDProgress + m_ProgressPerGame * (float)(m_assetFile2CopyCount - m_assetFileList2Copy.Count) / m_assetFile2CopyCount);
                CopyOneHallFile();			  
            }));
    }

    /// <summary>
    /// On a WWW error an error box is shown and finishFun is not called, so the copy chain stops.
    /// The WWW is disposed in either case.
    /// </summary>
    private IEnumerator DownLoad(string url, HandleFinishDownload finishFun)
    {
        WWW www = new WWW(url);
        m_wwwAssetCopy = www;
        yield return www;
        if (www.isDone)
        {
            if (www.error != null)
            {
                LogSystem.Log("m_wwwAssetCopy error:" + url + "\n" + m_wwwAssetCopy.error);
                GameCentreUpdate.ShowErrByMessageBox("初始化拷贝运行文件失败!", true);
            }
            else
            {
                if (finishFun != null)
                    finishFun(www);
            }
        }
        www.Dispose();
    }
}

/// <summary>
/// 更新文件信息管理
/// </summary>
public struct HotUpdateFileInfo
{	
    /// <summary>
    ///MD5校验码	
    /// </summary>
    public string md5 { get; set; }

    /// <summary>
    ///文件大小
    /// </summary>
    public int fileSize { get; set; }

    /// <summary>
    ///文件名
    /// </summary>
    public string downloadName { get; set; }
}
