/*
 * Gives Lua scripts static entry points into Unity: choosing and queueing games, loading bundle
 * assets, creating pooled UI objects, account data and Android calls. m_gInGame picks the bundle
 * set, with false reading AssetsDic and true reading GameAssetsDic. packageDic records which
 * resource names were already instantiated into PackageManager, per game id, with 1 for the lobby.
 * It must hold an entry for the id in use before AddToPackge or CreatResouce index it. While in a
 * game, AddToPackgeFromGame records names, and AddToPackgeFromGameEnd later instantiates them one
 * per coroutine step on Instance, which Start sets.
 */
using UnityEngine;
using Kogarasi;
using System.Collections;
using System.Collections.Generic;
using LuaInterface;
using UnityEngine.UI;

public class stTickInfo
{
    public bool bExecuted;
    public float fTime;
    public bool bOnce;
    public int nId;
}

public class stURLInfo
{
    public GameObject TextureObj;
    public System.Action<WWW> backAction;
    public string URL = string.Empty;
    public string backFuncName = string.Empty;
    public string DownloadPath = string.Empty;
}

public class UnityToLuaGCFrame : MonoBehaviour
{
    /// <summary>
    /// Set only on Android, in Start; JavaTest1 and JavaTest2 call through it, so they depend on
    /// that having run.
    /// </summary>
    public static AndroidJavaObject m_JavaActivity;
    /// <summary>
    /// Shared scratch for path.Split; each load call overwrites it.
    /// </summary>
    static string[] nameParts;
    /// <summary>
    /// Set in Start; StartAddToPackge runs its coroutines on this instance.
    /// </summary>
    public static UnityToLuaGCFrame Instance = null;

    public static bool m_gInGame = false;
    /// <summary>
    /// Canvas reference resolution per game id; the first SetGameID for an id stores it, and later
    /// sizes for that id are ignored.
    /// </summary>
    public static Dictionary<int, Vector2> m_gameScale = new Dictionary<int, Vector2>();
    public static int m_iLastClickedGameId = 0;

    /// <summary>
    /// StartAddToPackge sets the current id to true once its queue empties; ids absent here read as
    /// false in HasInittedGamePackage.
    /// </summary>
    public static Dictionary<int, bool> m_dicHasInittedGamePackage = new Dictionary<int, bool>(); // 每个游戏初始化过游戏包

    public static void DestoryAllChildren(Transform tf)
    {
        // Indexing forward works because Object.Destroy defers removal to the end of the frame, so
        // childCount does not shrink during the loop.
        for (int i = 0; i < tf.childCount; ++i)
        {
            GameObject go = tf.GetChild(i).gameObject;
            Object.Destroy(go);
        }
    }

    private void Start()
    {
        Instance = this;

        if (Application.platform == RuntimePlatform.Android)
        {
            Debug.LogError("Start");
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            Debug.LogError("Start1111");
            m_JavaActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
            Debug.LogError("Start22222");
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    void FixedUpdate()
    {

    }


    public static void OpenURL(string _url)
    {
        Application.OpenURL(_url);
    }

    public static void UnityToLuaGCFrameTestLog(string strTest)
    {
        Debug.Log("****UnityToLuaGCFrameTestLog:  " + strTest);
    }


    private static Dictionary<string, Transform> parentsDic = new Dictionary<string, Transform>();
    /// <summary>
    /// Game id to the resource names already instantiated by AddToPackge; id 1 holds lobby
    /// resources. Indexing a missing id throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<int, List<string>> packageDic = new Dictionary<int, List<string>>();
    public static List<string> package2InitKeyList = new List<string>();
    public static Dictionary<string, string> gamePackageNameDic = new Dictionary<string, string>();   // name : assetbundlename

    /// <summary>
    /// A positive id stores its canvas size, then either flags the game for bundle loading or
    /// routes it to the download queue; an id of zero or less flags loading without checks.
    /// AssetsBundleControl.m_nGameID above zero blocks new loads and downloads. Example: game 5
    /// needs an update while game 3 downloads and nothing loads, so 5 is pushed to the download
    /// queue and shown in the download UI.
    /// </summary>
    public static void SetGameID(int nGameId, int nCanvasX = 1920, int nCanvasY = 1080)   // 设置游戏ID  接口
    {
        if (nGameId > 0)
        {
            if (!m_gameScale.ContainsKey(nGameId))
            {
                m_gameScale.Add(nGameId, new Vector2(nCanvasX, nCanvasY));
            }
            if (!GameResUpdate.GameNeedUpdate(nGameId))
            {
                if (AssetsBundleControl.m_nGameID > 0)  // 正在转圈,转圈过程中不做任何操作了
                {
                    return;
                }
                AssetsBundleControl.m_nGameID = nGameId;
                AssetsBundleControl.m_bLoadGameAB = true;
            }
            else
            {
                // Clicking the game already downloading only brings back the download UI; nothing
                // is queued again.
                if (GameResUpdate.m_nDownLoadingGameID == nGameId)  // 正在下载当前这个游戏
                {
                    GameResUpdate.m_bDownLoadingUI = true;
                    m_iLastClickedGameId = nGameId;
                    return;
                }
                else
                {
                    if (AssetsBundleControl.m_nGameID > 0)  // 正在转圈,转圈过程中不做任何操作了
                    {
                        return;
                    }

                    GameResUpdate.PushGameId(nGameId, true);          // 放进下载队列里面
                    GameResUpdate.m_bDownLoadingUI = true;
                    m_iLastClickedGameId = nGameId;
                }
            }
        }
        else // == 0    大厅 游戏 切换
        {
            AssetsBundleControl.m_nGameID = nGameId;
            AssetsBundleControl.m_bLoadGameAB = true;
        }
    }
    /// <summary>
    /// Applies the current game's stored resolution to the root CanvasScaler and the images panel,
    /// empties panel_center and hides panel_down. The size comes from
    /// AssetsBundleControl.m_nGameID, so SetGameID decides it; with no stored size both keep their
    /// values.
    /// </summary>
    public static void PlayGame()
    {
        CanvasScaler canvasScaler = GameObject.Find("UIS/Canvas/").GetComponent<CanvasScaler>();

        if (canvasScaler != null && m_gameScale.ContainsKey(AssetsBundleControl.m_nGameID))
        {
            canvasScaler.referenceResolution = m_gameScale[AssetsBundleControl.m_nGameID];
        }

        RectTransform screenRecTransform = GameObject.Find("UIS/Canvas/Panel/panel_centerfront/images").GetComponent<RectTransform>();
        if (screenRecTransform != null && m_gameScale.ContainsKey(AssetsBundleControl.m_nGameID))
        {
            screenRecTransform.sizeDelta = new Vector2(m_gameScale[AssetsBundleControl.m_nGameID].x, m_gameScale[AssetsBundleControl.m_nGameID].y);
        }

        DestoryAllChildren(GameObject.Find("UIS/Canvas/Panel/panel_center").transform);

        GameObject.Find("UIS/Canvas/Panel/panel_down").SetActive(false);
    }

    /// <summary>
    /// Any exception while instantiating or parsing the position destroys the partial clone and
    /// returns null instead.
    /// </summary>
    public static GameObject CreatGameObject(GameObject obj, string point)
    {
        GameObject go = null;
        try
        {
            go = Object.Instantiate(obj) as GameObject;
            go.transform.position = MethodLibrary.StrToVec3(point);
        }
        catch
        {
            if (go != null)
                Object.Destroy(go);
            go = null;
        }
        return go;
    }


    //------------- java start-------------

    public static int JavaTest1(int a, int b)
    {
        Debug.Log("JavaTest1 a:" + a);
        Debug.Log("JavaTest1 b:" + b);
        int max = 0;

        max = m_JavaActivity.Call<int>("Max", a, b);
        return max;
    }

    public static void JavaTest2()
    {
        Debug.Log("JavaTest2~!!!!!");

        m_JavaActivity.Call("ClickShake");
    }
    
    //------------- java end ------------- 

    public static void AddAccountData(string key, string value)
    {
        // The account methods forward unchanged to AccountManager.AManager.
        AccountManager.AManager.AddAccountData(key, value);
    }

    public static string GetAccountData(string key)
    {
        return AccountManager.AManager.GetAccountData(key);
    }

    public static void SetAccountByteBuffer(string key, LuaByteBuffer buffer)
    {
        AccountManager.AManager.SetAccountByteBuffer(key, buffer);
    }

    public static LuaByteBuffer GetAccountByteBuffer(string key)
    {
        return AccountManager.AManager.GetAccountByteBuffer(key);
    }

    public static bool HasInittedGamePackage()
    {
        // False for ids never seen and for a game whose queue is still being worked through.
        if (m_dicHasInittedGamePackage.ContainsKey(AssetsBundleControl.m_nGameID))
            return m_dicHasInittedGamePackage[AssetsBundleControl.m_nGameID];

        return false;
    }

    /// <summary>
    /// When bUseGCAsset is true, the asset comes from AssetsDic and is recorded under
    /// packageDic[1]; when false, it comes from GameAssetsDic and is recorded under the current
    /// game id. A name already recorded is skipped, so each resource is instantiated and
    /// initialised at most once per id.
    /// </summary>
    public static void AddToPackge(string abName, string resName, bool bUseGCAsset = false)
    {
        GameObject go = null;
        if (bUseGCAsset)
        {
            if (!packageDic[1].Contains(resName))
            {
                go = Instantiate(AssetsBundleControl.AssetsDic[abName].LoadAsset(resName)) as GameObject;

                packageDic[1].Add(resName);
            }
        }
        else
        {
            if (!packageDic[AssetsBundleControl.m_nGameID].Contains(resName))
            {
                go = Instantiate(AssetsBundleControl.GameAssetsDic[abName].LoadAsset(resName)) as GameObject;

                packageDic[AssetsBundleControl.m_nGameID].Add(resName);
            }
        }

        //如果确实有资源被放入缓存则下边初始化流程 如果缓存中已有次资源则不会初始化
        if (null != go)
        {
            // Renaming drops Unity's "(Clone)" suffix, so the object carries the plain resource
            // name.
            go.name = resName;
            PackageManager.InitObj(go);
        }
    }

    public static void AddToPackgeFromGameEnd()
    {
        // Runs only when the current game has an entry that is still false; the queue is rebuilt
        // from every name recorded by AddToPackgeFromGame.
        if (m_dicHasInittedGamePackage.ContainsKey(AssetsBundleControl.m_nGameID) && !m_dicHasInittedGamePackage[AssetsBundleControl.m_nGameID])
        {
            package2InitKeyList = new List<string>(gamePackageNameDic.Keys);
            StartAddToPackge();
        }
    }

    IEnumerator CoroutineAddToPackge(string abName, string resName)
    {
        // The short wait spreads instantiation over frames. With three recorded names the chain
        // runs three times, then marks the game initialised.
        yield return new WaitForSeconds(0.01f);
        AddToPackge(abName, resName);
        // Removed only after AddToPackge, and then the next head is started, so entries are
        // processed strictly in order.
        package2InitKeyList.RemoveAt(0);
        StartAddToPackge();
    }

    static void StartAddToPackge()
    {
        // An empty queue, including one emptied by the coroutine chain, marks the current game as
        // initialised.
        if (package2InitKeyList.Count == 0)
        {
            m_dicHasInittedGamePackage[AssetsBundleControl.m_nGameID] = true;
            Debug.Log(AssetsBundleControl.m_nGameID + "  ------ hasInittedGamePackage ! ");
            return;
        }

        string resKey = package2InitKeyList[0];
        Instance.StartCoroutine(Instance.CoroutineAddToPackge(gamePackageNameDic[resKey], resKey));
    }

    public static void AddToPackgeFromGame(string abName, string resName)
    {
        if (m_gInGame)
        {
            // Recorded only while in a game; a later call for the same resName replaces its bundle
            // name.
            gamePackageNameDic[resName] = abName;
        }
    }

    public static Sprite LoadResouceBySprite(string path)
    {
        // Paths are "bundle/asset": "pics/bg_1" reads asset bg_1 from bundle pics. Only the first
        // two parts are used, and a path with no '/' throws IndexOutOfRangeException.
        nameParts = path.Split('/');
        if (!m_gInGame)
        {
            return AssetsBundleControl.AssetsDic[nameParts[0]].LoadAsset(nameParts[1], typeof(Sprite)) as Sprite;
        }
        else
        {
            return AssetsBundleControl.GameAssetsDic[nameParts[0]].LoadAsset(nameParts[1], typeof(Sprite)) as Sprite;
        }
    }

    public static Texture LoadResouceByTexture(string path)
    {
        nameParts = path.Split('/');
        if (!m_gInGame)
        {
            return AssetsBundleControl.AssetsDic[nameParts[0]].LoadAsset(nameParts[1], typeof(Texture)) as Texture;
        }
        else
        {
            return AssetsBundleControl.GameAssetsDic[nameParts[0]].LoadAsset(nameParts[1], typeof(Texture)) as Texture;
        }
    }

    /// <summary>
    /// Takes a resource from the PackageManager pool or instantiates it, parents it, applies
    /// position, scale and rotation parsed from strings, and activates it. curGameId is 1 in the
    /// lobby and the current game id in a game. bUseGameAsset is true in the lobby or with
    /// bUseGCRes, and then selects AssetsDic; false selects GameAssetsDic. Example: in the lobby,
    /// "ui/btn" uses bundle ui and asset btn, and checks packageDic[1].
    /// </summary>
    public static GameObject CreatResouce(string path, string parentpath, string point, string scale, string rotation, bool worldPositionStays = true, bool bUseGCRes = false)
    {
        RectTransform rectTransform = null;
        nameParts = path.Split('/');
        string abName = string.Empty;
        string resName = string.Empty;

        int curGameId = 0;
        if (m_gInGame)
        {
            curGameId = AssetsBundleControl.m_nGameID;
        }
        else
        {
            curGameId = 1;
        }



        bool bUseGameAsset = (!m_gInGame || bUseGCRes);

        //如果要创建的obj不存在于包中，添加至包
        if (nameParts.Length == 2)
        {
            abName = nameParts[0];
            resName = nameParts[1];
            if (!packageDic[curGameId].Contains(resName))
            {
                AddToPackge(abName, resName, bUseGameAsset);
            }
        }
        else
        {
            // A path with no bundle part is looked up by name in gamePackageNameDic, which only a
            // game fills.
            resName = nameParts[0];
            if (!bUseGameAsset)
            {
                abName = gamePackageNameDic[resName];
            }
            if (!bUseGameAsset && !packageDic[curGameId].Contains(resName))
            {
                AddToPackge(abName, resName);
            }
        }
        //从包中取出obj，如果包中没有，则从工程中创建，并添加至包
        rectTransform = PackageManager.GetObj(resName);

        // No pooled object was returned, so one is instantiated straight from the bundle; this
        // path does not record it in packageDic.
        if (rectTransform == null)
        {
            GameObject go = null;
            if (bUseGameAsset)
            {
                go = Instantiate(AssetsBundleControl.AssetsDic[abName].LoadAsset(resName)) as GameObject;
            }
            else
            {
                go = Instantiate(AssetsBundleControl.GameAssetsDic[abName].LoadAsset(resName)) as GameObject;
            }
            rectTransform = go.GetComponent<RectTransform>();
        }
        // "(Clone)" is removed everywhere in the path before the lookup, so a path with and
        // without it shares one cache entry.
        if (parentpath.Contains("(Clone)"))
            parentpath = parentpath.Replace("(Clone)", "");
        // Parents are cached by path after the first GameObject.Find; a destroyed parent is found
        // again.
        if (!parentsDic.ContainsKey(parentpath) || parentsDic[parentpath] == null)
            parentsDic[parentpath] = GameObject.Find(parentpath).transform;
        rectTransform.transform.SetParent(parentsDic[parentpath], worldPositionStays);
        // Set after SetParent, so position, scale and rotation are relative to the new parent.
        rectTransform.anchoredPosition3D = MethodLibrary.StrToVec3(point);
        rectTransform.transform.localScale = MethodLibrary.StrToVec3(scale);
        rectTransform.transform.localEulerAngles = MethodLibrary.StrToVec3(rotation);
        rectTransform.gameObject.SetActive(true);
        return rectTransform.gameObject;
    }

    public static object LoadResouce(string path)
    {
        nameParts = path.Split('/');

        if (!m_gInGame)
        {
            return AssetsBundleControl.AssetsDic[nameParts[0]].LoadAsset(nameParts[1]);
        }
        else
        {
            return AssetsBundleControl.GameAssetsDic[nameParts[0]].LoadAsset(nameParts[1]);
        }
    }

    public static void ShowMessageBlackPanel(string errMsgText, int nWaitingSec)
    {
        MessageBlackPanel.GetInstance().ShowMessageBlackPanel(errMsgText, nWaitingSec);
    }

    public static void HideMessageBlackPanel()
    {
        MessageBlackPanel.GetInstance().HideMessageBlackPanel();
    }

    public static bool IsDownLoadingGame(int nGameId)
    {
        // True whenever some game is downloading and the download UI flag is set.
        bool isDownloading = (GameResUpdate.m_nDownLoadingGameID != 0 && GameResUpdate.m_bDownLoadingUI);
        LogSystem.Log("IsDownLoadingGame:"+isDownloading);
        return isDownloading;
    }

    public static bool IsLoadingGame()
    {
        return AssetsBundleControl.m_nGameID > 0;
    }
}
