/*
 * Shows the current club's name, description and ID, and lets the member edit the name and
 * description in place. Each time ClubService.MyClubInfo changes, and once when the view loads,
 * the labels and inputs are filled from it. Two AnimatedSwitchButtons each switch one field in or
 * out of edit mode, and each one closes the other. Submitting a field sends its text to the
 * matching view-model command and switches that field's button Off.
 */
using UnityEngine;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore.WeakSubscription;

using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.Unity.Views;

[MvxUnityView("Views/UI/ClubInfoEditView")]
public class ClubInfoEditView : BaseNetworkViewController<ClubInfoEditViewModel>
{
	public UILabel ClubName;
	public UILabel ClubDescription;
	public UILabel ClubID;
	public UILabel ClubPoint;
	public UILabel MaxName;
	public UILabel MaxDescription;
	
	public UIButton CloseBtn;
	public UIButton InfoBtn;
	public UIButton LeaveBtn;
	public UIButton BackBtn;
	public UIInput NameInput;
	public UIInput DescriptionInput;

	public AnimatedSwitchButton EditNameBtn;
	public AnimatedSwitchButton EditDescriptionBtn;
	public AnimatedSwitchButton OptionBtn;
	
	protected override void ViewDidLoad()
	{
		base.ViewDidLoad();
		var bindingSet = this.CreateBindingSet<ClubInfoEditView, ClubInfoEditViewModel>();
		bindingSet.Bind(CloseBtn).To(vm => vm.CloseCommand);
		bindingSet.Bind(BackBtn).To(vm => vm.BackClickedCommand);
		bindingSet.Bind(LeaveBtn).To(vm => vm.LeaveCommand);
		bindingSet.Apply();

		// The subscription fires only on later changes.
		this.AddDisposable(ViewModel.ClubService.WeakSubscribe(() => ViewModel.ClubService.MyClubInfo, (s, e) => 
		{
			OnMyClubInfoChanged();
		}));
		// This first call fills the view with the data already there.
		OnMyClubInfoChanged();
		
		UIEventListener.Get(EditNameBtn.gameObject).onClick += OnEditNameClicked;
		UIEventListener.Get(EditDescriptionBtn.gameObject).onClick += OnEditDescriptionClicked;
		
		NameInput.onValidate = FilterService.RemoveEmoji;
		NameInput.onSubmit.Add(new EventDelegate(() =>
		{
			GameController.Instance.LogWarning("Name Submit");
			// The command gets the raw input text, already stripped of emoji by onValidate.
			ViewModel.UpdateClubNameCommand.Execute(NameInput.value);
			UpdateInput();
			EditNameBtn.Switch(AnimatedSwitchButton.SwitchButtonState.Off);
		}));

		DescriptionInput.onValidate = FilterService.RemoveEmoji;
		DescriptionInput.onSubmit.Add(new EventDelegate(() =>
		{
			GameController.Instance.LogWarning("Description Submit");
			ViewModel.UpdateClubDescriptionCommand.Execute(DescriptionInput.value);
			UpdateInput();
			EditDescriptionBtn.Switch(AnimatedSwitchButton.SwitchButtonState.Off);
		}));

		NameInput.selectAllTextOnFocus = true;
		DescriptionInput.selectAllTextOnFocus = true;

	}
	
	private void OnMyClubInfoChanged()
	{
		// Any unsent text in the inputs is overwritten with the stored values.
		NameInput.value = ViewModel.ClubService.MyClubInfo.ClubDisplayName;
		DescriptionInput.value = ViewModel.ClubService.MyClubInfo.ClubDescription;
		ClubName.text = ViewModel.ClubService.MyClubInfo.ClubDisplayName;
		ClubDescription.text = ViewModel.ClubService.MyClubInfo.ClubDescription;
		ClubID.text = ViewModel.ClubService.MyClubInfo.ClubId;
		// With a limit of 20 this reads "Max 20 characters".
		MaxName.text = string.Format("Max {0} characters", ClubService.CLUB_NAME_LIMIT);
		MaxDescription.text = string.Format("Max {0} characters", ClubService.CLUB_DESCRIPTION_LIMIT);

		// 低权限隐藏
		OptionBtn.gameObject.SetActive(int.Parse(ViewModel.ClubService.MyClubInfo.ClubMember) == 1);

		// After every info refresh both fields leave edit mode.
		EditDescriptionBtn.Switch(AnimatedSwitchButton.SwitchButtonState.Off);
		EditNameBtn.Switch(AnimatedSwitchButton.SwitchButtonState.Off);
	}
	
	private void OnEditNameClicked(GameObject go)
	{
		OptionBtn.Switch(AnimatedSwitchButton.SwitchButtonState.Off);
		// The state is read before the switch below flips it. From Off, the input gains focus and
		// the button turns On. From On, focus is dropped and the button turns Off.
		NameInput.isSelected = EditNameBtn.State == AnimatedSwitchButton.SwitchButtonState.Off;
		DescriptionInput.isSelected = false;
		NameInput.characterLimit = ClubService.CLUB_NAME_LIMIT;
		// The option menu and description editing are closed, so only one edit mode is open at a
		// time.
		EditDescriptionBtn.Switch(AnimatedSwitchButton.SwitchButtonState.Off);
		EditNameBtn.Switch(EditNameBtn.State == AnimatedSwitchButton.SwitchButtonState.Off ? 
			AnimatedSwitchButton.SwitchButtonState.On : AnimatedSwitchButton.SwitchButtonState.Off);
		UpdateInput();
	}
	
	private void OnEditDescriptionClicked(GameObject go)
	{
		OptionBtn.Switch(AnimatedSwitchButton.SwitchButtonState.Off);
		NameInput.isSelected = false;
		// This mirrors OnEditNameClicked. Focus is given only when the description switch is
		// turning On.
		DescriptionInput.isSelected = EditDescriptionBtn.State == AnimatedSwitchButton.SwitchButtonState.Off;
		DescriptionInput.characterLimit = ClubService.CLUB_DESCRIPTION_LIMIT;
		EditNameBtn.Switch(AnimatedSwitchButton.SwitchButtonState.Off);
		EditDescriptionBtn.Switch(EditDescriptionBtn.State == AnimatedSwitchButton.SwitchButtonState.Off ? 
			AnimatedSwitchButton.SwitchButtonState.On : AnimatedSwitchButton.SwitchButtonState.Off);
		UpdateInput();
	}
	
	private void UpdateInput()
	{
	}
}
