// Stand-in for NGUI's UIScrollBar (a slider whose thumb size shows the visible part of a scroll view).
using UnityEngine;

public class UIScrollBar : UISlider
{
    [SerializeField] protected float mSize = 1f;

    public float barSize
    {
        get { return mSize; }
        set { mSize = Mathf.Clamp01(value); }
    }
}
