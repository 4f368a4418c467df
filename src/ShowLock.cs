/*
 * Each frame, either hides obj when the target is missing or inactive, or aims StartObj at the
 * target flattened to this object's height, puts targetba there and spaces items evenly along that
 * line.
 */
using UnityEngine;

public class ShowLock : MonoBehaviour
{
    public Transform StartObj;
    public Transform TargetObj;
    public bool isLocking = false;

    public GameObject obj;
    public Transform targetba;

    public Transform[] items;
    private int len;

    private Vector3 targetpoint;

    void Start()
    {
        // items is counted once here, so resizing the array later is not picked up.
        len = items.Length;
    }

    void LateUpdate()
    {
        if (TargetObj == null || !TargetObj.gameObject.activeSelf)
        {
            isLocking = false;
            obj.SetActive(false);
            return;
        }
        obj.SetActive(true);
        isLocking = true;

        targetpoint = new Vector3(TargetObj.position.x, transform.position.y, TargetObj.position.z);

        StartObj.LookAt(targetpoint);
        targetba.position = targetpoint;

        for (int i = 0; i < len; i++)
        {
            // Item i sits i/len of the way, so with len = 4 the items sit at 0, 1/4, 1/2 and 3/4
            // and none reaches the target.
            items[i].position = StartObj.position + (targetpoint - StartObj.position) / len * i;
        }
    }

}
