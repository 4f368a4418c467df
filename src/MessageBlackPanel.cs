/*
 * Shows one reusable waiting panel with a message and can hide it after a number of seconds.
 * GetInstance attaches the single component to the GameCentreUpdate object. The panel is built on
 * first show and only reactivated afterwards.
 */
using UnityEngine;
using System.Collections;
using LuaInterface;
using UnityEngine.UI;

public class MessageBlackPanel : MonoBehaviour
{
    public static MessageBlackPanel Instance;
    GameObject m_uiPanel;							//C#Mono
    Text m_messageText;								//C#Mono

    int m_nWaitingSec;								//C#Mono
    bool m_bInited = false;                         //C#Mono
    Coroutine mCoroutine;							//C#Mono

    public static MessageBlackPanel GetInstance()
    {
        if (Instance == null)
        {
            Instance = GameCentreUpdate.Instance.gameObject.AddComponent<MessageBlackPanel>();
        }

        return Instance;
    }

    public void ShowMessageBlackPanel(string msgText, int nWaitingSec)
    {
        
        // Rebuilds the panel if it was never made or its GameObject is gone. If the build fails,
        // nothing is shown.
        if (!m_bInited || null == m_uiPanel)
        {
            m_uiPanel = UnityToLuaGCFrame.CreatResouce("basic_uis/Waiting", "UIS/Canvas/Panel/panel_centerfront", "(0,0,0)", "(1, 1, 1)", "(0,0,0)");
            if (null == m_uiPanel)
            {
                Debug.LogError("MessageBlackPanel NULL OBJ m_uiPanel .CreatResouce basic_uis/Waiting");
                return;
            }
            m_messageText = m_uiPanel.transform.FindChild("message").transform.GetComponent<Text>();
            m_bInited = true;
        }

        m_uiPanel.SetActive(true);
        m_messageText.text = msgText;

        // Stops the earlier timer, so an older countdown cannot hide a newer message early.
        if (mCoroutine != null)
        {
            StopCoroutine(mCoroutine);
        }

        m_nWaitingSec = nWaitingSec;
        // A value of zero or less keeps the panel up until HideMessageBlackPanel is called.
        if (m_nWaitingSec > 0)
        {
            mCoroutine = StartCoroutine(WaitToDestroy());
        }
    }

    public void HideMessageBlackPanel()
    {
        if (!m_bInited || null == m_uiPanel)
        {
            return;
        }
        m_uiPanel.SetActive(false);

        if (mCoroutine != null)
        {
            StopCoroutine(mCoroutine);
        }

    }

    /// <summary>
    /// Only deactivates the panel after m_nWaitingSec seconds, keeping it for the next show.
    /// </summary>
    public IEnumerator WaitToDestroy()
    {
        yield return new WaitForSeconds(m_nWaitingSec);

        if (null != m_uiPanel)
        {
            m_uiPanel.SetActive(false);
        }
    }   

    public void SetMsgText(string msgText)
    {
        // Does nothing before the first successful show, because m_messageText is unset until
        // then.
        if (!m_bInited)
        {
            return;
        }
        m_messageText.text = msgText;
    }
}
