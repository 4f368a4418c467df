/*
 * Turns UI button events into panels. While the component is enabled, GetButtonAction is
 * subscribed to FENVEVEX.UIManager.HashListener. Each button type either instantiates a prefab
 * from Resources under one of the anchor transforms, downloads an image to persistent storage, or
 * pauses and resumes time. Start makes sure an object with ClientObject and UnityToLua exists and
 * that a debug panel is loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class UIPanelControl : MonoBehaviour
{
    public Transform panel_center, panel_left, panel_right, panel_up, panel_down, panel_centerfront;
    private GameObject clone;
    /// <summary>The picture bt_download saves; the scene sets it.</summary>
    public string pictureUrl = @"http://h.hiphotos.baidu.com/lbc/w%3D448%3Bq%3D90/sign=5f0ed676f9f2b211e42e844af2bb1405/d31b0ef41bd5ad6e92f2d4ef83cb39dbb6fd3caf.jpg";

    /// <summary>
    /// Paired with OnDisable so a disabled or destroyed panel stops receiving button events and is
    /// never subscribed twice.
    /// </summary>
    void OnEnable()
    {
        FENVEVEX.UIManager.HashListener += GetButtonAction;
    }

    void OnDisable()
    {
        FENVEVEX.UIManager.HashListener -= GetButtonAction;
    }

    private void Start()
    {
        // FindObjectOfType looks only at active objects, so a ClientObject on an inactive object
        // still causes a second one to be created here.
        if (!FindObjectOfType<ClientObject>())
        {
            GameObject go = new GameObject();

            go.AddComponent<ClientObject>();
            go.AddComponent<UnityToLua>();
            go.isStatic = true;
        }
        UIDeBug deBug = null;
        // If the lookup throws, deBug stays null and the debug panel gets loaded anyway.
        try
        {
            deBug = FindObjectOfType<UIDeBug>();
        }
        catch
        {
        }
        if (deBug == null)
        {
            LoadPanel("Panel_DeBug", panel_centerfront);
        }
        // Environment.TickCount counts milliseconds since system start, so for example 125400 ms
        // is passed on as 125 whole seconds.
        UIDeBug.Log(MethodLibrary.ConTime(System.Environment.TickCount / 1000) + string.Empty);
    }

    /// <summary>
    /// Several buttons share a panel: ChangeAccount and UpdateAsset both open login, and Register
    /// and ChangePassword both open the password panel. Button types not listed are ignored. Each
    /// press instantiates a new copy and leaves existing panels in place.
    /// </summary>
    void GetButtonAction(FENVEVEX.UIButtonType bt, object[] hash)
    {
        switch (bt)
        {
            case FENVEVEX.UIButtonType.bt_ChangeAccount:
            case FENVEVEX.UIButtonType.bt_UpdateAsset:
                LoadPanel("UIS/buyu_Login", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_menu:
                LoadPanel("UIS/buyu_Main", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_Register:
            case FENVEVEX.UIButtonType.bt_ChangePassword:
                LoadPanel("UIS/buyu_Password", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_userInfo:
                LoadPanel("UIS/buyu_UserInfo", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_AccountProtection:
                LoadPanel("UIS/buyu_AccountProtactionAsk", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_PhoneAsk:
                LoadPanel("UIS/buyu_PhoneAsk", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_EmailAsk:
                LoadPanel("UIS/buyu_EmailAsk", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_room:
                LoadPanel("UIS/buyu_Room", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_option:
                LoadPanel("UIS/buyu_Option", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_help:
                LoadPanel("UIS/buyu_Help", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_moreGame:
                LoadPanel("UIS/buyu_MoreGame", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_Emails:
                LoadPanel("UIS/buyu_Email", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_Task:
                LoadPanel("UIS/buyu_Task", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_store:
                LoadPanel("UIS/buyu_Store", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_activity:
                LoadPanel("UIS/buyu_Activity", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_payType:
                LoadPanel("UIS/buyu_PayType", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_needPay:
                LoadPanel("UIS/buyu_NeedPay", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_gundong:
                LoadPanel("Panel_gundong", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_list:
                LoadPanel("Panel_show", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_message:
                LoadPanel("Panel_message", panel_center);
                break;
            case FENVEVEX.UIButtonType.bt_download:
                StartCoroutine(GetPNG());
                break;
            case FENVEVEX.UIButtonType.bt_timescale:
                // Only an exact 1 pauses. Any other value, 0 or something like 0.5, resets time to
                // normal speed.
                if (Time.timeScale == 1)
                    Time.timeScale = 0;
                else
                    Time.timeScale = 1;
                break;
        }
    }

    /// <summary>
    /// The legacy WWW request is yielded until it finishes; the image is then saved under
    /// persistentDataPath with a fixed name, so each download overwrites the last one.
    /// </summary>
    private IEnumerator GetPNG()
    {
        string filePath = Application.persistentDataPath;
        WWW www = new WWW(pictureUrl);
        yield return www;
        try
        {
            Texture2D tex = www.texture;
            byte[] buf = null;
            // Format names that contain an A, such as RGBA32, are saved as PNG to keep
            // transparency; RGB24 has none and is saved as JPG.
            if (tex.format.ToString().Contains("A"))
            {
                buf = tex.EncodeToPNG();
                filePath += "/mypic_png.png";
            }
            else
            {
                buf = tex.EncodeToJPG();
                filePath += "/mypic_jpg.jpg";
            }
            File.WriteAllBytes(filePath, buf);

            string sizeText = "0B";
            // The tests are strictly greater than: 1536000 bytes gives 1.46MB, 2048 bytes gives
            // 2.00KB, and exactly 1024 bytes fails both and shows 1024B.
            if (buf.Length / (1024.0f * 1024) > 1)
            {
                float mb = buf.Length / (1024.0f * 1024);
                sizeText = mb.ToString("f2") + "MB";
            }
            else if (buf.Length / (1024.0f) > 1)
            {
                float kb = buf.Length / (1024.0f);
                sizeText = kb.ToString("f2") + "KB";
            }
            else
                sizeText = buf.Length + "B";

            UIDeBug.Log($"{filePath} 【下载成功！】 格式:{tex.format}， 大小:{sizeText}， 高:{tex.height}，宽:{tex.width}");
            // Destroys the texture once it has been encoded and written.
            Destroy(tex);
        }
        catch (Exception e)
        {
            UIDeBug.Log("DownLoadError::" + e);
        }
        // Runs after both success and a caught error.
        www.Dispose();
    }

    /// <summary>
    /// Resources.Load takes a path relative to a Resources folder. clone keeps only the newest
    /// panel.
    /// </summary>
    void LoadPanel(string panelName, Transform parent)
    {
        UIDeBug.Log("Creat:::" + panelName);
        clone = Instantiate(Resources.Load(panelName, typeof(GameObject))) as GameObject;
        clone.name = panelName;
        // Setting parent this way keeps the world transform, so scale and position are reset
        // afterwards to put the panel at the anchor's origin at unit scale.
        clone.transform.parent = parent;
        clone.transform.localScale = new Vector3(1f, 1f, 1f);
        clone.transform.localPosition = Vector3.zero;
    }
}
