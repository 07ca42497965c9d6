/*
 * Shows the club creation panel and passes the typed club name to the view model's create command.
 * Back and close go to commands through bindings, while edit, create and submit use NGUI event
 * hooks. Each time the panel appears, the back button shows only when ViewModel.FROM is set, the
 * gem count is shown, and the input is filled with a name made from the user id and the current
 * time.
 */
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Unity.Views;
using System;
using UnityEngine;

[MvxUnityView("Views/UI/ClubCreatePanelView")]
public class ClubCreatePanelView : BaseNetworkViewController<ClubCreatePanelViewModel>
{
public UIButton BtnClose;
public UIButton BtnBack;
public UIButton BtnCreate;
public UIButton BtnEditName;
public UILabel ClubName;
public UIInput Input;

public AnimatedGemContainer GemContainer;

protected override void ViewDidLoad() {
    base.ViewDidLoad();
    var set = this.CreateBindingSet<ClubCreatePanelView, ClubCreatePanelViewModel>();

    set.Bind(BtnBack).To(vm => vm.BackClickedCommand);
    set.Bind(BtnClose).To(vm => vm.CloseCommand);

    set.Apply();

    UIEventListener.Get(BtnEditName.gameObject).onClick += OnEditButtonClicked;
    UIEventListener.Get(BtnCreate.gameObject).onClick += OnCreateClicked;

    Input.onSubmit.Add(new EventDelegate(() => { OnEditFinished(); }));
    // Emojis are stripped from input as it is typed, and again when the edit is submitted.
    Input.onValidate = FilterService.RemoveEmoji;
    Input.selectAllTextOnFocus = true;
}

public void OnCreateClicked(GameObject go)
{
    ViewModel.CreateClubCommand.Execute(Input.value);
}

public override void ViewWillAppear(bool animated)
{
    base.ViewWillAppear(animated);
    // The back button shows only when ViewModel.FROM is set.
    bool isBackBtnOn = ViewModel.FROM != null;
    BtnBack.gameObject.SetActive(isBackBtnOn);
    GemContainer.GemLabel.text = ViewModel.Gem.ToString();

    DateTime dt = System.DateTime.Now;
    // Adds the current date and time fields into one number. The user id must have at least 3
    // characters for the Substring call below.
    int total = (dt.Year + dt.Month + dt.Day + dt.Hour + dt.Minute + dt.Second);
    string randomRoomName = "Fashion Club " + DynamoDBService.MyUserProfile.user_id.Substring(0, 3) + ConvertStringToHex(total.ToString());
    Input.value = randomRoomName;
}

public string ConvertDateTimegToHex(DateTime dt)
{
    // The date becomes 12 decimal digits, and each two-digit pair is written in hex with no
    // padding, so 59 becomes "3B" and 05 becomes "5".
    string decimalString = dt.ToString("yyMMddHHmmss");
    string key;
    string hexString = String.Empty;
    for (int i = 0; i < decimalString.Length; i = i + 2)
    {
        key = decimalString.Substring(i, 2);
        hexString += Int32.Parse(key).ToString("X");
    }

    return hexString;
}

public string ConvertStringToHex(string dtString)
{
    string key;
    string hexString = String.Empty;
    // Each two-character chunk is parsed as decimal and written in hex, so "1234" becomes "C" +
    // "22" = "C22". An odd-length string throws on the last Substring.
    for (int i = 0; i < dtString.Length; i = i + 2)
    {
        key = dtString.Substring(i, 2);
        hexString += Int32.Parse(key).ToString("X");
    }

    return hexString;
}

public override void ViewDidAppear(bool animated) {
    base.ViewDidAppear(animated);
}

protected override void OnLoadStatusChanged(LoadingStatus status) {
    base.OnLoadStatusChanged(status);
}

private void OnEditButtonClicked(GameObject go)
{
    // Editing applies the club name length limit and selects the input so the whole suggested name
    // can be overwritten.
    Input.characterLimit = ClubService.CLUB_NAME_LIMIT;
    Input.selectAllTextOnFocus = true;
    Input.isSelected = true;
}

private void OnEditFinished()
{
    ClubName.text = FilterService.RemoveEmoji(Input.value, false);
}
}
