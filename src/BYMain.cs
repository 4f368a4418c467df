/*
 * Main menu whose buttons each broadcast one UIButtonType through UIManager and then destroy this
 * menu, leaving the next screen to whatever listens for that type; FastStart does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using FENVEVEX;

public class BYMain : MonoBehaviour
{
    // Use this for initialization
    void Start () {
	
	}
    public void ChangeAccount() {
        UIManager.MessageHashDistribute(UIButtonType.bt_ChangeAccount);
        // The broadcast comes first, so listeners run while this menu still exists; Destroy
        // completes at the end of the frame.
        Destroy(gameObject);
    }

    public void UserInfo()
    {
        UIManager.MessageHashDistribute(UIButtonType.bt_userInfo);
        Destroy(gameObject);
    }

    public void Option()
    {
        UIManager.MessageHashDistribute(UIButtonType.bt_option);
        Destroy(gameObject);
    }

    public void Help()
    {
        UIManager.MessageHashDistribute(UIButtonType.bt_help);
        Destroy(gameObject);
    }

    public void MoreGame()
    {
        UIManager.MessageHashDistribute(UIButtonType.bt_moreGame);
        Destroy(gameObject);
    }

    public void Room() {
        UIManager.MessageHashDistribute(UIButtonType.bt_room);
        Destroy(gameObject);
    }
    public void FastStart() {

    }

    // Update is called once per frame
    void Update ()
    {
	
	}
}
