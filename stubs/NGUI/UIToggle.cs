// Stand-in for NGUI's UIToggle (a checkbox or, with a group number, one option of a radio group).
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
    public static BetterList<UIToggle> list = new BetterList<UIToggle>();
    static UIToggle current;

    public int group;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] bool startsActive;
    bool mIsActive;
    bool mStarted;

    // Until Start the value is only the one to start with; Start applies it (and reports it to onChange).
    // An option of a radio group is turned off only by choosing another.
    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            if (!mStarted) startsActive = value;
            else if (group == 0 || value) Set(value, true);
        }
    }

    protected virtual void OnEnable() { if (!list.Contains(this)) list.Add(this); }

    protected virtual void OnDisable() { list.Remove(this); }

    protected virtual void Start()
    {
        if (mStarted) return;
        mStarted = true;
        mIsActive = !startsActive;
        Set(startsActive, true);
    }

    protected virtual void OnClick()
    {
        if (!enabled) return;
        if (!mStarted) Start();
        value = !value;
    }

    public void Set(bool state, bool notify)
    {
        if (!mStarted)
        {
            startsActive = state;
            return;
        }
        if (mIsActive == state) return;
        if (state && group != 0)
        {
            for (int i = 0; i < list.size; i++)
            {
                UIToggle t = list[i];
                if (t != this && t != null && t.group == group && t.mStarted && t.mIsActive) t.Set(false, notify);
            }
        }
        // A change made by an onChange handler is not reported again while the first report runs.
        mIsActive = state;
        if (!notify || current != null) return;
        current = this;
        try { EventDelegate.Execute(onChange); }
        finally { current = null; }
    }
}
