/*
 * A connect-and-login panel that reads the server address, port and credentials from input fields.
 * While enabled it subscribes GetButtonAction to UIManager's button broadcast. For bt_Connect and
 * bt_Login, null or 0 in args starts a request and shows the Waiting indicator. Codes 1 and -1
 * switch which input group is visible.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using FENVEVEX;

public class UIClient : MonoBehaviour
{
    public InputField userName;
    public InputField userPassword;
    public InputField ipText;
    public InputField portText;

    void OnEnable()
    {
        UIManager.HashListener += new UIManager.ButtonHandler(GetButtonAction);
    }

    void OnDisable()
    {
        UIManager.HashListener -= new UIManager.ButtonHandler(GetButtonAction);
    }

    // Update is called once per frame
    void Update ()
    {
	
	}

    public void GetButtonAction(UIButtonType btype, params object[] args)
    {
        switch (btype)
        {
            case UIButtonType.bt_Connect:
                if (args == null || Convert.ToInt32(args[0]) == 0)
                {
                    ClientConnect.Instance.IP = ipText.text;
                    // int.Parse throws on an empty or non-numeric port field, before any
                    // connection is attempted.
                    ClientConnect.Instance.Port = int.Parse(portText.text);
                    ClientConnect.Instance.ConnectServer();
                    // The address fields' parent group is hidden while connecting and is shown
                    // again on code -1.
                    ipText.transform.parent.gameObject.SetActive(false);

                    Waiting.WaitStatus(true);
                }
                else if (Convert.ToInt32(args[0]) == 1)
                {
                    // A connection code of 1 reveals the parent group of the credential fields.
                    userName.transform.parent.gameObject.SetActive(true);
                    Waiting.WaitStatus(false);
                }
                else if (Convert.ToInt32(args[0]) == -1)
                {
                    ipText.transform.parent.gameObject.SetActive(true);
                    Waiting.WaitStatus(false);
                }
                break;
            case UIButtonType.bt_Login:
                // Null arguments or 0 send a login request; 1 switches which panel is visible and
                // -1, a failed login, also hides the waiting indicator.
                if (args == null || Convert.ToInt32(args[0]) == 0)
                {
                    if (userName.text==string.Empty || userPassword.text==string.Empty) {
                        return;
                    }
                    // Unlike BYLogin, only the two credential strings are passed, without a
                    // GameObject.
                    object[] loginArgs = { userName.text, userPassword.text };
                    UnityToLua.CallLua(string.Empty, "Login", loginArgs);

                    Waiting.WaitStatus(true);
                }
                else if (Convert.ToInt32(args[0]) == 1)
                {
                    // A login code of 1 does not hide the Waiting indicator.
                    userName.transform.parent.gameObject.SetActive(true);
                }
                else if (Convert.ToInt32(args[0]) == -1)
                {
                    ipText.transform.parent.gameObject.SetActive(true);
                    Waiting.WaitStatus(false);
                }
                break;
            case UIButtonType.bt_DisConnect:
                // Disconnect is skipped when no connection instance exists.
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
