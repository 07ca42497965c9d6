// Stand-in for NGUI's UIToggle (a checkbox or, with a group number, one option of a radio group).
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
    public delegate bool Validate(bool choice);

    public static BetterList<UIToggle> list = new BetterList<UIToggle>();
    public static UIToggle current;

    public int group;
    public UIWidget activeSprite;
    public bool startsActive;
    public bool instantTween;
    public bool optionCanBeNone;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public Validate validator;

    bool mIsActive;
    bool mStarted;

    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            // An option of a radio group is only turned off by choosing another, unless none is allowed.
            if (!mStarted) startsActive = value;
            else if (group == 0 || value || optionCanBeNone) Set(value, true);
        }
    }

    public bool isChecked { get { return value; } set { this.value = value; } }

    public static UIToggle GetActiveToggle(int group)
    {
        for (int i = 0; i < list.size; i++)
        {
            UIToggle t = list[i];
            if (t != null && t.group == group && t.mIsActive) return t;
        }
        return null;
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
        // In a radio group a chosen option stays chosen when clicked again, unless none is allowed.
        if (group != 0 && mIsActive && !optionCanBeNone) return;
        value = !value;
    }

    public void Set(bool state) { Set(state, true); }

    public void Set(bool state, bool notify)
    {
        if (validator != null && !validator(state)) return;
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
                if (t != this && t != null && t.group == group && t.mIsActive) t.Set(false, true);
            }
        }

        mIsActive = state;
        if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;

        if (notify && current == null)
        {
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = null; }
        }
    }
}
