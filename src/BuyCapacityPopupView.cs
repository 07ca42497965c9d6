/*
 * Modal popup that shows a capacity upgrade offer from a BuyCapacityPopupViewModel: a message, the
 * current and next capacity, the coin cost and a furniture-type icon. It also binds buy and close
 * buttons to the view model's commands.
 */
using UnityEngine;
using System.Linq.Expressions;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;

[MvxUnityView("Views/UI/BuyCapacityPopupView")]
public class BuyCapacityPopupView : BaseViewController<BuyCapacityPopupViewModel>, IMvxModalUnityView
{
    public UILabel LabelMessage;
    public UILabel LabelCurrentCapacity;
    public UILabel LabelNextCapacity;
    public UILabel LabelCost;

    public UIButton BtnBuyCapacity;
    public UIButton BtnClose;
    public UISprite ImageFurnitureType;
    public UITexture TextureFurnitureType;
    
    #region Constructor

    public BuyCapacityPopupView() { }
    
    #endregion  // Constructor
    
    #region Life cycle methods
    
    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();
        
        var set = this.CreateBindingSet<BuyCapacityPopupView, BuyCapacityPopupViewModel>();
        
        // Every binding is OneTime, so the widgets show the values present at load and do not
        // follow later view-model changes.
        set.Bind(LabelMessage).To(vm => vm.UnlockDescription).OneTime();
        set.Bind(LabelCurrentCapacity).To(vm => vm.CurrentCapacity).OneTime();
        set.Bind(LabelNextCapacity).To(vm => vm.NextCapacity).OneTime();
        set.Bind(LabelCost).To(vm => vm.CoinUpgradeCost).OneTime();
        set.Bind(BtnBuyCapacity).To(vm => vm.BuyCommand).OneTime();
        set.Bind(BtnClose).To(vm => vm.CloseCommand).OneTime();
        // The same icon feeds both a sprite widget and a texture widget.
        set.Bind(ImageFurnitureType).To(vm => vm.FurnitureTypeIcon).OneTime();
        set.Bind(TextureFurnitureType).To(vm => vm.FurnitureTypeIcon).OneTime();
        set.Apply();

    }
    
    /// <summary>
    /// Only forwards to the base disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }
    
    #endregion  // Life cycle methods
}
