/*
 * Drives the login panel through UIManager's button broadcast. While enabled it subscribes
 * GetButtonAction, and Start broadcasts bt_Connect so that the same handler opens the server
 * connection with the static address and port. For bt_Connect and bt_Login, the handler treats
 * null args or a code of 0 as a new request and shows the shared Waiting indicator. Codes 1 and -1
 * are handled as results. The button methods only broadcast a type, so every action goes through
 * the handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using FENVEVEX;

public class BYLogin : MonoBehaviour
{
    public InputField userName;
    public InputField userPassword;
    /// <summary>The game server every login panel connects to; the start sets it.</summary>
    public static string serverIP = "192.168.4.10";
    public static int serverPort = 19999;

    void OnEnable()
    {
        UIManager.HashListener += new UIManager.ButtonHandler(GetButtonAction);
    }

    void OnDisable()
    {
        // Removing an equal delegate unsubscribes this handler, so a disabled or destroyed panel
        // stops reacting to broadcasts.
        UIManager.HashListener -= new UIManager.ButtonHandler(GetButtonAction);
    }

    void Start()
    {
        UIManager.MessageHashDistribute(UIButtonType.bt_Connect);
    }
	
	public void FastGame() {
        UIManager.MessageHashDistribute(UIButtonType.bt_menu);
        // FastGame and Back both return to the menu by broadcasting bt_menu and then destroying
        // this panel; Destroy only takes effect at the end of the frame.
        Destroy(gameObject);
    }

    public void Login()
    {
        UIManager.MessageHashDistribute(UIButtonType.bt_Login);
    }

    public void Back() {
        UIManager.MessageHashDistribute(UIButtonType.bt_menu);
        Destroy(gameObject);
    }

    void Update ()
    {
	
	}

    public void GetButtonAction(UIButtonType btype, params object[] args)
    {
        switch (btype)
        {
            case UIButtonType.bt_Connect:
                // args must hold at least one element when it is not null, or indexing it
                // throws.
                if (args == null || Convert.ToInt32(args[0]) == 0)
                {
                    ClientConnect.Instance.IP = serverIP;
                    ClientConnect.Instance.Port = serverPort;
                    ClientConnect.Instance.ConnectServer();

                    Waiting.WaitStatus(true);
                }
                else if (Convert.ToInt32(args[0]) == 1)
                {
                    Waiting.WaitStatus(false);
                }
                else if (Convert.ToInt32(args[0]) == -1)
                {
                    Waiting.WaitStatus(false);
                }
                break;
            case UIButtonType.bt_Login:
                if (args == null || Convert.ToInt32(args[0]) == 0)
                {
                    // Empty fields abort silently, with no request sent and no waiting indicator
                    // shown.
                    if (userName.text==string.Empty || userPassword.text==string.Empty) {
                        return;
                    }
                    // The panel's own GameObject is passed to the Lua Login call along with the
                    // credentials.
                    object[] loginArgs = { userName.text, userPassword.text, gameObject };
                    UnityToLua.CallLua(string.Empty, "Login", loginArgs);

                    Waiting.WaitStatus(true);
                }
                else if (Convert.ToInt32(args[0]) == 1)
                {
                    // A login code of 1 goes straight into FastGame, which also destroys this
                    // panel.
                    FastGame();
                }
                else if (Convert.ToInt32(args[0]) == -1)
                {
                    Waiting.WaitStatus(false);
                }
                break;
            case UIButtonType.bt_DisConnect:
                // A missing connection instance is ignored; otherwise the connection is closed.
                if (ClientConnect.Instance == null)
                {
                }
                else
                {
                    ClientConnect.Instance.DisConnect();
                }
                break;
        };
    }
}
