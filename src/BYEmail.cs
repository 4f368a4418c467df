/*
 * Back sends bt_room through UIManager, then destroys this panel.
 */
using UnityEngine;
using FENVEVEX;

public class BYEmail : MonoBehaviour
{
    void Start()
    {
    }

    public void Back()
    {
        UIManager.MessageHashDistribute(UIButtonType.bt_room, null);
        Destroy(gameObject);
    }

    void Update()
    {
    }
}
