/*
 * Scales a transform's local x by the screen aspect ratio relative to 3:2, once in Start and every
 * frame while isUpdate is set; y is kept and z is set to 0.
 */
using UnityEngine;

public class UIpoint : MonoBehaviour
{
    public Transform RT;
    public bool isUpdate = false;
    private Vector3 oldpoint;
    private float ratio;
    // Use this for initialization
    void Start()
    {
        if (RT == null)
        {
            RT = transform;
        }
        oldpoint = RT.localPosition;
        ratio = Screen.width / (Screen.height * 1f);
        if (ratio != 1.5f)
        {
            // The x stored in Start is always the one scaled, so repeated updates don't compound:
            // x 100 at 16:9 (ratio 1.78) becomes about 118.5.
            RT.localPosition = new Vector3(oldpoint.x * (ratio / 1.5f), RT.localPosition.y, 0);
        }
    }
    void Update()
    {
        if (isUpdate)
        {
            ratio = Screen.width / (Screen.height * 1f);
            if (ratio != 1.5f)
            {
                RT.localPosition = new Vector3(oldpoint.x * (ratio / 1.5f), RT.localPosition.y, 0);
            }
        }
    }
}
