/*
 * Runs a quest panel with three pages: the quest list, the tasks of one chosen quest, and
 * completed quests. ChangeState moves between pages, running a leave hook for the old page and an
 * enter hook for the new one. Picking a quest fills the bound task-page properties and TaskList,
 * and GetTaskTextureString picks each task's icon by its type. Picking a task either settles it in
 * place (skip, give, talk) or closes the panel and stores it in _selectTask, and Dispose then
 * reads that task to send the game to the matching state. The completed page keeps the full sorted
 * list apart from a short list of reused elements that OnInitQuestCompletedItem refills by index.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Services;
using SellaZo.Models.DB;

public partial class QuestPanelViewModel : BaseViewModel {

	/// <summary>
	/// None is only the starting value and has no enter or leave hook, so the first ChangeState
	/// from Init always runs OnEnterQuest.
	/// </summary>
	public enum QuestPanelState
	{
		None,
		Quest,
		Task,
		QuestCompleted
	}

	/// <summary>
	/// Cached from GameController once in the constructor, though OnEnterQuest and SelectedTask
	/// also reach GameController.Instance.QuestService directly.
	/// </summary>
	private QuestService _questService;

	//--------------------------------------------
	#region State Management
	//--------------------------------------------
	private QuestPanelState _state = QuestPanelState.None;
	/// <summary>
	/// Only ChangeState sets this in the class, and only to true; a listener can reset it through
	/// the public setter.
	/// </summary>
	private bool _stateChanged = false;

	/// <summary>
	/// Builds no lists, so QuestList, TaskList and QuestCompletedList stay null until their page is
	/// first entered.
	/// </summary>
	public QuestPanelViewModel(UserDataService userDataService) {
		UserDataService = userDataService;
		_questService = GameController.Instance.QuestService;
	}

	/// <summary>
	/// Sets both init flags so the next Quest entry rebuilds and refilters the list, switches to
	/// the Quest page and hides the status bar; Dispose shows the status bar again. If the panel is
	/// already on the Quest page, ChangeState does nothing here and the flags wait for the next
	/// entry.
	/// </summary>
	public void Init() {
		
		// OnUpgrade runs before the state change, so whatever it changes in the quest service is
		// in place when OnEnterQuest reads AvailQuestIdList.
		if (_questService.HasQuestToAddWaitingForServerTime) {
			_questService.OnUpgrade();
		}
		// These must be set before ChangeState, because OnEnterQuest reads _needInit and the
		// toggle command reads _needInitForToggle during that call.
		_needInit = true;
		_needInitForToggle = true;
		ChangeState(QuestPanelState.Quest);

		GameController.Instance.StatusBarViewModel.SwitchStatusBar(false);
	}

	public QuestPanelState State {
		get { return _state; }
	}
	/// <summary>
	/// Does nothing when the requested state is already current. Otherwise it runs the old page's
	/// leave hook, stores the new state, runs the new page's enter hook and raises StateChanged.
	/// For example Quest to Task runs OnLeaveQuest, sets _state to Task, then OnEnterTask fills the
	/// task properties.
	/// </summary>
	private void ChangeState(QuestPanelState state) {
		if (_state != state) {
			QuestPanelState oldState = _state;
			// None has no case here, so leaving the initial state runs no hook.
			switch (oldState) {
			case QuestPanelState.Quest:
				OnLeaveQuest();
				break;
			case QuestPanelState.Task:
				OnLeaveTask();
				break;
			case QuestPanelState.QuestCompleted:
				OnLeaveQuestCompleted();
				break;
			}

			// Stored before the enter hook, so State and the Is...Page checks already report the
			// new page from inside OnEnterQuest, OnEnterTask or OnEnterQuestCompleted.
			_state = state;

			switch (_state) {
			case QuestPanelState.Quest:
				OnEnterQuest();
				break;
			case QuestPanelState.Task:
				OnEnterTask();
				break;
			case QuestPanelState.QuestCompleted:
				OnEnterQuestCompleted();
				break;
			}

			// Raised after the enter hook, so by then the new page's lists and properties are
			// filled.
			StateChanged = true;
		}
	}
	/// <summary>
	/// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
	/// </summary>
	public bool StateChanged {
		get { return _stateChanged; }
		set {
			_stateChanged = value;
			RaisePropertyChanged(() => StateChanged);
		}
	}

	#endregion  State Management

	//--------------------------------------------
	#region Quest List
	//--------------------------------------------
	public bool IsQuestPage() {
		// Compares against the stored state only; during None none of the three page checks is
		// true.
		return _state == QuestPanelState.Quest;
	}
	public bool IsTaskPage() {
		return _state == QuestPanelState.Task;
	}
	public bool IsQuestCompletedPage() {
		return _state == QuestPanelState.QuestCompleted;
	}

	/// <summary>
	/// The list the view shows. With the city filter, it and _tempQuestList trade places on each
	/// toggle, so which one holds the filtered quests depends on how many times the toggle has run.
	/// </summary>
	private ObservableCollection<QuestElementViewModel> _questList;
	private ObservableCollection<QuestElementViewModel> _tempQuestList;
	/// <summary>
	/// True from Init until OnEnterQuest rebuilds QuestList; a later return through BackCommand
	/// keeps the existing list and its filter state.
	/// </summary>
	private bool _needInit = false;
	/// <summary>
	/// True from Init until the toggle command has built the filtered list once; after that each
	/// toggle only swaps the two lists.
	/// </summary>
	private bool _needInitForToggle = false;


	private ICommand _toggleCityQuestCommand;



	/// <summary>
	/// The class replaces the whole collection rather than editing it, and each replacement raises
	/// a change notification through this setter.
	/// </summary>
	public ObservableCollection<QuestElementViewModel> QuestList {
		get { return _questList; }
		set { _questList = value;
			RaisePropertyChanged(() => QuestList);
		}
	}

	public ObservableCollection<QuestElementViewModel> TempQuestList {
		get { return _tempQuestList; }
		set { _tempQuestList = value;
			RaisePropertyChanged(() => TempQuestList);
		}
	}

	/// <summary>
	/// Rebuilds QuestList only on the first entry after Init; the auto-start check and the screen
	/// log run on every entry. Ids for which GetQuest returns null are skipped.
	/// </summary>
	private void OnEnterQuest() {
		if (_needInit) {
			// Questの初期化、フィルター関係が変わるまで
			List<int> availQuestIdList = _questService.AvailQuestIdList;

			// Time-limited, duration and event quests are collected apart from the rest, sorted
			// separately by SortOrder, and placed ahead of the others in the final list.
			List<QuestElementViewModel> temp_quest_list = new List<QuestElementViewModel>();
			List<QuestElementViewModel> temp_time_quest_list = new List<QuestElementViewModel>();

            foreach (int qid in availQuestIdList)
            {
                OmgQuest q = _questService.GetQuest(qid);
                if (q != null)
                {
                    // Each element gets SelectedQuest as its callback, so choosing a quest in the
                    // view runs SelectedQuest and moves to the Task page; its picture is the quest
                    // owner's character thumbnail.
                    QuestElementViewModel qvm = new QuestElementViewModel(q,
                        SelectedQuest, GetQuestCharacterTextureName(q));
                    if (q.QuestInfo.IsTimeLimitQuest || q.QuestInfo.IsDurationQuest || q.QuestInfo.IsQuestEvent)
                    {
                        temp_time_quest_list.Add(qvm);
                    }
                    else
                    {
                        temp_quest_list.Add(qvm);
                    }
                }
            }


            List<QuestElementViewModel> sortedTime = temp_time_quest_list.LinqlessOrderBy(qvm => qvm.Quest.SortOrder).ToList();
            List<QuestElementViewModel> sorted = temp_quest_list.LinqlessOrderByDescending(qvm => qvm.Quest.SortOrder).ToList();
            // The time group stays at the front; the other quests follow in their own order.
            sortedTime.AddRange(sorted);
            QuestList = new ObservableCollection<QuestElementViewModel>(sortedTime);
            // With the filter already on, one toggle run here builds the filtered list from the
            // fresh QuestList (since Init set _needInitForToggle) and swaps it in, leaving the
            // full list in TempQuestList.
            if (ThisCityOnlyOn)
            {
                ToggleCityQuestCommand.Execute(null);
            }
            // Cleared only after the toggle, so a re-entry without Init neither rebuilds nor
            // re-filters.
            _needInit = false;
		}
        // The auto-start id is reset before use, so it is acted on once. If that quest is not in
        // the shown QuestList, for example because the city filter removed it, nothing is selected
        // and the id is still spent.
        int autoStartQuestId = GameController.Instance.QuestService.GetAutoStartQuestId();
        if (autoStartQuestId > 0)
        {
            GameController.Instance.QuestService.ResetAutoStartQuestId();
            QuestElementViewModel autoStartQvm = QuestList.Where(x => x.Quest.QuestId == autoStartQuestId).FirstOrDefault();
            if (autoStartQvm != null)
            {
                // Selecting here nests ChangeState(Task) inside the running ChangeState(Quest):
                // the inner call runs OnLeaveQuest and OnEnterTask, and the outer call then only
                // raises StateChanged again, so the panel ends on the Task page.
                SelectedQuest(autoStartQvm.Quest);
            }
        }

        // Logged on every entry to the Quest page, including returns through BackCommand.
        OmgGoogleAnalyticsService.Instance.LogScreen("QuestPanel");
	}
	private void OnLeaveQuest() {
	}
	/// <summary>
	/// The first run after Init with the filter on fills TempQuestList, in QuestList order, with
	/// quests whose BoutiqueId is 0 or equals the current boutique, then swaps so the filtered list
	/// shows. Later runs only swap. Example: quests in boutiques 0, 2 and 3 with current boutique 2
	/// show the first two, and the next run shows all three. The command never changes
	/// ThisCityOnlyOn.
	/// </summary>
	public ICommand ToggleCityQuestCommand {
		get {
			return _toggleCityQuestCommand ?? (_toggleCityQuestCommand = new MvxCommand(() => {
                if (_needInitForToggle && ThisCityOnlyOn)
                {
                    //populate a filtered, sorted, TempQuestList
                    TempQuestList = new ObservableCollection<QuestElementViewModel>();
                    foreach (QuestElementViewModel qvm in QuestList)
                    {
                        if (qvm.Quest != null)
                        {
                            if (ThisCityOnlyOn)
                            {
                                if (qvm.Quest.QuestInfo.BoutiqueId != 0 && qvm.Quest.QuestInfo.BoutiqueId != GameController.Instance.CurrentBoutiqueId)
                                {
                                    continue;
                                }
                            }
                            TempQuestList.Add(qvm);
                        }
                    }
                    _needInitForToggle = false;
                }
				
                //Swap around
                List<QuestElementViewModel> questBackup = new List<QuestElementViewModel>();
                questBackup.AddRange(QuestList.Select(x => x).ToList());
                QuestList.Clear();
                QuestList = new ObservableCollection<QuestElementViewModel>(TempQuestList.Select(x => x).ToList());
                TempQuestList.Clear();
                TempQuestList = new ObservableCollection<QuestElementViewModel>(questBackup);
                questBackup.Clear();
            }));
        }
	}

	//--------------------------------------------
	#endregion  Quest List
	//--------------------------------------------

	//--------------------------------------------
	#region Selected Quest
	//--------------------------------------------
	public OmgQuest _SelectedQuest;
	/// <summary>
	/// Stores the quest first, because OnEnterTask reads _SelectedQuest. For a new quest it shows
	/// the opening dialog when CanPlayDialog allows, clears IsNew, refreshes that quest's element
	/// in QuestList and logs the opening, so these happen only on the first selection;
	/// ReplayCommand can show the dialog later.
	/// </summary>
	private void SelectedQuest(OmgQuest q) {
		_SelectedQuest = q;
		// show dialog if needed
		if (q.IsNew) {
            if (UserDataService.CanPlayDialog(q.OpenDialogId))
            {
                SingleAvatarDialogViewModel.Parameters param = new SingleAvatarDialogViewModel.Parameters();
                param.SlideShowId = _SelectedQuest.OpenDialogId;
                param.AutoSwitchStatusBar = false;
                ShowViewModel<SingleAvatarDialogViewModel>(param);
            }
			q.IsNew = false;

			QuestElementViewModel qvm = QuestList.FirstOrDefault(x => x.Quest == q);
			qvm.UpdateContent();

			StatisticsService.LogNewQuestOpened(q.QuestId);
		}
		// OnEnterTask runs only when coming from another page; if the panel is already on the Task
		// page, ChangeState does nothing and the task properties are not rebuilt.
		ChangeState(QuestPanelState.Task);
	}
	//--------------------------------------------
	#endregion  Selected Quest
	//--------------------------------------------

	//--------------------------------------------
	#region Task List
	//--------------------------------------------
	
	private ObservableCollection<TaskElementViewModel> _taskList;

	private ICommand _replayCommand;
	private ICommand _backCommand;
	private ICommand _showCompletedCommand;
	/// <summary>
	/// Thumbnail of what the selected quest unlocks; OnEnterTask sets it to null when there is no
	/// unlock reward or the reward is a character.
	/// </summary>
	private string _unlockTextureName = null;
    private bool _iconBgEnabled = false;
	private string _unlockImageName = null;
	private bool _updateContent = false;
	private string _questTitle;
	private string _questDetail;
	private string _rewardGems;
	private string _rewardCoins;
	private string _rewardTickets;
	private string _rewardExp;
	private string _questTag;
	private string _characterTextureName;
	private string _collectionSpriteName;
    private bool _ShowRewardItem = false;
	private bool _HaveStory = false;
	private string _UnlockSpecialDealName;

	/// <summary>
	/// When true, OnEnterTask replaces each task's icon with GetTaskImageString's placeholder,
	/// whatever the texture lookup returned.
	/// </summary>
	private bool imageGoFirst = false;

	public ObservableCollection<TaskElementViewModel> TaskList {
		get { return _taskList; }
		set { _taskList = value;
			RaisePropertyChanged(() => TaskList);
		}
	}
	public ICommand ReplayCommand {
		get {
			// Shows the selected quest's opening dialog again with the same parameters
			// SelectedQuest uses; nothing happens when no quest is selected or CanPlayDialog
			// refuses, and IsNew and the log are left alone.
			return _replayCommand ?? (_replayCommand = new MvxCommand(() => {
				if (_SelectedQuest != null && UserDataService.CanPlayDialog(_SelectedQuest.OpenDialogId))
                {
                    SingleAvatarDialogViewModel.Parameters param = new SingleAvatarDialogViewModel.Parameters();
                    param.SlideShowId = _SelectedQuest.OpenDialogId;
                    param.AutoSwitchStatusBar = false;
                    ShowViewModel<SingleAvatarDialogViewModel>(param);
                }
			}));
		}
	}

	public ICommand BackCommand {
		get {
			// Returns to the Quest page. QuestList is kept because _needInit is already false, but
			// the auto-start check and the screen log run again.
			return _backCommand ?? (_backCommand = new MvxCommand(() => {
				ChangeState(QuestPanelState.Quest);
			}));
		}
	}

    public ICommand ShowCompletedCommand
    {
        get
        {
            return _showCompletedCommand ?? (_showCompletedCommand = new MvxCommand(() =>
            {
                // The Completed page rebuilds its lists from the quest service on every entry.
                ChangeState(QuestPanelState.QuestCompleted);
            }));
        }
    }

	/// <summary>
	/// Stored on GameController.Instance rather than here, so every panel instance reads the same
	/// value. The setter writes only on a change but always notifies; setting it does not refilter,
	/// which only ToggleCityQuestCommand does.
	/// </summary>
	public bool ThisCityOnlyOn {
		get { return GameController.Instance.ThisCityOnlyQuest; }
		set {
			if (GameController.Instance.ThisCityOnlyQuest != value)
			{
				GameController.Instance.ThisCityOnlyQuest = value;
			}
			RaisePropertyChanged(() => ThisCityOnlyOn);
		}
	}

	public string UnlockTextureName {
		get { return _unlockTextureName; }
		set { _unlockTextureName = value;
			RaisePropertyChanged(() => UnlockTextureName);
		}
	}
    /// <summary>
    /// OnEnterTask resets this to false on each entry, and GetQuestRewardedImageString does too, so
    /// after the Completed page is built it holds the value from the last completed quest
    /// processed.
    /// </summary>
    public bool IconBgEnabled
    {
        get { return _iconBgEnabled; }
        set
        {
            _iconBgEnabled = value;
            RaisePropertyChanged(() => IconBgEnabled);
        }
    }
	public string UnlockImageName {
		get { return _unlockImageName; }
		set { _unlockImageName = value;
			RaisePropertyChanged(() => UnlockImageName);
		}
	}
	/// <summary>
	/// This class only ever sets it to true, in the occasion-unlock branches of OnEnterTask and
	/// GetQuestRewardedImageString.
	/// </summary>
	public bool UpdateContent {
		get { return _updateContent; }
		set { _updateContent = value;
			RaisePropertyChanged(() => UpdateContent);
		}
	}
	public string QuestTitle {
		get { return _questTitle; }
		set { _questTitle = value;
			RaisePropertyChanged(() => QuestTitle);
		}
	}
	public string QuestDetail {
		get { return _questDetail; }
		set { _questDetail = value;
			RaisePropertyChanged(() => QuestDetail);
		}
	}
	public string RewardGems {
		get { return _rewardGems; }
		set { _rewardGems = value;
			RaisePropertyChanged(() => RewardGems);
		}
	}
	public string RewardCoins {
		get { return _rewardCoins; }
		set { _rewardCoins = value;
			RaisePropertyChanged(() => RewardCoins);
		}
	}
	public string RewardTickets {
		get { return _rewardTickets; }
		set { _rewardTickets = value;
			RaisePropertyChanged(() => RewardTickets);
		}
	}
	public string RewardExp {
		get { return _rewardExp; }
		set { _rewardExp = value;
			RaisePropertyChanged(() => RewardExp);
		}
	}
	public string QuestTag {
		get { return _questTag; }
		set { _questTag = value;
			RaisePropertyChanged(() => QuestTag);
		}
	}
	public string CharacterTextureName {
		get { return _characterTextureName; }
		set { _characterTextureName = value;
			RaisePropertyChanged(() => CharacterTextureName);
		}
	}
    public bool ShowRewardItem
    {
        get { return _ShowRewardItem; }
        set { _ShowRewardItem = value;
            RaisePropertyChanged(() => ShowRewardItem);
        }
    }
	public string CollectionSpriteName {
		get { return _collectionSpriteName; }
		set { _collectionSpriteName = value;
			RaisePropertyChanged(() => CollectionSpriteName);
		}
	}
	public bool HaveStory {
		get { return _HaveStory; }
		set { _HaveStory = value;
			RaisePropertyChanged(() => HaveStory);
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

	/// <summary>
	/// Fills every task-page property from _SelectedQuest and builds TaskList; with no quest
	/// selected only the screen is logged. Rewards are shown as their ToString text.
	/// </summary>
	private void OnEnterTask() {
		if (_SelectedQuest != null) {
			QuestTitle = _SelectedQuest.Title;
			QuestDetail = _SelectedQuest.Description;
			RewardCoins = _SelectedQuest.RewardCoins.ToString();
			RewardGems = _SelectedQuest.RewardGems.ToString();
			RewardTickets = _SelectedQuest.RewardTickets.ToString();
			RewardExp = _SelectedQuest.RewardXp.ToString();

			QuestTag = _SelectedQuest.Tag;
            OmgSpecialDeal sd = GameController.Instance.SpecialDealService.GetSpecialDealByQuestId(_SelectedQuest.QuestId);
            // The unlock label appears only when the deal's MinBundleLevel is at or below the
            // user's level: with MinBundleLevel 10 the label is set at user level 12 and emptied
            // at level 8.
            if (sd != null && sd.SpecialDealInfo.MinBundleLevel <= UserDataService.UserData.UserLevel)
            {
                UnlockSpecialDealName = "Unlocks " + sd.SpecialDealInfo.DealName + "!";
            }
            else
            {
                UnlockSpecialDealName = string.Empty;
            }
            CharacterTextureName = GetQuestCharacterTextureName(_SelectedQuest);
			
			Brand brand = null;
			Manufacturer man = null;

            // True exactly when the quest has a dialog id, the same id ReplayCommand shows.
            HaveStory = _SelectedQuest.OpenDialogId == 0 ? false : true;
            ShowRewardItem = true;
            // Reset on each entry so an occasion background from an earlier quest does not carry
            // over; only the occasion branch below turns it on.
            IconBgEnabled = false;

			// The first matching unlock check wins, in the order character, product, furniture,
			// wallpaper, floor tile, you customization, pose, occasion. No unlock reward and a
			// character unlock both clear the two image names.
			if (!_SelectedQuest.HaveUnlockReward()) {
				UnlockTextureName = null;
				UnlockImageName = null;
			}
			else {
                if (_SelectedQuest.HaveUnlockCharacter())//should unlock Character, but don't need show this quest
				{
					UnlockTextureName = null;
					UnlockImageName = null;
				}
				else if (_SelectedQuest.HaveUnlockProduct()) {
					Product product = UserDataService.GetProduct(_SelectedQuest.UnlockId);
					if (product != null) {
						UnlockTextureName = product == null ? null : product.GetThumbnail();
						UnlockImageName = null;
					}

					// The brand is looked up only when the product was found. Furniture,
					// wallpaper and floor below follow the same pattern for the manufacturer.
					brand = product == null ? null : UserDataService.GetBrand(product.BrandId);
				}
				else if (_SelectedQuest.HaveUnlockFurniture()) {
					Furniture furniture = UserDataService.GetFurniture(_SelectedQuest.UnlockId);
					UnlockTextureName = furniture == null ? null : furniture.GetThumbnail();
					UnlockImageName = null;
					
					man = furniture == null ? null : UserDataService.GetManufacturer(furniture.ManufacturerId);
				}
				else if (_SelectedQuest.HaveUnlockWallpaper()) {
					
					Wallpaper wallpaper = UserDataService.GetWallpaper(_SelectedQuest.UnlockId);
					UnlockTextureName = wallpaper == null ? null : wallpaper.WallpaperThumbnail;
					UnlockImageName = null;
					
					// Wallpaper and floor tile pass their BrandId to GetManufacturer, not a
					// manufacturer id field.
					man = wallpaper == null ? null : UserDataService.GetManufacturer(wallpaper.BrandId);
				}
				else if (_SelectedQuest.HaveUnlockFloorTile()) {
					
					FloorTile floor = UserDataService.GetFloorTile(_SelectedQuest.UnlockId);
					UnlockTextureName = floor == null ? null : floor.FloorTileThumbnail;
					UnlockImageName = null;
					
					man = floor == null ? null : UserDataService.GetManufacturer(floor.BrandId);
				}
				else if (_SelectedQuest.HaveUnlockYouCustomization()) {
					YouCustomization youC = UserDataService.GetYouCustomization(_SelectedQuest.UnlockId);
					UnlockTextureName = youC == null ? null : youC.GetThumbnail();
					UnlockImageName = null;
				} else if (_SelectedQuest.HaveUnlockPose()) {
					Pose pose = UserDataService.GetPose(_SelectedQuest.UnlockId);
					// Only pose thumbnails get the "Images/2x/" prefix; other unlock types use the
					// path their getter returns as it is.
					UnlockTextureName = pose == null ? null : "Images/2x/" + pose.Thumbnail;
                    UnlockImageName = null;
					UnityEngine.Debug.Log("UnlockTextureName: " + UnlockTextureName);
                }
                else if (_SelectedQuest.HaveUnlockOccasion())
                {
                    Occasions o = UserDataService.GetOccasion(_SelectedQuest.UnlockId);

                    // The occasion object is fetched only to test that it exists; the thumbnail
                    // itself comes from GetOccasionThumbnail by the same unlock id.
                    UnlockTextureName = o == null ? null : UserDataService.GetOccasionThumbnail(_SelectedQuest.UnlockId);
                    UnlockImageName = null;

                    IconBgEnabled = true;
                    UpdateContent = true;
                }
			}
			
			// A brand from a product unlock wins over a manufacturer; unlock types that set
			// neither leave CollectionSpriteName null.
			if (brand != null) {
				CollectionSpriteName = brand.BrandSmallImagePath;
			}
			else if (man != null) {
				CollectionSpriteName = string.Format("{0}", man.ManufacturerSmallImagePath);
			}
			else {
				CollectionSpriteName = null;
			}
			
			// Icon choice per task: a texture path from GetTaskTextureString keeps type 0. A null
			// with noTexture false (the type is handled but its target has no image) becomes the
			// placeholder with type 1. A null with noTexture true (no branch returned) goes to
			// GetTaskImageString, which also gives the placeholder with type 1 and white.
			List<TaskElementViewModel> qvm_list = new List<TaskElementViewModel>();

			for (int i = 0; i < _SelectedQuest.TaskList.Count; i++) {
				
				Color iconColor = Color.white;
				int taskTextureType = 0;

                bool noTexture = false;
				string taskIconString = GetTaskTextureString(_SelectedQuest.TaskList[i], out noTexture);
                if (!noTexture && taskIconString == null)
                {
                    taskIconString = "question_mark";
                    taskTextureType = 1;
                }
                else if (taskIconString == null)
                {
					taskTextureType = 1;
					taskIconString = GetTaskImageString(_SelectedQuest.TaskList[i], out iconColor, out taskTextureType);
                }
                if (imageGoFirst)
                {
                    taskTextureType = 1;
                    taskIconString = GetTaskImageString(_SelectedQuest.TaskList[i], out iconColor, out taskTextureType);
                }
				
				// The fourth argument is true for every task but the last; with three tasks it is
				// true, true, false. The quest service's IsTaskLocked and SelectedTask are passed
				// through so each element can call back.
				TaskElementViewModel qvm = new TaskElementViewModel(iconColor, _SelectedQuest.TaskList[i], SelectedTask,
				                                                    (i != _SelectedQuest.TaskList.Count - 1), _questService.IsTaskLocked,
				                                                    taskIconString, taskTextureType);
				qvm_list.Add(qvm);
			}
			
			TaskList = new ObservableCollection<TaskElementViewModel>(qvm_list);
            
			// Viewing the task page clears the quest's IsProgress flag.
			if (_SelectedQuest.IsProgress) {
				_SelectedQuest.IsProgress = false;
			}
		}
        
        // Logged on every Task entry, even when no quest is selected.
        OmgGoogleAnalyticsService.Instance.LogScreen("TaskPanel");
	}

	/// <summary>
	/// Same unlock lookup as OnEnterTask, but it returns the thumbnail path instead of setting
	/// properties. Product is checked before you customization and furniture, and there is no pose
	/// branch, so a pose unlock returns null. It still writes IconBgEnabled and, for occasions,
	/// UpdateContent on this view model.
	/// </summary>
	private string GetQuestRewardedImageString(OmgQuest quest){
		string taskIconString = null;
        IconBgEnabled = false;
		if (!quest.HaveUnlockReward()) {
			taskIconString = null;
		}
		else {
            if (quest.HaveUnlockCharacter())//should unlock Character, but don't need show this quest
			{
				taskIconString = null;
			}
			else if (quest.HaveUnlockProduct()) {
				Product product = UserDataService.GetProduct(quest.UnlockId);
				if (product != null) {
					taskIconString = product == null ? null : product.GetThumbnail();
				}
			}
			else if (quest.HaveUnlockYouCustomization()) {
				YouCustomization youC = UserDataService.GetYouCustomization(quest.UnlockId);
				taskIconString = youC == null ? null : youC.GetThumbnail();
			}
			else if (quest.HaveUnlockFurniture()) {
				Furniture furniture = UserDataService.GetFurniture(quest.UnlockId);
				taskIconString = furniture == null ? null : furniture.GetThumbnail();
			}
			else if (quest.HaveUnlockWallpaper()) {
				
				Wallpaper wallpaper = UserDataService.GetWallpaper(quest.UnlockId);
				taskIconString = wallpaper == null ? null : wallpaper.WallpaperThumbnail;
				
			}
			else if (quest.HaveUnlockFloorTile()) {
				
				FloorTile floor = UserDataService.GetFloorTile(quest.UnlockId);
				taskIconString = floor == null ? null : floor.FloorTileThumbnail;
				
			}
            else if (quest.HaveUnlockOccasion())
            {
                Occasions o = UserDataService.GetOccasion(quest.UnlockId);
                
                taskIconString = o == null ? null :UserDataService.GetOccasionThumbnail(quest.UnlockId);

                UpdateContent = true;
                IconBgEnabled = true;
            }
		}
		return taskIconString;
	}
	
	/// <summary>
	/// The atlas image for a task that has no texture icon: the placeholder image, untinted.
	/// </summary>
	private string GetTaskImageString(OmgTask t, out Color iconColor, out int imageType)
	{
		iconColor = Color.white;
		// Type 1 is the same image type OnEnterTask gives the placeholder.
		imageType = 1;
		return "question_mark";
	}

	/// <summary>
	/// Chooses a lookup order by TaskType and returns the first image path found. noTexture becomes
	/// true only at the end, when the type is not handled or no branch returned; a branch that
	/// returns null itself (a thumbnail getter returning null, or type 32's direct returns) leaves
	/// it false. Example for type "1": with VariableC 0, VariableD 4 naming an existing deal and
	/// VariableX 7, the deal's thumbnail wins; with VariableD 0 it returns product 7's thumbnail.
	/// </summary>
	private string GetTaskTextureString(OmgTask t, out bool noTexture)
    {
        noTexture = false;
		// The mystery set and special deal are tried only for type "1"; then both types use
		// product X if set, or else Y as a brand for type "1" and a category for type "2".
		if (t.TaskType == "1" || t.TaskType == "2") {//buy 1 collection or category product in X time limmit
            if (t.TaskType == "1")
            {
                if (t.VariableC > 0)
                {
                    MysterySet mysterySet = GameController.Instance.MysteryService.GetMysterySetById(t.VariableC);
                    if (mysterySet != null)
                    {
                        return mysterySet.FullIconPath;
                    }
                }
                if (t.VariableD > 0)
                {
                    SpecialDeal specialDeal = UserDataService.GetSpecialDeal(t.VariableD);
                    if (specialDeal != null)
                    {
                        return specialDeal.GetThumbnail();
                    }
                }
            }
            if (t.VariableX > 0)
            {
                return UserDataService.GetProductThumbnail(t.VariableX);
            }
            else if (t.VariableY > 0)
            {
                if (t.TaskType == "1")
                {
                    Brand brand = UserDataService.GetBrand(t.VariableY);
                    if (brand != null)
                    {
                        return brand.BrandSmallImagePath;
                    }
                }
                else if (t.TaskType == "2")
                {
                    Category category = UserDataService.GetCategory(t.VariableY);
                    if (category != null)
                    {
                        return category.CategoryImagePath;
                    }
                }
            }
        }
		else if (t.TaskType == "31") {//buy 2 collection or category product in X time limmit
            // VariableS is split on 'a' and 'o' with empty parts dropped. Only a single part
            // containing 'f' is read as a feature tag: it is split on 'f' and the first part
            // parsed as its id. "f12" gives tag 12; "f12af15" has two parts and is skipped; a part
            // that is not a plain integer makes int.Parse throw.
            string tempS = t.VariableS;
            char[] charS = new char[] { 'a', 'o' };
            char[] charF = new char[] { 'f' };
            if (tempS != "0" && tempS.Split(charS, StringSplitOptions.RemoveEmptyEntries).Count() == 1 && tempS.Split(charS, StringSplitOptions.RemoveEmptyEntries)[0].Contains("f"))
            {
                string featureTagList = tempS.Split(charS, StringSplitOptions.RemoveEmptyEntries)[0];
                FeatureTag featureTag = UserDataService.GetFeatureTag(int.Parse(featureTagList.Split(charF, StringSplitOptions.RemoveEmptyEntries)[0]));
                if (featureTag != null)
                {
                    return featureTag.FeatureTagThumbnail;
                }
            }
			// Unlike types "1" and "2", each later check here falls through to the next when
			// nothing is found: mystery set C, deal D, category Y, then brand Z.
			if (t.VariableC > 0) {
				MysterySet mysterySet = GameController.Instance.MysteryService.GetMysterySetById(t.VariableC);
				if (mysterySet != null) {
					return mysterySet.FullIconPath;
				}
			}
            if (t.VariableD > 0)
            {
                SpecialDeal specialDeal = UserDataService.GetSpecialDeal(t.VariableD);
                if (specialDeal != null)
                {
                    return specialDeal.GetThumbnail();
                }
            }
			if (t.VariableY > 0) {
                Category category = UserDataService.GetCategory(t.VariableY);
                if (category != null)
                {
                    return category.CategoryImagePath;
                }
            }
			if (t.VariableZ > 0) {
				Brand brand = UserDataService.GetBrand(t.VariableZ);
				if (brand != null) {
					return brand.BrandSmallImagePath;
				}
			}
		}
		else if (t.TaskType == "6" || t.TaskType == "7") {//Dress
			if (t.VariableC > 0) {
				MysterySet mysterySet = GameController.Instance.MysteryService.GetMysterySetById(t.VariableC);
				if (mysterySet != null) {
					return mysterySet.FullIconPath;
				}
			}
			if (t.VariableD > 0) {
				SpecialDeal specialDeal = UserDataService.GetSpecialDeal(t.VariableD);
				if (specialDeal != null) {
					return specialDeal.GetThumbnail();
				}
			}
            if (t.VariableX > 0)
            {
                return UserDataService.GetProductThumbnail(t.VariableX);
            }
            else if (t.VariableY > 0)
            {
                if (t.TaskType == "6")
                {
                    Brand brand = UserDataService.GetBrand(t.VariableY);
                    if (brand != null)
                    {
                        return brand.BrandSmallImagePath;
                    }
                }
                else if (t.TaskType == "7")
                {
                    Category category = UserDataService.GetCategory(t.VariableY);
                    if (category != null)
                    {
                        return category.CategoryImagePath;
                    }
                }
            }
		}
		else if (t.TaskType == "30") {//Dress 2 Collections or Category
            // Same VariableS feature-tag parse as type "31"; after it come mystery set C, deal D,
            // brand Y and finally character Z's thumbnail.
            string tempS = t.VariableS;
            char[] charS = new char[] { 'a', 'o' };
            char[] charF = new char[] { 'f' };
            if (tempS != "0" && tempS.Split(charS,StringSplitOptions.RemoveEmptyEntries).Count() == 1 && tempS.Split(charS,StringSplitOptions.RemoveEmptyEntries)[0].Contains("f"))
            {
                string featureTagList = tempS.Split(charS, StringSplitOptions.RemoveEmptyEntries)[0];
                FeatureTag featureTag = UserDataService.GetFeatureTag(int.Parse(featureTagList.Split(charF, StringSplitOptions.RemoveEmptyEntries)[0]));
                if (featureTag != null)
                {
                    return featureTag.FeatureTagThumbnail;
                }
            }
			if (t.VariableC > 0) {
				MysterySet mysterySet = GameController.Instance.MysteryService.GetMysterySetById(t.VariableC);
				if (mysterySet != null) {
					return mysterySet.FullIconPath;
				}
			}
            if (t.VariableD > 0)
            {
                SpecialDeal specialDeal = UserDataService.GetSpecialDeal(t.VariableD);
                if (specialDeal != null)
                {
                    return specialDeal.GetThumbnail();
                }
            }
			if (t.VariableY > 0) {
				Brand brand = UserDataService.GetBrand(t.VariableY);
				if (brand != null) {
					return brand.BrandSmallImagePath;
				}
			}
			if (t.VariableZ > 0) {
				Character character = UserDataService.GetCharacter(t.VariableZ);
				if (character != null) {
					return character.CharacterThumbnail;
				}
			}
		}
		else if (t.TaskType == "17" || t.TaskType == "18") {//Look //has icon
            if (t.VariableX > 0)
            {
                return UserDataService.GetYouCustomizationThumbnail(t.VariableX);
            }
		}
        else if (t.TaskType == "3") {//buy furniture
			if (t.VariableD > 0) {
				SpecialDeal specialDeal = UserDataService.GetSpecialDeal(t.VariableD);
				if (specialDeal != null) {
					return specialDeal.GetThumbnail();
				}
			}
			if (t.VariableX > 0) {
				return UserDataService.GetFurnitureThumbnail(t.VariableX);
			}
			else if (t.VariableY > 0) {
				Manufacturer manufacturer = UserDataService.GetManufacturer(t.VariableY);
				if (manufacturer != null) {
					return manufacturer.ManufacturerSmallImagePath;
				}
			}
		}
		else if (t.TaskType == "4" || t.TaskType == "5") { // task 4 use bought furnitures
			// VariableY 9 and 10 use floor tile or wallpaper X when set, or else the furniture
			// type image for id 9 or 10; any other Y uses furniture X or furniture type Y.
			if (t.VariableY == 9) {
				if (t.VariableX > 0) {
					return UserDataService.GetFloorTileThumbnail(t.VariableX);
				}
				return UserDataService.GetFurnitureType(9).FurnitureImagePath;
			}
			else if (t.VariableY == 10) {
				if (t.VariableX > 0) {
					return UserDataService.GetWallpaperThumbnail(t.VariableX);
				}
				return UserDataService.GetFurnitureType(10).FurnitureImagePath;
			}
			else {
				if (t.VariableX > 0) {
					return UserDataService.GetFurnitureThumbnail(t.VariableX);
				}
                else if (t.VariableY > 0)
                {
                    FurnitureType furnitureType = UserDataService.GetFurnitureType(t.VariableY);
                    if (furnitureType != null)
                    {
                        return furnitureType.FurnitureImagePath;
                    }
                }
			}
		}
		else if (t.TaskType == "32") { // task 32 use bought furnitures
            // Same feature-tag parse as types "30" and "31". After deal D, manufacturer Z returns
            // the full ManufacturerImagePath, not the small one, and both Z and Y return null
            // directly when not found instead of falling through.
            string tempS = t.VariableS;
            char[] charS = new char[] { 'a', 'o' };
            char[] charF = new char[] { 'f' };
            if (tempS != "0" && tempS.Split(charS, StringSplitOptions.RemoveEmptyEntries).Count() == 1 && tempS.Split(charS, StringSplitOptions.RemoveEmptyEntries)[0].Contains("f"))
            {
                string featureTagList = tempS.Split(charS, StringSplitOptions.RemoveEmptyEntries)[0];
                FeatureTag featureTag = UserDataService.GetFeatureTag(int.Parse(featureTagList.Split(charF, StringSplitOptions.RemoveEmptyEntries)[0]));
                if (featureTag != null)
                {
                    return featureTag.FeatureTagThumbnail;
                }
            }
          	 if (t.VariableD > 0) {
				SpecialDeal specialDeal = UserDataService.GetSpecialDeal(t.VariableD);
				if (specialDeal != null) {
					return specialDeal.GetThumbnail();
				}
			}
			if (t.VariableZ > 0) {
                Manufacturer manufacturer = UserDataService.GetManufacturer(t.VariableZ);
                return manufacturer != null ? manufacturer.ManufacturerImagePath : null;
			}
			else if (t.VariableY > 0) {
                FurnitureType furnitureType = UserDataService.GetFurnitureType(t.VariableY);
                return furnitureType != null ? furnitureType.FurnitureImagePath : null;
			}
		}
		else if (t.TaskType == "9") {// has icon
            // Only VariableZ is read, as a character id.
            if (t.VariableZ > 0)
            {
                return UserDataService.GetCharacterThumbnail(t.VariableZ);
            }
		}
		else if (t.TaskType == "15") {// dress mannequin
            // Mystery set C and deal D come first, then product X, or else brand Y; with only Z
            // set the image of category id 1 is returned.
            if (t.VariableC > 0)
            {
                MysterySet mysterySet = GameController.Instance.MysteryService.GetMysterySetById(t.VariableC);
                if (mysterySet != null)
                {
                    return mysterySet.FullIconPath;
                }
            }
            if (t.VariableD > 0)
            {
                SpecialDeal specialDeal = UserDataService.GetSpecialDeal(t.VariableD);
                if (specialDeal != null)
                {
                    return specialDeal.GetThumbnail();
                }
            }
            if (t.VariableX > 0)
            {
                return UserDataService.GetProductThumbnail(t.VariableX);
            }
            else if (t.VariableY > 0)
            {
                Brand brand = UserDataService.GetBrand(t.VariableY);
                if (brand != null)
                {
                    return brand.BrandSmallImagePath;
                }
            }
			      else if (t.VariableZ > 0) {//furnitureID
              return UserDataService.GetCategory(1).CategoryImagePath;
			}
		}
        else if (t.TaskType == "10" || t.TaskType == "11")//has icon
        {
            if (t.VariableX > 0)
            {
                return UserDataService.GetProductThumbnail(t.VariableX);
            }
        }
		else if (t.TaskType == "34") {// has icon
			// VariableZ is read from TaskInfo here, not from the task. Because the last else
			// returns occasion id 1's thumbnail, this type always returns from inside the branch.
			if (t.TaskInfo.VariableZ > 0){
				return UserDataService.GetOccasionThumbnail(t.TaskInfo.VariableZ);
			}
            else if(t.VariableX > 0)
            {
                return UserDataService.GetCharacterThumbnail(t.VariableX);
            }
            else if (t.VariableY > 0)
            {
                return UserDataService.GetCharacterThumbnail(t.VariableY);
            }
            else
            {
                return UserDataService.GetOccasionThumbnail(1);
            }
		}
		else if (t.TaskType == "12") {//talk
			// Character
			if (t.VariableC > 0) {
				// C is read as a you customization and D as a product; if neither resolves, the
				// method falls through.
				YouCustomization youC = UserDataService.GetYouCustomization(t.VariableC);
				if (youC != null) {
					return youC.GetThumbnail();
				}
			}
			if (t.VariableD > 0) {
				Product prod = UserDataService.GetProduct(t.VariableD);
				if (prod != null) {
					return prod.GetThumbnail();
				}
			}
		}
        
        // Reached when the type is not handled or no check above found anything.
        noTexture = true;
		return null;
	}
	
	/// <summary>
	/// Leaving the Task page drops any stored task, so a later Dispose takes the RequestedBy path
	/// unless a task is stored again.
	/// </summary>
	private void OnLeaveTask () {
		_selectTask = null;
	}

	/// <summary>
	/// Every completed quest, newest LastUpdateGameTime first. QuestCompletedList holds a short run
	/// of separate element view models that the view reuses and that OnInitQuestCompletedItem
	/// refills from here.
	/// </summary>
	public System.Collections.Generic.List<QuestCompletedElementViewModel> TotalQuestCompletedList;
	private ObservableCollection<QuestCompletedElementViewModel> _questCompletedList;
	/// <summary>
	/// Backs QuestCompletedLength, which ReInitAllItems sets to the full completed count.
	/// </summary>
	private int _questCompletedLength = 0;

	public ObservableCollection<QuestCompletedElementViewModel> QuestCompletedList {
		get { return _questCompletedList; }
		set { 
			_questCompletedList = value;
			RaisePropertyChanged (() => QuestCompletedList);
		}
	}

	/// <summary>
	/// Rebuilds both completed lists on every entry. Each element carries the owner's thumbnail and
	/// the unlock thumbnail from GetQuestRewardedImageString, which also writes IconBgEnabled and
	/// UpdateContent. With no completed quests the take is 0, which SetupWrapQuestCompletedList
	/// reads as no limit, but the list is empty anyway.
	/// </summary>
	private void OnEnterQuestCompleted() {
		// Get QuestCompleted 
		System.Collections.Generic.List<OmgQuest> newQuestComlptedList = _questService.GetCompletedQuest();

		//Convert to ViewModel list
		System.Collections.Generic.List<QuestCompletedElementViewModel> questCompletedList = new System.Collections.Generic.List<QuestCompletedElementViewModel>(); 
		for (int i=0 ; i<newQuestComlptedList.Count ; i++) {
			OmgQuest quest = newQuestComlptedList[i];
			
			string taskIconString = GetQuestCharacterTextureName(quest);
			string taskIconForReward = GetQuestRewardedImageString(quest);
			QuestCompletedElementViewModel questCompletedElementViewModel = new QuestCompletedElementViewModel(quest,taskIconString,taskIconForReward);
			questCompletedList.Add(questCompletedElementViewModel);
		}

		// LINQ OrderByDescending, so the most recently updated quest comes first.
		TotalQuestCompletedList = questCompletedList.OrderByDescending( x => x.Quest.LastUpdateGameTime).ToList();

		int DISP_LIMIT = 5;
		// With 12 completed quests the take is min(12, 5) = 5; with 3 it is 3.
		int initlength = Math.Min(TotalQuestCompletedList.Count, DISP_LIMIT);
		QuestCompletedList = SetupWrapQuestCompletedList (initlength);

		ReInitAllItems ();

	}

	/// <summary>
	/// Copies the data of the real index in the full list into the reused element at the wrap
	/// index. Nothing checks the indexes, so the caller must keep wrapIndex inside
	/// QuestCompletedList and realIndex inside TotalQuestCompletedList. Before the Completed page
	/// is first entered the full list is null and the call does nothing.
	/// </summary>
	public void OnInitQuestCompletedItem(int wrapIndex, int realIndex) {
		if (TotalQuestCompletedList != null)
		{
			QuestCompletedElementViewModel questElement = QuestCompletedList[wrapIndex];
			QuestCompletedElementViewModel questdataElement = TotalQuestCompletedList [realIndex];
			questElement.ChangeElement(questdataElement);
		}

	}

	/// <summary>
	/// Makes new element view models from the full list's Quest and texture names, so the wrapped
	/// elements are separate objects that ChangeElement later overwrites; a take of 0 copies the
	/// whole list.
	/// </summary>
	private ObservableCollection<QuestCompletedElementViewModel> SetupWrapQuestCompletedList(int take = 0)
	{
		ObservableCollection<QuestCompletedElementViewModel> completedList = new ObservableCollection<QuestCompletedElementViewModel>();
		for (int i = 0; i < TotalQuestCompletedList.Count; i++) {

			if (take != 0 && i > take) {
				break;
			}

			QuestCompletedElementViewModel viewModel = new QuestCompletedElementViewModel 
				(TotalQuestCompletedList [i].Quest, TotalQuestCompletedList [i].CharacterTextureName, TotalQuestCompletedList [i].TextureRewardedItemName);
			completedList.Add (viewModel);
		}
		return completedList;
	}

	private void OnLeaveQuestCompleted() {

	}

	public int QuestCompletedLength {
		get { return _questCompletedLength; }
		set { _questCompletedLength = value;
			RaisePropertyChanged(() => QuestCompletedLength);
		}
	}

	/// <summary>
	/// Points slot i at item i for every slot, which shows the start of the list, then publishes
	/// the full count. It needs both lists built, so it must run after OnEnterQuestCompleted.
	/// </summary>
	public void ReInitAllItems(){
		for(int i = 0; i < QuestCompletedList.Count; i++){
			OnInitQuestCompletedItem(i, i);
		}
		QuestCompletedLength = TotalQuestCompletedList.Count;
	}
	
	/// <summary>
	/// Null for a null quest; otherwise the thumbnail of the quest owner's character.
	/// </summary>
	private string GetQuestCharacterTextureName(OmgQuest q) {
		if (q == null) return null;
		
		return UserDataService.GetCharacterThumbnail(q.OwnerCharacterId);
	}
	
	protected override bool DoClose()
    {
		return Close(this);
	}

	protected void CheckAndShowBundle(System.Action callback){
	}

	/// <summary>
	/// Set by SelectedTask right after DoClose for tasks that lead to another game state, and read
	/// by Dispose to choose that state. It is cleared by OnLeaveTask and at the start of each
	/// selection that is not a skip.
	/// </summary>
	private OmgTask _selectTask;
    /// <summary>
    /// Runs the callback only when the task is not bound to another boutique: its boutique filter
    /// is off, the quest's BoutiqueId is 0, or it equals the current boutique. Otherwise it
    /// highlights the target boutique and the callback does not run. Example: filter on, quest
    /// boutique 3, current 2 highlights boutique 3. An unknown boutique or a null callback logs an
    /// error and returns to the normal state. _selectTask must be set.
    /// </summary>
    protected void CheckAndLoadMap(System.Action callback)
    {
        if (_selectTask.TaskInfo.HasBoutiqueFilter && _selectTask.QuestInfo.BoutiqueId > 0 && _selectTask.QuestInfo.BoutiqueId != GameController.Instance.CurrentBoutiqueId)
        {
            Boutique boutique = UserDataService.GetBoutique(_selectTask.QuestInfo.BoutiqueId);
            if (boutique != null)
            {
                GameController.Instance.MainMenuViewModel.MultiBoutiquesPanelViewModel.HighlightBoutique(boutique);
            }
            else
            {
                UnityEngine.Debug.LogError("Unknown boutique ID in task (or load boutique failed): " + _selectTask.TaskId);
                StateService.Instance.GoToNormalState();
            }
        }
        else
        {
            // For a BoutiqueId of zero or more, the boutique test here is the negation of the one
            // above, so this branch reaches the error path only when callback is null.
            if ((_selectTask.TaskInfo.HasBoutiqueFilter == false || _selectTask.QuestInfo.BoutiqueId == 0 || _selectTask.QuestInfo.BoutiqueId == GameController.Instance.CurrentBoutiqueId)
                && callback != null)
            {
                callback();
            }
            else
            {
                UnityEngine.Debug.LogError("No callback in task: " + _selectTask.TaskId);
                StateService.Instance.GoToNormalState();
            }
        }
    }

	/// <summary>
	/// After base disposal, routes the game by the stored task; with no task it reports back
	/// through RequestedBy's callback with null. The status bar is shown again in both cases,
	/// pairing with Init hiding it.
	/// </summary>
	protected override void Dispose(bool disposing) {
		base.Dispose(disposing);
		
		if (_selectTask != null)
        {
			GameController.Instance.StartProfile("Dispose Quest");
			bool show = false;
			// For product-based types: when product X is hidden, not an event item, the user is
			// not cheating and has not unlocked it, the hidden-item popup is tried and the game
			// returns to the normal state if no popup appears. Either way show is set and no
			// routing below happens.
			if (_selectTask.TaskInfo.TaskType == "1" || _selectTask.TaskInfo.TaskType == "2" || _selectTask.TaskInfo.TaskType == "31" ||
                _selectTask.TaskInfo.TaskType == "6" || _selectTask.TaskInfo.TaskType == "7" || _selectTask.TaskInfo.TaskType == "30" ||
                _selectTask.TaskInfo.TaskType == "10" || _selectTask.TaskInfo.TaskType == "11"
				|| _selectTask.TaskInfo.TaskType == "15"){
                if (_selectTask.VariableX != 0 || _selectTask.VariableS != "0")
                {
                    Product prod = GameController.Instance.UserDataService.GetProduct(_selectTask.VariableX);
                    if (prod != null && prod.IsHidden && prod.QuestEventId == 0 && !UserDataService.UserData.IsCheating
                        && !GameController.Instance.UserDataService.HasUserUnlockItem(prod))
                    {
                        show = true;
                        bool hasPopup = GameController.Instance.ShowPopupWhenItemIsHidden(prod, true);
                        if (!hasPopup)
                        {
                            StateService.Instance.GoToNormalState();
                        }
                    }
                }
                
			}
			// Same gate for look tasks using the you customization and the locked-item popup,
			// without the cheat check.
			if(_selectTask.TaskInfo.TaskType == "17" || _selectTask.TaskInfo.TaskType == "18"){
				if (_selectTask.VariableX != 0) {
					YouCustomization youCust = GameController.Instance.UserDataService.GetYouCustomization(_selectTask.VariableX);
					if (youCust != null && youCust.IsHidden && youCust.QuestEventId == 0 && !GameController.Instance.UserDataService.HasUserUnlockItem(youCust)) {
						show = true;
						bool hasPopup = GameController.Instance.ShowPopupWhenLockItemLocked(youCust, true);
						if (!hasPopup) {
							StateService.Instance.GoToNormalState();
						}
					}
				}
			}
			if (show) {
			}
			else if (_selectTask.TaskInfo.TaskType == "1")// Buy X product in shopping mode
            {
                int productId = _selectTask.VariableX;
				int brandId = _selectTask.VariableY;
				// The ids are copied into locals, so the delegate captures fixed values rather
				// than reading _selectTask when it runs.
				Action go = delegate { StateService.Instance.GoToOrderState(productId, brandId); };
                CheckAndLoadMap(go);
			}
            else if (_selectTask.TaskInfo.TaskType == "2")// Buy X items in category
            {
                int productId = _selectTask.VariableX;
                int categoryId = _selectTask.VariableY;
				Action go = delegate { StateService.Instance.GoToOrderState(productId, 0, categoryId); };
                CheckAndLoadMap(go);
			}
            else if (_selectTask.TaskInfo.TaskType == "31")// Buy X items in category
            {
                int categoryId = _selectTask.VariableY;
                int brandId = _selectTask.VariableZ;
                Action go = delegate { StateService.Instance.GoToOrderState(0, brandId, categoryId); };
                CheckAndLoadMap(go);
			}
            else if (_selectTask.TaskType == "3")// buy furniture
            {
				int furnitureId = _selectTask.VariableX;
				int manufacturerId = _selectTask.VariableY;
				// When the hidden-furniture popup appears, nothing else happens; otherwise the
				// decorate state opens with the furniture and manufacturer ids.
				if (!GameController.Instance.ShowPopupWhenFurnitureIsHidden(UserDataService.GetFurniture(furnitureId), true)) {
					Action go = delegate { StateService.Instance.GoToDecorateState(furnitureId, 0, manufacturerId, false, false); };

					CheckAndLoadMap(go);
				}
            }
            else if (_selectTask.TaskType == "4")// User bought furnitures
            {
                // For floor or wall tasks, when the required count is above what the current
                // boutique level allows, decorate opens in the -1 mode instead: a requirement of
                // 40 tiles against TilesAtThisLevel 30 takes that path. A missing expand record
                // keeps needShip true. If the hidden-furniture popup appears, go stays null and
                // CheckAndLoadMap takes its null-callback path.
                bool needShip = true;
                Action go = null;
				if (_selectTask.VariableY == 9) // Floor tiles
				{
					ExpandBoutique expand = UserDataService.GetExpandBoutique(GameController.Instance.CurrentBoutiqueId, 
					                                                          GameController.Instance.CurrentBoutiqueLevel);
                    if (expand != null && _selectTask.GetRequireCount() > expand.TilesAtThisLevel)
					{
						go = delegate { StateService.Instance.GoToDecorateState(0, -1, 0, false, false); };
						needShip = false;
					}
				} 
				else if (_selectTask.VariableY == 10) // Wall tiles
				{
					ExpandBoutique expand = UserDataService.GetExpandBoutique(GameController.Instance.CurrentBoutiqueId, 
					                                                          GameController.Instance.CurrentBoutiqueLevel);
                    if (expand != null && _selectTask.GetRequireCount() > expand.WallsAtThisLevel)
					{
						go = delegate { StateService.Instance.GoToDecorateState(0, -1, 0, false, false); };
						needShip = false;
					}
				}
                if (needShip)
                {
                    int furnitureId = _selectTask.VariableX; 
                    int typeId = _selectTask.VariableY;
                    if (!GameController.Instance.ShowPopupWhenFurnitureIsHidden(UserDataService.GetFurniture(furnitureId), true))
                    {
                        go = delegate { StateService.Instance.GoToDecorateState(furnitureId, typeId, 0, false, false); };
                    }
                }
                CheckAndLoadMap(go);
			}
			else if (_selectTask.TaskInfo.TaskType == "32")
            {
                // Same level limits as type "4", but every path uses the two-argument decorate
                // call and there is no hidden-furniture check, so go is never null here.
                bool needShip = true;
                Action go = null;
                if (_selectTask.VariableY == 9) // Floor tiles
                {
                    ExpandBoutique expand = UserDataService.GetExpandBoutique(GameController.Instance.CurrentBoutiqueId,
                                                                              GameController.Instance.CurrentBoutiqueLevel);
                    if (expand != null && _selectTask.GetRequireCount() > expand.TilesAtThisLevel)
                    {
                        go = delegate { StateService.Instance.GoToDecorateState(0, -1); };
                        needShip = false;
                    }
                }
                else if (_selectTask.VariableY == 10) // Wall tiles
                {
                    ExpandBoutique expand = UserDataService.GetExpandBoutique(GameController.Instance.CurrentBoutiqueId,
                                                                              GameController.Instance.CurrentBoutiqueLevel);
                    if (expand != null && _selectTask.GetRequireCount() > expand.WallsAtThisLevel)
                    {
                        go = delegate { StateService.Instance.GoToDecorateState(0, -1); };
                        needShip = false;
                    }
                }
                if (needShip)
                {
                    int typeId = _selectTask.VariableY;
                    go = delegate { StateService.Instance.GoToDecorateState(0, typeId); };
                }
                CheckAndLoadMap(go);
            }
            else if (_selectTask.TaskType == "5")// Buy furniture of this type
            {
				Action go = delegate { StateService.Instance.GoToNormalState();};
				CheckAndLoadMap(go);
			}
            else if (_selectTask.TaskType == "6")// Dress
            {
                // A staff id of 0 falls back to 1. A missing staff goes straight to the normal
                // state without the boutique check; types "7" and "30" do the same with category
                // or brand only.
                int productId = _selectTask.VariableX;
                int brandId = _selectTask.VariableY;
				int staffId = _selectTask.VariableZ;
				if (staffId == 0) staffId = 1;
				StaffCharacter staff = GameController.Instance.CharacterService.GetStaffByCharacterId(staffId);
				if (staff != null) {
					Action go = delegate { StateService.Instance.GoToFashionDressUpStaffState(staff, productId, brandId); };
                    CheckAndLoadMap(go);
				}
				else {
					// staff not exist, back to normal state
					StateService.Instance.GoToNormalState();
				}
			}
			else if (_selectTask.TaskType == "7")// Dress X item in category
			{
				int productId = _selectTask.VariableX;
                int categoryId = _selectTask.VariableY;
				int staffId = _selectTask.VariableZ;
				if (staffId == 0) staffId = 1;
				StaffCharacter staff = GameController.Instance.CharacterService.GetStaffByCharacterId(staffId);
				if (staff != null) {
                    Action go = delegate { StateService.Instance.GoToFashionDressUpStaffState(staff, productId, 0, categoryId); };
					CheckAndLoadMap(go);
				}
				else {
					// staff not exist, back to normal state
					StateService.Instance.GoToNormalState();
				}
            }
            else if (_selectTask.TaskType == "30")// Dress X item in category
			{
                int brandId = _selectTask.VariableY;
				int staffId = _selectTask.VariableZ;
				if (staffId == 0) staffId = 1;
				StaffCharacter staff = GameController.Instance.CharacterService.GetStaffByCharacterId(staffId);
				if (staff != null) {
                    Action go = delegate { StateService.Instance.GoToFashionDressUpStaffState(staff, 0, brandId); };
					CheckAndLoadMap(go);
				}
				else {
					// staff not exist, back to normal state
					StateService.Instance.GoToNormalState();
				}
            }
            else if (_selectTask.TaskInfo.TaskType == "10")// Chat about X product
			{
				// Types "10" and "11" open the order state directly with product X, passing Y as
				// the brand or the category id.
				StateService.Instance.GoToOrderState(_selectTask.VariableX, _selectTask.VariableY);
            }
            else if (_selectTask.TaskInfo.TaskType == "11")// Chat about X product
			{
				StateService.Instance.GoToOrderState(_selectTask.VariableX,0,  _selectTask.VariableY);
            }
			else if (_selectTask.TaskType == "17") {
				int youCustId = _selectTask.VariableX;
				int brandId = _selectTask.VariableY;
				int staffId = _selectTask.VariableZ;
				if (staffId == 0) staffId = 1;
				StaffCharacter staff = GameController.Instance.CharacterService.GetStaffByCharacterId(staffId);
				YouCustomization youCust = GameController.Instance.UserDataService.GetYouCustomization(_selectTask.VariableX);
				MysterySet mysterySet = null;
				if (youCust!= null && GameController.Instance.MysteryService!= null){
					mysterySet = GameController.Instance.MysteryService.GetMysterySet(UnlockTypeEnum.Item, youCust.ItemId);
				}
				// Besides the staff, the customization must be outside any mystery set or already
				// unlocked; a null customization yields no mystery set and passes.
				if (staff != null && ((mysterySet == null) || (UserDataService.HasUserUnlockItem(youCust))))  {
                    Action go = delegate { StateService.Instance.GoToLookDressUpStaffState(staff, youCustId, brandId); };
                    CheckAndLoadMap(go);
				}
				else {
					// staff not exist, back to normal state
					StateService.Instance.GoToNormalState();
				}


			}
			else if (_selectTask.TaskType == "18") {
				int youCustId = _selectTask.VariableX;
                int categoryId = _selectTask.VariableY;
				int staffId = _selectTask.VariableZ;
				if (staffId == 0) staffId = 1;
				StaffCharacter staff = GameController.Instance.CharacterService.GetStaffByCharacterId(staffId);
				if (staff != null) {
                    Action go = delegate { StateService.Instance.GoToLookDressUpStaffState(staff, youCustId, 0, categoryId); };
					CheckAndLoadMap(go);
				}
				else {
					// staff not exist, back to normal state
					StateService.Instance.GoToNormalState();
				}
			}
			else if (_selectTask.TaskType == "15") {
				int productId = _selectTask.VariableX;
				int brandId = _selectTask.VariableY;
				int furnitureId = _selectTask.VariableZ;
                // The furniture lookup happens when the delegate runs, not at disposal. With Z 0
                // the first furniture of type id 11 is used; a given Z is looked up by furniture
                // id. Owned furniture (UserFurniture set) opens the mannequin dress-up; otherwise
                // decorate opens for that type or furniture.
                Action go = delegate
                                    {
                                        if (furnitureId == 0)// should select furnitureType at first
                                        {
                                            // Find  Mannequin
                                            OmgFurniture omgFurniture = GameController.Instance.FurnitureService.FurnitureList.
                                                Where(x => x.FurnitureTypeId == 11).FirstOrDefault();
                                            if (omgFurniture != null && omgFurniture.UserFurniture != null)
                                            {
                                                StateService.Instance.GoToDressUpMannequinState(
                                                    omgFurniture.UserFurniture.UserFurnitureId, productId, brandId);
                                            }
                                            else
                                            {
                                                StateService.Instance.GoToDecorateState(0, 11);
                                            }
                                        }
                                        else
                                        {
                                            // Find  SelectedFurnitureId
                                            OmgFurniture omgFurniture = GameController.Instance.FurnitureService.FurnitureList.
                                                Where(x => x.FurnitureId == furnitureId).FirstOrDefault();
                                            if (omgFurniture != null && omgFurniture.UserFurniture != null)
                                            {
                                                StateService.Instance.GoToDressUpMannequinState(
                                                    omgFurniture.UserFurniture.UserFurnitureId, productId, brandId);
                                            }
                                            else
                                            {
                                                StateService.Instance.GoToDecorateState(furnitureId);
                                            }
                                        }
                                    };
                CheckAndLoadMap(go);
			}
			else if (_selectTask.TaskInfo.TaskType == "12" || _selectTask.TaskInfo.TaskType == "13" || _selectTask.TaskInfo.TaskType == "14")// Chat about X product
			{
				StateService.Instance.GoToContestState(1, false);
            }
            else if (_selectTask.TaskInfo.TaskType == "16")
            {
                StateService.Instance.GoToMapState();
            }
            else if (_selectTask.TaskType == "20")
            {
                StateService.Instance.GoToNormalState();
            }
            else if (_selectTask.TaskType == "19")
            {
               
                StateService.Instance.GoToNormalState();// send x items to boutique
            }
            else if (_selectTask.TaskInfo.TaskType == "21")
            {
                Action go = delegate { StateService.Instance.GoToDecorateState(0, -1); };
                CheckAndLoadMap(go);
            }
            else if (_selectTask.TaskInfo.TaskType == "33")
            {
                StateService.Instance.GoToContestState(0, false);
            }
            else if (_selectTask.TaskInfo.TaskType == "34")
            {
                Action go = delegate {  StateService.Instance.GoToNormalState();};
                CheckAndLoadMap(go);
            }
            else if (_selectTask.TaskInfo.TaskType == "35")
            {
                // After the boutique check, the normal state gets a continuation: type 0 or 1
                // enters the quest snapshot mode, type 2 opens staff dress-up for Z (0 falls back
                // to 1) through a second CheckAndLoadMap that reads _selectTask again when it
                // runs, and any other type stays in the normal state.
                int type = _selectTask.VariableY;
                int boutiqueId = _selectTask.VariableX;
                int staffId = _selectTask.VariableZ;
				CheckAndLoadMap(delegate {
               
                StateService.Instance.GoToNormalState(
					delegate {
                        if (type == 0 || type == 1){
                            GameController.Instance.MainMenuViewModel.EnterBoutiqueSnapshot(MainMenuViewModel.BoutiqueSnapshotMode.Quest);
                        }
                        if (type == 2) {
                            if (staffId == 0) staffId = 1;
                            StaffCharacter staff = GameController.Instance.CharacterService.GetStaffByCharacterId(staffId);
                            if (staff != null) {
                                Action go = delegate { StateService.Instance.GoToFashionDressUpStaffState(staff); };
                                CheckAndLoadMap(go);
                            }
                            else {
                                // staff not exist, back to normal state
                                StateService.Instance.GoToNormalState();
                            }
                        }
						}
					);
				});
            }
        }

        else if (RequestedBy != null && RequestedBy.CallBack != null)
        {
			// Reached when no task was stored, including after type "19" and after leaving the
			// Task page.
			RequestedBy.CallBack (null);
		}
		GameController.Instance.StatusBarViewModel.SwitchStatusBar(true);
		GameController.Instance.EndProfile("Dispose Quest");
	}

	/// <summary>
	/// Refreshes the quest's element and the element of task t plus any element whose prerequisite
	/// is t: finishing task 5 also updates task 6 when its PrereqTaskId is 5. The quest must be in
	/// QuestList.
	/// </summary>
	private void CallToUpdate(OmgQuest q, OmgTask t) {
		if (q != null) {
			QuestElementViewModel qvm = QuestList.FirstOrDefault(x => x.Quest == q);
			qvm.UpdateContent();
		}
		if (t != null) {
			foreach (TaskElementViewModel tvm in TaskList) {
				if (tvm.Task == t || (tvm.Task.HavePrereqTask && tvm.Task.PrereqTaskId == t.TaskId)) {
					tvm.Update();
				}
			}
		}
	}

	/// <summary>
	/// The callback each TaskElementViewModel gets. A skip spends t.SkipGems gems and, on success,
	/// finishes the task, logs the transaction, then closes after 0.5 seconds when the quest is
	/// finished or refreshes the elements otherwise; on failure this method does nothing further.
	/// </summary>
	private void SelectedTask(OmgTask t, bool skip = false) {
		if (skip) {
			GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, t.SkipGems, delegate (bool success) {
				if (success) {
					GameController.Instance.QuestService.FinishTask(t);
					StatisticsService.LogTransaction(StatisticsService.TransactionType.gems_out, StatisticsService.TransactionSubType.quest_task_skip, StatisticsService.TransactionSubSubType.none, t.SkipGems, t.QuestInfo.QuestId, t.QuestInfo.Title, 0, t.TaskInfo.Code);

					if (_SelectedQuest.IsFinished())
                    {
                        GameController.Instance.Delay(0.5f, delegate {
							DoClose();
						});
					}
					else {
						CallToUpdate(_SelectedQuest, t);
					}
				}
			}, TransactionPlace.QUEST);
		}
		else {
			// Cleared first, so only the paths below that store t again make Dispose route the
			// game. Touching the quest's update time moves it to the front of the completed list,
			// which is sorted by it.
			_selectTask = null;
			if (t != null) {
				_SelectedQuest.UpdateLastUpdateGameTime();
				// The sales-report popup is queued and the panel closes without storing the task,
				// so Dispose calls the RequestedBy callback instead of routing.
				if (t.TaskType == "19")
                {
                    GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SalesReport);
					DoClose();
				}
				else if (t.TaskType == "8") {
					// Success is handled like a skip. On failure TaskInfo.VariableY picks the
					// alert: 1 gives not-enough-coins, 2 gives not-enough-gems, and any other
					// value shows nothing.
					GameController.Instance.QuestService.Give(t, delegate (bool success) {
						if (success) {
							if (_SelectedQuest.IsFinished())
                            {
                                GameController.Instance.Delay(0.5f, delegate {
                                    DoClose();
								});
							}
							else {
								CallToUpdate(_SelectedQuest, t);                                
							}
						}
                        else
                        {
                            if (t.TaskInfo.VariableY == 1)
                            {
                                ShowAlert(AlertFactory.CreateNotEnoughCoinsAlert());
                            }
                            else if (t.TaskInfo.VariableY == 2)
                            {
                                ShowAlert(AlertFactory.CreateNotEnoughGemsAlert());
                            }
                        }
					}
					                                     );
				}
                else if (t.TaskType == "9")
                {
					// With X at 0 the text is shown at once; otherwise dialog X plays first and
					// the text follows in its close callback. A finished quest closes at once
					// here, with no delay.
					if (t.VariableX == 0)
                    {
						bool doTalk = GameController.Instance.QuestService.ShowText(t);

						if (doTalk) {
							if (_SelectedQuest.IsFinished())
							{
								DoClose();
							}
							else {
								CallToUpdate(_SelectedQuest, t);						
							}
						}
					} 
					else {
						SingleAvatarDialogViewModel.Parameters param = new SingleAvatarDialogViewModel.Parameters();
						param.SlideShowId = t.VariableX;
						param.AutoSwitchStatusBar = false;
						ShowViewModel<SingleAvatarDialogViewModel>(param, null, delegate(object temp) {
							bool doTalk = GameController.Instance.QuestService.ShowText(t);

							if (doTalk) {
								if (_SelectedQuest.IsFinished())
								{
									DoClose();
								}
								else {
									CallToUpdate(_SelectedQuest, t);						
								}
							}
						});
					}
				}
				else {
					// Dress and look tasks with a staff id in Z need that staff. If the user owns
					// the character but it is not staff, the other-boutique alert names it; if
					// not, the not-exist alert shows. The panel stays open in both cases, and the
					// method returns before the type "34" check.
					if (t.VariableZ > 0) {
						if (t.TaskType == "6" || t.TaskType == "7" || t.TaskType == "17" || t.TaskType == "18" || t.TaskType == "30") {
							StaffCharacter staff = GameController.Instance.CharacterService.GetStaffByCharacterId(t.VariableZ);
							if (staff == null) {
								if(GameController.Instance.UserDataService.GetUserCharacterByCharacterId(t.VariableZ) != null){
									Character cc = UserDataService.GetCharacter(t.VariableZ);
									Boutique boti = UserDataService.GetBoutique(cc.BoutiqueId);
									string name = cc == null ? string.Empty : cc.Name;
									string boutiqueName = boti == null ? string.Empty : boti.BoutiqueName;
									ShowAlert (AlertFactory.CreateStaffInOtherBoutiqueAlert (name, boutiqueName));
								}
								else{
									ShowAlert (AlertFactory.CreateStaffNotExistAlert ());
								}
							}
							else {
								DoClose();
								// The task is stored after DoClose returns. If Dispose ran inside
								// DoClose it would see the null set above, so this routing depends
								// on disposal coming later.
								_selectTask = t;
							}
							return;
						}
					}
                    // Type "34" runs the same staff check on VariableY; every other type closes
                    // and stores the task for Dispose.
                    if (t.VariableY > 0 && t.TaskType == "34")
                    {
                        StaffCharacter staff = GameController.Instance.CharacterService.GetStaffByCharacterId(t.VariableY);
                        if (staff == null)
                        {
                            if (GameController.Instance.UserDataService.GetUserCharacterByCharacterId(t.VariableY) != null)
                            {
                                Character cc = UserDataService.GetCharacter(t.VariableY);
                                Boutique boti = UserDataService.GetBoutique(cc.BoutiqueId);
                                string name = cc == null ? string.Empty : cc.Name;
                                string boutiqueName = boti == null ? string.Empty : boti.BoutiqueName;
                                ShowAlert(AlertFactory.CreateStaffInOtherBoutiqueAlert(name, boutiqueName));
                            }
                            else
                            {
                                ShowAlert(AlertFactory.CreateStaffNotExistAlert());
                            }
                        }
                        else
                        {
                            DoClose();
                            _selectTask = t;
                        }
                    }
					else {
						DoClose();
						_selectTask = t;
					}
				}

			}
		}
	}

	//--------------------------------------------
	#endregion  Task List
	//--------------------------------------------
}
