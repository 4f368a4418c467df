using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Centres one item of a scrolled row by moving the scrollbar to it.
/// </summary>
public class ScrollbarItemCenter : MonoBehaviour
{
    public Scrollbar scrollbar;
    public int itemCount = 1;
    public int currentIndex = 0;

    public void SetPoint(int index)
    {
        currentIndex = index;
        if (scrollbar != null && itemCount > 1)
        {
            scrollbar.value = (float)index / (itemCount - 1);
        }
    }
}
