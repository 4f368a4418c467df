// The host's part: builds what the hall's scene holds, points the code's server addresses at the
// stand-in server, and runs the engine's frame loop in real time.
//   Example --data DIR --persistent DIR --server URL [--seconds 60]
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        string data = "out/server", persistent = "out/device", server = "http://127.0.0.1:8680";
        float seconds = 60;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--data": data = args[i + 1]; break;
                case "--persistent": persistent = args[i + 1]; break;
                case "--server": server = args[i + 1].TrimEnd('/'); break;
                case "--seconds": seconds = float.Parse(args[i + 1]); break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }
        Application.dataPath = Path.GetFullPath(data);
        Application.persistentDataPath = Path.GetFullPath(persistent);
        Directory.CreateDirectory(Application.persistentDataPath);
        PointAt(server);
        BuildHallScene();
        EngineLoop.Run(seconds, 0.02f, true, () => Application.quitRequested);
        EngineLoop.Quit();
        return 0;
    }

    /// <summary>The current environment's addresses go to the stand-in server; the code's defaults stay for the others.</summary>
    public static void PointAt(string server)
    {
        int env = GameCentreUpdate.s_nURLEnviroment;
        Uri uri = new Uri(server);
        GameCentreUpdate.Cf[env] = new Config("stand-in", server + "/files/", uri.Host, uri.Port, 10000);
        GameCentreUpdate.updateApp_web[env] = server + "/api/";
        GameCentreUpdate.urlUpdateSvrArray[env] = uri.Host + ":" + uri.Port;
        PerfMonitorManager.UploadBugAddress[env] = server + "/Services/api.ashx";
        LogSystem.SetSavePath(Application.persistentDataPath + "/DebugLog.log");
    }

    /// <summary>The hall scene: the UI tree, the game centre's object and the QPWX object.</summary>
    public static GameObject BuildHallScene()
    {
        GameObject uis = new GameObject("UIS", typeof(RectTransform));
        GameObject canvas = Child(uis, "Canvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
        GameObject panel = Child(canvas, "Panel");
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

    static GameObject Child(GameObject parent, string name)
    {
        GameObject g = new GameObject(name, typeof(RectTransform));
        g.transform.SetParent(parent.transform, false);
        return g;
    }
}
