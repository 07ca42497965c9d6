/*
 * Shows one brand entry in a collection: once a view model is attached, the cell's sprite, its
 * whitewash overlay and its button are bound to that view model, and the button's normal sprite is
 * then copied from it.
 */
using Cirrious.MvvmCross.Views;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore.WeakSubscription;

namespace Assets.Project.Views.UI
{
	public class BrandElementView : BaseCollectionViewCell<BrandElementViewModel>
	{
		public UISprite Sprite;
		public UIButton Button;
		public UISprite WhiteWashSprite;
		public new BrandElementViewModel ViewModel {
			get {
				return (BrandElementViewModel)base.ViewModel;
			}
			set {
				base.ViewModel = value;
			}
		}

		protected override void Awake ()
		{
			base.Awake ();
			this.DelayBind (()=>{ 
				var bindings = this.CreateBindingSet<BrandElementView, BrandElementViewModel> ();
				GameController.Instance.Log("BrandElementView");
				bindings.Bind (Sprite).To (viewmodel=>viewmodel.SpriteName);
				// The whitewash overlay is visible exactly while the view model reports the brand
				// as disabled.
				bindings.Bind (WhiteWashSprite.gameObject).For("active").To(viewmodel=>viewmodel.IsDisabled);
				bindings.Bind (Button).To (viewmodel => viewmodel.SelectBrandCommand);

				bindings.Apply ();
				// This is a single assignment made after the bindings apply, so a later change to
				// SpriteName does not reach the button's normal sprite.
				Button.normalSprite = ViewModel.SpriteName;
			});
		}
	}
}
