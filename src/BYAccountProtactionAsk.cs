/*
 * Handles panel buttons. PhoneAsk, EmailAsk, BackAsk and Backmenu each send one UIButtonType
 * message through UIManager.MessageHashDistribute and then destroy this panel's GameObject, so the
 * message goes out before the panel is gone. The other handlers have empty bodies.
 */
using UnityEngine;
using FENVEVEX;

public class BYAccountProtactionAsk : MonoBehaviour
{
    void Start()
    {
    }

    public void PhoneAsk()
    {
        UIManager.MessageHashDistribute(UIButtonType.bt_PhoneAsk, null);
        Destroy(gameObject);
    }

    public void EmailAsk()
    {
        UIManager.MessageHashDistribute(UIButtonType.bt_EmailAsk, null);
        Destroy(gameObject);
    }

    public void SendEMS()
    {
    }

    public void SureProtaction()
    {
    }

    public void SendEmail()
    {
    }

    public void BackAsk()
    {
        UIManager.MessageHashDistribute(UIButtonType.bt_AccountProtection, null);
        Destroy(gameObject);
    }

    public void Backmenu()
    {
        UIManager.MessageHashDistribute(UIButtonType.bt_userInfo, null);
        Destroy(gameObject);
    }
}
