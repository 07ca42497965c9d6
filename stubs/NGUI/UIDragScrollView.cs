// Stand-in for NGUI's UIDragScrollView (lets drags on an item move the scroll view it lies in).
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}
