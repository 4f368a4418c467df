using UnityEngine;
using UnityEngine.UI;
using FENVEVEX;

/// <summary>
/// Options screen; Back returns to the main menu.
/// </summary>
public class BYOption : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    public void Back()
    {
        UIManager.MessageHashDistribute(UIButtonType.bt_menu);
        Destroy(gameObject);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
