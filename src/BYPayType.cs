using UnityEngine;
using UnityEngine.UI;
using FENVEVEX;

/// <summary>
/// Payment type screen; closing sends no broadcast.
/// </summary>
public class BYPayType : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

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
