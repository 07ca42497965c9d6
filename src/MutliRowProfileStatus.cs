/*
 * Groups several keyed simple statuses under one title; clicking it only runs the inherited
 * callback, if one was given.
 */
using System;
using System.Collections.Generic;
using Cirrious.MvvmCross.ViewModels;

public class MutliRowProfileStatus : BaseProfileStatus
{
    public Dictionary<string, SimpleProfileStatus> StatusDic;

    public MutliRowProfileStatus() : base()
    {
    }

    public MutliRowProfileStatus(string title, Dictionary<string, SimpleProfileStatus> statusDic, Action clickAction = null) : this()
    {
        Title = title;
        // The dictionary reference is stored as passed, so later changes made by the caller show
        // through.
        StatusDic = statusDic;
        OnClickAction = clickAction;
    }

    public override void OnClick()
    {
        base.OnClick();
    }
}
