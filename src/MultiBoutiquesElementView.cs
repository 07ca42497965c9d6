/*
 * Drives one boutique cell in a collection by binding it to its view model once that model
 * arrives. The bindings set the name, level, cost, icon and notification text, and they switch
 * groups of objects on and off for the locked, current-boutique, notification and gem-or-coin
 * states. A weak subscription to the animation flag keeps the cell's Animator in step with the
 * view model.
 */
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding;
using Cirrious.CrossCore.WeakSubscription;
using UnityEngine;


public class MultiBoutiquesElementView : BaseCollectionViewCell<MultiBoutiquesElementViewModel>
{

    protected override void Awake()
    {
        base.Awake();
        // The binding code is deferred so that it runs only once the cell has a view model,
        // because the lambdas below read ViewModel directly.
        this.DelayBind(() => {
            var set = this.CreateBindingSet<MultiBoutiquesElementView, MultiBoutiquesElementViewModel>();

            set.Bind(BtnSelectBoutique).To((MultiBoutiquesElementViewModel vm) => vm.SelectBoutiqueCommand);
            set.Bind(LabelBoutiqueName).To((MultiBoutiquesElementViewModel vm) => vm.BoutiqueName);
            // The level is formatted into the label text, so a level of 5 shows as "Lv.5".
            set.Bind(LabelLockLevel).To((MultiBoutiquesElementViewModel vm) => vm.BoutiqueLockLevel).WithConversion(Converters.StringFormat, "Lv.{0}");
            // The "N0" format prints the cost with no decimals and with group separators, so 12500
            // shows as "12,500" in cultures that use commas.
            set.Bind(LabelLockCoins).To((MultiBoutiquesElementViewModel vm) => vm.BoutiqueLockCost).WithConversion(new Converters.DecimalFormat(), "N0");
            set.Bind(LabelNotificationCount).To((MultiBoutiquesElementViewModel vm) => vm.NotificationCount).WithConversion(Converters.StringFormat, "{0}");

            // GroupGo is bound to the inverse of the same flag that drives GroupLocked, so exactly
            // one of the two is active at a time.
            set.Bind(GroupGo).For("active").To((MultiBoutiquesElementViewModel vm) => vm.IsLocked).WithConversion(Converters.Not); ;
            set.Bind(GroupLocked).For("active").To((MultiBoutiquesElementViewModel vm) => vm.IsLocked);
            set.Bind(GroupLevelLocked).For("active").To((MultiBoutiquesElementViewModel vm) => vm.IsLevelLocked);
            set.Bind(GroupBuyLocked).For("active").To((MultiBoutiquesElementViewModel vm) => vm.IsBuyLocked);
            // The badge group is shown only while the count is above zero, so a count of 3 shows
            // it and 0 hides it.
            set.Bind(GroupNotification).For("active").To((MultiBoutiquesElementViewModel vm) => vm.NotificationCount).WithConversion(Converters.GreaterThan, 0).WithFallback(0); ;
            set.Bind(GroupCurrentShop).For("active").To((MultiBoutiquesElementViewModel vm) => vm.IsCurrentBoutique).WithConversion(Converters.Not); ;
            // The current boutique hides its current-shop group and disables its own select
            // button.
            set.Bind(BtnSelectBoutique).For("isEnabled").To((MultiBoutiquesElementViewModel vm) => vm.IsCurrentBoutique).WithConversion(Converters.Not); ;

            set.Bind(GemSprite.gameObject).For("active").To((MultiBoutiquesElementViewModel vm) => vm.IsGemBoutique);
            // The coin sprite takes the negation of the gem flag, so only one currency icon is
            // visible.
            set.Bind(CoinSprite.gameObject).For("active").To((MultiBoutiquesElementViewModel vm) => vm.IsGemBoutique).WithConversion(Converters.Not); ;

            set.Bind(ImageBoutiqueIcon).To((MultiBoutiquesElementViewModel vm) => vm.BoutiqueIconName);

            set.Apply();

            // bind is annim
            AddDisposable(ViewModel.WeakSubscribe(
                () => ViewModel.IsAnimated,
                (s, e) => {
                    SetAnimated();
                }));

            // The subscription fires only on later changes, so this call applies the starting
            // animation state.
            SetAnimated();
        });
    }

    public void SetAnimated()
    {
        if (ViewModel.IsAnimated)
        {
            Animator.enabled = true;
        }
        else
        {
            // The animator is turned off without being reset, so the label's scale is put back to
            // one to undo any scale left by the animation.
            Animator.enabled = false;
            LabelBoutiqueName.transform.localScale = Vector3.one;
        }
    }

    public UIButton BtnSelectBoutique;
    public UILabel LabelBoutiqueName;
    public UILabel LabelLockLevel;
    public UILabel LabelLockCoins;
    public UILabel LabelNotificationCount;
    public UISprite GemSprite;
    public UISprite CoinSprite;

    public GameObject GroupGo;
    public GameObject GroupLocked;
    public GameObject GroupLevelLocked;
    public GameObject GroupBuyLocked;
    public GameObject GroupCurrentShop;
    public GameObject GroupNotification;

    public Animator Animator;
    public UISprite ImageBoutiqueIcon;
}
