/*
 * Fills the contest result panel from ContestResultPanelViewModel.ContestData and lets the player
 * switch between their own entry and the winner's. ViewDidLoad binds the collect command and
 * reward item image, writes the title, rank, score and reward texts, picks a gem amount by ranking
 * tier, shows either the boutique or the fashion image group and decodes both entry images into
 * textures. The two tab handlers then share the same rank, score and badge widgets, rewriting them
 * for whichever side is selected. UpdateRewardImage and the gem text both test the Top thresholds
 * from high to low, and Dispose destroys the textures that LoadTexture created.
 */
using Cirrious.CrossCore.Converters;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Unity.Views;
using SellaZo.Models.DB;
using UnityEngine;


[MvxUnityView("Views/UI/ContestResultPanelView")]
public class ContestResultPanelView : BaseCollectionViewController<ContestResultPanelViewModel>
{
    public GameObject GroupFashionType;
    public GameObject GroupBoutiqueType;
    public UITexture UserSubmitedBoutiqueImage;
    public UITexture WinnerBoutiqueImage;
    public UITexture UserSubmitedFashionImage;
    public UITexture WinnerFashionImage;
    public UILabel UserScoreText;
    public UILabel UserRank;
    public UILabel RewardCoins;
    public GameObject RewardCoinsGroup;
    public UILabel RewardGems;
    public GameObject RewardGemsGroup;
    public UILabel RewardItemName;
    public UITexture RewardItemImage;
    public GameObject RewardItemGroup;

    public UIButton TabWinner;
    public UIButton TabUser;

    public UISprite ImageTabWinnerCover;
    public UISprite ImageTabUserCover;
    public UIButton CollectButton;

    public UISprite HiddenImage;
    public UILabel ContestTitleLabel;

    public UISprite TopLowReward;
    public UISprite TopMidReward;
    public UISprite TopHighReward;

    /// <summary>
    /// Textures built by LoadTexture are assigned at runtime, so the four image widgets' textures
    /// are destroyed here once the base view has been disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        DestroyImmediate(WinnerBoutiqueImage.mainTexture);
        DestroyImmediate(WinnerFashionImage.mainTexture);
        DestroyImmediate(UserSubmitedBoutiqueImage.mainTexture);
        DestroyImmediate(UserSubmitedFashionImage.mainTexture);
    }

    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();

        var set = this.CreateBindingSet<ContestResultPanelView, ContestResultPanelViewModel>();

        set.Bind(CollectButton).To(vm => vm.CollectRewardCommand);
        set.Bind(RewardItemImage).To(vm => vm.RewardItemTextureName);

        set.Apply();

        // When ContestData is null nothing below runs: the labels keep their prefab text and the
        // tab handlers are never registered, so the handlers only run once ContestData is known to
        // be non-null.
        if (this.ViewModel.ContestData != null)
        {            
            ContestTitleLabel.text = string.Format("The result of {0} is released",ViewModel.ContestData.Contest.Title);
            UserRank.text = string.Format("{0}", ViewModel.ContestData.UserContest.Ranking);
            UserScoreText.text = string.Format("{0}%", ViewModel.ContestData.Score);
            // The coin text comes from ContestService, which turns RewardParticipantValue into an
            // amount based on level, not from the raw contest value.
            RewardCoins.text = GameController.Instance.ContestService.GetParticipantRewardBasedOnLevel(ViewModel.ContestData.Contest.RewardParticipantValue).ToString();

            UIEventListener.Get(TabWinner.gameObject).onClick += SelectWinnerTab;
            UIEventListener.Get(TabUser.gameObject).onClick += SelectUserTab;

            if (ViewModel.ContestData.IsGemRewarded)
            {
                RewardGemsGroup.SetActive(true);
            }
            else
            {
                RewardGemsGroup.SetActive(false);
            }

            if (ViewModel.ContestData.IsCoinRewarded)
            {
                RewardCoinsGroup.SetActive(true);
            }
            else
            {
                RewardCoinsGroup.SetActive(false);
            }


            var userContestData = GameController.Instance.ContestService.GetUserContest(ViewModel.ContestData.Contest.ContestId);
            // Tiers are tested from TopHighValue outwards, so the thresholds are expected to rise
            // from high to low; a ranking of zero or below also falls in the top tier. With
            // TopHighValue 3, TopMidValue 10 and TopLowValue 50, rank 7 shows TopMidGems and rank
            // 60 falls through to RewardGoodValue. This ranking comes from
            // ContestService.GetUserContest, not ContestData.UserContest.
            if (userContestData.Ranking <= ViewModel.ContestData.Contest.TopHighValue)
            {
                RewardGems.text = ViewModel.ContestData.Contest.TopHighGems.ToString();
            }
            else if (userContestData.Ranking <= ViewModel.ContestData.Contest.TopMidValue)
            {
                RewardGems.text = ViewModel.ContestData.Contest.TopMidGems.ToString();
            }
            else if (userContestData.Ranking <= ViewModel.ContestData.Contest.TopLowValue)
            {
                RewardGems.text = ViewModel.ContestData.Contest.TopLowGems.ToString();
            }
            else 
            {
                RewardGems.text = ViewModel.ContestData.Contest.RewardGoodValue.ToString();             
            }

            // The badge set here is recomputed by SelectUserTab at the end of ViewDidLoad, from
            // ContestData.UserContest.Ranking.
            UpdateRewardImage(userContestData.Ranking);

            if (ViewModel.ContestData.IsItemRewarded)
            {
                RewardItemGroup.SetActive(true);
                RewardItemName.text = ViewModel.ContestData.Contest.RewardItemName;
                // HiddenImage stands in for the reward picture while the bound texture name is
                // null.
                HiddenImage.gameObject.SetActive(ViewModel.RewardItemTextureName == null);
            }
            else
            {
                RewardItemGroup.SetActive(false);
            }

            // Boutique contests use the boutique group; fashion, makeup and daily contests use the
            // fashion group. Any other type leaves both groups as in the prefab and loads no
            // textures.
            if (this.ViewModel.ContestData.Contest.IsBoutiqueContest)
            {
                GroupBoutiqueType.SetActive(true);
                GroupFashionType.SetActive(false);

                this.LoadTexture(UserSubmitedBoutiqueImage, ViewModel.ContestData.UserSubmittedImageRaw);
                this.LoadTexture(WinnerBoutiqueImage, ViewModel.ContestData.WinnerImageRaw);
            }
            else if (this.ViewModel.ContestData.Contest.IsFashionContest || this.ViewModel.ContestData.Contest.IsMakeupContest || this.ViewModel.ContestData.Contest.IsDailyContest)
            {
                GroupBoutiqueType.SetActive(false);
                GroupFashionType.SetActive(true);

                this.LoadTexture(UserSubmitedFashionImage, ViewModel.ContestData.UserSubmittedImageRaw);
                this.LoadTexture(WinnerFashionImage, ViewModel.ContestData.WinnerImageRaw);
            }

            // The panel opens on the user's tab; the GameObject argument is ignored by the
            // handler.
            SelectUserTab(null);
        }
    }

    private void SelectUserTab(GameObject go)
    {
        // The tab for the side currently shown is disabled so it cannot be pressed again, and its
        // cover sprite marks the selection.
        TabWinner.isEnabled = true;
        TabUser.isEnabled = false;

        // Both boutique and fashion images are toggled whatever the contest type, so the handler
        // need not know which group ViewDidLoad activated.
        UserSubmitedBoutiqueImage.gameObject.SetActive(true);
        UserSubmitedFashionImage.gameObject.SetActive(true);
        WinnerBoutiqueImage.gameObject.SetActive(false);
        WinnerFashionImage.gameObject.SetActive(false);

        ImageTabWinnerCover.gameObject.SetActive(false);
        ImageTabUserCover.gameObject.SetActive(true);

        // The shared rank and score labels are rewritten here because the winner tab overwrites
        // them with WinnerData.
        UserRank.text = string.Format("{0}", ViewModel.ContestData.UserContest.Ranking);
        UserScoreText.text = string.Format("{0}%", ViewModel.ContestData.Score);

        UpdateRewardImage(ViewModel.ContestData.UserContest.Ranking);
    }

    private void SelectWinnerTab(GameObject go)
    {
        TabWinner.isEnabled = false;
        TabUser.isEnabled = true;

        UserSubmitedBoutiqueImage.gameObject.SetActive(false);
        UserSubmitedFashionImage.gameObject.SetActive(false);
        WinnerBoutiqueImage.gameObject.SetActive(true);
        WinnerFashionImage.gameObject.SetActive(true);

        ImageTabWinnerCover.gameObject.SetActive(true);
        ImageTabUserCover.gameObject.SetActive(false);

        // The same labels and badge now show the winner's rank and score instead of the user's.
        UserRank.text = string.Format("{0}", ViewModel.ContestData.WinnerData.Rank);
        UserScoreText.text = string.Format("{0}%", ViewModel.ContestData.WinnerData.Score);

        UpdateRewardImage(ViewModel.ContestData.WinnerData.Rank);
    }

    /// <summary>
    /// Hides all three badges, then shows at most one. With TopHighValue 3, TopMidValue 10 and
    /// TopLowValue 50, ranking 2 shows TopHighReward, 25 shows TopLowReward and 80 shows none.
    /// </summary>
    private void UpdateRewardImage(int ranking)
    {
        TopLowReward.gameObject.SetActive(false);
        TopMidReward.gameObject.SetActive(false);
        TopHighReward.gameObject.SetActive(false);

        if (ranking <= ViewModel.ContestData.Contest.TopHighValue)
        {
            TopHighReward.gameObject.SetActive(true);
        }
        else if (ranking <= ViewModel.ContestData.Contest.TopMidValue)
        {
            TopMidReward.gameObject.SetActive(true);
        }
        else if (ranking <= ViewModel.ContestData.Contest.TopLowValue)
        {
            TopLowReward.gameObject.SetActive(true);
        }
    }

    private void LoadTexture(UITexture tex, byte[] rawData)
    {
        // The 2x2 size is only a starting size; LoadImage resizes the texture to the decoded
        // image.
        Texture2D texture = new Texture2D(2, 2, TextureFormat.RGB24, false);
        if (rawData != null)
        {
            // Passing true marks the texture non-readable after upload, so its pixels cannot be
            // read back on the CPU.
            bool isLoaded = texture.LoadImage(rawData, true);
            tex.mainTexture = texture;
        }
        else
        {
            // With no image data the widget is cleared and the unused texture is destroyed at
            // once, so Dispose later finds no texture for it.
            tex.mainTexture = null;
            DestroyImmediate(texture);
        }
    }
}
