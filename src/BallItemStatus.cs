/*
 * Raises and enlarges one carousel item the closer it is horizontally to a tag point. Start fills
 * in missing references and loads a sprite named after the parent's name. A click asks the
 * enclosing ScrollbarItemCenter to center on that index.
 */
using UnityEngine;
using UnityEngine.UI;

public class BallItemStatus : MonoBehaviour
{

    public RectTransform RT;
    public Transform tagpoint;
    public Image ballimage;
    public Button buttonItem;
    private float sizeLimit;

    public float pointY = 1.5f;
    public float MaxY = 60;
    public float size = 0.05f;
    public float maxSize = 2.6f;
    // Use this for initialization
    void Start()
    {
        if (RT == null)
        {
            RT = transform.GetComponent<RectTransform>();
        }
        if (tagpoint == null)
        {
            // If no child named tagpoint is found three levels up, tagpoint stays null and
            // LateUpdate does nothing.
            tagpoint = transform.parent.parent.parent.FindChild("tagpoint");
        }
        if (buttonItem != null)
        {
            buttonItem.onClick.AddListener(OnClickThis);
        }
        Sprite sprite=AssetsBundleControl.GameAssetsDic["pics"].LoadAsset(("ball_" + transform.parent.name), typeof(Sprite)) as Sprite;
        if (sprite==null)
        {
            // Falls back to ball_0 when no sprite matches the parent's name.
            sprite=AssetsBundleControl.GameAssetsDic["pics"].LoadAsset("ball_0", typeof(Sprite)) as Sprite;
        }
        ballimage.sprite = sprite;
    }

    void OnClickThis()
    {
        // The parent's name must parse as an integer, or int.Parse throws.
        transform.GetComponentInParent<ScrollbarItemCenter>().SetPoint(int.Parse(transform.parent.name));
        Debug.Log("name:" + transform.parent.name);
    }
    void LateUpdate()
    {
        if (tagpoint == null)
        {
            return;
        }
        // With the defaults maxSize 2.6 and size 0.05, a distance of 20 gives scale 1.6, and any
        // distance of 52 or more is clamped to 0.
        sizeLimit = maxSize - Mathf.Abs(RT.position.x - tagpoint.position.x) * size;
        if (sizeLimit < 0)
        {
            sizeLimit = 0;
        }

        // Height drops from MaxY by pointY per unit of distance: a distance of 20 gives a local y
        // of 60 - 30 = 30.
        RT.localPosition = new Vector3(RT.localPosition.x, MaxY - Mathf.Abs(RT.position.x - tagpoint.position.x) * pointY, 0);
        RT.localScale = new Vector3(sizeLimit, sizeLimit, 0);
    }
}
