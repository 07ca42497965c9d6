/*
 * A single status row with an icon name and information text. A click runs the base callback, if
 * one was given.
 */
using System;
using Cirrious.MvvmCross.ViewModels;

public class SimpleProfileStatus : BaseProfileStatus
{
    public string IconName = string.Empty;
    public string Information = string.Empty;

    public SimpleProfileStatus() : base()
    {
    }

    public SimpleProfileStatus(string iconName, string title, string Information, Action clickAction = null) : this()
    {
        IconName = iconName;
        Title = title;
        OnClickAction = clickAction;
    }

    /// <summary>
    /// Adds nothing to the base click, so with a null callback a click does nothing.
    /// </summary>
    public override void OnClick()
    {
        base.OnClick();
    }
}
