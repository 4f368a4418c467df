using UnityEngine;
using UnityEngine.UI;
using FENVEVEX;

/// <summary>
/// Store screen; Buy keeps the store open underneath the payment screen.
/// </summary>
public class BYStore : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }
    public void Buy() {
        UIManager.MessageHashDistribute(UIButtonType.bt_payType);
    }

    public void Back() {
        UIManager.MessageHashDistribute(UIButtonType.bt_room);
        Destroy(gameObject);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
