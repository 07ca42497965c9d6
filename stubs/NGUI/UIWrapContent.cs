// Stand-in for NGUI's UIWrapContent (reuses a scroll view's children as it moves; here it only places them once).
using UnityEngine;

public class UIWrapContent : MonoBehaviour
{
    public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);

    public int itemSize = 100;
    public bool cullContent = true;
    public int minIndex;
    public int maxIndex;
    public OnInitializeItem onInitializeItem;
}
