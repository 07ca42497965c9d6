/*
 * Shows a popup for designing a product: the fields bind product details, costs, gains, quantity
 * and order time from DesignPopupViewModel onto NGUI widgets. After binding, each ProductName
 * change finds the product's asset as an item or a props entry through UserDataService and fills
 * the info text with its feature and color tag names. The info panel starts hidden, and
 * InfoButton's toggle handler shows or hides it.
 */
using UnityEngine;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using System;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.CrossCore.WeakSubscription;

[MvxUnityView("Views/UI/DesignPopupView")]
public class DesignPopupView : BaseViewController<DesignPopupViewModel>
{

    public Animator Animator;
    public UIPanel Panel;

    public UIButton DesignButton;
    public UILabel DesignCostLabel;
    public UISprite DesignCostCurrencySprite;
    public UILabel QuantityLabel;
    public UILabel ExpGainLabel;
    public UILabel CoinGainLabel;

    public UITexture TextureProductThumbnail;
    public UILabel NameLabel;

    public UISprite OrderCostCurrencySprite;
    public UILabel OrderTimeLabel;
    public UILabel OrderCostLabel;

    public UIButton InfoButton;
    public GameObject InfoContainer;
    public UILabel InfoText;

    
    private const string START_DESIGN = "start_design";
    private const string NONE = "none";
    private const string FINISH_DESIGN = "finish_design";

    private DesignPopupViewModel.DesignPopupState _state = DesignPopupViewModel.DesignPopupState.None;
    public DesignPopupViewModel.DesignPopupState State
    {
        get { return _state; }
        set
        {
            if(_state == value) return;
            _state = value;
            switch (value)
            {
                case DesignPopupViewModel.DesignPopupState.None:
                    break;
                case DesignPopupViewModel.DesignPopupState.StartDesign:
                    break;
                case DesignPopupViewModel.DesignPopupState.FinishDesign:
                    break;
            }
        }
    }
    

    protected override void Awake()
    {
        base.Awake();
        // Bindings are created inside DelayBind, which hands over the work as a callback, so the
        // view model members below are only read from inside it.
        this.DelayBind(() => {
            var set = this.CreateBindingSet<DesignPopupView, DesignPopupViewModel>();

            set.Bind(this).For(s => s.State).To(vm => vm.State);
            set.Bind(this.TextureProductThumbnail).To(vm => vm.ProductThumbnail);
            set.Bind(this.NameLabel).To(vm => vm.ProductName);

            set.Bind(this.DesignCostLabel).To(vm => vm.DesignCost);
            // For example, XpGain 15 is formatted as "+15"; CoinGain on the next line works the
            // same way.
            set.Bind(this.ExpGainLabel).To(vm => vm.XpGain).WithConversion(Converters.StringFormat, "+{0}");
            set.Bind(this.CoinGainLabel).To(vm => vm.CoinGain).WithConversion(Converters.StringFormat, "+{0}");
            set.Bind(this.QuantityLabel).To(vm => vm.Quantity);
            set.Bind(this.OrderCostLabel).To(vm => vm.OrderCost);
            set.Bind(this.OrderTimeLabel).To(vm => vm.OrderTime)
                .WithConversion(Converters.TimerText, 2);

            // Binding spriteName means the currency icon changes whenever the view model supplies
            // a different sprite name.
            set.Bind(this.DesignCostCurrencySprite).For(s => s.spriteName).To(vm => vm.DesignCostCurrency);
            set.Bind(this.OrderCostCurrencySprite).For(s => s.spriteName).To(vm => vm.OrderCostCurrency);

            set.Apply();

            // The weak subscription is registered through AddDisposable. Each product change hides
            // the info panel first. ItemId is checked before PropsId, so an item wins when both
            // are positive; when neither is positive, nothing is looked up and the panel stays
            // hidden.
            this.AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ProductName, (s, e) =>
            {
                this.InfoContainer.SetActive(false);
                if (this.ViewModel.Product.ItemId > 0)
                {
                    OnUpdateInfoChanged(GameController.Instance.UserDataService.GetItem(this.ViewModel.Product.ItemId));
                }
                else if (this.ViewModel.Product.PropsId > 0)
                {
                    OnUpdateInfoChanged(GameController.Instance.UserDataService.GetProps(this.ViewModel.Product.PropsId));
                }
            }));

            // The info panel is hidden until the user turns it on.
            this.InfoContainer.SetActive(false);
        });

        
    }

    /// <summary>
    /// Fills the info text for a product's asset tag, or hides InfoButton when tag info is locked
    /// or no asset was found.
    /// </summary>
    void OnUpdateInfoChanged(IAssetTag assetTag)
    {
        // While tag info is locked, the button is hidden and the text keeps its old value.
        if (!GameController.Instance.UserDataService.IsAssetTagInfoUnlocked)
        {
            this.InfoButton.gameObject.SetActive(false);
            return;
        }

        if (assetTag != null)
        {
            // Joins the six feature tag names and the three color tag names with one space. Trim
            // removes that space when one side is empty; for example, "" and "Red" give " Red",
            // which becomes "Red".
            this.InfoText.text = (ViewModel.UserDataService.GetFeatureTagNames(new int[] {
                 assetTag.FeatureTagId1,
                 assetTag.FeatureTagId2,
                 assetTag.FeatureTagId3,
                 assetTag.FeatureTagId4,
                 assetTag.FeatureTagId5,
                 assetTag.FeatureTagId6
                }) + " " + ViewModel.UserDataService.GetColorTagNames(new int[] {
                    assetTag.ColorTagId1,
                    assetTag.ColorTagId2,
                    assetTag.ColorTagId3
                })

                       ).Trim();
            // For each newly shown product, the info toggle is set back to unchecked.
            UIToggle toggle = this.InfoButton.GetComponent<UIToggle>();
            toggle.Set(false, true);
        }
        else
        {
            Debug.LogError("Item null");
            this.InfoButton.gameObject.SetActive(false);
            this.InfoContainer.SetActive(false);
        }
            
    }

    /// <summary>
    /// Takes the toggle's state: true shows the info panel and false hides it.
    /// </summary>
    public void OnInfoButtonClicked(bool value)
    {
        this.InfoContainer.SetActive(value);
    }

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
    }

    public override void ViewWillDisappear(bool animated)
    {
        base.ViewWillDisappear(animated);
    }

}
