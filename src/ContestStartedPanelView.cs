/*
 * Builds the panel shown when a contest starts. The go and close commands, the contest image, the
 * countdown, the reward texture and the hidden-image flag are bound through MvvmCross, so they
 * follow view model changes. The title, detail, reward values, score percentages and top-tier
 * ranks and gems are copied into labels once. Two helpers map contest flags to a category sprite
 * and reward type strings to coin or gem sprites, and all bindings take effect only when set.Apply
 * runs at the end.
 */
using Cirrious.CrossCore.Converters;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Unity.Views;
using SellaZo.Models.DB;
using UnityEngine;

[MvxUnityView("Views/UI/ContestStartedPanelView")]
public class ContestStartedPanelView : BaseCollectionViewController<ContestStartedPanelViewModel>
{
	public UILabel ContestNameText;
    public UITexture ContestImage;
    public UISprite ContestTypeSprite;
    public UILabel ContestDescriptionText;
    public UILabel ContestTimerText;

    public GameObject ComingContest1;
    public UILabel ComingContestNameText1;
    public UITexture ComingContestImage1;
    public UISprite ComingContestTypeSprite1;
    public UILabel ComingContestTimerText1;

    public GameObject ComingContest2;
    public UILabel ComingContestNameText2;
    public UITexture ComingContestImage2;
    public UISprite ComingContestTypeSprite2;
    public UILabel ComingContestTimerText2;

    public GameObject ComingContest3;
    public UILabel ComingContestNameText3;
    public UITexture ComingContestImage3;
    public UISprite ComingContestTypeSprite3;
    public UILabel ComingContestTimerText3;

    public UIGrid ComingContestGrid;

    public UIButton GoButton;
    public UIButton CloseButton;

    public UILabel LabelRewardEntry;
    public UILabel LabelRewardGood;

    public UILabel LabelScoreEntry;
    public UILabel LabelScoreGood;
    public UILabel LabelScoreGreat;

    public UILabel LabelTopLow;
    public UILabel LabelTopMid;
    public UILabel LabelTopHigh;

    public UILabel LabelTopLowGems;
    public UILabel LabelTopMidGems;
    public UILabel LabelTopHighGems;

    public UISprite ImageRewardEntryCurrent;
    public UISprite ImageRewardGoodCurrent;


    public UILabel RewardName;
	public UITexture TextureRewardGreat;
    public UISprite ImageHidden;

    private const string CoinSprite = "coin";
    private const string GemSprite = "gem";

    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();
        var set = this.CreateBindingSet<ContestStartedPanelView, ContestStartedPanelViewModel>();
        set.Bind(GoButton).To(vm => vm.GoContestCommand);
        set.Bind(CloseButton).To(vm => vm.CloseCommand);

        set.Bind(ContestImage).To(vm => vm.ContestImageTextureName);

        ContestNameText.text = ViewModel.Contest.Title;
        ContestDescriptionText.text = ViewModel.Contest.Detail;
        // RemainTime goes through Converters.TimerText with parameter 3 on every change, so this
        // label keeps updating while the plain assignments around it are written only once.
        set.Bind(ContestTimerText).To(vm => vm.RemainTime).WithConversion(Converters.TimerText, 3);
        ContestTypeSprite.spriteName = GetShopSpriteName(ViewModel.Contest);
       
		// The entry and good reward icons follow the reward type string; an unknown type hides the
		// icon beside its value label.
		ChangeCurrentSprite(ImageRewardEntryCurrent,ViewModel.RewardParticipantType);
		ChangeCurrentSprite(ImageRewardGoodCurrent,ViewModel.RewardGoodType);
		LabelRewardEntry.text = ViewModel.RewardParticipantValue.ToString();
		LabelRewardGood.text = ViewModel.RewardGoodValue.ToString();

        LabelScoreEntry.text = string.Format("{0}%",ViewModel.BasePercentage);
        LabelScoreGood.text = string.Format("{0}%",ViewModel.GoodPercentage);
        LabelScoreGreat.text = string.Format("{0}%",ViewModel.GreatPercentage);

        LabelTopLow.text = ViewModel.TopLow.ToString();
        LabelTopMid.text = ViewModel.TopMid.ToString();
        LabelTopHigh.text = ViewModel.TopHigh.ToString();

        LabelTopLowGems.text = ViewModel.TopLowGems.ToString();
        LabelTopMidGems.text = ViewModel.TopMidGems.ToString();
        LabelTopHighGems.text = ViewModel.TopHighGems.ToString();

		RewardName.text = ViewModel.RewardItemName;
        set.Bind(TextureRewardGreat).To(vm => vm.RewardGreatTextureName);
        // Visibility is driven directly by the ShowRewardGreatTextureHidden flag.
        set.Bind(ImageHidden.gameObject).For("active").To(vm => vm.ShowRewardGreatTextureHidden);

        // UIGrid.Reposition lays out the grid's child entries again so the coming contest slots
        // are arranged.
        ComingContestGrid.Reposition();

        // Apply must come after every Bind call above; bindings created after it would not be
        // applied by this call.
        set.Apply();
    }

    /// <summary>
    /// Fashion is tested before boutique, and any contest that is neither, daily contests included,
    /// gets the makeup icon.
    /// </summary>
    private string GetShopSpriteName(Contest contest)
    {
        if (contest.IsFashionContest)
        {
            return "category_dresses";
        }

        if (contest.IsBoutiqueContest)
        {
            return "icon_boutique_contest";
        }

        return "icon_makeup_contest";
    }

    private string GetRemainTime(Contest contest)
    {
        return "xxHxxM";
    }

    /// <summary>
    /// Only the exact strings "coin" and "gem" map to the sprite of the same name; any other value,
    /// null included, clears spriteName.
    /// </summary>
    private void ChangeCurrentSprite(UISprite sprite, string type)
    {
		if (type == CoinSprite)
		{
			sprite.spriteName = CoinSprite;
		}
		else if ( type == GemSprite)
		{
			sprite.spriteName = GemSprite;
		}
		else
		{
			sprite.spriteName = string.Empty;
		}
        // The sprite is hidden whenever no name matched, so an empty icon never shows.
        sprite.gameObject.SetActive(sprite.spriteName != string.Empty);
    }

}
