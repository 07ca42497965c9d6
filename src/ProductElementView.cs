/*
 * Shows one product cell bound to a ProductElementViewModel and keeps its widgets in step with the
 * view-model. Awake hands the data bindings and weak property subscriptions to DelayBind, then
 * hides the info, info-button and downloading widgets and runs the collection-image and
 * quest-timer handlers once. OnStateChanged switches which widgets show for the product's state,
 * and the subscribed handlers adjust the info button, time-limited label, new-item tint and
 * thumbnail anchors. While the product is quest-event limited, a tick action keyed by this
 * instance's ID refreshes a countdown until it is removed, either when the flag clears or on
 * destroy. EnableInfo rebuilds the info name and tag text before showing the info panel.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using SellaZo.Models.DB;
using EvdaFen;
using EvdaFen.Threading;

public class ProductElementView : BaseCollectionViewCell<ProductElementViewModel>
{
	/// <summary>
	/// State and ItemId are written only at the end of OnStateChanged, as the state enum's name and
	/// the product's ItemId as text.
	/// </summary>
	public string			State;
	public string			ItemId;
    public UITexture        TextureProductThumbnail;        // Tex
    public UILabel          LabelUniqueBoutiqueName;        // Lbl
    public UIButton         ButtonSelect;                   // Btn
    public UISprite         ImageSelected;                  // Img

    //product is already unlocked but not designed
    public UISprite         ImageDesignHeader;              // Img
    public UISprite			ImageDesignBg;                  // Img
    public UISprite			ImageCostBg;                    // Img 
    public UISprite			ImageCostCurrency;              // Img - sprite
    public UILabel          LabelCost;                      // Lbl

    //Product is currently locked
    public UISprite			ImageLock;                      // Img
    public UILabel			LabelLockMessage;			    // Lbl
    public UILabel			LabelTimeOnRack;			    // Lbl

    //product is hidden
	public UIButton			ButtonVipUnlock;			    // Btn
	public UIButton			ButtonUnlock;				    // Btn
	public UILabel			LabelUnlockCostGems;		    // Lbl

	public UISprite			ImageQuestiion;			        // Img

    public UITexture        ImageCollection;                    // Tex
	public UIButton			InfoButton;						// Btn
	public GameObject		InfoContainer;					// Go
	public UILabel			InfoName;						// Lbl
	public UILabel			InfoText;						// Lbl
	/// <summary>
	/// Set to true at the end of each OnUpdateInfoChanged call, even when Product is null; nothing
	/// in this class sets it back to false.
	/// </summary>
	private bool			IsUpdatedInfo					 = false;

	public GameObject		DownloadingContainer;			// Go

	public UILabel		    CheatNameLevelLabel;		    // Lbl

    public UISprite         ImageTimeIcon;                  // Img
    public GameObject       TimeLimitedGroup;               // Go
    public GameObject       DesignTimeLimitedGroup;         // Go
    public GameObject       DesignNewItemGroup;             // Go
    public UILabel          TimeLimitedLabel;               // Lbl
    public UILabel          SelectTimeLimitedLabel;         // Lbl
    public UISprite         NewItemSprite;                  // Img

    public GameObject       QuestEventLimitedGroup;         // Go
    public UILabel          QuestEventTimer;                // Lbl
    
    /// <summary>
    /// A new GUID per instance, made in Awake; it forms the tick action key "ProductElementView:" +
    /// ID, so each cell adds and removes only its own action.
    /// </summary>
    public string			ID;
    
	/// <summary>
	/// Dark grey, about 71 of 255 per channel; NotDesigned and Designed swap it between the cost
	/// label text and the cost background.
	/// </summary>
	public readonly Color	BG_COLOR						 = new Color(0.2784f, 0.2784f, 0.2784f, 1f);

	/// <summary>
	/// Clears both labels first, so a null product leaves them empty. The item is looked up by the
	/// product's item id; props are looked up only for tile-range categories and are used only when
	/// no item is found.
	/// </summary>
	private void OnUpdateInfoChanged()
	{
		InfoText.text = string.Empty;
		InfoName.text = string.Empty;

		if (ViewModel.Product != null)
		{
            InfoName.text = ViewModel.Product.Name;

            Item item = ViewModel.UserDataService.GetItem(ViewModel.Product.GetItemId());
            Props  props;

            // The range test relies on the numeric order of ItemCategory values: anything from
            // WallTile to CategoryTiles counts, except CeilingWallpaper.
            if (ViewModel.Product.CategoryId >= (int)ItemCategory.WallTile && ViewModel.Product.CategoryId <= (int)ItemCategory.CategoryTiles && ViewModel.Product.CategoryId != (int)ItemCategory.CeilingWallpaper)
                props = ViewModel.UserDataService.GetProps(ViewModel.Product.PropsId);
            else
                props = null;
			
			UpdateInfoText(item, props);
		}
		else
		{
			Debug.LogError("Product  is null");
		}

		IsUpdatedInfo = true;
	}
	
	/// <summary>
	/// An item takes precedence over props. Either source gives six feature tag ids and three color
	/// tag ids, and their name strings are joined with a space. If both are null, the info button
	/// and panel are hidden.
	/// </summary>
	private void UpdateInfoText(Item item, Props props)
	{
		if (item != null)
        {
            int[] featureTagIDs, colorTagIDs;

            featureTagIDs = new int[6]  { item.FeatureTagId1, item.FeatureTagId2, item.FeatureTagId3, item.FeatureTagId4, item.FeatureTagId5, item.FeatureTagId6 };
            colorTagIDs   = new int[3]  { item.ColorTagId1,   item.ColorTagId2,   item.ColorTagId3 };

            InfoText.text  = ViewModel.UserDataService.GetFeatureTagNames(featureTagIDs) + " " + ViewModel.UserDataService.GetColorTagNames(colorTagIDs);
            // Trim drops the joining space when either name string is empty, e.g. "" + " " + "Red"
            // becomes "Red".
            InfoText.text  = InfoText.text.Trim();
        }
		else if (props != null)
		{
            int[] featureTagIDs, colorTagIDs;

            featureTagIDs = new int[6]  { props.FeatureTagId1, props.FeatureTagId2, props.FeatureTagId3, props.FeatureTagId4, props.FeatureTagId5, props.FeatureTagId6 };
            colorTagIDs   = new int[3]  { props.ColorTagId1,   props.ColorTagId2,   props.ColorTagId3 };

            InfoText.text  = ViewModel.UserDataService.GetFeatureTagNames(featureTagIDs) + " " + ViewModel.UserDataService.GetColorTagNames(colorTagIDs);
            InfoText.text  = InfoText.text.Trim();
        }
        else
        {
			Debug.LogError("Item null");
			InfoButton.gameObject.SetActive(false);
			DisableInfo();
		}
	}
	
	public void DisableInfo()
	{
		InfoContainer.SetActive(false);
	}
	
	public void EnableInfo()
	{
		// The text is built before this check, so the container shows on the first call.
		OnUpdateInfoChanged();
		if(IsUpdatedInfo)
		{
			InfoContainer.SetActive(true);
		}
	}
	
	protected override void Awake()
	{
		// base.Awake runs first, and ID is set before any tick action can be registered with it.
		base.Awake();

        ID = Guid.NewGuid().ToString();
        
        // The binding code reads ViewModel, so it is passed to DelayBind rather than run here
        // directly.
        this.DelayBind(delegate() 
		{
		    ImageCollection.onChange += OnImageCollectionChange;

		    var bindingSet = this.CreateBindingSet<ProductElementView, ProductElementViewModel>();
            
            // "{0}" and 2 are the converter parameters for StringFormat and TimerText.
            bindingSet.Bind(LabelCost).To(vm => vm.OrderCost).WithConversion(Converters.StringFormat, "{0}");
            bindingSet.Bind(LabelTimeOnRack).To(vm => vm.OrderTime).WithConversion(Converters.TimerText, 2);

			bindingSet.Bind(ButtonSelect).To(vm => vm.SelectAssetCommand);
		    bindingSet.Bind(TextureProductThumbnail).To(vm => vm.Thumbnail);
		    bindingSet.Bind(LabelLockMessage).To(vm => vm.LockMessage);
		    bindingSet.Bind(LabelUniqueBoutiqueName).To(vm => vm.UniqueboutiqueName);
            // For("active") binds the GameObject's active state to the boolean property, so the
            // widget shows and hides with it.
            bindingSet.Bind(ImageSelected.gameObject).For("active").To(vm => vm.IsSelected);
			bindingSet.Bind(ImageCostCurrency).For(i => i.spriteName).To(vm => vm.CostCurrency);

			bindingSet.Bind(ButtonVipUnlock.gameObject).For("active").To(vm => vm.ShowVipUnlockButton);
			bindingSet.Bind(ButtonVipUnlock).To(vm => vm.ShowVipPanelCommand);
			
			bindingSet.Bind(ButtonUnlock).To(vm => vm.UnlockWithGemsCommand);
			bindingSet.Bind(LabelUnlockCostGems).To(vm => vm.UnlockWithGemsCost);
			bindingSet.Bind(ButtonUnlock.gameObject).For("active").To(vm => vm.ShowUnlockWithGemsButton);
			
			bindingSet.Bind(ImageCollection).To(vm => vm.CollectionSpriteName);
			bindingSet.Bind(DownloadingContainer.gameObject).For("active").To(vm => vm.IsDownloading);
			
			bindingSet.Bind(NewItemSprite.gameObject).For("active").To(vm => vm.IsNewItem);
			bindingSet.Bind(DesignNewItemGroup.gameObject).For("active").To(vm => vm.IsDesignNewItem);
            bindingSet.Bind(TimeLimitedGroup.gameObject).For("active").To(vm => vm.IsTimeLimited);
            bindingSet.Bind(DesignTimeLimitedGroup.gameObject).For("active").To(vm => vm.IsDesignTimeLimited);

			// Binds through a nested path, so the cheat label follows the IsCheating flag of the
			// user data.
			bindingSet.Bind(CheatNameLevelLabel.gameObject).For("active").To(vm => vm.UserDataService.UserData.IsCheating);
			bindingSet.Bind(CheatNameLevelLabel).To(vm => vm.CheatInfo);

            // Each weak subscription is registered with AddDisposable so it is released with the
            // cell, and being weak it does not keep the view alive from the view-model side.
            AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsTimeLimited, (s, e) => OnTimeLimitedChange()));
            AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.Locked, (s, e) => OnUnlockChange()));

			// Apply must come after all Bind calls, because only the bindings declared before it
			// take effect.
			bindingSet.Apply();

            // Set once from UserDataService and not bound, so later changes to that text do not
            // reach these labels.
            TimeLimitedLabel.text = UserDataService.TimeLimitedLabel;
            SelectTimeLimitedLabel.text = UserDataService.TimeLimitedLabel;

			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.State,OnStateChanged));
            // Visibility changes of both the gem and the VIP unlock buttons go to the same handler
            // that decides the info button.
            AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShowUnlockWithGemsButton, OnIsSelectedChanged));
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShowVipUnlockButton, OnIsSelectedChanged));

			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.Thumbnail, OnThumbnailChanged));

            AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsQuestEventLimited, OnQuestEventLimitedChanged));
		});

        // These widgets start hidden outside the delayed block. The IsDownloading binding and the
        // info handlers may show them again later.
        InfoContainer.SetActive(false);
        InfoButton.gameObject.SetActive(false);
        DownloadingContainer.SetActive(false);
		
        if (ImageTimeIcon != null)
		    ImageTimeIcon.UpdateAnchors();
        OnImageCollectionChange();
        // Called with null sender and args, which the handler does not read.
        OnQuestEventLimitedChanged(null, null);
	}
	
    /// <summary>
    /// Registers or removes this cell's tick action to match IsQuestEventLimited. Calling
    /// OnGameTicks right away fills the timer text without waiting for the first tick.
    /// </summary>
    private void OnQuestEventLimitedChanged(object sender, PropertyChangedEventArgs e)
    {
        QuestEventLimitedGroup.SetActive(ViewModel.IsQuestEventLimited);

        if (ViewModel.IsQuestEventLimited)
        {
            GameController.Instance.AddGameTickAction("ProductElementView:" + ID, OnGameTicks);

            OnGameTicks(GameTime.Time);
        }
        else
        {
            GameController.Instance.RemoveGameTickAction("ProductElementView:" + ID);
        }
    }

	protected override void OnDestroy()
	{
        // Removes this instance's tick action so GameController stops calling into a destroyed
        // view.
        GameController.Instance.RemoveGameTickAction("ProductElementView:" + ID);
	}

	/// <summary>
	/// Remaining time = QuestEventEndTime minus (StartGameTimeInUTC + gameTime + paused time this
	/// session). Days hide minutes and hours hide seconds: 1d 2h 30m 15s shows "1d2h", and 0d 0h 5m
	/// 20s shows "5m20s". Non-positive time shows "Expiring soon!", and any exception is logged as
	/// a warning instead of escaping the tick.
	/// </summary>
	private void OnGameTicks(float gameTime)
	{	
        try
        {
            TimeSpan timeSpan = ViewModel.QuestEventEndTime.Subtract(GameController.Instance.StartGameTimeInUTC.AddSeconds(gameTime).AddSeconds(GameTime.TotalPausedGameTimeWithinSession));
            
            if (timeSpan.TotalSeconds > 0)
            {
                if (!QuestEventLimitedGroup.activeSelf)
                    QuestEventLimitedGroup.SetActive(true);

                QuestEventTimer.text = 
                         (timeSpan.Days    > 0 ? (string.Format("{0}d", timeSpan.Days))       : String.Empty)
                       + (timeSpan.Hours   > 0 ? (string.Format("{0}h", timeSpan.Hours))      : String.Empty)
                       + (timeSpan.Days    == 0 && timeSpan.Minutes > 0 ? (string.Format("{0}m", timeSpan.Minutes)) : String.Empty)
                       + (timeSpan.Hours   == 0 && timeSpan.Seconds > 0 ? (string.Format("{0}s", timeSpan.Seconds)) : String.Empty);
            }
            else
            {
                QuestEventTimer.text = "Expiring soon!";
            }
        }
        catch (Exception e) { GameController.Instance.LogWarning(e.ToString()); }
	}
	
    private void OnImageCollectionChange()
    {
        if (!string.IsNullOrEmpty(ViewModel.CollectionSpriteName))
        {
            // Free aspect lets MakePixelPerfect restore the sprite's native size. Switching to
            // BasedOnHeight then makes the later height change rescale the width as well.
            ImageCollection.keepAspectRatio = UIWidget.AspectRatioSource.Free;
            ImageCollection.MakePixelPerfect();
            
            ImageCollection.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
            
            int height = 70;
            // Wider than 140 shrinks the height by the same fraction: a width of 175 gives
            // reduceBy 0.25, height 70 - 17 = 53.
            if (ImageCollection.width > 140)
            {
                float reduceBy = ((ImageCollection.width / 140f) - 1);
                height -= (int)(height*reduceBy);
            }

            ImageCollection.height = height;
            ImageCollection.MarkAsChanged();  
        }
    }

	/// <summary>
	/// Does nothing unless one of the two time-limited flags is set. It shows the label for
	/// NotDesigned or the enum's default value and hides it for other states.
	/// </summary>
	public void OnTimeLimitedChange()
	{
        if (ViewModel.IsTimeLimited || ViewModel.IsDesignTimeLimited)
        {
            if (ViewModel.State == ProductElementViewModel.ProductState.NotDesigned || ViewModel.State == default(ProductElementViewModel.ProductState))
            {
                TimeLimitedLabel.gameObject.SetActive(true);
            }
            else
            {
                TimeLimitedLabel.gameObject.SetActive(false);
            }
        }
	}

	public void OnUnlockChange()
	{
		// A locked product gets the light grey tint; an unlocked one gets red.
		if (ViewModel.Locked)
            NewItemSprite.color = new Color(.8666667f, .8666667f, .8666667f); //dddddd
        else
            NewItemSprite.color = Color.red;
	}

	private void OnThumbnailChanged(object sender, PropertyChangedEventArgs e)
	{
		// UpdateAnchors is queued on the main thread, so a thumbnail change raised elsewhere still
		// refreshes the time icon there.
		UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
		{
			if (ImageTimeIcon != null)
				ImageTimeIcon.UpdateAnchors();
		});
	}
	
	private void OnIsSelectedChanged(object sender, PropertyChangedEventArgs e)
	{
		// Hidden first, so it shows again only when an unlock button is up, tag info is unlocked
		// and the state is Locked.
		InfoButton.gameObject.SetActive(false);
		
		if (ViewModel.ShowUnlockWithGemsButton || ViewModel.ShowVipUnlockButton)
        {
            if (!GameController.Instance.UserDataService.IsAssetTagInfoUnlocked)
            {
                InfoButton.gameObject.SetActive(false);
            }
            else
            {
			    InfoButton.gameObject.SetActive(ViewModel.State == ProductElementViewModel.ProductState.Locked);
            }
		}
		else
		{
			// With neither unlock button shown, the info panel is closed too.
			DisableInfo();
		}
	}

	/// <summary>
	/// Each case sets the same group of widgets, so nothing from the previous state carries over. A
	/// state with no case leaves them unchanged. Afterwards the collection image is resized, the
	/// time icon anchors are refreshed, and State and ItemId are updated.
	/// </summary>
	public void OnStateChanged(object sender, PropertyChangedEventArgs e)
	{
		switch(ViewModel.State)
		{
		case ProductElementViewModel.ProductState.Locked:
            ImageDesignHeader.gameObject.SetActive(false);
            ImageDesignBg.gameObject.SetActive(true);

			ImageLock.gameObject.SetActive(true);
            LabelTimeOnRack.gameObject.SetActive(false);
            
            LabelCost.gameObject.SetActive(false);
			ImageQuestiion.gameObject.SetActive(false);
			
			TextureProductThumbnail.gameObject.SetActive(true);

			break;

		case ProductElementViewModel.ProductState.NotDesigned:
            ImageDesignHeader.gameObject.SetActive(true);
            ImageDesignBg.gameObject.SetActive(true);
            
            ImageLock.gameObject.SetActive(false);
            LabelTimeOnRack.gameObject.SetActive(false);
            LabelCost.gameObject.SetActive(true);
            
            LabelCost.color = Color.white;
	        ImageCostBg.color = BG_COLOR;
			ImageQuestiion.gameObject.SetActive(false);

			TextureProductThumbnail.gameObject.SetActive(true);
			
			break;

		case ProductElementViewModel.ProductState.Designed:
            ImageDesignHeader.gameObject.SetActive(false);
            ImageDesignBg.gameObject.SetActive(false);

            ImageLock.gameObject.SetActive(false);
            LabelTimeOnRack.gameObject.SetActive(true);
            LabelCost.gameObject.SetActive(true);
	        
            LabelCost.color = BG_COLOR;
	        ImageCostBg.color = Color.white;
			ImageQuestiion.gameObject.SetActive(false);

			TextureProductThumbnail.gameObject.SetActive(true);
			
			break;

		case ProductElementViewModel.ProductState.Hidden:
            ImageDesignHeader.gameObject.SetActive(false);
            ImageDesignBg.gameObject.SetActive(true);

            // In the hidden state the lock icon shows only while nothing is downloading.
            if (!ViewModel.IsDownloading)
            {
				ImageLock.gameObject.SetActive(true);
			}
			else
			{
				ImageLock.gameObject.SetActive(false);
			}

            LabelTimeOnRack.gameObject.SetActive(false);
			LabelCost.gameObject.SetActive(false);
			ImageQuestiion.gameObject.SetActive(true);
			
			// The thumbnail is hidden while the question mark stands in for it.
			TextureProductThumbnail.gameObject.SetActive(false);

			break;
		}
        
        OnImageCollectionChange();

        if (ImageTimeIcon != null)
		    ImageTimeIcon.UpdateAnchors();

		State = ViewModel.State.ToString();
		ItemId = ViewModel.Product.ItemId.ToString();
	}

}
