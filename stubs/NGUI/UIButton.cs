// Stand-in for NGUI's UIButton (a clickable widget: onClick list, enabled state and state sprites; Command is the studio's addition).
using System.Collections.Generic;
using System.Windows.Input;
using UnityEngine;

/// <summary>
/// A button that on click runs its onClick delegates, then its Command, and shows pressedSprite
/// while pressed.
/// </summary>
public class UIButton : UIButtonColor
{
    public string pressedSprite;
    public List<EventDelegate> onClick = new List<EventDelegate>();

    /// <summary>Run on click after onClick, when it can execute (the studio's addition, bound from view models).</summary>
    public ICommand Command { get; set; }

    [SerializeField] string mNormalSprite;
    [SerializeField] bool mDisabled;

    public override bool isEnabled
    {
        // Enabled here means the component is on and not marked disabled, so a button with no
        // collider counts as enabled, unlike NGUI, which then reports false.
        get { return enabled && !mDisabled; }
        set
        {
            if (isEnabled == value) return;
            mDisabled = !value;
            Collider col = GetComponent<Collider>();
            if (col != null) col.enabled = value;
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    UISprite targetSprite { get { return targetWidget as UISprite; } }

    public string normalSprite
    {
        get
        {
            if (string.IsNullOrEmpty(mNormalSprite) && targetSprite != null) mNormalSprite = targetSprite.spriteName;
            return mNormalSprite;
        }
        set
        {
            mNormalSprite = value;
            if (mState == State.Normal && targetSprite != null) targetSprite.spriteName = value;
        }
    }

    public override void SetState(State state, bool instant)
    {
        string normal = normalSprite;
        base.SetState(state, instant);
        UISprite sp = targetSprite;
        if (sp == null) return;
        sp.spriteName = state == State.Pressed && !string.IsNullOrEmpty(pressedSprite) ? pressedSprite : normal;
    }

    protected virtual void OnClick()
    {
        if (!isEnabled) return;
        EventDelegate.Execute(onClick);
        if (Command != null && Command.CanExecute(null)) Command.Execute(null);
    }
}
