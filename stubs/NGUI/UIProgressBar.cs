// Stand-in for NGUI's UIProgressBar (a 0..1 value shown by a foreground widget, with onChange).
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
    public enum FillDirection { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

    public delegate void OnDragFinished();

    public static UIProgressBar current;

    public OnDragFinished onDragFinished;
    public Transform thumb;
    public int numberOfSteps;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] protected UIWidget mBG;
    [SerializeField] protected UIWidget mFG;
    [SerializeField] protected float mValue = 1f;
    [SerializeField] protected FillDirection mFill = FillDirection.LeftToRight;

    public UIWidget foregroundWidget { get { return mFG; } set { mFG = value; ForceUpdate(); } }
    public UIWidget backgroundWidget { get { return mBG; } set { mBG = value; } }
    public FillDirection fillDirection { get { return mFill; } set { mFill = value; ForceUpdate(); } }

    public float value
    {
        get
        {
            if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
            return mValue;
        }
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue == v) return;
            float before = this.value;
            mValue = v;
            ForceUpdate();
            if (before != this.value && current == null)
            {
                current = this;
                try { EventDelegate.Execute(onChange); }
                finally { current = null; }
            }
        }
    }

    public float alpha
    {
        get { return mFG != null ? mFG.alpha : (mBG != null ? mBG.alpha : 1f); }
        set
        {
            if (mFG != null) mFG.alpha = value;
            if (mBG != null) mBG.alpha = value;
        }
    }

    // A filled foreground sprite shows the value as its fill amount.
    public virtual void ForceUpdate()
    {
        UIBasicSprite sp = mFG as UIBasicSprite;
        if (sp != null && sp.type == UIBasicSprite.Type.Filled) sp.fillAmount = value;
    }

    protected virtual void Start() { ForceUpdate(); }
}
