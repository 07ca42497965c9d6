/*
 * Shows one club as a list cell: name, description, member count, points, and a join or
 * pending-request button. When the view model attaches, it subscribes to club and pending changes,
 * binds the join, requesting and info buttons, and fills itself once. The join buttons depend on
 * the user's own list of pending club requests.
 */
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Unity.Views;
using System;
using UnityEngine;

public class ClubElementView : BaseCollectionViewCell<ClubElementViewModel>
{
public UITexture ClubIcon;
public UILabel ClubName;
public UILabel ClubDescription;
public UILabel ClubMember;
public UILabel ClubPoint;
public UIButton Joinbtn;
public UIButton RequestingBtn;
public UIButton ClubInfoBtn;
public GameObject PendingObject;

protected override void Awake() {
    base.Awake();
    this.DelayBind(() =>
    {
        var set = this.CreateBindingSet<ClubElementView, ClubElementViewModel>();
        AddDisposable(
            ViewModel.WeakSubscribe(vm => vm.ClubInfo, (s, e) =>
            {
                OnClubInfoChanged();
            }));
        set.Bind(Joinbtn).To(vm => vm.JoinClickedCommand);
        set.Bind(RequestingBtn).To(vm => vm.RequestingClickedCommand);
        set.Bind(ClubInfoBtn).To(vm => vm.ClubClickedCommand);

        set.Apply();

        AddDisposable(
            ViewModel.WeakSubscribe(vm => vm.IsPending, (s, e) =>
            {
                OnPendingChanged();
            }));

        OnClubInfoChanged();
        OnPendingChanged();
    });
}

private void OnPendingChanged()
{
    PendingObject.SetActive(ViewModel.IsPending);
}

private void OnClubInfoChanged()
{
    ClubName.text   = ViewModel.ClubInfo.ClubDisplayName;
    ClubDescription.text = ViewModel.ClubInfo.ClubDescription;
    ClubMember.text = string.Format("{0}/{1}", ViewModel.ClubInfo.ClubMember, ViewModel.ClubInfo.ClubMaxMember);
    ClubPoint.text  = ViewModel.ClubInfo.ClubPoint;

    // A club already in the user's pending request list shows the requesting button instead of
    // join; neither shows unless CanJoinClub is true.
    bool isRequest = DynamoDBService.MyUserProfile.request_club_ids.Contains(ViewModel.ClubInfo.ClubId);
    Joinbtn.gameObject.SetActive(!isRequest && ViewModel.CanJoinClub);
    RequestingBtn.gameObject.SetActive(isRequest && ViewModel.CanJoinClub);

    // processedText is the part of the description that fits the label. If it is shorter, its last
    // 4 characters are replaced by "...", so a 120-character description showing 100 becomes 96
    // characters plus "...".
    int txtLength = ViewModel.ClubInfo.ClubDescription.Length - ClubDescription.processedText.Length;
    if (txtLength > 0) {
        ClubDescription.text = ClubDescription.processedText.Substring(0, ClubDescription.processedText.Length - 4) + "...";
    }
}
}
