/*
 * Loads encrypted Unity asset bundles for a hall and for individual games, and extracts text
 * assets from them to files under the application path. Update polls static flags set elsewhere:
 * ReLoadAssets starts LoadAssets for the hall, and m_bLoadGameAB starts either a game load or an
 * unload back to the hall, based on m_nGameID. A game load runs LoadGameAssetBundle together with
 * a 15-second timeout coroutine, and whichever finishes first stops the other by name.
 * LuaConst.luaDir is shared global state. Methods switch it with SetLuaPath and reset it to the
 * root with SetLuaPath(0) afterwards, so paths built from it depend on call order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using LuaInterface;

public class AssetsBundleControl : MonoBehaviour
{

    /// <summary>
    /// Reset to false on each game load request; nothing in this class sets it back to true.
    /// </summary>
    public bool m_bLoadGameAssetsHadDone = false;
    /// <summary>
    /// One-shot request flag read and cleared by Update, so each set triggers at most one load or
    /// unload.
    /// </summary>
    public static bool m_bLoadGameAB=false;
    /// <summary>
    /// Game to load when m_bLoadGameAB is consumed; 0 means unload game bundles and return to the
    /// hall. The timeout also resets it to 0.
    /// </summary>
    public static int m_nGameID=0;
    /// <summary>
    /// Overwritten by UnPackGameFiles when it extracts a file whose output path contains
    /// unitytolua.lua.
    /// </summary>
    public static string m_strGameLuaEntry = "unitytolua.lua";
    public UnityToLua UTL;
    public string AssetsPath;
    // 游戏资源存储路径
    public string GameAssetsPath;

    //中心 user res res4 assets
    public string CenterAssetsPath;
    public static readonly string strBasicUISName = "basic_uis";
    /// <summary>
    /// Static per-game record of extraction, so a game's files are written at most once per process
    /// unless the entry is removed.
    /// </summary>
    private static Dictionary<int, bool> m_dicHasUnpackedGame = new Dictionary<int, bool>();

    /// <summary>
    /// Set externally; Update only acts on it while finish is true, so a second request during a
    /// hall load waits.
    /// </summary>
    public static bool ReLoadAssets = false;
    /// <summary>
    /// Hall bundles keyed by file name without ".u3d", for example "tolualua.u3d" becomes
    /// "tolualua"; a reload replaces entries with the same key.
    /// </summary>
    public static Dictionary<string, AssetBundle> AssetsDic = new Dictionary<string, AssetBundle>();
    public static Dictionary<string, AssetBundle> GameAssetsDic = new Dictionary<string, AssetBundle>();

    /// <summary>
    /// Game manifest bundles keyed by their full path; LoadGameAssetBundle uses the key to skip a
    /// repeated load.
    /// </summary>
    public Dictionary<string, AssetBundle> GameABManiFest = new Dictionary<string, AssetBundle>();

    /// <summary>
    /// Kept as a field so the request currently loading in LoadAssets is reachable outside the
    /// coroutine.
    /// </summary>
    public AssetBundleCreateRequest bundleHallLoadRequest;
    private List<string> luaFiles = new List<string>();
    public string GetGameAssetPath(int nGameId)
    {
        // Depends on the current LuaConst.luaDir, so the result differs after SetLuaPath(n) with n
        // > 0.
        return LuaConst.luaDir + nGameId + "/";
    }

    private bool IsInWindowsEditor()
    {
        return false;
    }

    //卸载游戏内场资源
    void UnLoadGameAssetsBundle()
    {

        // Unload(false) frees the bundle data but leaves objects already loaded from it alive.
        foreach (KeyValuePair<string, AssetBundle> entry in GameAssetsDic)
        {
            if (entry.Value != null)
            {
                entry.Value.Unload(false);
            }
        }

        foreach (KeyValuePair<string, AssetBundle> entry in GameABManiFest)
        {
            if (entry.Value != null)
            {
                entry.Value.Unload(false);
            }
        }


        GameABManiFest.Clear();
        GameAssetsDic.Clear();

        // The game's messagetag extraction writes to the same application-path files as the
        // hall's, so the hall copies are written again before returning.
        if (!IsInWindowsEditor())
        {
            ReUnPackGameCenterFile();
        }
        //此处需要回到大厅 加载大厅的tolua脚本  资源全部释放 除了大厅资源
        UTL.BackToGameCenter();
    }

    IEnumerator CheckLoadGameAssetsTimeOut()
    {
        // Waits 15 seconds; if LoadGameAssetBundle finishes first, it stops this coroutine by
        // name, so the code below never runs.
        yield return new WaitForSeconds(15);//默认是15秒超时
        UnityToLuaGCFrame.HideMessageBlackPanel();
        // LoadGameAssetBundle is started by name, so this name-based stop reaches it.
        StopCoroutine("LoadGameAssetBundle");
        UnityToLua.CallLua("LoadGameAssetsFail");
        // Resetting the ID means a later m_bLoadGameAB with no new ID unloads instead of retrying.
        m_nGameID = 0;
        foreach (KeyValuePair<string, AssetBundle> entry in GameAssetsDic)
        {
            if (entry.Value != null)
            {
                entry.Value.Unload(false);
            }
        }

        foreach (KeyValuePair<string, AssetBundle> entry in GameABManiFest)
        {
            if (entry.Value != null)
            {
                entry.Value.Unload(false);
            }
        }

        GameABManiFest.Clear();
        GameAssetsDic.Clear();
    }


    //解压缩的方式只能是 文件流不能是url  加载AB从内存中 AB不能二进制 
    IEnumerator LoadGameAssetBundle(string url)  //只使用MenifastManifest 
    {
        // The manifest bundle is keyed by its full path; a second request for the same path only
        // ends its own timeout and loading panel.
        if (GameABManiFest.ContainsKey(url))
        {
            UnityToLuaGCFrame.HideMessageBlackPanel();
            StopCoroutine("CheckLoadGameAssetsTimeOut");
            yield break;
        }
        // The manifest is read synchronously from decrypted file bytes; if the bundle does not
        // load, the method ends without hiding the panel, leaving the timeout to clean up.
        AssetBundle ab_StreamingAsset =AssetBundle.LoadFromMemory(EncryptionFile.LoadEncryption(url));
        if (ab_StreamingAsset)
        {
            // The manifest asset lists every bundle name relative to GameAssetsPath.
            AssetBundleManifest manifest = ab_StreamingAsset.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            GameABManiFest.Add(url, ab_StreamingAsset);


            string[] strs = manifest.GetAllAssetBundles();
            for (int i = 0; i < strs.Length; ++i)
            {
               
                // Each bundle is decrypted and loaded one at a time; the yield lets frames
                // continue between bundles, and the timeout can stop the sequence midway.
                AssetBundleCreateRequest bundleLoadRequest = AssetBundle.LoadFromMemoryAsync(EncryptionFile.LoadEncryption(GameAssetsPath+ strs[i]));
                yield return bundleLoadRequest;
                AssetBundle ab_Cur = bundleLoadRequest.assetBundle;
                if (ab_Cur)
                {
                    string keyname = strs[i].Replace(".u3d", string.Empty);
                    if (GameAssetsDic.ContainsKey(keyname))
                    {
                        GameAssetsDic[keyname] = ab_Cur;
                    }
                    else
                    {
                        GameAssetsDic.Add(keyname, ab_Cur);
                    }
                }
            }


            if (IsInWindowsEditor())
            {
                Debug.Log("编辑器模式！！！！");
                UnityToLuaGCFrame.HideMessageBlackPanel();
                StopCoroutine("CheckLoadGameAssetsTimeOut");
                UTL.InitGameLua();
                yield break;
            }
            string messagetag = PlayerPrefs.GetString("messagetag");
            UnPackTag(GameAssetsDic["messagetag"]);
            // Stores the manifest's hash for the messagetag bundle so later code can compare the
            // extracted tag files against it.
            PlayerPrefs.SetString("messagetag", manifest.GetAssetBundleHash("messagetag").ToString());
            UnityToLuaGCFrame.HideMessageBlackPanel();
            // The timeout must be stopped before game Lua starts, or it would unload the bundles
            // 15 seconds after the request.
            StopCoroutine("CheckLoadGameAssetsTimeOut");
            UTL.InitGameLua();
        }

    }


    // Use this for initialization
    void Awake()
    {
        // Starts with luaDir at the application root, so paths built in Update and LoadAssets
        // begin from it.
        SetLuaPath(0);

        if (Application.platform == RuntimePlatform.Android)
        {
            AssetsPath = Application.streamingAssetsPath + "/";
            
        }
        else
        {
            AssetsPath = Application.streamingAssetsPath + "/";

        }

    }


    /// <summary>
    ///重新解压缩大厅运行文件 
    /// </summary>
    public void ReUnPackGameCenterFile()
    {
        //此处强行解压缩资源是出于对Hash值计算正确性的考虑 因为内场的解压缩会覆盖这个文件 为了保证 hash 验证 强制更新一次
        UnPackTag(AssetsDic["_messagetag"]);

    }

    /// <summary>
    /// The bundle name passed to LoadEncryption together with the bytes is "basic_uis.u3d";
    /// LoadAssets skips this name so it is not loaded twice from disk.
    /// </summary>
    public void LoadBasicAssets(byte[] filebyte)
    {
        AssetBundle acb = AssetBundle.LoadFromMemory(EncryptionFile.LoadEncryption(strBasicUISName + ".u3d", filebyte));
        if (acb)
        {
            if (AssetsDic.ContainsKey(strBasicUISName))
            {
                AssetsDic[strBasicUISName] = acb;
            }
            else
            {
                AssetsDic.Add(strBasicUISName, acb);
            }
        }

    }




    /// <summary>
    /// 加载资源
    /// </summary>
    /// <returns></returns>
    IEnumerator LoadAssets()
    {

        // 数据更新联测
        string[] strs_LoadAssets = null;
        // Source order: server version list, then locally saved version list, then the hall
        // manifest names in GameCentreInit; only the bundle names (dictionary keys) are used.
        if (GameCentreUpdate.Instance.m_ServerResFileVersion.Count > 0)
        {
            //获取到服务器版本列表 加载
            List<string> tempList = new List<string>(GameCentreUpdate.Instance.m_ServerResFileVersion.Keys);
            strs_LoadAssets = tempList.ToArray();
        }
        else if (GameCentreUpdate.Instance.m_LocalResVersion.Count > 0)
        {
            //获取不到服务器版本 加载本地版本资源
            List<string> tempList = new List<string>(GameCentreUpdate.Instance.m_LocalResVersion.Keys);
            strs_LoadAssets = tempList.ToArray();
        }
        else
        {
            //获取不到服务器和 本地保存的资源列表  应该不会到这一步
            //加载本地目录中的大厅资源
            strs_LoadAssets = GameCentreInit.s_strsHallStreamingAssetsManif;
        }

        if (strs_LoadAssets != null)
        {
            Debug.Log("LoadAssets:" + MethodLibrary.ArrayToString<string>(strs_LoadAssets));
            // Built from luaDir with a literal 1, matching SetLuaPath(1), so it assumes luaDir is
            // at the root here.
            CenterAssetsPath = LuaConst.luaDir + 1 + "/";
            string bundlePath = CenterAssetsPath;
            for (int i = 0; i < strs_LoadAssets.Length; i++)
            {
                // For example "basic_uis.u3d" strips to "basic_uis", compares equal and is
                // skipped.
                if (string.Compare(strs_LoadAssets[i].Replace(".u3d", string.Empty), strBasicUISName) == 0)
                {
                    continue;
                }
                // The first pass only records file sizes for the progress display; a missing file
                // is logged here but still attempted in the second pass.
                FileInfo fi = new FileInfo(bundlePath + strs_LoadAssets[i]);
                if (fi.Exists)
                {
                    HallLoadingProgress.Instance.AddBundleInfo(strs_LoadAssets[i], fi.Length);
                }
                else
                {
                    LogSystem.Log("LoadAssets error bundle not exist: " + bundlePath + strs_LoadAssets[i]);
                }
            }

            //开启计时器开始统计
            HallLoadingProgress.Instance.StartLoading();

            for (int i = 0; i < strs_LoadAssets.Length; i++)
            {
                if (string.Compare(strs_LoadAssets[i].Replace(".u3d", string.Empty), strBasicUISName) == 0)
                {
                    continue;
                }

                Debug.Log("111111" + strs_LoadAssets[i]);

                //传给签名加密方法
                string path = strs_LoadAssets[i];

                bundleHallLoadRequest = AssetBundle.LoadFromMemoryAsync(EncryptionFile.LoadEncryption(bundlePath + path));
                HallLoadingProgress.Instance.StartLoadABundle(strs_LoadAssets[i]);
                yield return bundleHallLoadRequest;
                AssetBundle ab_Cur = bundleHallLoadRequest.assetBundle;
                // A failed load leaves any earlier bundle under that key in place, and progress is
                // still marked finished.
                if (ab_Cur)
                {
                    string keyname = strs_LoadAssets[i].Replace(".u3d", string.Empty);
                    if (AssetsDic.ContainsKey(keyname))
                    {
                        AssetsDic[keyname] = ab_Cur;
                    }
                    else
                    {
                        AssetsDic.Add(keyname, ab_Cur);
                    }
                }
                HallLoadingProgress.Instance.FinishLoadABundle(strs_LoadAssets[i]);
            }

            yield return new WaitForSeconds(0.05f);

            if (IsInWindowsEditor())
            {
                Debug.Log("编辑器模式！！！！");
                UTL.InitLua();
                yield break;
            }
            string messagetag = PlayerPrefs.GetString("_messagetag");
            // Requires bundles named _messagetag, _luascripts and tolualua in the list; a missing
            // one throws here, before finish is set.
            UnPackTag(AssetsDic["_messagetag"]);
            // Lua scripts are then found inside these bundles by LuaFileUtils rather than read
            // from disk.
            LuaFileUtils.Instance.AddSearchBundle(AssetsDic["_luascripts"]);
            LuaFileUtils.Instance.AddSearchBundle(AssetsDic["tolualua"]);

            finish = true;//上面的需要等带解压缩写入完成后再赋值 
                          //user lua init

            SetLuaPath(1);//这里是大厅
            UTL.InitLua();
            SetLuaPath(0);
        }
        else
        {
            GameCentreUpdate.ShowErrByMessageBox("加载资源文件列表异常!", true);
        }
    }

    /// <summary>
    /// Guard against overlapping hall loads: cleared when LoadAssets starts and set again only
    /// after its bundles are registered.
    /// </summary>
    bool finish = true;
    void Update()
    {
        if (ReLoadAssets && finish)
        {

            finish = false;
            ReLoadAssets = false;
            // Both flags are cleared before the coroutine starts, so one request yields one load.
            StartCoroutine(LoadAssets());
        }

        //加载游戏assetbundle
        if (m_bLoadGameAB)
        {
            m_bLoadGameAB = false;
            //根据ID判断是否需要释放资源
            if (m_nGameID == 0)
            {
                UnLoadGameAssetsBundle();
                return;
            }
            string strPre = string.Empty;
            if (Application.platform == RuntimePlatform.Android)
            {
                strPre = LuaConst.luaDir;
            }
            else
            {
                strPre = LuaConst.luaDir;
            }

            // For ID 5 with luaDir at root P/, this is P/5/, and the manifest path becomes P/5/
            // plus STREAMING_ASSETS_NAME.
            GameAssetsPath = strPre + m_nGameID + "/";
            m_bLoadGameAssetsHadDone = false;

            //15秒超时判断
            StartCoroutine("CheckLoadGameAssetsTimeOut");
            UnityToLuaGCFrame.ShowMessageBlackPanel(FrameTips.m_strLoadingGameFile, 60);

            StartCoroutine("LoadGameAssetBundle", GameAssetsPath + GameCentreInit.STREAMING_ASSETS_NAME);

        }
    }

    private void UnPack(AssetBundle AB)
    {

        SetLuaPath(1);
        string[] strs = AB.GetAllAssetNames();

        Debug.Log("UnPack :" + strs.Length + "\n" + MethodLibrary.ArrayToString<string>(strs));
        for (int i = 0; i < strs.Length; i++)
        {
            // Start of the relative directory inside the asset name, measured from the first
            // slash; the directory part is then taken up to and including the last slash.
            int index = strs[i].IndexOf("/") + 9;

            int lastPos = strs[i].LastIndexOf("/");

            // 获取文件名字
            String filename = strs[i].Substring(lastPos + 1, strs[i].Length - lastPos - 1);

            // 路径（带/）
            String relpath = LuaConst.luaDir + strs[i].Substring(index + 1, lastPos - index);
            if (!Directory.Exists(relpath))
            {
                Debug.Log("--CreateDirectory:" + "==>" + relpath);
                Directory.CreateDirectory(relpath);
            }

            //文件相对路径
            String outfile = relpath + filename.Remove(filename.IndexOf(".")) + ".lua";
            if (File.Exists(outfile))
            {
                File.Delete(outfile);
            }

            TextAsset txtasset = AB.LoadAsset(filename, typeof(TextAsset)) as TextAsset;

            String para = relpath + filename;
            // The bytes are written under the asset's own name, then renamed to the .lua name; the
            // earlier delete keeps File.Move from failing on an existing target.
            File.WriteAllBytes(para, txtasset.bytes);
            File.Move(para, outfile);
            if (i <= 3)
            {
                Debug.Log("File.Move textpath:" + "==>" + filename + "   luapath   " + outfile);
            }
        }

        SetLuaPath(0);
    }

    #region  UnPackLua
    private void UnPackToluaLua(AssetBundle AB)
    {

        SetLuaPath(1);
        string[] strs = AB.GetAllAssetNames();

        Debug.Log("UnPackToluaLua :" + strs.Length + "\n" + MethodLibrary.ArrayToString<string>(strs));
        // Asset names are expected to start with this prefix; the rest up to the last slash
        // becomes the subdirectory below luaDir.
        int luaLen = "assets/lua_bytes/".Length;
        for (int i = 0; i < strs.Length; i++)
        {

            // 找到最后的斜杠
            int lastPos = strs[i].LastIndexOf("/");

            // 获取文件名字
            String filename = strs[i].Substring(lastPos + 1, strs[i].Length - lastPos - 1);

            // 路径（带/）
            String relpath = LuaConst.luaDir + strs[i].Substring(luaLen, lastPos - luaLen);
            if (!Directory.Exists(relpath))
            {
                Debug.Log("--CreateDirectory:" + "==>" + relpath);
                Directory.CreateDirectory(relpath);
            }

            //文件相对路径
            String outfile = relpath + "/" + filename.Remove(filename.IndexOf(".")) + ".lua";
            if (File.Exists(outfile))
            {
                File.Delete(outfile);
            }

            TextAsset txtasset = AB.LoadAsset(filename, typeof(TextAsset)) as TextAsset;

            String para = relpath + filename;
            File.WriteAllBytes(para, txtasset.bytes);
            File.Move(para, outfile);
            if (i <= 3)
            {
                Debug.Log("File.Move textpath:" + "==>" + filename + "   luapath   " + outfile);
            }
        }
        SetLuaPath(0);
    }

    private void UnPackGameFiles(AssetBundle AB)
    {
        // Skipped when this game ID was already extracted in this process.
        if (m_dicHasUnpackedGame.ContainsKey(m_nGameID) && m_dicHasUnpackedGame[m_nGameID])
        {
            return;
        }
        //设置路径
        SetLuaPath(m_nGameID);
        string[] strs = AB.GetAllAssetNames();
        for (int i = 0; i < strs.Length; i++)
        {
            int indexGameJs = strs[i].IndexOf("/") + 9;

            // 找到最后的斜杠
            int lastPos = strs[i].LastIndexOf("/");

            // 获取文件名字
            String filename = strs[i].Substring(lastPos + 1, strs[i].Length - lastPos - 1);

            // 路径（带/）
            String relpath = LuaConst.luaDir + strs[i].Substring(indexGameJs + 1, lastPos - indexGameJs);
            if (!Directory.Exists(relpath))
            {
                Directory.CreateDirectory(relpath);
            }

            //文件相对路径
            String outfile = relpath + filename.Remove(filename.IndexOf(".")) + ".lua";
            if (File.Exists(outfile))
            {
                File.Delete(outfile);
            }

            // Records the path of the game's entry script, with the extension changed to ".lua",
            // for use in place of the default.
            if (outfile.IndexOf("unitytolua.lua") != -1)
            {
                m_strGameLuaEntry = strs[i].Substring(indexGameJs + 6);
                m_strGameLuaEntry = m_strGameLuaEntry.Remove(m_strGameLuaEntry.IndexOf("."));
                m_strGameLuaEntry = m_strGameLuaEntry + ".lua";
            }
            TextAsset txtasset = AB.LoadAsset(filename, typeof(TextAsset)) as TextAsset;

            String para = relpath + filename;
            File.WriteAllBytes(para, txtasset.bytes);
            File.Move(para, outfile);
        }

        //在资源解压缩完成后立即释放资源
        AB.Unload(true);

        m_dicHasUnpackedGame[m_nGameID] = true;

        //设置路径
        SetLuaPath(0);

    }
    #endregion
    /// <summary>
    /// Writes each text asset's bytes, keeping its file name and extension, directly into the
    /// application path, overwriting existing files; it always returns true if no exception is
    /// thrown.
    /// </summary>
    private bool UnPackTag(AssetBundle AB)
    {

        string[] strs = AB.GetAllAssetNames();
        for (int i = 0; i < strs.Length; i++)
        {
            // 找到最后的斜杠
            int lastPos = strs[i].LastIndexOf("/");

            // 获取文件名字
            String filename = strs[i].Substring(lastPos + 1, strs[i].Length - lastPos - 1);

            // 路径（带/）
            String relpath = MethodLibrary.ApplicationPath() + "/";

            TextAsset txtasset = AB.LoadAsset(filename, typeof(TextAsset)) as TextAsset;

            String para = relpath + filename;
            File.WriteAllBytes(para, txtasset.bytes);

        }
        return true;

    }


    
    #region  LUA路径
    /// <summary>
    /// 游戏lua工程的lua文件路径
    /// </summary>
    /// <param name="nGameID">大于0时使用对应ID的子目录，否则使用根目录</param>
    public static void SetLuaPath(int nGameID = 0)
    {
        if (nGameID > 0)
        {
            // Changes global state read by every path built from LuaConst.luaDir; for ID 3 the
            // result is ApplicationPath() + "/3/".
            LuaConst.luaDir = MethodLibrary.ApplicationPath() + "/" + nGameID + "/";
        }
        else
        {
            LuaConst.luaDir = MethodLibrary.ApplicationPath()+"/";
        }
    }

    #endregion 

    public static string GetStreamingAssetsWWWPath()
    {
        return Application.streamingAssetsPath + "/";
    }

    #region wwww资源
    public delegate void HandleFinishDownload(WWW www);
    /// <summary>
    /// A static coroutine; the caller must run it with StartCoroutine. The WWW is disposed right
    /// after finishFun returns, so the callback has to copy out whatever it needs.
    /// </summary>
    public static IEnumerator LoadWWWAssets(string url, HandleFinishDownload finishFun)
    {
        WWW www = new WWW(url);
        yield return www;
        if (finishFun != null)
        {
            finishFun(www);
        }
        www.Dispose();
    }


    #endregion

}
