/*
 * Shows a modal currency reward: it fills the icon and labels from the parameter's currency type
 * and amount, then plays one sequence that slides the reward in, holds it, hides the particles,
 * slides it out and closes the view.
 */
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Unity.Views;
using DG.Tweening;
using UnityEngine;

[MvxUnityView("Views/UI/CollectCurrencyView")]
public class CollectCurrencyView : BaseCollectionViewController<CollectCurrencyViewModel>, IMvxModalUnityView
{
	public GameObject ParticleContainer;
	public GameObject CurrencyRewardPositioner;
	public UILabel TitleLabel;
	public UILabel TitleShadowLabel;
	public UILabel InfoLabel;
	public UISprite IconSprite;

	protected override void ViewDidLoad()
	{
		base.ViewDidLoad();
		var bindingSet = this.CreateBindingSet<CollectCurrencyView, CollectCurrencyViewModel>();
		IconSprite.spriteName = GetCurrencySpriteName();
		TitleShadowLabel.text = string.Format(LanguageService.Get(LanguageService.CONGRAGULATION));
		TitleLabel.text = string.Format("You found ...");
		// For example, amount 5 with a gem type gives "5 " followed by Plural("gem", 5).
		InfoLabel.text = string.Format("{0} {1}", ViewModel.Param.Amount, PluralService.Plural(GetCurrencyTextName(), ViewModel.Param.Amount));
		ParticleContainer.SetActive(true);
		// Timeline: a 0.8 s slide to y=0, a 3.5 s hold, particles off, a 0.8 s slide to y=-800,
		// then CloseCommand, about 5.1 s in total. Auto-kill frees the sequence once it ends.
		Sequence mySequence = DOTween.Sequence();
		
		mySequence.SetAutoKill (true);
		
		mySequence.Append (CurrencyRewardPositioner.transform.DOLocalMoveY (0, 0.8f));
		mySequence.AppendInterval (3.5f);
		
		mySequence.AppendCallback (() => 
		{
			ParticleContainer.SetActive (false);
		});
		
		mySequence.Append(CurrencyRewardPositioner.transform.DOLocalMoveY (-800, 0.8f));
		mySequence.AppendCallback (() =>
		{
			ViewModel.CloseCommand.Execute(null);
		});
		mySequence.Play ();
		bindingSet.Apply();
	}

	public string GetCurrencySpriteName()
	{
		// The type string is compared with the enum names, and any other value falls back to
		// "coin" here and to "cash" in the text name.
		return ViewModel.Param.CurrencyType == CurrencyType.CURRENCY_TICKET.ToString()
			? "ticket" : 
				(ViewModel.Param.CurrencyType == CurrencyType.CURRENCY_GEM.ToString() ? 
				 "gem" : "coin");
	}

	public string GetCurrencyTextName()
	{
		return ViewModel.Param.CurrencyType == CurrencyType.CURRENCY_TICKET.ToString()
			? "ticket" : 
				(ViewModel.Param.CurrencyType == CurrencyType.CURRENCY_GEM.ToString() ? 
				 "gem" : "cash");
	}
}
