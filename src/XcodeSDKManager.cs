/*
 * Creates the shared XcodeSDK in Awake and initializes it with the callback object name.
 */
using UnityEngine;

public class XcodeSDKManager : MonoBehaviour {
    public string callback = "_GameObject_";
    // Use this for initialization
    void Awake () {
        XcodeSDK.Instance = new XcodeSDK();
        XcodeSDK.Instance.Init(callback);
    }

    private void GetUserDataCallBack(string data)
    {
    }
}
