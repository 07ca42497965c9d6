/*
 * Holds the display state for one contest requirement row. The constructor stores the requirement
 * and its message, sends the icon name to either the texture property or the image property,
 * signals an update, and applies an optional colour tint.
 */
using System;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;

public class ContestRequirementPreviewElementViewModel : BaseViewModel
{
    /// <summary>
    /// imageType 0 puts the icon name in TaskTextureName, and any other value puts it in
    /// TaskImageName, clearing the other property. With the default 1 and "show", TaskImageName is
    /// "show" and TaskTextureName is empty.
    /// </summary>
    public ContestRequirementPreviewElementViewModel(ContestRequirement requirement, bool showBaseLine = true, string taskIconName = null, int imageType = 1, ColorTag colorTag = null, bool isBrandName = false)
    {
        isBrand = isBrandName;
        _requirement = requirement;
        _showBaseLine = showBaseLine;

        _taskDetail = requirement.Message;

        if (imageType == 0)
        {
            TaskTextureName = taskIconName;
            TaskImageName = string.Empty;
        }
        else
        {
            TaskTextureName = string.Empty;
            TaskImageName = taskIconName;
        }

        // Runs before the colour tag is applied. HaveColorTag and SpriteColor raise no change
        // notification, so they rely on being set during construction.
        Update();

        if(colorTag != null)
        {
            HaveColorTag = true;
            // The three-component Color constructor sets alpha to 1, so the tint is always opaque.
            SpriteColor = new Color(colorTag.Red, colorTag.Green, colorTag.Blue);
        }
    }
    private ContestRequirement _requirement;


    public ContestRequirement Task
    {
        get { return _requirement; }
    }

    private string _taskDetail;

    public string TaskDetail
    {
        get { return _taskDetail; }
    }


    private bool _showBaseLine;

    public bool ShowBaseLine
    {
        get { return _showBaseLine; }
    }

    private bool _showGoText;

    public bool ShowGoText
    {
        get { return _showGoText; }
    }

    private bool _updateContent;

    public bool UpdateContent
    {
        get { return _updateContent; }
        set {
            _updateContent = value;
            RaisePropertyChanged(()=>UpdateContent);
        }
    }

    private Func<OmgTask, bool> _checkPrereq;

    private string _taskTextureName = string.Empty;

    public string TaskTextureName {
        get { return _taskTextureName; }
        set
        {
            _taskTextureName = value;
            RaisePropertyChanged(() => TaskTextureName);
        }
    }

    private string _taskImageName = "none";

    public string TaskImageName {
        get { return _taskImageName; }
        set
        {
            _taskImageName = value;
            RaisePropertyChanged(() => TaskImageName);
        }
    }

    public Color SpriteColor {get;set;}

    private bool _isBrand = false;

    public bool isBrand
    {
        get { return _isBrand; }
        set
        {
            _isBrand = value;
            RaisePropertyChanged(() => isBrand);
        }
    }

    public bool HaveColorTag {get;set;}

    public void Update()
    {
        // The setter does not compare values, so every call raises the notification again even
        // when UpdateContent is already true.
        UpdateContent = true;
    }
}
