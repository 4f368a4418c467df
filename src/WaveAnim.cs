/*
 * Swaps images between two panels and replays the wave animation. The front images move under the
 * back panel with sprite bg_<index> from bundle pics, or bg_0 if that is missing. The front panel
 * is resized and the back images move under it.
 */
using UnityEngine;
using UnityEngine.UI;
using FENVEVEX;
public class WaveAnim : MonoBehaviour
{

    public Animator Anim;

    public RectTransform backpic;
    public RectTransform frontpic;
    // Use this for initialization
    private Transform my=null;
    void Start()
    {
        my = this.transform;
    }

    private bool isplay;

    public void PlayAnim(int index)
    {
        // Both children are looked up on each call because the previous call swapped their
        // parents.
        frontimage = frontpic.FindChild("images");
        backimage = backpic.FindChild("images");

        frontimage.SetParent(backpic, true);
        Sprite pic = AssetsBundleControl.GameAssetsDic["pics"].LoadAsset("bg_" + index, typeof(Sprite)) as Sprite;
        if (pic == null)
        {
            pic = AssetsBundleControl.GameAssetsDic["pics"].LoadAsset("bg_" + 0, typeof(Sprite)) as Sprite;
        }

        frontimage.GetComponent<Image>().sprite = pic;
        frontpic.sizeDelta = new Vector3(1400, 640);
        backimage.SetParent(frontpic, true);
        Anim.Play("wave", 0, 0);
    }

    private Transform frontimage;
    private Transform backimage;
}
