using UnityEngine;
using UnityEngine.UI;

/*
 * 更新条
 * 作用：不需要继续处理的物体指定 bNeedSendFinishMsg = false  比如 Loading
 */

public class BYUpdateAssets : MonoBehaviour
{
    public Slider progress;
    public Text progressNum;
    private float pNum;
    public bool bNeedSendFinishMsg = true;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Once full, the finish message is sent again on every frame while bNeedSendFinishMsg
        // stays true.
        if (pNum >= 1 && bNeedSendFinishMsg)
        {
            UnityToLua.CallLua("CallUIEvent", new object[]{ "Click", "LoadingPanel", "OnFinishUpdata" });
        }
        else
        {
            // The bar advances 0.02 per frame, so it fills in 50 frames whatever the real progress
            // is.
            pNum = Mathf.MoveTowards(pNum, 1, 0.02f);
            progress.value = pNum;
            progressNum.text = (int)(pNum * 100) + "%";
        }

    }
}
