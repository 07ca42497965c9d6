/*
 * Presents one completed quest as a bindable list element, holding its title, character and reward
 * textures, and whether the quest has an opening and a closing dialog that can be replayed. The
 * constructor fills these from an OmgQuest. ChangeElement later points the same element at another
 * element's quest. The two replay commands are created once, on first access, but read the current
 * quest each time they run, so after ChangeElement they use the new quest's dialogs.
 */
using SellaZo.Services;
using System;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;

/**
 * Quest Element - model data to popular quest information in quest list
 * */

public class QuestCompletedElementViewModel : BaseViewModel
{
	private string _questTitle;
	private string _characterTextureName;
	private string _textureRewardedItemName;
    private bool _iconBgEnabled;
    private bool _updateContent;
    private int _QuestId;
    private bool _haveOpenDialog;
    private bool _haveCloseDialog;

	//track selected quest
	private OmgQuest _quest;
    private ICommand _replayStartCommand;
    private ICommand _replayEndCommand;
	
	/// <summary>
	/// With a null quest only IconBgEnabled is set, to false, and every other property keeps its
	/// default of null, zero or false.
	/// </summary>
	public QuestCompletedElementViewModel(OmgQuest q, string characterTextureName, string textureRewardedItemName)
	{
        _quest = q;
        IconBgEnabled = false;
		if (_quest != null) {
		    //create elements in quest list
		    QuestId = _quest.QuestId;
		    QuestTitle = _quest.Title;
		    CharacterTextureName = characterTextureName;
		    TextureRewardedItemName = textureRewardedItemName;
		    // A dialog id of zero means no dialog, so OpenDialogId 0 gives HaveOpenDialog false
		    // while 7 gives true.
		    HaveOpenDialog = _quest.OpenDialogId == 0 ? false : true;
            HaveCloseDialog = _quest.CloseDialogId == 0 ? false : true;
		    UpdateContent = true;

		    // The reward icon background is enabled only when the reward texture name contains
		    // "Occasions", matched case-sensitively, and a null name leaves it off.
		    if(TextureRewardedItemName != null && TextureRewardedItemName.Contains("Occasions"))
		    {
		        IconBgEnabled = true;
		    }
		}
	}
	
	#region Binding Properties
	public string QuestTitle {
		get { return _questTitle;}
		set {
			_questTitle = value;
			RaisePropertyChanged(()=> QuestTitle);
		}
	}
	
	public string CharacterTextureName 
	{	
		get { return _characterTextureName;}
		set {
			_characterTextureName = value;
			RaisePropertyChanged(()=> CharacterTextureName);
		}
	}
	
	public string TextureRewardedItemName 
	{	
	    get { return _textureRewardedItemName;}
	    set 
		{
			_textureRewardedItemName = value;
			RaisePropertyChanged(()=> TextureRewardedItemName);
		}
	}
	
	public bool IconBgEnabled
    {
        get { return _iconBgEnabled; }
        set
        {
            _iconBgEnabled = value;
            RaisePropertyChanged(() => IconBgEnabled);
        }
    }

    public bool UpdateContent
    { 
        get { return _updateContent; }
        set
        {
            _updateContent = value;
            RaisePropertyChanged(() => UpdateContent);
        }
    }
    
    public int QuestId
    {
        get { return _QuestId; }
        set
        {
            _QuestId = value;
            RaisePropertyChanged(() => QuestId);
        }
    }
    
    public bool HaveOpenDialog
    {
        get { return _haveOpenDialog; }
        set
        {
            _haveOpenDialog = value;
            RaisePropertyChanged(() => HaveOpenDialog);
        }
    }

    public bool HaveCloseDialog
    {
        get { return _haveCloseDialog; }
        set
        {
            _haveCloseDialog = value;
            RaisePropertyChanged(() => HaveCloseDialog);
        }
    }
	
	public OmgQuest Quest {
        get {return _quest;}
	}

    public ICommand ReplayStartCommand 
	{
        get 
		{ 
		    // Built on first read and cached, the command opens SingleAvatarDialogViewModel with
		    // the quest's opening dialog only when a quest is held and
		    // UserDataService.CanPlayDialog allows that dialog id.
		    return _replayStartCommand ?? (_replayStartCommand = new MvxCommand(() =>
		    {
		        if (_quest != null && UserDataService.CanPlayDialog(_quest.OpenDialogId))
		        {
		            SingleAvatarDialogViewModel.Parameters param = new SingleAvatarDialogViewModel.Parameters();
		            param.SlideShowId = _quest.OpenDialogId;
		            param.AutoSwitchStatusBar = false; //Don't auto switch status bar after dialog is complete.

		            ShowViewModel<SingleAvatarDialogViewModel>(param);
		        }
		    }));
		}
	}

    public ICommand ReplayEndCommand 
    {
        get 
        { 
            // Same pattern as ReplayStartCommand, but using the closing dialog id.
            return _replayEndCommand ?? (_replayEndCommand = new MvxCommand(() =>
            {
                if (_quest != null && UserDataService.CanPlayDialog(_quest.CloseDialogId))
                {
                    SingleAvatarDialogViewModel.Parameters param = new SingleAvatarDialogViewModel.Parameters();
                    param.SlideShowId = _quest.CloseDialogId;
                    param.AutoSwitchStatusBar = false; //Don't auto switch status bar after dialog is complete.

                    ShowViewModel<SingleAvatarDialogViewModel>(param);
                }
            }));
        }
    }
	
	#endregion
	
	/// <summary>
	/// Change this element's content to the parameter's one, unless it already shows the same quest
	/// </summary>
	/// <param name="qcvm"></param>
	public void ChangeElement(QuestCompletedElementViewModel qcvm)
	{
		// Both this element and qcvm must hold a quest, because Quest is dereferenced without a
		// check; matching quest ids return with nothing changed.
		if(Quest.QuestId == qcvm.Quest.QuestId){
			return;
		}
		
		// Cleared first so that the Occasions test below decides the background again for the
		// incoming quest.
		IconBgEnabled = false;
		_quest = qcvm.Quest;
		HaveOpenDialog = _quest.OpenDialogId == 0 ? false : true;
        HaveCloseDialog = _quest.CloseDialogId == 0 ? false : true;
		QuestTitle = qcvm.QuestTitle;
		// Null or empty texture names from qcvm become string.Empty here, so after this call these
		// two properties are never null.
		CharacterTextureName = !string.IsNullOrEmpty(qcvm.CharacterTextureName) ? qcvm.CharacterTextureName : string.Empty;
	    TextureRewardedItemName = !string.IsNullOrEmpty(qcvm.TextureRewardedItemName) ? qcvm.TextureRewardedItemName : string.Empty;


	    if(TextureRewardedItemName != null && TextureRewardedItemName.Contains("Occasions"))
    	{
	       IconBgEnabled = true;
		   // UpdateContent is set to true only in the Occasions branch; otherwise it keeps its
		   // previous value.
		   UpdateContent = true;
    	}

		// QuestId is assigned last, after every other property has switched to the new quest.
		QuestId = qcvm.Quest.QuestId;
	}
}
