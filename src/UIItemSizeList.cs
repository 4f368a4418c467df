/*
 * Every physics step, shrinks each listed transform by its horizontal world distance from parent,
 * giving full size at the parent's x and zero at sizeLimit away.
 */
using LitJson;
using UnityEngine;

public class UIItemSizeList : MonoBehaviour
{
    //来源
    public Transform[] childs_trans;
    //目标
    public Transform parent;

    private float size;
    //计算差
    public float sizeLimit = 500;

    void FixedUpdate()
    {
        if (childs_trans.Length > 0)
        {
            for (int i = 0; i < childs_trans.Length; i++)
            {
                if (childs_trans[i] != null)
                {
                    size = Mathf.Abs(childs_trans[i].position.x - parent.position.x);

                    if (size < sizeLimit)
                    {
                        // E.g. 250 units away with a limit of 500 gives scale 0.5; at or beyond
                        // the limit the scale is left as it was.
                        childs_trans[i].localScale = new Vector3(1 - size / sizeLimit, 1 - size / sizeLimit, 1);
                    }
                }
            }
        }
    }
}
