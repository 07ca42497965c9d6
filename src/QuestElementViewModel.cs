/*
 * Presents one active quest as a bindable list row: title, description, a finished-of-total task
 * count, a new or progress state label, character texture, boutique name and an optional
 * special-deal unlock message. The constructor reads all of these from an OmgQuest and the special
 * deal service. UpdateContent later refreshes the task count and state from the same quest.
 * SelectQuestCommand hands the quest back to the callback given at construction.
 */
using SellaZo.Services;
using System;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;

/**
 * Quest Element - model data to popular quest information in quest list
 * */

public class QuestElementViewModel : BaseViewModel
{
	private string _questTitle;
	private string _questDetail;
	private string _finishedTask;
	private bool _updateState;
	private bool _showQuestState;
	private string _questState;
	private string _characterTextureName;
	private string _ShopName;
    private string _UnlockSpecialDealName;

	private Action<OmgQuest> _selectedCB;
	//track selected quest
	private OmgQuest _quest;
	private ICommand _selectQuestCommand;
	
	public QuestElementViewModel(OmgQuest q, Action<OmgQuest> callback, string characterTextureName)
	{
		_quest = q;
		_selectedCB = callback;
		if(_quest != null)
		{
			//create elments in quest list
			_questTitle = _quest.Title;
			_questDetail = _quest.Description;
			// For example, 2 finished tasks out of 5 gives "2 of 5".
			_finishedTask = string.Format("{0} of {1}", _quest.GetFinishedTask(), _quest.GetTotalTask());
			_showQuestState = _quest.IsNew || _quest.IsProgress;
			// A quest that is neither new nor in progress still gets "progress" here, but
			// ShowQuestState is false for it.
			QuestState = (_quest.IsNew) ? "new" : "progress";
			CharacterTextureName = characterTextureName;
			BoutiqueName = _quest.BoutiqueName;

		    var qsd = GameController.Instance.SpecialDealService.GetSpecialDealByQuestId(_quest.QuestId);
		    // The unlock message appears only when a deal exists for this quest and the user's
		    // level is at least the deal's MinBundleLevel; for example, a minimum of 3 and a level
		    // of 5 gives "Unlocks " followed by the deal name and "!".
		    if (qsd != null && qsd.SpecialDealInfo.MinBundleLevel <= this.UserDataService.UserData.UserLevel)
            {
                UnlockSpecialDealName = "Unlocks " + qsd.SpecialDealInfo.DealName + "!";
            }
            else
            {
                UnlockSpecialDealName = string.Empty;
            }
		}
	}
	
	#region Binding Properties
	/// <summary>
	/// QuestTitle and QuestDetail have no setters and are set only in the constructor.
	/// </summary>
	public string QuestTitle {
		get { return _questTitle;}
	}
	public string QuestDetail {
		get {return _questDetail;}
	}
	public string FinishedTask {
		get {return _finishedTask;}
		set {
			_finishedTask = value;
			RaisePropertyChanged(() => FinishedTask);
		}
	}
	
	public bool UpdateState {
        get {return _updateState;}
        set {
            _updateState = value;
            RaisePropertyChanged(() => UpdateState);
        }
	}
	
	public bool ShowQuestState {
        get { return _showQuestState; }
	}
	
    public string QuestState 
    {
        get  { return _questState; }
        set  {
            _questState = value;
            RaisePropertyChanged(() => QuestState);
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

    public string BoutiqueName
	{	
        get { return _ShopName;}
        set 
		{
			_ShopName = value;
			RaisePropertyChanged(()=> BoutiqueName);
		}
	}

    public string UnlockSpecialDealName
    {
        get { return _UnlockSpecialDealName; }
        set 
        {
            _UnlockSpecialDealName = value;
            RaisePropertyChanged(() => UnlockSpecialDealName);
        }
    }
	
    public OmgQuest Quest 
    {
        get  { return _quest; }
	}

    public ICommand SelectQuestCommand 
    {
        get 
        { 
            return _selectQuestCommand ?? (_selectQuestCommand = new MvxCommand(() => 
            {
                // Does nothing when no callback or no quest was given.
                if (_selectedCB != null && _quest != null)
                {
                    _selectedCB(_quest);
                }
            })); 
		}
    }
	
	/// <summary>
	/// Update element's content if needed
	/// </summary>
	public void UpdateContent()
	{
		// Requires a non-null quest. ShowQuestState and FinishedTask are written through their
		// fields, so no change notification is raised for them; only QuestState and UpdateState
		// raise one.
		_showQuestState = _quest.IsNew || _quest.IsProgress;
		_finishedTask = string.Format("{0} of {1}", _quest.GetFinishedTask(), _quest.GetTotalTask());
        QuestState = (_quest.IsNew) ? "new" : "progress";	
	    UpdateState = true;
	}
	
	#endregion
}
