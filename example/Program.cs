// The host's part: builds what the hall's scene holds, points the code's server addresses at the
// stand-in server, and runs the engine's frame loop in real time; the fishing scene is loaded over
// the running hall.
//   Example --data DIR --persistent DIR --server URL [--seconds 60]
//   Example --scene fishing --data DIR --persistent DIR --server URL [--game-server 127.0.0.1:8681] [--seconds 60]
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        string data = "out/server", persistent = "out/device", server = "http://127.0.0.1:8680", scene = "hall", game = "127.0.0.1:8681";
        float seconds = 60;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--data": data = args[i + 1]; break;
                case "--persistent": persistent = args[i + 1]; break;
                case "--server": server = args[i + 1].TrimEnd('/'); break;
                case "--seconds": seconds = float.Parse(args[i + 1]); break;
                case "--scene": scene = args[i + 1]; break;
                case "--game-server": game = args[i + 1]; break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }
        Application.dataPath = Path.GetFullPath(data);
        Application.persistentDataPath = Path.GetFullPath(persistent);
        Directory.CreateDirectory(Application.persistentDataPath);
        PointAt(server);
        float end = Time.realtimeSinceStartup + seconds;
        BuildHallScene();
        if (scene == "fishing")
        {
            // Once the hall's scripts have started.
            EngineLoop.Run(seconds, 0.02f, true, () => UnityToLua.luaMgr != null || Application.quitRequested);
            string[] hostPort = game.Split(':');
            LoadFishingScene(hostPort[0], int.Parse(hostPort[1]), server + "/files/Res/Android/login_ad.jpg");
        }
        EngineLoop.Run(end - Time.realtimeSinceStartup, 0.02f, true, () => Application.quitRequested);
        EngineLoop.Quit();
        return 0;
    }

    /// <summary>The current environment's addresses go to the stand-in server; the code's defaults stay for the others.</summary>
    public static void PointAt(string server)
    {
        int env = GameCentreUpdate.s_nURLEnvironment;
        Uri uri = new Uri(server);
        GameCentreUpdate.Configs[env] = new Config("stand-in", server + "/files/", uri.Host, uri.Port, 10000);
        GameCentreUpdate.updateApp_web[env] = server + "/api/";
        GameCentreUpdate.urlUpdateSvrArray[env] = uri.Host + ":" + uri.Port;
        PerfMonitorManager.UploadBugAddress[env] = server + "/Services/api.ashx";
        LogSystem.SetSavePath(Application.persistentDataPath + "/DebugLog.log");
    }

    /// <summary>The hall scene: the UI tree, the game centre's object and the QPWX object.</summary>
    public static GameObject BuildHallScene()
    {
        GameObject panel = BuildPanel();
        Child(panel, "panel_center");
        Child(panel, "panel_down");
        Child(Child(panel, "panel_centerfront"), "images").GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);

        GameObject centre = new GameObject("GameCentre");
        centre.AddComponent<AssetsBundleControl>();
        centre.AddComponent<UnityToLua>();
        centre.AddComponent<UnityToLuaGCFrame>();
        centre.AddComponent<GameCentreUpdate>();
        centre.AddComponent<GameResUpdate>();
        centre.AddComponent<ClientObject>();
        centre.AddComponent<PerfMonitorManager>();
        centre.AddComponent<Main>();
        centre.AddComponent<XcodeSDKManager>();
        centre.AddComponent<AudioSource>();
        centre.AddComponent<SoundControl>();
        centre.AddComponent<JavaInterface>();

        // The device's Java side (the activity the code calls on Android): a stand-in that logs each call.
        UnityToLuaGCFrame.m_JavaActivity = new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");

        GameObject qpwx = new GameObject("QPWX");
        qpwx.AddComponent<QPWX>();
        qpwx.AddComponent<WeiXinUtl>();
        return centre;
    }

    /// <summary>
    /// Loads the fishing panels scene as a single scene load: the hall scene's objects go, those kept
    /// with DontDestroyOnLoad stay. Every login panel connects to the given game server.
    /// </summary>
    public static UIPanelControl LoadFishingScene(string gameHost, int gamePort, string pictureUrl)
    {
        BYLogin.serverIP = gameHost;
        BYLogin.serverPort = gamePort;
        UIPanelControl control = null;
        SceneManager.builders["fishing"] = () => control = BuildFishingScene(pictureUrl);
        SceneManager.LoadScene("fishing");
        return control;
    }

    /// <summary>The fishing panels scene: the UI tree, the panel control, the waiting indicator and the login panel.</summary>
    static UIPanelControl BuildFishingScene(string pictureUrl)
    {
        GameObject panel = BuildPanel();

        GameObject waiting = new GameObject("Waiting", typeof(RectTransform));
        GameObject indicator = Child(waiting, "indicator");
        indicator.SetActive(false);
        waiting.AddComponent<Waiting>().obj = indicator;

        UIPanelControl control = new GameObject("UIPanelControl").AddComponent<UIPanelControl>();
        control.panel_center = Child(panel, "panel_center").transform;
        control.panel_left = Child(panel, "panel_left").transform;
        control.panel_right = Child(panel, "panel_right").transform;
        control.panel_up = Child(panel, "panel_up").transform;
        control.panel_down = Child(panel, "panel_down").transform;
        control.panel_centerfront = Child(panel, "panel_centerfront").transform;
        control.pictureUrl = pictureUrl;

        GameObject login = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("UIS/buyu_Login", typeof(GameObject)));
        login.name = "UIS/buyu_Login";
        login.transform.SetParent(control.panel_center, false);
        return control;
    }

    /// <summary>UIS > Canvas (CanvasScaler, reference 1920x1080) > Panel, which both scenes hold.</summary>
    static GameObject BuildPanel()
    {
        GameObject canvas = Child(new GameObject("UIS", typeof(RectTransform)), "Canvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
        return Child(canvas, "Panel");
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject g = new GameObject(name, typeof(RectTransform));
        g.transform.SetParent(parent.transform, false);
        return g;
    }
}
