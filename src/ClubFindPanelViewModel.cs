/*
 * Shows a club search panel that loads clubs through ClubService, splits the results into pages of
 * ItemPerPage, and shows one page at a time in ClubList. Init either starts a fresh load or, when
 * returning from the club info popup, rebuilds the results from the static _CachedClubList without
 * a request. Every load result goes through OnClubLoaded, which resets the paging state and shows
 * the first page; the next and previous commands then move through TotalClubs. Opening a club or
 * the create panel records ClubFind in _SelfState, and Dispose passes that to the opener's
 * callback so the flow can come back here.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using SellaZo.Services;

public class ClubFindPanelViewModel : BaseNetworkViewModel
{
	/// <summary>
	/// Page size used by OnClubLoaded, DoNextPage, DoPreviousPage and the TotalPage calculation.
	/// </summary>
	public static readonly int ItemPerPage = 5;
	/// <summary>
	/// After a load this is one-based: it is 1 while the first page (indices 0 to 4) is shown.
	/// </summary>
	private int _CurrentPage;
	public int CurrentPage {
		get { return _CurrentPage; }
		set {
			_CurrentPage = value;
			RaisePropertyChanged(() => CurrentPage);
		}
	}
	private int _TotalPage;
	public int TotalPage {
		get { return _TotalPage; }
		set {
			_TotalPage = value;
			RaisePropertyChanged (() => TotalPage);
		}
	}
	/// <summary>
	/// Full result list that the pages are sliced from; rebuilt by every OnClubLoaded call.
	/// </summary>
	private List<ClubElementViewModel> TotalClubs;
	
	private bool _IsPreviousButtonEnable;
	public bool IsPreviousButtonEnable {
		get { return _IsPreviousButtonEnable; }
		set {
			_IsPreviousButtonEnable = value;
			RaisePropertyChanged (() => IsPreviousButtonEnable);
		}
	}
	
	private bool _IsNextButtonEnable;
	public bool IsNextButtonEnable {
		get { return _IsNextButtonEnable; }
		set {
			_IsNextButtonEnable = value;
			RaisePropertyChanged (() => IsNextButtonEnable);
		}
	}

	/// <summary>
	/// Stays null unless the panel closes to open another popup; Dispose uses it to choose its
	/// path.
	/// </summary>
	private string _SelfState;

	public ClubFindPanelViewModel(UserDataService userDataService) {
		UserDataService = userDataService;
	}

	public bool CanCreateClub {
		// int.Parse throws if the configured level text is not an integer.
		get { return UserDataService.UserData.UserLevel >= (int.Parse (UserDataService.GetGeneralConfigValue (GeneralConfigType.SocialCreateClubLevel))); }
	}

	/// <summary>
	/// Static, so it outlives this instance and is read again when a later instance returns from
	/// the club info popup.
	/// </summary>
	private static ObservableCollection<ClubElementViewModel> _CachedClubList;
	private ObservableCollection<ClubElementViewModel> _ClubList;
	public ObservableCollection<ClubElementViewModel> ClubList {
		get { return _ClubList; }
		set { 
			_ClubList = value;
			RaisePropertyChanged( ()=> ClubList );
		}
	}

	public class Params {
		public Params() {}

		public string PreviousState { get; set; }
	}

	public ClubFindPanelViewModel.Params Parameter {
		get;
		set;
	}

	
	#region Initial Methods

	public new void Init(ClubFindPanelViewModel.Params param) {
		SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogScreen("SocialSearchClubList");
		GameController.Instance.CharacterService.HideCharacters ();
		// Coming back from ClubInfo rebuilds from the cache; any other state, including a first
		// open, requests the list again.
		if (param.PreviousState.Equals (QueuePopupService.QueuePopupState.ClubInfo.ToString ())) {
			LoadStatus = LoadingStatus.LOADING;
			
			OnClubLoaded (LoadingStatus.SUCCESS, _CachedClubList.Select (x => x.ClubInfo).ToList ());
		} else {
			LoadClub ();
		}
	}

	private void LoadClub(string clubName = "") {
		if (string.IsNullOrEmpty (clubName))
			SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent ("Search_Club", int.Parse (DynamoDBService.MyUserProfile.user_level));
		LoadStatus = LoadingStatus.LOADING;
		ClubService.GetClubByName (clubName, OnClubLoaded);
		// Tells DoCancelSearchClub whether the current results came from a name search.
		_IsSearched = !string.IsNullOrEmpty (clubName);
	}

	private void OnClubLoaded(LoadingStatus status, List<ClubInfo> clubInfoList) {
		LoadStatus = status;
		// Paging state is cleared first, so EMPTY and failed loads leave both buttons disabled and
		// no pages.
		TotalClubs = new List<ClubElementViewModel>();
		CurrentPage = 0;
		TotalPage = 0;
		IsPreviousButtonEnable = false;
		IsNextButtonEnable = false;
		if (status == LoadingStatus.SUCCESS) {
			CurrentPage = 0;
			TotalClubs = clubInfoList.Select(x => CreateClubElementViewModel(x)).ToList();
			ObservableCollection<ClubElementViewModel> newList = new ObservableCollection<ClubElementViewModel>();
			// With CurrentPage at 0 this copies indices 0 to 4, stopping early when there are
			// fewer clubs.
			for (int i = CurrentPage*ItemPerPage; i < (CurrentPage+1)*ItemPerPage; i++) {
				if (i < TotalClubs.Count) {
					newList.Add(TotalClubs[i]);
				}
			}

			ObservableCollection<ClubElementViewModel> finalNewList = newList;
			ClubList = finalNewList;
			// Only the first page's entries are cached, so a later rebuild from the cache yields
			// at most ItemPerPage clubs.
			_CachedClubList = new ObservableCollection<ClubElementViewModel>(finalNewList);
			CurrentPage += 1;
			// Ceiling division: 12 clubs give 12 / 5 = 2 plus 1 for the remainder, so 3 pages; 10
			// give 2 and 0 give 0.
			TotalPage = TotalClubs.Count / ItemPerPage + ((TotalClubs.Count % (float)ItemPerPage > 0) ? 1 : 0);
			IsPreviousButtonEnable = false;
			IsNextButtonEnable = true;
			// Next stays enabled only when there is more than one page: 5 clubs disable it, 6 keep
			// it.
			if (TotalClubs.Count <= ItemPerPage) {
				IsNextButtonEnable = false;
			}
		}
		else if (status == LoadingStatus.EMPTY) {
			ClubList = new ObservableCollection<ClubElementViewModel>();
			_CachedClubList = new ObservableCollection<ClubElementViewModel>();
		}
		else {
			ClubList = new ObservableCollection<ClubElementViewModel>();
			_CachedClubList = new ObservableCollection<ClubElementViewModel>();
		}
	}

	#endregion

	#region Event
	
	private void OnShowClub(ClubElementViewModel vm) {
		// Tells Dispose to hand ClubFind to the opener so the club info popup can return here.
		_SelfState = QueuePopupService.QueuePopupState.ClubFind.ToString ();
		ClubService.SelectedClubId = vm.ClubInfo.ClubId;
		GameController.Instance.QueuePopupService.EnqueuePopupState (QueuePopupService.QueuePopupState.ClubInfo);
		DoClose();
	}

	#endregion
	
	#region Method
	
	private ClubElementViewModel CreateClubElementViewModel(ClubInfo clubInfo) {
		ClubElementViewModel vm = new ClubElementViewModel (UserDataService);

		vm.ClubInfo = clubInfo;
		// Each element calls back into this panel when the user opens it.
		vm.OnShowClub = OnShowClub;
		return vm;	
	}
	
	protected override bool DoClose() {
		return Close (this);
	}

	#endregion
	
	#region Command
	
	private ICommand _RefreshClubCommand;
	public ICommand RefreshClubCommand {
		get {
			return _RefreshClubCommand ?? (_RefreshClubCommand = new MvxCommand(DoRefreshClub));
		}
	}
	private void DoRefreshClub() {
		LoadClub ();
	}

	private ICommand _CancelSearchClubCommand;
	public ICommand CancelSearchClubCommand {
		get {
			return _CancelSearchClubCommand ?? (_CancelSearchClubCommand = new MvxCommand(DoCancelSearchClub));
		}
	}
	private bool _IsSearched = false;
	private void DoCancelSearchClub() {
		// After a name search, cancel requests the full list again; otherwise it redisplays the
		// cached first page.
		if (_IsSearched) {
			LoadClub ();
		} else {
			OnClubLoaded(LoadingStatus.SUCCESS, _CachedClubList.Select(x => x.ClubInfo).ToList());			
		}
	}

	private ICommand _CreateClubCommand;
	public ICommand CreateClubCommand {
		get {
			return _CreateClubCommand ?? (_CreateClubCommand = new MvxCommand<string>(DoCreateClub));
		}
	}
	private void DoCreateClub(string obj) {
		_SelfState = QueuePopupService.QueuePopupState.ClubFind.ToString ();
		GameController.Instance.QueuePopupService.EnqueuePopupState (QueuePopupService.QueuePopupState.ClubCreate);
		DoClose ();
	}

	private ICommand _SearchClubCommand;
	public ICommand SearchClubCommand {
		get {
			return _SearchClubCommand ?? (_SearchClubCommand = new MvxCommand<string>(DoSearchClub));
		}
	}
	private void DoSearchClub(string clubName) {
		GameController.Instance.LogWarning ("Search: "+clubName);
		LoadClub (clubName);
	}


	public ICommand NextClickedCommand {
		get {
			// A new command object is created on each read, unlike the cached commands above.
			return new MvxCommand(DoNextPage);
		}
	}

	public ICommand PreviousClickedCommand {
		get {
			return new MvxCommand(DoPreviousPage);
		}
	}

	private void DoNextPage() {
		ClubList.Clear();
		ObservableCollection<ClubElementViewModel> newList = new ObservableCollection<ClubElementViewModel>();
		// CurrentPage holds the one-based number of the shown page, so it is also the zero-based
		// index of the next page: with 12 clubs on page 2 this copies indices 10 and 11.
		for (int i = CurrentPage*ItemPerPage; i < (CurrentPage+1)*ItemPerPage; i++) {
			if (TotalClubs.Count > i) {
				newList.Add(TotalClubs[i]);
			}
		}
		ClubList = newList;
		// Next is disabled once the new page reaches the end: (2 + 1) * 5 = 15 >= 12.
		if ((CurrentPage + 1) * ItemPerPage >= TotalClubs.Count) {
			IsNextButtonEnable = false;
		}
		IsPreviousButtonEnable = true;
		CurrentPage += 1;
	}

	private void DoPreviousPage() {
		ClubList.Clear();
		ObservableCollection<ClubElementViewModel> newList = new ObservableCollection<ClubElementViewModel>();
		int j = 0;
		// The loop covers two pages of indices, but j stops it after ItemPerPage items, so from
		// page 3 it copies indices 5 to 9, the start of the previous page.
		for (int i = (CurrentPage - 2) * ItemPerPage; i < (CurrentPage)*ItemPerPage; i++) {
			if (j < ItemPerPage) {
				newList.Add(TotalClubs[i]);
			}
			j++;
		}
		ClubList = newList;
		CurrentPage -= 1;
		// Previous is disabled only on arriving back at the first page.
		if (CurrentPage == 1) {
			IsPreviousButtonEnable = false;
		}
		IsNextButtonEnable = true;
	}

	#endregion

	#region Dispose
	
	protected override void Dispose (bool disposing)
	{
		base.Dispose (disposing);

		// A set state means another popup was queued, so only the callback runs; otherwise the
		// social view and characters hidden in Init are restored.
		if (_SelfState != null) {
			RequestedBy.CallBack.Invoke(_SelfState);
		}
		else {
			GameController.Instance.StatusBarViewModel.SocialCommand.Execute(null);
			GameController.Instance.CharacterService.ShowCharacters (true);
			RequestedBy.CallBack.Invoke(null);
		}
	}

	#endregion
}
