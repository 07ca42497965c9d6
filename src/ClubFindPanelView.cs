/*
 * Shows a paged club list with a search box, wiring buttons and the list to view-model commands
 * and properties through MvvmCross bindings. Paging buttons are shown or hidden from view-model
 * flag change events. Search mode is one active child of SearchToggleList, held in
 * _CurrentSearchToggle and changed only through ToggleSearch. Load-status changes decide whether
 * the not-found and bottom containers are visible, and a successful load clears the search text.
 */
using Cirrious.CrossCore.WeakSubscription;
using System;
using System.Collections.Generic;
using UnityEngine;
using Cirrious.MvvmCross.Binding.BindingContext;
using System.Linq;

using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.Unity.Views;

[MvxUnityView("Views/UI/ClubFindPanelView")]
public class ClubFindPanelView : BaseNetworkViewController<ClubFindPanelViewModel>
{
	public UIKit.UICollectionView ClubList;
	public UIButton BtnClose;
	public UIButton SearchBtn;
	[Space(10)]
	public UIInput Input;
	public UIButton SearchEditButton;
	public UIButton SearchSendButton;
	[Space(10)]
	public List<GameObject> SearchToggleList;
	/// <summary>
	/// The toggle now shown; null until Init picks the first list entry.
	/// </summary>
	private GameObject _CurrentSearchToggle;
	
	[Space(10)]
	public UILabel PageLabel;
	public UIButton PreviousButton;
	public UIButton NextButton;
	public UIButton CreateButton;
	public UIButton RefreshButton;
	public UIButton CancelButton;
	
	[Space(10)]
	public GameObject ClubNotFoundContainer;
	[Space(10)]
	public GameObject BottomContainer;
	
	protected override void ViewDidLoad()
	{
		base.ViewDidLoad();
		var bindingSet = this.CreateBindingSet<ClubFindPanelView, ClubFindPanelViewModel>();
		MvxCollectionViewSource source = new MvxCollectionViewSource(ClubList);
		ClubList.Source = source;
		// The list view is filled from the view model's ClubList through this source.
		bindingSet.Bind(source).To(vm => vm.ClubList);
		
		bindingSet.Bind(BtnClose).To(vm => vm.CloseCommand);

		bindingSet.Bind(PreviousButton).To(vm => vm.PreviousClickedCommand);
		bindingSet.Bind(NextButton).To(vm => vm.NextClickedCommand);
		bindingSet.Bind(CreateButton).To(vm => vm.CreateClubCommand);
		bindingSet.Bind (RefreshButton).To (vm => vm.RefreshClubCommand);
		// With CurrentPage 2 and TotalPage 5 the label reads "2/5".
		bindingSet.Bind(PageLabel).To("Format('{0}/{1}', CurrentPage, TotalPage)");

		// These handlers run only when the flags change, not with their values at load time.
		this.AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsNextButtonEnable, (s, e) => 
		{
			OnIsNextButtonEnableChanged();
		}));
		
		this.AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsPreviousButtonEnable, (s, e) => 
		{
			OnIsPreviousButtonEnableChanged();
		}));
		

		UIEventListener.Get(SearchEditButton.gameObject).onClick += OnSearchEditButtonClicked;
		UIEventListener.Get(CancelButton.gameObject).onClick += OnCancelButtonClicked;
		// Both buttons open the search editor.
		UIEventListener.Get(SearchBtn.gameObject).onClick += OnSearchEditButtonClicked;

		Input.onSubmit.Add(new EventDelegate(() => {
			OnEditFinished();
		}));
		Input.selectAllTextOnFocus = true;
		bindingSet.Apply();

		// Both containers stay hidden until OnLoadStatusChanged reports a status.
		ClubNotFoundContainer.gameObject.SetActive(false);
		BottomContainer.gameObject.SetActive(false);
		// Init reads SearchToggleList[0], so the list must hold at least one entry.
		Init();
	}
	
	private void OnCancelButtonClicked(GameObject go)
	{	
		// Returns to the first toggle before the view model cancels the search.
		ToggleSearch(SearchToggleList[0]);
		ViewModel.CancelSearchClubCommand.Execute(null);
	}
	
	private void OnIsNextButtonEnableChanged()
	{
		NextButton.gameObject.SetActive(ViewModel.IsNextButtonEnable);
	}
	
	private void OnIsPreviousButtonEnableChanged()
	{
		PreviousButton.gameObject.SetActive(ViewModel.IsPreviousButtonEnable);
	}

	protected override void OnLoadStatusChanged(LoadingStatus status)
	{
		base.OnLoadStatusChanged(status);
		// EMPTY or FAIL shows the not-found message and bottom bar; any other status hides both
		// first.
		if(status == LoadingStatus.EMPTY || status == LoadingStatus.FAIL)
		{
			ClubNotFoundContainer.gameObject.SetActive(true);
			BottomContainer.gameObject.SetActive(true);
		}
		else
		{
			ClubNotFoundContainer.gameObject.SetActive(false);
			BottomContainer.gameObject.SetActive(false);
		}

		// SUCCESS then clears the search text and shows the bottom bar again, so the not-found
		// message stays hidden.
		if(status == LoadingStatus.SUCCESS)
		{
			Input.value = string.Empty;
			BottomContainer.gameObject.SetActive(true);
		}
	}
	
	private void OnSearchEditButtonClicked(GameObject go)
	{
		// The name limit and emoji filter are set again on each open.
		Input.characterLimit = ClubService.CLUB_NAME_LIMIT;
		Input.onValidate = FilterService.RemoveEmoji;
		
		Input.isSelected = true;
		// The search editor's parent is shown only if it is in SearchToggleList, since
		// ToggleSearch ignores anything else.
		ToggleSearch(SearchEditButton.transform.parent.gameObject);
	}
	
	private void OnEditFinished()
	{
		ViewModel.SearchClubCommand.Execute(Input.value);
	}
	
	private void Init()
	{
		ToggleSearch(SearchToggleList[0]);
	}
	
	private void ToggleSearch(GameObject go)
	{
		// Objects outside the list and the toggle already shown are ignored, so repeat clicks do
		// nothing.
		if(!SearchToggleList.Contains(go))
			return;
		if(_CurrentSearchToggle == go)
			return;
		
		_CurrentSearchToggle = go;
		_CurrentSearchToggle.SetActive(true);
		foreach(GameObject toggle in SearchToggleList)
		{
			if(toggle != _CurrentSearchToggle)
				toggle.SetActive(false);
		}
	}

	public override void ViewDidAppear (bool animated)
	{
		base.ViewDidAppear (animated);
	}
	public override void ViewWillAppear (bool animated)
	{
		base.ViewWillAppear (animated);
		SetBlockArea(BlockArea, 0, 0, 0, -70);
		// This is checked each time the view appears, so the create button follows CanCreateClub
		// even after the view has loaded.
		CreateButton.gameObject.SetActive(ViewModel.CanCreateClub);
	}
}
