/*
 * Shows a contest-winner panel. It binds the close button to the view model's close command. If
 * contest data is present, the contest's boutique flag picks which of the two groups is visible,
 * the raw winner image bytes are decoded into that group's texture, and the contest title becomes
 * the subtitle.
 */
using UnityEngine;
using Cirrious.CrossCore.Converters;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore.WeakSubscription;
using EvdaFen.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Unity.Views;

[MvxUnityView("Views/UI/ContestWinnerPanelView")]
public class ContestWinnerPanelView : BaseCollectionViewController<ContestWinnerPanelViewModel>
{
	public GameObject GroupFashionType;
	public GameObject GroupBoutiqueType;
	public UILabel TitleLabel;
	public UILabel SubtitleLabel;
	public UITexture WinnerBoutiqueImage;
	public UITexture WinnerFashionImage;
	public UIButton CloseButton;

	protected override void ViewDidLoad()
	{
		base.ViewDidLoad();

		var set = this.CreateBindingSet<ContestWinnerPanelView, ContestWinnerPanelViewModel>();
		set.Bind(CloseButton).To(vm => vm.CloseCommand);


		set.Apply();

		// Without contest data, both groups keep their scene state and the subtitle text is left
		// unchanged.
		if (ViewModel.ContestData != null)
		{
			if (ViewModel.ContestData.Contest.IsBoutiqueContest)
			{
				GroupBoutiqueType.SetActive(true);
				GroupFashionType.SetActive(false);
				LoadTexture(WinnerBoutiqueImage, ViewModel.ContestData.WinnerImageRaw);
			}
			else
			{
				GroupBoutiqueType.SetActive(false);
				GroupFashionType.SetActive(true);
				LoadTexture(WinnerFashionImage, ViewModel.ContestData.WinnerImageRaw);
			}

			SubtitleLabel.text = ViewModel.ContestData.Contest.Title;
		}
	}

	private void LoadTexture(UITexture tex, byte[] rawData)
	{
		// LoadImage replaces the 2x2 size with the decoded image's own dimensions, so the starting
		// size only has to be valid.
		Texture2D texture = new Texture2D(2, 2, TextureFormat.RGB24, false);
		if (rawData != null)
		{
			// The second argument makes the texture non-readable after upload, which frees its
			// CPU-side pixel copy.
			bool isLoaded = texture.LoadImage(rawData, true);
			tex.mainTexture = texture;
		}
		else
		{
			tex.mainTexture = null;
		}
	}

}
