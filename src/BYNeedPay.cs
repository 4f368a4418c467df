using UnityEngine;
using UnityEngine.UI;
using FENVEVEX;

/// <summary>
/// Prompt shown when payment is needed; Buy opens the payment type screen, Close just dismisses.
/// </summary>
public class BYNeedPay : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }
    public void Buy()
    {
        UIManager.MessageHashDistribute(UIButtonType.bt_payType);
        Destroy(gameObject);
    }

    public void Close()
    {
        Destroy(gameObject);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
