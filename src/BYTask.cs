using UnityEngine;
using UnityEngine.UI;
using FENVEVEX;

/// <summary>
/// Task screen; back returns to the room screen.
/// </summary>
public class BYTask : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }
    public void back()
    {
        UIManager.MessageHashDistribute(UIButtonType.bt_room);
        Destroy(gameObject);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
