/*
 * A list cell that shows one portfolio entry. Binding waits until a view model exists, then links
 * the button to a command and redraws the whole cell each time the view model's URL changes. A
 * redraw picks a reward badge or cup from the rank, fills the labels, shows the landscape or
 * portrait texture, and requests the image from the shared texture loader. On destruction the cell
 * asks that loader to unload the URL.
 */
using UnityEngine;
using Cirrious.CrossCore;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;

public class PortfolioElementView : BaseCollectionViewCell<PortfolioElementViewModel>
{
	public UITexture LandscapeTexture;
	
	public UITexture ProtraitTexture;

	public GameObject LoadingIcon;

	public GameObject CupIcon;

	public UILabel TitleLabel;

	public UILabel RankLabel;

	public UILabel ScoreLabel;

	public UIButton ShowURLBtn;

	public UISprite TopLowReward;

	public UISprite TopMidReward;

	public UISprite TopHighReward;


	protected override void Awake()
	{
		base.Awake();
		
		// This runs only once ViewModel is set. The weak subscription is disposed with the cell,
		// and the direct call draws the current state.
		this.DelayBind(() =>
		{
			var set = this.CreateBindingSet<PortfolioElementView, PortfolioElementViewModel>();
			set.Bind(ShowURLBtn).To(vm => vm.ShowURLClickedCommand);
			set.Apply();
			
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.URL, (s,e) => OnURLChanged()));
			OnURLChanged();
		});
	}

	void OnURLChanged()
	{		
		CupIcon.SetActive(false);
		
		TopLowReward.gameObject.SetActive(false);
		TopMidReward.gameObject.SetActive(false);
		TopHighReward.gameObject.SetActive(false);

		// Rank must be an integer string, since int.Parse throws otherwise.
		int rank = int.Parse(ViewModel.Rank);
		// Zero or below means no result yet. Tiers are tested from the tightest down: with
		// TopHighValue 3 and TopMidValue 10, rank 5 shows the mid badge.
		if (rank > 0) {
			if (rank <= ViewModel.Contest.TopHighValue) {
				TopHighReward.gameObject.SetActive(true);
			} else if (rank <= ViewModel.Contest.TopMidValue) {
				TopMidReward.gameObject.SetActive(true);
			} else if (rank <= ViewModel.Contest.TopLowValue) {
				TopLowReward.gameObject.SetActive(true);
			} else {
				CupIcon.SetActive(ViewModel.HasCup);
			}

			RankLabel.text = string.Format("Rank {0}", ViewModel.Rank);
			ScoreLabel.text = string.Format("Score {0}%", ViewModel.Score);
		} else {
			RankLabel.text = "Awaiting result";
			ScoreLabel.text = string.Empty;
			TopHighReward.gameObject.SetActive(false);
			TopMidReward.gameObject.SetActive(false);
			TopLowReward.gameObject.SetActive(false);
			CupIcon.SetActive(false);
		}

		TitleLabel.text = ViewModel.Title;

		LoadingIcon.SetActive(true);
		LandscapeTexture.gameObject.SetActive(ViewModel.IsLandscape);
		ProtraitTexture.gameObject.SetActive(!ViewModel.IsLandscape);

		WWWTextureLoader.Instance.Load(ViewModel.URL, texture =>
		{
			// Unity's overloaded equality treats a destroyed cell as null, so a late callback
			// unloads the image instead of assigning it.
			if (this != null) {
				if (ViewModel.IsLandscape) {
					LandscapeTexture.mainTexture = texture;
				} else {
					ProtraitTexture.mainTexture = texture;
				}
				LoadingIcon.SetActive(false);
			} else {
				WWWTextureLoader.Instance.Unload(ViewModel.URL);
			}
		});
	}

	protected override void OnDestroy()
	{
		// Exceptions are swallowed so base.OnDestroy always runs.
		try
		{
			// When we destroy, the WWWLTextureloader already doesn't exists
			if (WWWTextureLoader.Instance != null) {
				WWWTextureLoader.Instance.Unload(ViewModel.URL);
			}
		}
		catch (System.Exception)
		{}

		base.OnDestroy();
	}
}
