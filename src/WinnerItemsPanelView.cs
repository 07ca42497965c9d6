/*
 * Modal panel that lists winner items in a collection view and plays a reward popup whenever the
 * view model's TargetDressupObject changes. ViewDidLoad binds the close and unlock commands, the
 * unlock button's visibility, the item list and the reward thumbnail and name. It then executes
 * PanelTabCommand, hides the popup and blocker, and resets the scroll position.
 * OnTargetDressupObjectChanged shows the popup, plays a sound, holds it, slides it away and then
 * reports the finish to the view model.
 */
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using DG.Tweening;
using Pathfinding;
using UnityEngine;

[MvxUnityView("Views/UI/WinnerItemsPanelView")]
public class WinnerItemsPanelView : BaseCollectionViewController<WinnerItemsPanelViewModel>, IMvxModalUnityView
{
    public UIButton CloseButton;
    public UIButton UnlockButton;
    public UILabel TitleLabel;
	public UILabel Message;
	public UIScrollView ItemScrollView;
  	public UIGrid ItemGrid;
	public UIDragScrollView DragView;

    [Header("Extra Panel")]
    public GameObject AssetRewardContainer;
    [Header("Extra Panel")]
    public GameObject AssetRewardPositioner;
    public UILabel AssetRewardCollectionLabel;
    public UILabel AssetRewardNameLabel;
    public UITexture AssetRewardThumbnail;
    public GameObject Blocker;

    /// <summary>
    /// Local Y that the reward popup starts from and returns to; 0 is its shown position.
    /// </summary>
    public float PopupStartingPoint = -800 ;

    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();

        var set = this.CreateBindingSet<WinnerItemsPanelView, WinnerItemsPanelViewModel>();
        set.Bind<UIButton>(this.CloseButton).To((WinnerItemsPanelViewModel vm) => vm.CloseCommand);
        set.Bind<UIButton>(this.UnlockButton).To((WinnerItemsPanelViewModel vm) => vm.UnlockAllItemsCommand);

        // The source is attached to CollectionView here and bound to ItemList below, which feeds
        // the item cells.
        var source = new MvxCollectionViewSource(CollectionView) { };
        CollectionView.Source = source;

        this.AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.TargetDressupObject, (s, e) => this.OnTargetDressupObjectChanged()));
       
        set.Bind(this.UnlockButton.gameObject).For("active").To((WinnerItemsPanelViewModel vm) => vm.IsShowUnlockButton);
        set.Bind(source).To((WinnerItemsPanelViewModel vm) => vm.ItemList);

        set.Bind<UITexture>(this.AssetRewardThumbnail).To((WinnerItemsPanelViewModel vm) => vm.TargetDressupObjectThumbnail);
        set.Bind<UILabel>(this.AssetRewardNameLabel).To((WinnerItemsPanelViewModel vm) => vm.TargetDressupObjectName);

        set.Apply();

        ViewModel.PanelTabCommand.Execute(null);
        AssetRewardContainer.SetActive(false);

        Blocker.gameObject.SetActive(false);
        this.ItemScrollView.ResetPosition();
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);

    }

    private void OnTargetDressupObjectChanged()
    {
        this.AssetRewardCollectionLabel.text = "Can be worn";
        // The blocker stays active for the whole sequence and is cleared only in the final
        // callback.
        Blocker.gameObject.SetActive(true);

        AssetRewardPositioner.transform.localPosition = new UnityEngine.Vector3(AssetRewardPositioner.transform.localPosition.x, PopupStartingPoint, AssetRewardPositioner.transform.localPosition.z);
        AssetRewardContainer.SetActive(true);

        Sequence animationSequence = DOTween.Sequence();
        animationSequence.SetAutoKill(true);
        // This is a zero-duration move, so the popup jumps to Y 0 at once instead of sliding in.
        animationSequence.Append(AssetRewardPositioner.transform.DOLocalMoveY(0, 0, false));
        animationSequence.AppendCallback(() =>
        {
            GameController.Instance.SoundService.PlaySoundEffect("OpenBoxItem", false);

        });
        // Timeline: instant show, sound, 3.5 s hold, 0.5 s slide back to PopupStartingPoint, then
        // cleanup, about 4 s in all.
        animationSequence.AppendInterval(3.5f);
        animationSequence.Append(AssetRewardPositioner.transform.DOLocalMoveY(PopupStartingPoint, 0.5f));
        animationSequence.AppendCallback(() =>
        {
            AssetRewardContainer.SetActive(false);
            Blocker.gameObject.SetActive(false);
            // This runs only after the slide-out, so the view model is told the effect finished
            // once the popup is hidden.
            this.ViewModel.RewardEffectFinishCommand.Execute(null);
        });
        animationSequence.Play();
    }

}
