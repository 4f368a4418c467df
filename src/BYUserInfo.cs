using UnityEngine;
using UnityEngine.UI;

public class BYUserInfo : MonoBehaviour 
{
    public UnityEngine.UI.InputField username;
    public InputField userNickName;
    public GameObject askchangepassword;
	// Use this for initialization
	void Start () 
    {
	}
    /// <summary>
    /// 改变用户密码ui初始化
    /// </summary>
    public void ChangePassword()
    {
        // Only shows the confirmation box; nothing is sent until SureChange.
        askchangepassword.SetActive(true);
    }

    /// <summary>
    /// 取消改变密码
    /// </summary>
    public void CancelChange()
    {
        // Hides the box without sending anything, so the panel stays open.
        askchangepassword.SetActive(false);
    }

    /// <summary>
    /// 确认改变密码
    /// </summary>
    public void SureChange()
    {
        FENVEVEX.UIManager.MessageHashDistribute(FENVEVEX.UIButtonType.bt_ChangePassword, null);
        // The panel is removed only after the confirmed change is sent.
        Object.Destroy(this.gameObject);
    }

    /// <summary>
    /// 账户保护
    /// </summary>
    public void AccountProtection()
    {
        FENVEVEX.UIManager.MessageHashDistribute(FENVEVEX.UIButtonType.bt_AccountProtection, null);
        Object.Destroy(this.gameObject);
    }

    /// <summary>
    /// 更换账户
    /// </summary>
    public void ChangeAccount()
    {
        FENVEVEX.UIManager.MessageHashDistribute(FENVEVEX.UIButtonType.bt_ChangeAccount, null);
        Object.Destroy(this.gameObject);
    }

    /// <summary>
    /// 返回主页
    /// </summary>
    public void Back()
    {
        FENVEVEX.UIManager.MessageHashDistribute(FENVEVEX.UIButtonType.bt_menu,null);
        Object.Destroy(this.gameObject);
    }

		
	// Update is called once per frame
	void Update () 
    {
	}
}
