/*
 * Holds a status entry's title and icon override, and runs an optional callback when clicked.
 */
using System;
using Cirrious.MvvmCross.ViewModels;

public class BaseProfileStatus
{
    public Action OnClickAction;

    public string Title = string.Empty;
    public string OverrideInfoIcon = string.Empty;

    public BaseProfileStatus() { }

    public virtual void OnClick()
    {
        if (OnClickAction != null) OnClickAction();
    }
}
