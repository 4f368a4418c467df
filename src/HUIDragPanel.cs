/*
 * On each drag, places DragObj at the pointer's screen fraction scaled into LimitRect's size and
 * clamped to that size; does nothing when LimitRect is unassigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[AddComponentMenu("FENVEVEX/公用函数/拖动UIDragPanel")]
public class HUIDragPanel : MonoBehaviour, IDragHandler
{
    [Header("限制区域")]
    public RectTransform LimitRect;
    public RectTransform DragObj;

    private Vector2 vec;


    public void OnDrag(PointerEventData data)
    {
        if (LimitRect != null)
        {
            // For example, mouse x 960 on a 1920-wide screen gives 0.5.
            vec = new Vector2(Input.mousePosition.x / (Screen.width * 1.0f), Input.mousePosition.y / (Screen.height * 1.0f));
            DragObj.anchoredPosition = new Vector2(LimitRect.sizeDelta.x * vec.x, LimitRect.sizeDelta.y * vec.y);
            DragObj.anchoredPosition = new Vector2(Mathf.Clamp(DragObj.anchoredPosition.x, 0, LimitRect.sizeDelta.x), Mathf.Clamp(DragObj.anchoredPosition.y, 0, LimitRect.sizeDelta.y));
        }
    }
}
