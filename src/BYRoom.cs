/*
 * Handles the room screen's buttons. Each navigation handler sends a button type with a null
 * payload through FENVEVEX.UIManager.MessageHashDistribute and then destroys this room's
 * GameObject. InterGame sends bt_needPay but keeps the room alive. ismove passes a clicked
 * object's numeric name to siCenter.
 */
using UnityEngine;

public class BYRoom : MonoBehaviour
{
    public Transform[] tags;
    public ScrollbarItemCenter siCenter;
    // Use this for initialization
    void Start()
    {
    }
    /// <summary>
    /// 用户信息
    /// </summary>
    public void UserInfo()
    {
        FENVEVEX.UIManager.MessageHashDistribute(FENVEVEX.UIButtonType.bt_userInfo, null);
        // The message is sent before the destroy, so the bt_userInfo handling runs while this room
        // still exists.
        Object.Destroy(this.gameObject);
    }


    /// <summary>
    /// 用户邮件
    /// </summary>
    public void UserEmail()
    {
        FENVEVEX.UIManager.MessageHashDistribute(FENVEVEX.UIButtonType.bt_Emails, null);
        Object.Destroy(this.gameObject);
    }

        


    /// <summary>
    /// 用户任务
    /// </summary>
    public void UserTask()
    {
        FENVEVEX.UIManager.MessageHashDistribute(FENVEVEX.UIButtonType.bt_Task, null);
        Object.Destroy(this.gameObject);
    }

    /// <summary>
    /// 商城
    /// </summary>
    public void UserStore()
    {
        FENVEVEX.UIManager.MessageHashDistribute(FENVEVEX.UIButtonType.bt_store, null);
        Object.Destroy(this.gameObject);
    }

    public void UserActivity()
    {
        FENVEVEX.UIManager.MessageHashDistribute(FENVEVEX.UIButtonType.bt_activity, null);
        Object.Destroy(this.gameObject);
    }

    /// <summary>
    /// 房间内部功能
    /// </summary>
    public void InterGame()
    {
        // Unlike the other handlers, this one does not destroy the room after sending its message.
        FENVEVEX.UIManager.MessageHashDistribute(FENVEVEX.UIButtonType.bt_needPay,null);
    }

    /// <summary>
    /// 返回主页
    /// </summary>
    public void back()
    {
        FENVEVEX.UIManager.MessageHashDistribute(FENVEVEX.UIButtonType.bt_menu, null);
        Object.Destroy(this.gameObject);
    }

    public void ismove(GameObject obj)
    {
        // obj.name must be an integer string such as "2"; otherwise int.Parse throws a
        // FormatException and SetPoint is not reached.
        siCenter.SetPoint(int.Parse(obj.name));
    }
    public void Right()
    {
    }


    // Update is called once per frame
    void Update()
    {
    }
}
