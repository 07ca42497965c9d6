/*
 * Shows the editing overlay for one piece of furniture and ties its widgets to a
 * FurnitureViewModel through MvvmCross bindings created in Awake's DelayBind callback. Those
 * bindings show or hide controls by color count, stock, build mode and furniture type, and route
 * most buttons to view model commands. Remove and Close go to RemoveFurniture instead, which can
 * ask for confirmation and can also remove the attachment of a wall-attached FurnitureView. A weak
 * subscription to UpdateInfo keeps the tag info text current, and OnDestroy removes the listeners
 * that Awake added.
 */
using System;
using UnityEngine;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using SellaZo.Models.DB;
using DG.Tweening;
using Cirrious.CrossCore.WeakSubscription;
using EvdaFen.Threading;

[MvxUnityView("Views/WorldOverlay/FurnitureEditView")]
public class FurnitureEditView : BaseView<FurnitureViewModel>
{
    public UIFollow Follow;
    public GameObject HighlightedView;
    public UIProgressBar ProgressBar;
    public GameObject SelectedView;
    public UIButton RemoveButton;
    public UIButton RotateButton;
    public GameObject ColorVariationView;
    /// <summary>
    /// Parallel to ColorVariations: slot i of both arrays serves color i, so ColorVariations needs
    /// at least as many entries as this array, because the binding loop indexes it by the same i.
    /// </summary>
    public UIButton[] ColorVariationButtons;
    public UISprite[] ColorVariations;
    public UILabel SelectedColorLabel;
    public GameObject FurnitureHints;
    public UILabel FurnitureHintsNameLabel;
    public GameObject NotIsIntersect;
    public UISprite ImageDisplaySellCategorySprite;
    public UIButton PlaceButton;
    public UIButton CancelButton;
    public UIButton CloseButton;
    public UIButton BuyButton;
    public GameObject FurnitureNameBubble;
    public UIButton PaintBucketButton;
    public UIButton FlipButton;
    public UIButton StickerUpButton;
    public UIButton StickerDownButton;
    public UILabel FurnitureNameLabel;
    public UIButton InfoButton;
    public GameObject InfoContainer;
    public UILabel InfoText;

    // only set this when the FurnitureEditView is only used for editing a wall attached furniture, otherwise, set this to null
    public FurnitureView FurnitureView;

    protected override void Awake()
    {
        base.Awake();
        // Every step reads ViewModel, so all the binding work sits in this callback rather than
        // running directly in Awake.
        this.DelayBind(() =>
        {
            var set = this.CreateBindingSet<FurnitureEditView, FurnitureViewModel>();

            // With one color or none, the paint bucket is hidden and SelectedColorLabel is not
            // bound. Otherwise the toggle for the current color is preselected, where an index of
            // -1 means no selection and leaves all toggles as they are.
            if (ViewModel.FurnitureNew.FurnitureInfo.FurnitureColorList.Count > 1)
            {
                set.Bind(SelectedColorLabel).To(vm => vm.SelectedFurnitureColor.ColorName);
                int i = ViewModel.SelectedFurnitureColorIndex;
                if (i != -1)
                {
                    ColorVariationButtons[i].GetComponent<UIToggle>().value = true;
                }
                PaintBucketButton.gameObject.SetActive(true);
            }
            else
            {
                PaintBucketButton.gameObject.SetActive(false);
            }

            // The fallback hides the panel if the color list path cannot be resolved.
            set.Bind(ColorVariationView).To(vm => vm.FurnitureNew.FurnitureInfo.FurnitureColorList.Count).WithConversion(Converters.GreaterThan, 1).WithFallback(false);
            // Button i is shown only when the list holds more than i colors: with 3 colors,
            // buttons 0 to 2 appear and any later ones stay hidden. Sprite colors bind by the
            // property name "FurnitureColor" + i, and each button passes its own index to
            // ChangeColorVariationCommand.
            for (int i=0; i<ColorVariationButtons.Length; i++)
            {
                set.Bind(ColorVariationButtons[i].gameObject).To(vm => vm.FurnitureNew.FurnitureInfo.FurnitureColorList.Count).WithConversion(Converters.GreaterThan, i).WithFallback(false);
                set.Bind(ColorVariations[i]).For(v => v.color).To("FurnitureColor" + i).WithFallback(Color.white);
                set.Bind(ColorVariationButtons[i]).To(vm => vm.ChangeColorVariationCommand).CommandParameter(i);
            }
            
            // The NotIsIntersect object is active only while IsIntersect is false.
            set.Bind(this.NotIsIntersect.gameObject).To(vm => vm.IsIntersect).WithConversion(Converters.Not).WithFallback(false);
            set.Bind(this.FurnitureHints.gameObject).To(vm => vm.ShowFurnitureHints).WithFallback(false);
            // Buy and Place are never shown together: Place appears when CanTakeFromStock is true,
            // and Buy appears otherwise.
            set.Bind(this.BuyButton.gameObject).To(vm => vm.FurnitureNew.CanTakeFromStock).WithConversion(Converters.Not).WithFallback (false);
            set.Bind(this.PlaceButton.gameObject).To(vm => vm.FurnitureNew.CanTakeFromStock).WithFallback(false);
            set.Bind(this.ImageDisplaySellCategorySprite.gameObject).For("active").To (vm => vm.ShowImageDisplaySellCategorySprite).WithFallback(false);
            set.Bind(this.ImageDisplaySellCategorySprite).To(vm => vm.ImageDisplaySellCategorySprite);
            // Cancel shows only in Build mode, and Remove shows in every other mode.
            set.Bind (this.CancelButton.gameObject).To (vm => vm.Parent.Mode).WithConversion(Converters.EqualTo, FurnitureCollectionViewMode.Build).WithFallback(false);
            set.Bind (this.RemoveButton.gameObject).To (vm => vm.Parent.Mode).WithConversion(Converters.NotEqualTo, FurnitureCollectionViewMode.Build).WithFallback(false);

            set.Bind(this.BuyButton).To(vm => vm.BuyFurnitureCommand);
            set.Bind(this.PlaceButton).To(vm => vm.PlaceFurnitureCommand);
            set.Bind(this.CancelButton).To(vm => vm.CancelBuildFurnitureCommand);
            set.Bind(this.RotateButton).To (vm => vm.RotateFurnitureCommand);

            // The handler is also called once directly, so RotateButton starts in the right state
            // before the first WallAttachedToChanged event.
            if (this.FurnitureView)
            {
                this.FurnitureView.WallAttachedToChanged.AddListener(this.OnWallAttachedToChanged);
                this.OnWallAttachedToChanged(this.FurnitureView);
            }
            // Remove and Close share RemoveFurniture. These handlers are removed again in
            // OnDestroy.
            UIEventListener.Get(this.RemoveButton.gameObject).onClick += this.RemoveFurniture;
            if (this.CloseButton)
            {
                UIEventListener.Get(this.CloseButton.gameObject).onClick += this.RemoveFurniture;
            }

            set.Bind(this.FurnitureNameLabel).To(vm => vm.FurnitureDisplayName);
            set.Bind(this.FurnitureHintsNameLabel).To(vm => vm.FurnitureDisplayName);
            // Flip and the two sticker order buttons appear only for the wallstickers furniture
            // type.
            set.Bind(this.FlipButton.gameObject).To(vm => vm.FurnitureNew.FurnitureTypeId).WithConversion(Converters.EqualTo, (int) FurnitureType.TypeIds.wallstickers).WithFallback (false);
            set.Bind(this.FlipButton).To(vm => vm.FlipCommand);
            set.Bind(this.StickerUpButton.gameObject).To(vm => vm.FurnitureNew.FurnitureTypeId).WithConversion(Converters.EqualTo, (int) FurnitureType.TypeIds.wallstickers).WithFallback (false);
            set.Bind(this.StickerUpButton).To(vm => vm.StickerUpCommand);
            set.Bind(this.StickerDownButton.gameObject).To(vm => vm.FurnitureNew.FurnitureTypeId).WithConversion(Converters.EqualTo, (int) FurnitureType.TypeIds.wallstickers).WithFallback (false);
            set.Bind(this.StickerDownButton).To(vm => vm.StickerDownCommand);

            // None of the bindings declared on the set take effect until Apply runs.
            set.Apply();

            // AddDisposable holds the weak subscription, and every UpdateInfo change rebuilds the
            // info text.
            AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.UpdateInfo, (s, e) =>
            {
                OnUpdateInfoChanged();
            }));

            // The info panel starts closed, and the call below sets the button's first state.
            InfoContainer.SetActive(false);
            OnUpdateInfoChanged();
        });

    }

    /// <summary>
    /// RotateButton shows only when the view exists and WallAttachedTo is unset, so furniture
    /// hanging on a wall cannot be rotated here.
    /// </summary>
    private void OnWallAttachedToChanged(FurnitureView view)
    {
        this.RotateButton.gameObject.SetActive(view && !view.WallAttachedTo);
    }

    /// <summary>
    /// When tag info is locked, only the button is hidden, and InfoText and InfoContainer are left
    /// untouched. Otherwise the names for six feature tag ids and three color tag ids are joined
    /// with one space and trimmed. If both parts are empty, the lone space is trimmed away, giving
    /// an empty string.
    /// </summary>
    private void OnUpdateInfoChanged() {
        if (!GameController.Instance.UserDataService.IsAssetTagInfoUnlocked) {
            InfoButton.gameObject.SetActive(false);
            return;
        }
        InfoText.text = (ViewModel.UserDataService.GetFeatureTagNames(
            new int[] {
                ViewModel.FurnitureNew.FeatureTagId1,
                ViewModel.FurnitureNew.FeatureTagId2,
                ViewModel.FurnitureNew.FeatureTagId3,
                ViewModel.FurnitureNew.FeatureTagId4,
                ViewModel.FurnitureNew.FeatureTagId5,
                ViewModel.FurnitureNew.FeatureTagId6
            }) + " " + ViewModel.UserDataService.GetColorTagNames(
            new int[] {
                ViewModel.FurnitureNew.ColorTagId1,
                ViewModel.FurnitureNew.ColorTagId2,
                ViewModel.FurnitureNew.ColorTagId3
            })).Trim();

        // Shows the button when tag names exist and hides it otherwise.
        InfoButton.gameObject.SetActive(!string.IsNullOrEmpty(InfoText.text));
        // This closes a panel that may have been opened before the tags went empty.
        if (string.IsNullOrEmpty(InfoText.text)) {
            InfoContainer.SetActive(false);
        }
    }

    /// <summary>
    /// This mirrors Awake's subscriptions. Removing a delegate that was never added is a no-op, so
    /// this also works if the DelayBind callback never ran.
    /// </summary>
    protected override void OnDestroy()
    {
        if (this.FurnitureView)
        {
            this.FurnitureView.WallAttachedToChanged.RemoveListener(this.OnWallAttachedToChanged);
        }
        UIEventListener.Get(this.RemoveButton.gameObject).onClick -= this.RemoveFurniture;
        if (this.CloseButton)
        {
            UIEventListener.Get(this.CloseButton.gameObject).onClick -= this.RemoveFurniture;
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Furniture counts as on sale only when OnSaleProductId &gt; 0 and OnSaleQuantity &gt; 0. For
    /// example, product 7 with quantity 0 is removed without a prompt. When
    /// RemoveFurnitureWithStock is off, no confirmation is ever asked.
    /// </summary>
    void RemoveFurniture(GameObject gameObject)
    {
        if (GameController.Instance.RemoveFurnitureWithStock) {
            if (this.FurnitureView && this.FurnitureView.Attachment)
            {
                // Confirmation is asked when either the attachment or this furniture is still
                // on sale.
                if ((this.FurnitureView.Attachment.ViewModel.FurnitureNew.OnSaleProductId > 0 && this.FurnitureView.Attachment.ViewModel.FurnitureNew.OnSaleQuantity > 0)
                    || (this.ViewModel.FurnitureNew.OnSaleProductId > 0 && this.ViewModel.FurnitureNew.OnSaleQuantity > 0))
                {
                    // After the user confirms, the attachment's removal is queued through
                    // UIThreadDispatcher, while this furniture's command runs directly inside the
                    // callback.
                    var alert = AlertFactory.CreateConfirmRemoveFurnitureAlert();
                    GameController.Instance.MainMenuViewModel.ShowAlert(alert,()=>{
                        UIThreadDispatcher.Instance.EnqueueOnMainThread(() => {
                            this.FurnitureView.Attachment.ViewModel.RemoveFurnitureCommand.Execute(null);
                        });
                        this.ViewModel.RemoveFurnitureCommand.Execute(null);
                    });
                    return;
                }
                // When nothing is on sale, both pieces are removed with no prompt, using the same
                // queued and direct split as above.
                UIThreadDispatcher.Instance.EnqueueOnMainThread((() =>
                {
                    this.FurnitureView.Attachment.ViewModel.RemoveFurnitureCommand.Execute(null);
                }));
                this.ViewModel.RemoveFurnitureCommand.Execute(null);
                return;
            }
            // Without an attachment only this furniture is removed, whether or not
            // FurnitureView is set.
            {
                // Only this furniture's own sale state decides whether the prompt appears.
                if (this.ViewModel.FurnitureNew.OnSaleProductId > 0 && this.ViewModel.FurnitureNew.OnSaleQuantity > 0)
                {
                    var alert =AlertFactory.CreateConfirmRemoveFurnitureAlert();
                    GameController.Instance.MainMenuViewModel.ShowAlert(alert,()=>{
                        this.ViewModel.RemoveFurnitureCommand.Execute(null);
                    });
                    return;
                }
                this.ViewModel.RemoveFurnitureCommand.Execute(null);
            }
        }
        else
        {
            // Without RemoveFurnitureWithStock, any attachment is queued for removal, and this
            // furniture is removed at once.
            if (this.FurnitureView && this.FurnitureView.Attachment)
            {
                UIThreadDispatcher.Instance.EnqueueOnMainThread((() =>
                {
                    this.FurnitureView.Attachment.ViewModel.RemoveFurnitureCommand.Execute(null);
                }));
            }
            this.ViewModel.RemoveFurnitureCommand.Execute(null);
        }
    }

    /// <summary>
    /// The toggle value opens or closes the color panel. Its y position becomes 15 for exactly
    /// three colors and -24.2 for any other count, while x and z keep their current values.
    /// </summary>
    public void OnPaintButtonClicked(bool value)
    {
        ColorVariationView.SetActive(value);
        if (ViewModel.FurnitureNew.FurnitureInfo.FurnitureColorList.Count == 3)
        {
            ColorVariationView.transform.localPosition = new Vector3(ColorVariationView.transform.localPosition.x, 15f, ColorVariationView.transform.localPosition.z);
        }
        else
        {
            ColorVariationView.transform.localPosition = new Vector3(ColorVariationView.transform.localPosition.x, -24.2f, ColorVariationView.transform.localPosition.z);
        }
    }

    /// <summary>
    /// The info panel follows the toggle state directly, whatever the current text is.
    /// </summary>
    public void OnInfoButtonClicked(bool value) {
        InfoContainer.SetActive(value);
    }
}
