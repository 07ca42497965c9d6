/*
 * Shows the reward screen for a finished quest. It binds the collect button, panel visibility and
 * unlock and character images to QuestRewardViewModel, then fills the reward labels once and hides
 * rows whose amount is zero or less. Changes to UpdateContent recolor the icon background, and
 * changes to ShowRewardPanel run the same appearance logic as ViewDidAppear. That logic keeps a
 * first-time flag, so its first run requests the closing dialog and later runs only shift the
 * container.
 */
using System;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.ViewModels;
using UnityEngine;
using System.Linq;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Unity.Views;
using Action = System.Action;
using Object = UnityEngine.Object;


[MvxUnityView("Views/UI/NewQuestRewardView")] 
public class QuestRewardView : BaseViewController<QuestRewardViewModel>
{
    public UILabel LabelQuestTitle;
    public UILabel LabelQuestRewardGems;
    public UILabel LabelQuestRewardCoins;
    public UILabel LabelQuestRewardExp;
	public UILabel LabelQuestRewardTickets;
    public UIGrid  Grid;

    public UIButton BtnCollect;
    public GameObject RewardPanel;

    public UISprite ImageUnlockBg;
    public UITexture TextureUnlock;
    public UISprite ImageUnlockBg2;
    public UISprite ImageUnlock;


    public UISprite IconBg;
    public UITexture TextureCharacter;
    public UISprite ImageCharacter;

    public UIWidget Container;

    public UISprite ImageHidden;

    /// <summary>
    /// Cleared by the first OnViewAppeared call, from either ViewDidAppear or a ShowRewardPanel
    /// change, whichever comes first.
    /// </summary>
    private bool _firstTimeAppear = true;
    
    public override void Start ()
    {
        base.Start();
    }

    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();

        var set = this.CreateBindingSet<QuestRewardView, QuestRewardViewModel>();
        set.Bind(BtnCollect).To(vm => vm.CollectCommand);
        set.Bind(RewardPanel.gameObject).For("active").To(vm => vm.ShowRewardPanel);

        set.Bind(TextureUnlock).To(vm => vm.UnlockTextureName);
        // Background and fallback visibility follow the same view-model names as the images,
        // through the NotNull and IsNull converters.
        set.Bind(ImageUnlockBg.gameObject).For("active").To(vm => vm.UnlockTextureName).WithConversion(Converters.NotNull);
        set.Bind(TextureCharacter).To(vm => vm.CharacterTextureName);
        set.Bind(ImageCharacter.gameObject).For("active").To(vm => vm.CharacterTextureName).WithConversion(Converters.IsNull);
        set.Bind(ImageHidden.gameObject).For("active").To(vm => vm.ShowHiddenImage);
        set.Bind(ImageUnlock).To(vm => vm.UnlockImageName);
        set.Bind(ImageUnlockBg2.gameObject).For("active").To(vm => vm.UnlockImageName).WithConversion(Converters.NotNull);
        set.Bind(IconBg.gameObject).For("active").To(vm => vm.IconBgEnabled);

        // AddDisposable releases these weak subscriptions with the view. They fire on later
        // changes only, which is why UpdateContent is also called directly below.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.UpdateContent, UpdateContent));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShowRewardPanel, OnShowRewardPanel));
 
        set.Apply();

        TextureUnlock.onChange += onChange;
        UpdateContent(null, null);

        LabelQuestTitle.text       = ViewModel.QuestTitle;
		LabelQuestRewardCoins.text = ViewModel.RewardCoins;
		LabelQuestRewardExp.text   = ViewModel.RewardXp;
		LabelQuestRewardGems.text  = ViewModel.RewardGems;
		LabelQuestRewardTickets.text = ViewModel.RewardTickets;
        // int.Parse throws on a string that is not a whole number. A value such as "0" or "-5"
        // hides the row by deactivating the label's parent, while "150" keeps it.
        if(int.Parse(ViewModel.RewardCoins) <= 0)
        {
            LabelQuestRewardCoins.transform.parent.gameObject.SetActive(false);
        }

        if(int.Parse(ViewModel.RewardXp) <= 0)
        {
            LabelQuestRewardExp.transform.parent.gameObject.SetActive(false);
        }

        if(int.Parse(ViewModel.RewardGems) <= 0)
        {
            LabelQuestRewardGems.transform.parent.gameObject.SetActive(false);
        }

        if(int.Parse(ViewModel.RewardTickets) <= 0)
        {
            LabelQuestRewardTickets.transform.parent.gameObject.SetActive(false);
        }

		// Makes the NGUI grid lay out its children again, so the remaining reward rows close the
		// gaps left by hidden ones.
		Grid.repositionNow = true;
    }

    private void OnShowRewardPanel(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        OnViewAppeared();
    }

	private void onChange()
	{
		// Only textures whose name contains "Occasions" are restyled. MakePixelPerfect runs first
		// so the fixed 42x42 size set after it wins, and MarkAsChanged makes the widget redraw.
		if(ViewModel.UnlockTextureName != null && ViewModel.UnlockTextureName.Contains("Occasions"))
		{
			TextureUnlock.keepAspectRatio = UIWidget.AspectRatioSource.Free;
			TextureUnlock.MakePixelPerfect();
			TextureUnlock.color = new Color(0.26f, 0.22f, 0.21f);
			TextureUnlock.gameObject.transform.localPosition = new Vector3(-0.5f, 3.7f, 0f);
			TextureUnlock.width = 42;
			TextureUnlock.height = 42;
			TextureUnlock.MarkAsChanged();
		}
	}
    public override void ViewDidAppear(bool animated)
    {
        OnViewAppeared();

        base.ViewDidAppear(animated);
    }

    private void OnViewAppeared()
    {
        // On the first run, the container moves to x = -20 only when no dialog is pending, and the
        // closing dialog is requested either way. On later runs, the container moves only while a
        // dialog is pending.
        if (_firstTimeAppear)
        {
            _firstTimeAppear = false;

            if (!ViewModel.HasDialogToShow)
            {
                var _orig = Container.transform.localPosition;
                _orig.x = -20;
                Container.transform.localPosition = _orig;
            }

            ViewModel.ShowClosingDialog();
        }
        else if(ViewModel.HasDialogToShow)
        {
            var _orig = Container.transform.localPosition;
            _orig.x = -20;
            Container.transform.localPosition = _orig;
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }

    public void UpdateContent(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only Occasions unlocks recolor IconBg, using the colour GameController returns for that
        // name. Other names leave the colour as it was.
        if(ViewModel.UnlockTextureName != null && ViewModel.UnlockTextureName.Contains("Occasions"))
        {
            IconBg.color = GameController.Instance.GetOccasionBgColor(ViewModel.UnlockTextureName);
        }
    }
}
