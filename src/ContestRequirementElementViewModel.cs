using System;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using SellaZo.Services;
using SellaZo.Models;
using System.Windows.Input;

using UnityEngine;

/// <summary>
/// Model for listing items within a requirement
/// </summary>
public class ContestRequirementElementViewModel : BaseViewModel
{
	#region Private Variables
	/// <summary>
	/// The requirement.
	/// </summary>
	private ContestRequirement _requirement;
	/// <summary>
	/// Callback for the selected task
	/// </summary>
	private Action<ContestRequirement, bool> _selectedCB;
	/// <summary>
	/// Callback for requirements that are not met
	/// </summary>
	private Action _noMetCB;

	private bool _showGoBtn = false;
	private string _taskDetail;
	private string reqFulFill;
    private bool _showBaseLine;
    private bool _showGoText;
    private bool _updateContent;
    private string _taskTextureName;
    private string _taskImageName;
	/// <summary>
	/// Empty when the task points to no other boutique.
	/// </summary>
	private string _targetBoutiqueName; // X-Sell task only; e.g. "[Target Boutique Name]"
	private bool _isBrand;
	private Func<OmgTask, bool> _checkPrereq;
	#endregion

	#region Constructor
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="requirement">Requirement.</param>
	/// <param name="cb">Selection callback.</param>
	/// <param name="notMetCb">Callback for requirements not met.</param>
	public ContestRequirementElementViewModel(ContestRequirement requirement, Action<ContestRequirement, bool> cb, Action notMetCb, bool showBaseLine = true, string taskIconName = null, int imageType = 0, ColorTag colorTag = null, bool isBrandName = false)
	{
        // Any failure is only logged, so the row can still be built with fields left at their
        // defaults.
        try
        {
			isBrand = isBrandName;
            _requirement = requirement;
            _selectedCB = cb;
            _noMetCB = notMetCb;
            _showBaseLine = showBaseLine;

            _taskDetail = requirement.Message;

            // Only imageType 0 puts the icon into TaskTextureName; every other value uses
            // TaskImageName. The unused name is null so the view shows a single icon.
            if (imageType == 0)
            {
                TaskTextureName = taskIconName;
                TaskImageName = null;
            }
            else
            {
                TaskTextureName = null;
                TaskImageName = taskIconName;
            }

            // Update must run after _requirement is assigned, since it reads the requirement and
            // raises change events for the bound properties.
            Update();

            // The tint is set after Update, so SpriteColor and HaveColorTag raise no change event;
            // the view must read them when it binds.
            if (colorTag != null)
            {
                HaveColorTag = true;
                SpriteColor = new Color(colorTag.Red, colorTag.Green, colorTag.Blue);
            }
        } catch (Exception e) {
            Debug.LogError(e);
        }
	}
	#endregion

	#region Properties
	public ContestRequirement Task {
		get { return _requirement; }
	}
	
	public bool ShowGoBtn { get { return _showGoBtn; } }
	
	public string TaskDetail { get { return _taskDetail;} }
	
	public string TaskFulFill { get { return reqFulFill; } }
    
    public bool ShowBaseLine { get { return _showBaseLine; } }
    public bool ShowGoText { get { return _showGoText; } }
	
	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="ContestRequirementElementViewModel"/> update content.
	/// </summary>
	/// <value><c>true</c> if update content; otherwise, <c>false</c>.</value>
	public bool UpdateContent {
		get { return _updateContent; }
		set {
			this._updateContent = value;
			this.RaisePropertyChanged(() => UpdateContent);
		}
	}

    public string TaskTextureName
    {
        get { return _taskTextureName; }
        set
        {
            this._taskTextureName = value;
            this.RaisePropertyChanged(() => TaskTextureName);
        }
    }

    public string TaskImageName
    {
        get { return _taskImageName; }
        set
        {
            this._taskImageName = value;
            this.RaisePropertyChanged(() => TaskImageName);
        }
    }

	/// <summary>
	/// Only used for X-sell task, give the name of target boutique remote visit.
	/// If none, return an empty string.
	/// </summary>
	/// <value>The name of the target boutique.</value>
	public string TargetBoutiqueName {
		get {
			return this._targetBoutiqueName;
		}
		set {
			this._targetBoutiqueName = value;
			this.RaisePropertyChanged(() => TargetBoutiqueName);
		}
	}

	public bool isBrand {
		get { return _isBrand; }
		set
		{
			this._isBrand = value;
			this.RaisePropertyChanged(() => isBrand);
		}
	}
    
    public Color SpriteColor { get; set; }
    public bool HaveColorTag { get; set; }
    public bool HaveInfo { get; set; } 
	#endregion

	#region Public Functions
	public void Update()
	{
		// The go button shows only while the requirement is not met. Update must be called again
		// to refresh it.
		this._showGoBtn = !this._requirement.IsMetRequirement;

        if (!_requirement.AllowReuse)
        {
            // The info marker shows for requirements that do not allow reuse, and
            // SelectInfoCommand opens the matching alert.
            HaveInfo = true;
        }
        else
        {
            HaveInfo = false;
        }

		//Only show the text not the progress part if:
		// 1) it is a task for another boutique
		//     e.g. do a task in "[target boutique].
		// 2) If it is a player task to switch boutiques, only show the text not the progress
		//     e.g. go in to this boutique.
		if(this._requirement.BoutiqueId > 0 && this._requirement.BoutiqueId != GameController.Instance.CurrentBoutiqueId
			&& (this._requirement.BoutiqueIdOr <= 0 || this._requirement.BoutiqueIdOr != GameController.Instance.CurrentBoutiqueId))
		{
			// Text only
			this.reqFulFill = string.Empty;
		}
		else if(this._requirement.BoutiqueIdOr > 0 && this._requirement.BoutiqueIdOr != GameController.Instance.CurrentBoutiqueId
			&& (this._requirement.BoutiqueId <= 0 || this._requirement.BoutiqueId != GameController.Instance.CurrentBoutiqueId)) 
		{
			// Text only
			this.reqFulFill = string.Empty;
		}
		else
		{
            // Quantity -1 marks a yes/no requirement shown as "0/1" or "1/1". Otherwise a positive
            // DressupQuantity takes over both numbers, e.g. DressupFullfillCount 2 and
            // DressupQuantity 5 give "2/5"; at 0 or below it shows FullfillCount/Quantity.
            if (this._requirement.Quantity != -1)
                this.reqFulFill = string.Format("{0}/{1}", this._requirement.DressupQuantity <= 0 ? this._requirement.FullfillCount : this._requirement.DressupFullfillCount, this._requirement.DressupQuantity <= 0 ? this._requirement.Quantity : this._requirement.DressupQuantity);
            else
                this.reqFulFill = string.Format("{0}/1", !this._requirement.IsMetRequirement ? 0 : 1);
		}

        // X-Sell Task, a text telling user go to which boutique
		this.TargetBoutiqueName = string.Empty;
		// The name is only filled when the player is outside the target boutique, and when
		// BoutiqueIdOr is set, outside that one as well. A boutique the data service does not
		// return leaves the name empty.
		if(this._requirement.BoutiqueId > 0)
		{
			Boutique b = GameController.Instance.UserDataService.GetBoutique(this._requirement.BoutiqueId);
            if (b != null && b.BoutiqueId != GameController.Instance.CurrentBoutiqueId)
            {
                if (this._requirement.BoutiqueIdOr > 0)
                {
                    Boutique bOr = GameController.Instance.UserDataService.GetBoutique(this._requirement.BoutiqueIdOr);
                    if (bOr != null && bOr.BoutiqueId != GameController.Instance.CurrentBoutiqueId)// Do not show if in boutiqueor
                    {
                        this.TargetBoutiqueName = b.BoutiqueName;
                    }
                }
                else
                    this.TargetBoutiqueName = b.BoutiqueName;
            }
		}

		
		// Set at the end so listeners react only once every field above has its new value.
		this.UpdateContent = true;
	}
	#endregion

	#region Commands
	private ICommand _selectTaskCommand;
	public ICommand SelectTaskCommand
	{
		get
		{
			return _selectTaskCommand
				?? (_selectTaskCommand = new MvxCommand(() => { 
					// The false argument is fixed for this command. The command is built on first
					// use and reused after that.
					if(_selectedCB != null  && _requirement != null)
						_selectedCB(this._requirement, false);
				}));
		}
	}

    private ICommand _selectInfoCommand;
    public ICommand SelectInfoCommand
    {
        get
        {
            return _selectInfoCommand
                ?? (_selectInfoCommand = new MvxCommand(() => { 
                    ShowAlert(AlertFactory.CreateRequiresUnusedAlert(), null, null);
                }));
        }
    }
    #endregion
}
