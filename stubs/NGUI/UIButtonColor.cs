// Stand-in for NGUI's UIButtonColor (tints a target widget by button state: normal, hover, pressed, disabled).
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
    public enum State { Normal, Hover, Pressed, Disabled }

    public GameObject tweenTarget;
    public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
    public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
    public Color disabledColor = Color.gray;

    protected State mState = State.Normal;
    protected Color mDefaultColor = Color.white;
    protected bool mInitDone;

    protected UIWidget targetWidget
    {
        get
        {
            GameObject go = tweenTarget != null ? tweenTarget : gameObject;
            return go.GetComponent<UIWidget>();
        }
    }

    // The default colour is the target widget's own, taken once the widget is there.
    protected void InitDefault()
    {
        if (mInitDone) return;
        UIWidget w = targetWidget;
        if (w == null) return;
        mInitDone = true;
        mDefaultColor = w.color;
    }

    public Color defaultColor
    {
        get { InitDefault(); return mDefaultColor; }
        set
        {
            mInitDone = true;
            mDefaultColor = value;
            if (mState == State.Normal) UpdateColor(true);
        }
    }

    public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }

    public virtual void SetState(State state, bool instant)
    {
        InitDefault();
        mState = state;
        UpdateColor(instant);
    }

    // Nothing animates on screen, so the colour is set at once.
    public void UpdateColor(bool instant)
    {
        InitDefault();
        UIWidget w = targetWidget;
        if (w == null) return;
        switch (mState)
        {
            case State.Hover: w.color = hover; break;
            case State.Pressed: w.color = pressed; break;
            case State.Disabled: w.color = disabledColor; break;
            default: w.color = mDefaultColor; break;
        }
    }

    protected virtual void Awake() { InitDefault(); }

    protected virtual void OnPress(bool isPressed)
    {
        if (!isEnabled) return;
        // In this stub a release always returns the button to Normal, while NGUI's UIButtonColor
        // goes to Hover when the touch is released still over the button.
        SetState(isPressed ? State.Pressed : State.Normal, false);
    }
}
