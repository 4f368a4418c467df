using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 修改密码界面类
/// </summary>
public class BYChangePassword : MonoBehaviour {

    /// <summary>
    /// 旧密码
    /// </summary>
    [SerializeField]
    public InputField oldpassword;
    /// <summary>
    /// 新密码
    /// </summary>
    [SerializeField]
    public InputField newpassword;
    /// <summary>
    /// 确认密码
    /// </summary>
    [SerializeField]
    public InputField confirmpassword;
    /// <summary>
    /// Start is called just before any of the Update methods is called the first time.
    /// </summary>
    void Start () {
	
	}
	/// <summary>
    /// 保存
    /// </summary>
	public void Save()
	{
		// Returns to the main menu with no payload, then removes this panel. Destroy only takes
		// effect at the end of the frame.
		FENVEVEX.UIManager.MessageHashDistribute (FENVEVEX.UIButtonType.bt_menu, null);
		Destroy(gameObject);
	}
	/// <summary>
    /// 返回
    /// </summary>
	public void Back()
	{
		// Same return path as Save.
		FENVEVEX.UIManager.MessageHashDistribute (FENVEVEX.UIButtonType.bt_menu, null);
		Destroy(gameObject);
	}
}
