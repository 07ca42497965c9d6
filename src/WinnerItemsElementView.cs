/*
 * A collection cell that shows one reward item: its thumbnail, price, currency, lock and sold
 * state, and an info panel listing the item's feature and colour tag names. Bindings are built in
 * Awake through DelayBind, so they are applied once a view model is attached; buttons forward to
 * view-model commands and most visibility follows view-model values. Two weak subscriptions react
 * to IsShowInfo and IsSold, either rebuilding the info text and toggling the panel or refreshing
 * the sold, today-only and currency display. IsUpdatedInfo is shared state: OnUpdateInfoChanged
 * sets it and EnableInfo reads it, so the text has to be refreshed before the panel can open.
 */
using System;
using UnityEngine;
using DG.Tweening;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore.WeakSubscription;
using SellaZo.Models.DB;

public class WinnerItemsElementView : global::BaseCollectionViewCell<WinnerItemsElementViewModel>
{
    public UITexture TodayOnlyItemTexture;
    public UITexture TodayOnlyCollectionTexture;
    public UIButton BuyBtn;
    public UIButton AssetButton;
    public UIButton InfoButton;
    public UIButton CloseInfoButton;
    public UISprite CurrencyIcon;
    public UILabel PriceLabel;
    public UILabel LockMessage;
    public UILabel CheatItemInfo;
    public UILabel UnlockLabel;
    public GameObject TodayOnlyContainer;

    public UITable BottomTable;
    public UISprite SplitSprite;
    public UISprite BuyBtnSprite;
    public GameObject DownloadContainer;
    public UISprite DownloadSprite;
    public GameObject FreeContainer;
    public GameObject CostContainer;
    public GameObject LockedContainer;

    [Header("Infos")]
    public UIButton[] InfoButtons;
    public GameObject InfoContainer;
    public UISprite InfoBG;
    public UILabel InfoName;
    public UILabel InfoText;

    private bool IsUpdatedInfo;
    private bool IsInfoInited;
    private bool IsCheckedWear;
    private bool _InitedInfo;

    /// <summary>
    /// This runs every frame. While no texture is loaded, the thumbnail stays fully transparent.
    /// Once a texture exists, a new 0.2 s linear fade to alpha 1 is started on each frame. The
    /// texture is resized to its native pixel size only for items that have a DressupObject.
    /// </summary>
    public void Update()
    {
        var ItemTexture = this.TodayOnlyItemTexture;
        if (ItemTexture.mainTexture == null)
        {
            ItemTexture.alpha = 0f;
        }
        else
        {
            if (ViewModel.DressupObject != null)
            {
                ItemTexture.MakePixelPerfect();
            }

            DOTween.To(() => ItemTexture.alpha, x => ItemTexture.alpha = x, 1, 0.2f).SetEase(Ease.Linear).Play();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        this.DelayBind(delegate
        {
            var set = this.CreateBindingSet<WinnerItemsElementView, WinnerItemsElementViewModel>();
            set.Bind<UIButton>(this.BuyBtn).To((WinnerItemsElementViewModel vm) => vm.BuyCommand);
            set.Bind<UIButton>(this.AssetButton).To((WinnerItemsElementViewModel vm) => vm.SelectAssetCommand);
            set.Bind<UIButton>(this.InfoButton).To((WinnerItemsElementViewModel vm) => vm.ShowInfoCommand);
            set.Bind<UIButton>(this.CloseInfoButton).To((WinnerItemsElementViewModel vm) => vm.HideInfoCommand);
            set.Bind<UITexture>(this.TodayOnlyItemTexture).To((WinnerItemsElementViewModel vm) => vm.ItemThumbnail);
            set.Bind<UILabel>(this.PriceLabel).To((WinnerItemsElementViewModel vm) => vm.DiscountCost);
            set.Bind<UILabel>(this.LockMessage).To((WinnerItemsElementViewModel vm) => vm.lockMessage);
            set.Bind<UILabel>(this.CheatItemInfo).To((WinnerItemsElementViewModel vm) => vm.CheatItemInfo);
            // The label's GameObject is active only when CheatItemInfo differs from the empty
            // string.
            set.Bind(this.CheatItemInfo.gameObject).For("active")
                .To((WinnerItemsElementViewModel vm) => vm.CheatItemInfo).WithConversion(Converters.NotEqualTo, string.Empty);
            set.Bind(this.CostContainer.gameObject).For("active").To((WinnerItemsElementViewModel vm) => vm.IsCost);
            set.Bind(this.FreeContainer.gameObject).For("active").To((WinnerItemsElementViewModel vm) => vm.IsFree);
            set.Bind(this.LockedContainer.gameObject).For("active").To((WinnerItemsElementViewModel vm) => vm.Locked);
            // The bottom table is hidden while isDownloading is true, through the Not converter.
            set.Bind(this.BottomTable.gameObject).For("active").To((WinnerItemsElementViewModel vm) => vm.isDownloading)
                .WithConversion(Converters.Not, null);
            // Both containers follow the same thumbnail value with opposite converters, so the
            // download placeholder shows while it equals the empty string and the today-only
            // container shows otherwise. OnStateChanged also sets TodayOnlyContainer from
            // IsTodayOnly, and whichever runs last wins.
            set.Bind(this.TodayOnlyContainer).For("active").To((WinnerItemsElementViewModel vm) => vm.ItemThumbnail)
                .WithConversion(Converters.NotEqualTo, string.Empty);
            set.Bind(this.DownloadContainer).For("active").To((WinnerItemsElementViewModel vm) => vm.ItemThumbnail)
                .WithConversion(Converters.EqualTo, string.Empty);
            set.Apply();

            // Both subscription tokens are registered through AddDisposable, so they are tied to
            // this view rather than held only by the view model.
            this.AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsShowInfo, (s, e) => this.OnShowInfoChanged()));
            this.AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsSold, (s, e) => this.OnStateChanged()));

            // The subscriptions fire only on later changes, so the state is refreshed once here.
            // UpdateUIBehaviour(false) always rebuilds the info text, because !isWearing is true,
            // and the info panel starts hidden.
            this.OnStateChanged();
            this.UpdateUIBehaviour(false);
            this.InfoContainer.SetActive(false);
        });
    }

    private void OnShowInfoChanged()
    {
        // The text is rebuilt first so that IsUpdatedInfo matches the current DressupObject when
        // EnableInfo checks it.
        this.OnUpdateInfoChanged();

        if (ViewModel.IsShowInfo)
        {
            this.EnableInfo();
        }
        else
        {
            this.DisableInfo();
        }
    }

    /// <summary>
    /// The refresh is skipped only when tag info is unlocked, the item is sold and isWearing is
    /// true; any other combination rebuilds the info text.
    /// </summary>
    private void UpdateUIBehaviour(bool isWearing = false)
    {
        if (!GameController.Instance.UserDataService.IsAssetTagInfoUnlocked || !ViewModel.IsSold || !isWearing)
        {
            this.OnUpdateInfoChanged();
        }
    }

    private void OnStateChanged()
    {
        TodayOnlyContainer.SetActive(ViewModel.IsTodayOnly);
        this.CurrencyIcon.spriteName = GameController.Instance.GetCurrencySpriteName(ViewModel.CurrencyType);
        this.BuyBtn.gameObject.SetActive(!ViewModel.IsSold);
        this.SplitSprite.gameObject.SetActive(true);
        // DressupObject may be null here, as in the guarded path in OnUpdateInfoChanged.
        if (ViewModel.DressupObject != null && ViewModel.DressupObject.GetUnlockLevel() > GameController.Instance.UserDataService.UserData.UserLevel)
        {
            // Example: with an unlock level of 10 and a user level of 8, the label reads "Unlock"
            // at size 22. At equal or lower levels, the label is left as it was.
            this.UnlockLabel.text =  "Unlock";
            this.UnlockLabel.fontSize = 22;
        }
    }

    private void OnUpdateInfoChanged()
    {
        // Both labels are cleared first, so a missing DressupObject or item leaves them empty
        // rather than showing an earlier item's text.
        this.InfoText.text = string.Empty;
        this.InfoName.text = string.Empty;

        if (ViewModel.DressupObject != null)
        {
            this.InfoName.text = ViewModel.Name;

            Item item = ViewModel.UserDataService.GetItem(ViewModel.DressupObject.GetItemId());
            this.UpdateInfoText(item);
        }
        else
        {
            Debug.LogError("DressupObject  is null");
        }



        // Set only when DressupObject is not null, so EnableInfo opens the panel only then.
        this.IsUpdatedInfo = ViewModel.DressupObject != null;
    }

    private void UpdateInfoText(Item item)
    {
        if (item != null)
        {
            // The feature tag names and colour tag names are joined by one space and then trimmed,
            // so an empty side leaves no stray space.
            this.InfoText.text = (ViewModel.UserDataService.GetFeatureTagNames(item.FeatureTagId1, item.FeatureTagId2, item.FeatureTagId3,
                item.FeatureTagId4,
                item.FeatureTagId5, item.FeatureTagId6) +
                                  " " +
                                  ViewModel.UserDataService.GetColorTagNames(item.ColorTagId1, item.ColorTagId2,
                                      item.ColorTagId3)).Trim();
            return;
        }

        // A missing item is accepted for poses and expressions, which keep empty text. Any other
        // unlock type logs an error and closes the panel.
        if (ViewModel.DressupObject.UnlockType != UnlockTypeEnum.Pose && ViewModel.DressupObject.UnlockType != UnlockTypeEnum.Expression)
        {
            Debug.LogError("Item null");
            this.DisableInfo();
        }
    }

    /// <summary>
    /// Hides the panel and mirrors the closed state into DressupObject.IsShowingInfo.
    /// </summary>
    public void DisableInfo()
    {
        InfoContainer.SetActive(false);
        ViewModel.DressupObject.IsShowingInfo = false;
    }

    public void EnableInfo()
    {
        // When IsUpdatedInfo is false, the panel stays closed, but the info text is still rebuilt
        // below.
        if (this.IsUpdatedInfo)
        {
            InfoContainer.SetActive(true);
            ViewModel.DressupObject.IsShowingInfo = true;
        }
        _InitedInfo = true;
        OnUpdateInfoChanged();
    }
}
