/*
 * Shows one boutique row in an income list, reading every value once when bindings apply. Locked
 * rows show the unlock level and the no-income sprite; unlocked rows show the name and income
 * instead, since those two are bound through Not.
 */
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Views;
using Cirrious.MvvmCross.Unity.Views;

public class BoutiqueIncomeElementView : MvxCollectionViewCell
{
	public UILabel BoutiqueNameLabel;
	public UILabel IncomeLabel;
	public UILabel UnlockLevelLabel;
	public UISprite NoIncomeSprite;
	public BoutiqueIncomeElementView ()
	{
	}

	public BoutiqueIncomeElementViewModel ViewModel {
		get { return (BoutiqueIncomeElementViewModel)base.ViewModel; }
		set { base.ViewModel = value; }
	}

	protected override void Awake ()
	{	
		base.Awake ();
		this.DelayBind (()=>{ 
			var bindings = this.CreateBindingSet<BoutiqueIncomeElementView, BoutiqueIncomeElementViewModel> ();
			// OneTime bindings read the view model a single time, so later property changes do not
			// refresh this row.
			bindings.Bind (BoutiqueNameLabel).To (viewmodel=>viewmodel.BoutiqueName).OneTime();
			bindings.Bind (IncomeLabel).To (viewmodel => viewmodel.Income).OneTime();
			// The level is formatted with the pattern Lv{0}, so level 5 reads Lv5.
			bindings.Bind (UnlockLevelLabel).To (viewmodel => viewmodel.UnlockLevel).WithConversion(Converters.StringFormat, "Lv{0}").OneTime();
			bindings.Bind (IncomeLabel.gameObject).For("active").To(viewmodel=>viewmodel.IsLocked).WithConversion(Converters.Not, null).OneTime();
			bindings.Bind (BoutiqueNameLabel.gameObject).For("active").To(viewmodel=>viewmodel.IsLocked).WithConversion(Converters.Not, null).OneTime();
			bindings.Bind (UnlockLevelLabel.gameObject).For("active").To(viewmodel=>viewmodel.IsLocked).OneTime();
			bindings.Bind (NoIncomeSprite.gameObject).For("active").To(viewmodel=>viewmodel.IsLocked).OneTime();
			bindings.Apply ();
		});
	}
}
