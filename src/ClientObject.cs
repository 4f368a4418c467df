/*
 * A persistent scene object that creates the client singletons once and keeps the app awake and
 * running in the background. About every 0.2 seconds of unscaled time it drains received socket
 * data and advances timed ticks. On quit it flushes the log and disconnects.
 */
using UnityEngine;
/// <summary>
/// 游戏管理类
/// </summary>
public class ClientObject : MonoBehaviour
{
    float tickCountdown = .2f;

    void Awake()
    {
        Application.runInBackground = true;
        //不休眠唤醒  不进入后台
        Screen.sleepTimeout = -1;
        //不杀死自己
        DontDestroyOnLoad(gameObject);
        //实例化客户端网络连接
        if (ClientConnect.Instance == null)
        {
            ClientConnect.Instance = new ClientConnect();
        }
        if (ConnectUpdate.Instance == null)
        {
            ConnectUpdate.Instance = new ConnectUpdate();
        }
        // Unlike the connection singletons, TimeControl and AccountManager are replaced on every
        // Awake.
        TimeControl.TC = new TimeControl();
        AccountManager.AManager = new AccountManager();
    }

    void Update()
    {
        // Unscaled time keeps the 0.2-second period steady while the game's time scale is changed
        // or paused.
        if (tickCountdown < 0)
        {
            tickCountdown = .2f;
            SocketReceive.UpdateDo();
            TimeControl.TC.UpdateTick();
        }
        tickCountdown -= Time.unscaledDeltaTime;
    }

    void OnApplicationQuit()
    {
        Debug.Log("游戏断开连接！");

        LogSystem.Flush();
        ClientConnect.Instance.DisConnect();
    }
}
