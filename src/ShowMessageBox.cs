/*
 * Builds an ask dialog from the AskPanel prefab in its constructor and wires its buttons. Callers
 * add OK and Cancel behaviour through the SetCallBack methods. The built-in cancel handler
 * destroys the panel and unloads assets. The class is not a component, so the panel lives until
 * that cancel runs or something else destroys it.
 */
using UnityEngine;
using LuaInterface;
using UnityEngine.UI;

public class ShowMessageBox
{
    GameObject m_uiPanel;							//C#Mono
    GameObject m_btnOBJCancel;						//C#Mono
    Button m_btnCancel;                             //C#Mono
    GameObject m_btnOBJOK;							//C#Mono
    Button m_btnOK;									//C#Mono
    Text m_messageText;								//C#Mono

    public ShowMessageBox(string msgText,bool isOneButton = false)						//C#Mono
    {
        m_uiPanel = UnityToLuaGCFrame.CreatResouce("basic_uis/AskPanel", "UIS/Canvas/Panel/panel_center", "(0,0,0)", "(1, 1, 1)", "(0,0,0)");
        // On failure the constructor returns with every field left null, and SetMsgText then does
        // nothing.
        if (null == m_uiPanel)
        {
            Debug.LogError("ShowMessageBox NULL OBJ m_uiPanel .CreatResouce basic_uis/AskPanel");
            return;
        }
        m_btnOBJOK = m_uiPanel.transform.FindChild("ok").gameObject;
        m_btnOK = m_btnOBJOK.GetComponent<Button>();

        m_btnOBJCancel = m_uiPanel.transform.FindChild("no").gameObject;
        m_btnCancel = m_btnOBJCancel.GetComponent<Button>();

        m_messageText = m_uiPanel.transform.FindChild("Message").transform.GetComponent<Text>();
        m_messageText.text = msgText;

        // In one-button mode the cancel button is hidden and gets no closing listener. OK moves to
        // (0, -88, 0), and nothing closes the panel unless SetCallBackOK supplies it.
        if (isOneButton)
        {
            m_btnOBJCancel.SetActive(false);
            m_btnOBJOK.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0,-88,0);
        }
        else
        {
            m_btnCancel.onClick.AddListener
                (() =>
                {
                    OnClickCancel(m_btnOBJCancel);
                });
        }
        //适应文本内容替换美术素材
        if (msgText.Length >= 128)
        {
            var temp1 = m_messageText.GetComponent<RectTransform>().sizeDelta;
            temp1.x *= 1.35f;
            m_messageText.GetComponent<RectTransform>().sizeDelta = temp1;

            var temp2 = m_uiPanel.transform.FindChild("Image").GetComponent<RectTransform>().sizeDelta;
            temp2.x *= 1.3f;
            m_uiPanel.transform.FindChild("Image").GetComponent<RectTransform>().sizeDelta = temp2;
            
        }
    }

    /// <summary>
    /// Listeners accumulate, so calling this twice runs both on each click.
    /// </summary>
    public void SetCallBackOK(UnityEngine.Events.UnityAction call)
    {
        m_btnOK.onClick.AddListener(call);
    }

    public void SetMsgText(string msgText)
    {
        if (null == m_uiPanel)
        {
            return;
        }
        m_messageText.text = msgText;
    }

    public void SetCallBackCancel(UnityEngine.Events.UnityAction call)
    {
        m_btnCancel.onClick.AddListener(call);
    }

    /// <summary>
    /// The button argument is not used. The panel is hidden, destroyed, and then assets are
    /// unloaded.
    /// </summary>
    public void OnClickCancel(GameObject button = null)
    {
        m_uiPanel.SetActive(false);
        UnityToLua.DestroyGameObject(m_uiPanel);

        UnityToLua.UnloadAssets();
    }
}
