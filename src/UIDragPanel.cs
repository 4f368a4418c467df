/*
 * Drags a panel by mapping the pointer's screen position proportionally into LimitRect's size, so
 * the panel tracks the pointer within that area.
 */
using UnityEngine;
using UnityEngine.EventSystems;
[AddComponentMenu("UI/公用函数/拖动UIDragPanel")]
public class UIDragPanel : MonoBehaviour,IDragHandler,IPointerDownHandler {
    /// <summary>
    /// 限制区域
    /// </summary>
    [Header("限制区域")]
    public RectTransform LimitRect;
    public RectTransform DragObj;
    Vector2 vec;

    public void OnPointerDown(PointerEventData data)
    {
       
    }

    public void OnDrag(PointerEventData data)
    {
        if (LimitRect!=null)
        {
            vec = new Vector2(Input.mousePosition.x / (Screen.width * 1.0f), Input.mousePosition.y / (Screen.height * 1.0f));
            // For example, the pointer at mid-width with an 800-wide LimitRect puts x at 400; the
            // next line clamps the local position to between zero and the rect's size.
            DragObj.anchoredPosition = new Vector2(LimitRect.sizeDelta.x * vec.x, LimitRect.sizeDelta.y * vec.y);
            DragObj.localPosition = new Vector2(Mathf.Clamp(DragObj.localPosition.x, 0, LimitRect.sizeDelta.x), Mathf.Clamp(DragObj.localPosition.y, 0, LimitRect.sizeDelta.y));
        }
    }
}
