/*
 * A collection cell that binds its labels, icons and buttons to the view model once a binding
 * context exists. It plays a slide-in, hold and slide-out congratulation animation when the view
 * model raises a flag. Each optional part is bound only if it is assigned, so the same class
 * serves cells with or without coin, gem, cancel or congrats UI.
 */
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore.WeakSubscription;
using System.Linq.Expressions;
using System.Linq;

using UnityEngine;
using DG.Tweening;

public class FurnitureCapacityElementView : BaseCollectionViewCell<FurnitureCapacityElementViewModel> {

	public UILabel LabelCurrentOccupied;
	public UILabel LabelCurrentMax;
	public UISprite ImageFurnitureTypeIcon;
	public UITexture TextureFurnitureTypeIcon;
	public UIButton BuyCapacity;
	
	// The following variables are related to the coin and gem purchase UIs
	public UIButton ConfirmCoinBtn;
	public UIButton ConfirmGemBtn;
	public UIButton CancelBtn;
	public UISprite CurrencyIcon;
	public UILabel CoinPriceLabel;
	public UILabel GemPriceLabel;
	
	public GameObject ExpandBoutiqueCongratsContainer;
	public UILabel ExpandBoutiqueCongratsMessage;
	
	public UIGrid Grid;
	
	protected override void Awake ()
	{
		base.Awake ();
		// DelayBind defers DoBindings until a data context is set, so ViewModel can be used inside
		// it.
		this.DelayBind(DoBindings);
	}
	
	private void OnUpdateGrid()
	{
		if(Grid != null)
		{
			// The grid lays out its children again on its next update, not immediately.
			Grid.repositionNow = true;
		}
	}

	/**
	 * This function is resonsible for handling the moving in and out effect on the congratuations UI
	 * when users expand furniture capacity
	 */
	private void OnShowExpandBoutiqueCongratsChanged()
	{
		// Only a true value starts the animation; the sequence itself hides the container again.
		if(ViewModel.ShowExpandBoutiqueCongrats)
		{
			ExpandBoutiqueCongratsContainer.SetActive(ViewModel.ShowExpandBoutiqueCongrats);
			// The starting position is kept as the rest position to return to.
			Vector3 originalPos = ExpandBoutiqueCongratsContainer.transform.localPosition;
			Sequence seq = DOTween.Sequence();
			
			// The timeline is 0.5 s in to the parent origin, a 2 s hold, and 0.5 s back, so the
			// callback fires after 3 s.
			seq.Append(ExpandBoutiqueCongratsContainer.transform.DOLocalMove(Vector3.zero, 0.5f, false).SetEase(Ease.Linear));
			seq.AppendInterval(2);
			seq.Append(ExpandBoutiqueCongratsContainer.transform.DOLocalMove(originalPos, 0.5f, false).SetEase(Ease.Linear));
			seq.AppendCallback( () => {
				ExpandBoutiqueCongratsContainer.SetActive(false);
				// Deactivates the container and then notifies the view model that the animation
				// has finished.
				ViewModel.OnCongratsFinishCommand.Execute(null);
			});
			
			seq.Play();
		}
	}
	
	void DoBindings()
	{
		var set = this.CreateBindingSet<FurnitureCapacityElementView, FurnitureCapacityElementViewModel>();

		set.Bind(LabelCurrentOccupied).To(vm => vm.CurrentOccupiedCapacity);
		set.Bind(LabelCurrentMax).To(vm => vm.CurrentMaxCapacity);
		set.Bind(BuyCapacity).To(vm => vm.OnSelectCommand);
		set.Bind(ImageFurnitureTypeIcon).To(vm => vm.FurnitureTypeIcon);
		set.Bind (TextureFurnitureTypeIcon).To (vm => vm.FurnitureTypeIcon);
		
		// The "active" binding shows or hides the whole cell according to vm.Active.
		set.Bind(this.gameObject).For("active").To(vm => vm.Active);

		//Bind the elements of coin purchase UI
		if(ConfirmCoinBtn != null)
		{
			// The button's active state follows CoinPrice through the GreaterThan converter with
			// parameter 0, and a click runs the confirm-coin command.
			set.Bind(ConfirmCoinBtn.gameObject)
               .For( "active" )
               .To( vm => vm.CoinPrice )
               .WithConversion(Converters.GreaterThan,0);
            set.Bind(ConfirmCoinBtn)
               .To( vm => vm.OnConfirmCoinCommand );
		}
		if(CoinPriceLabel != null)
		{
			set.Bind(CoinPriceLabel).To(vm => vm.CoinPrice);
		}

		////Bind the elements of gem purchase UI
		if(ConfirmGemBtn != null)
		{
			set.Bind(ConfirmGemBtn.gameObject).For("active").To(vm => vm.GemPrice).WithConversion(Converters.GreaterThan,0);
			set.Bind(ConfirmGemBtn).To(vm => vm.OnConfirmGemCommand);
		}
		if(GemPriceLabel != null)
		{
			set.Bind(GemPriceLabel).To(vm => vm.GemPrice);
		}

        //Bind the elements of the cancel UI
        if (CancelBtn != null)
        {
            set.Bind(CancelBtn.gameObject)
               .For("active")
               .To(vm => vm.ShowConfirmCancel);

            set.Bind(CancelBtn)
               .To(vm => vm.OnCancelCommand);
        }


		//Bind the elements of the Expand Boutique Congrats UI
		if(ExpandBoutiqueCongratsContainer != null)
		{
			// Weak subscriptions stop the view model from keeping the view alive, and
			// AddDisposable releases them with the view. The grid refresh subscription exists only
			// when a congrats container is assigned.
			AddDisposable(this.ViewModel.WeakSubscribe(() => ViewModel.UpdateGrid, (s,e) => OnUpdateGrid()));
			AddDisposable(this.ViewModel.WeakSubscribe(() => ViewModel.ShowExpandBoutiqueCongrats, (s,e) => OnShowExpandBoutiqueCongratsChanged()));
			set.Bind(ExpandBoutiqueCongratsMessage).To(vm => vm.ExpandBoutiqueCongratsMessage);
			
			// Sets the initial state, because the subscription reacts only to later changes.
			ExpandBoutiqueCongratsContainer.SetActive(ViewModel.ShowExpandBoutiqueCongrats);
		}

		set.Apply();
		// One reposition after Apply, so the grid lays out the freshly bound content.
		OnUpdateGrid();
	}
}
