/*
 * Drives one cell of the dress-up item grid from its DressupElementViewModel, using NGUI widgets
 * for display and MvvmCross bindings and weak property subscriptions for updates. Awake defers all
 * wiring until a view model is bound; after that, OnRefreshChange syncs every visibility flag at
 * once, while single-property subscriptions rerun narrower handlers that mostly end in
 * OnStateChanged, which decides the info and countdown buttons. Update fades the thumbnail in once
 * its texture arrives. While the item is quest-event limited, OnGameTicks is registered with
 * GameController under a key built from ID and refreshes a remaining-time label each tick until
 * OnDestroy unregisters it.
 */
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using DG.Tweening;
using UnityEngine;
using SellaZo.Models.DB;
using SellaZo.Services;
using System;
using System.Collections.Generic;

public class DressupAssetElementView : BaseCollectionViewCell<DressupElementViewModel>
{
	#region Parameter

	/// <summary>
	/// Copied from the dressup object's item id on each OnRefreshChange that has a dressup object;
	/// otherwise it keeps its previous value.
	/// </summary>
	public int ItemId;
	public bool remove;
	public GameObject DressupAssetElementViewObject;
	public GameObject ForRightArrowObject;
	public GameObject ForLeftArrowObject;
	public GameObject ItemTextureContainer;
	public UISprite LockedSprite;
	public UIButton AssetButton;
	public GameObject LockedContainer;
	public GameObject NeverOrderedContainer;
	public UISprite WornSprite;
	public UISprite FrameSprite;
	public UISprite NameBgSprite;
	public UILabel AssetNameLabel;
	public UILabel LockedLabel;
	public UITexture ItemTexture;
	public UIButton UnlockButton;
	public UIButton VipUnlockButton;
	public UILabel UnlockCost;
	public UISprite UnlockCostCurrencySprite;
	public UILabel UnlockButtonLabel;
	public UISprite ImageDesignHeader;
	public UISprite ImageHidden;
	public UITexture ImageCollection;
	public UILabel CheatNameLevelLabel;
	public UIButton CloseInfoButton;
	public UIButton InfoButton;
	public GameObject InfoContainer;
	public UILabel InfoName;
	public UILabel InfoText;
	public GameObject TimeLimitedGroup;
	public GameObject DesignTimeLimitedGroup;
	public GameObject DesignNewItemGroup;
	public UISprite NewItemSprite;
	public UILabel TimeLimitedLabel;
	public UILabel DesignTimeLimitedLabel;
	/// <summary>
	/// True only after OnUpdateInfoChanged ran with a non-null DressupObject; EnableInfo opens the
	/// panel only when it is set.
	/// </summary>
	private bool IsUpdatedInfo;
	public GameObject DownloadingContainer;
	public UIWidget LockedContainerWidget;
	public UIWidget DownloadingContainerWidget;
	public UIWidget NeverOrderedContainerWidget;
	public UIWidget TimeLimitedGroupWidget;
	public UIWidget DesignTimeLimitedGroupWidget;
	public UIWidget DesignNewItemGroupWidget;
	public GameObject LoadingIcon;
	public UILabel LoadingText;
	public UILabel TagText;
	public UIButton CountdownTimerButton;
	public GameObject DiscountContainer;
	public UILabel DiscountLabel;
	/// <summary>
	/// Set in OnStateChanged for a submitted contest item; gates whether
	/// OnCountdownTimerButtonClicked opens the countdown panel.
	/// </summary>
	private bool itemUsed;
	/// <summary>
	/// Unlock button tint for ordinary items; OnRefreshChange derives the hover and pressed tints
	/// from it.
	/// </summary>
	public Color NormalColor;
	public Color DailySpecialColor;
	public GameObject QuestEventLimitedGroup;
	public UILabel QuestEventTimer;
	/// <summary>
	/// Fresh GUID per instance, set in Awake, so each cell registers and removes its own tick
	/// action without clashing with other cells.
	/// </summary>
	public string ID;

	#endregion

	#region MonoBehaviour

	public void Update()
	{
		// A null texture means the thumbnail has not arrived, so the loading icon shows and the
		// texture is hidden.
		bool shouldFadeIn = (ItemTexture.mainTexture == null);
		// Only acts when the loading state flips, so the fade tween starts once per arrival rather
		// than every frame.
		if (LoadingIcon.activeSelf != shouldFadeIn)
		{
			if( shouldFadeIn )
			{
				if( !ViewModel.DisplayNeverOrdered )
				{
					// The loading text is grey for ordinary cells and white when the never-ordered
					// overlay is shown.
					LoadingText.color = Color.grey;
				}
				else
				{
					LoadingText.color = Color.white;
				}
				ItemTexture.alpha = 0f;
			}
			else
			{
				if (ViewModel.DressupObject != null)
				{
					ItemTexture.MakePixelPerfect();
				}
				// Tweens alpha from its current value (0 after the loading branch) to 1 over 0.2
				// seconds at a constant rate.
				DOTween.To(()=> ItemTexture.alpha , x => ItemTexture.alpha = x, 1f, 0.2f ).SetEase(Ease.Linear).Play();
			}
			LoadingIcon.SetActive( shouldFadeIn );
		}
	}

	/// <summary>
	/// Fills the info panel's name and tag text. IsUpdatedInfo is set only when DressupObject is
	/// not null, so a later EnableInfo opens the panel only then.
	/// </summary>
	private void OnUpdateInfoChanged()
	{
		InfoText.text = string.Empty;
		InfoName.text = string.Empty;
		if (ViewModel.DressupObject != null)
		{
			InfoName.text = ViewModel.Name;

			// The item may be null; UpdateInfoText handles that case.
			var item = ViewModel.UserDataService.GetItem(ViewModel.DressupObject.GetItemId());

			UpdateInfoText(item);
		}
		else
		{
			Debug.LogError("DressupObject  is null");
		}

		IsUpdatedInfo = ViewModel.DressupObject != null;
	}

	private void UpdateInfoText(Item item)
	{
		if (item != null)
		{
			// Feature tags and colour tags are joined with a space and trimmed, so if either list
			// is empty no stray space is left.
			InfoText.text = (ViewModel.UserDataService.GetFeatureTagNames(
				item.FeatureTagId1, item.FeatureTagId2, item.FeatureTagId3,
				item.FeatureTagId4, item.FeatureTagId5, item.FeatureTagId6) + " " +
				ViewModel.UserDataService.GetColorTagNames(
				item.ColorTagId1, item.ColorTagId2, item.ColorTagId3)).Trim();
		}
		else
		{
			// Poses and expressions are let through with empty info text; any other kind without
			// an item hides the info button and closes the panel.
			if (ViewModel.DressupObject.UnlockType != UnlockTypeEnum.Pose &&
				ViewModel.DressupObject.UnlockType != UnlockTypeEnum.Expression)
			{
				Debug.LogError("Item null");
				InfoButton.gameObject.SetActive(false);
				DisableInfo();
			}
		}
	}

	/// <summary>
	/// Clears the panel and the IsShowingInfo flag on the dressup object together so both stay in
	/// step.
	/// </summary>
	public void DisableInfo()
	{
		InfoContainer.SetActive(false);
		ViewModel.DressupObject.IsShowingInfo = false;
	}

	/// <summary>
	/// The text is filled before the check, so the panel opens on the first call.
	/// </summary>
	public void EnableInfo()
	{
		OnUpdateInfoChanged();
		if (IsUpdatedInfo)
		{
			InfoContainer.SetActive(true);
			ViewModel.DressupObject.IsShowingInfo = true;
		}
	}

	#endregion

	#region Binding

	protected override void Awake()
	{
		// Base setup runs first; ID is then created before the delayed binding can register a tick
		// action that uses it.
		base.Awake();
		ID = Guid.NewGuid().ToString();

		// Deferred until a view model is present, because every binding and subscription below
		// dereferences ViewModel.
		this.DelayBind(() =>
				{
					ImageCollection.onChange += OnCollectionSpriteNameChanged;

					var set = this.CreateBindingSet<DressupAssetElementView, DressupElementViewModel>();
					set.Bind(AssetButton).To(vm => vm.SelectProductCommand);
					set.Bind(ItemTexture).To(vm => vm.Thumbnail);
					set.Bind(AssetNameLabel).To(vm => vm.Name);
					this.TimeLimitedLabel.text = UserDataService.TimeLimitedLabel;
					this.DesignTimeLimitedLabel.text = UserDataService.TimeLimitedLabel;
		 
					set.Bind(UnlockButton.gameObject)
						.For("active")
						.To(vm => vm.ShowUnlockButton);
					set.Bind(VipUnlockButton.gameObject)
						.For("active")
						.To(vm => vm.ShowVipUnlockButton);
					set.Bind(DiscountLabel)
						.To(vm => vm.DiscountPercent)
						.WithConversion(Converters.StringFormat, "{0}% off");
					set.Bind(VipUnlockButton)
						.To(vm => vm.ShowVipAlertCommand);
					set.Bind(UnlockButton)
						.To(vm => vm.UnlockCommand);
					set.Bind(UnlockCost)
						.To(vm => vm.UnlockCost);
					set.Bind(LockedLabel)
						.To(vm => vm.LockMessage);
					set.Bind(UnlockButtonLabel)
						.To(vm => vm.UnlockButtonText);
					set.Bind(UnlockCostCurrencySprite)
							.For(s => s.spriteName)
							.To(vm => vm.UnlockCostCurrency)
							.WithConversion(Converters.StringFormat, "{0}");
					set.Bind(ImageCollection).To(vm => vm.CollectionSpriteName);
					set.Bind(CheatNameLevelLabel).To(vm => vm.CheatInfo);
					set.Bind(TagText).To(vm => vm.TagText);


					// Each subscription is added as a disposable, so it is released along with the
					// cell's bindings.
					AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.RefreshNow,
														  (s, e) => OnRefreshChange()));

					AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.Locked,
														  (s, e) => OnUnlockChange()));

					AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsTimeLimited,
														  (s, e) => OnTimeLimitedChange()));
					
					
					AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsWearing,
														  (s, e) => OnStateChanged()));


					AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShowUnlockButton,
														  (s, e) => OnStateChanged()));
					
					AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShowInfoBtnInVipShop,
														  (s, e) => OnStateChanged()));

					AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShowName,
														  (s, e) => OnShowNameChanged()));

					AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsRefreshing,
														  (s, e) => OnIsRefreshingChanged()));

                    AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsQuestEventLimited,
                        (s, e) => OnQuestEventLimitedChanged()));

					// Hidden before Apply; OnRefreshChange then shows it if the view model reports
					// a download.
					DownloadingContainer.SetActive (false);
					set.Apply();

					// After the bindings apply, the info panel and countdown button start hidden
					// and OnRefreshChange brings every other overlay in line with the current view
					// model.
					InfoContainer.SetActive(false);
					CountdownTimerButton.gameObject.SetActive(false);
					OnRefreshChange();
					UIEventListener.Get(InfoButton.gameObject).onClick += OnCountdownTimerButtonClicked;
             
                    // Runs once at bind time so a cell that starts quest-event limited begins
                    // ticking without waiting for a property change.
                    OnQuestEventLimitedChanged();
				});
	}

    private void OnQuestEventLimitedChanged()
    {
        // Registering under the per-instance key and ticking once right away fills the timer label
        // before the next game tick.
        QuestEventLimitedGroup.SetActive(ViewModel.IsQuestEventLimited);
        if (ViewModel.IsQuestEventLimited)
        {
            GameController.Instance.AddGameTickAction("DressupAssetElementView:" + ID, OnGameTicks);
            OnGameTicks(EvdaFen.GameTime.Time);
        }
        else
        {
            GameController.Instance.RemoveGameTickAction("DressupAssetElementView:" + ID);
        }
    }

    /// <summary>
    /// Remaining time is the quest end time minus the current game time, taken as the game start in
    /// UTC plus elapsed game seconds plus the session's paused time.
    /// </summary>
    void OnGameTicks(float gameTime)
    {
        // Any exception is logged as a warning so a failure in one cell does not stop the tick
        // loop.
        try
        {
            var span = ViewModel.QuestEventEndTime.Subtract(
                GameController.Instance.StartGameTimeInUTC.AddSeconds(gameTime).
                    AddSeconds(EvdaFen.GameTime.TotalPausedGameTimeWithinSession));
            if (span.TotalSeconds > 0)
            {
                if (!QuestEventLimitedGroup.activeSelf)
                {
                    QuestEventLimitedGroup.SetActive(true);
                }
                // Shows days and hours, or hours and minutes, or minutes and seconds: 1 day 3 h 20
                // m gives "1d3h", and 0 days 0 h 5 m 9 s gives "5m9s".
                QuestEventTimer.text =
                   (span.Days <= 0 ? string.Empty : string.Format("{0}d", span.Days)) +
                    (span.Hours <= 0 ? string.Empty : string.Format("{0}h", span.Hours)) +
                    (span.Days != 0 || span.Minutes <= 0 ? string.Empty : string.Format("{0}m", span.Minutes)) +
                    (span.Hours != 0 || span.Seconds <= 0 ? string.Empty : string.Format("{0}s", span.Seconds));
            }
            else
            {
                // Zero or negative remaining time shows a fixed expiring message in place of a
                // countdown.
                QuestEventTimer.text = "Expiring soon!";
            }
        }
        catch (Exception exception)
        {
            GameController.Instance.LogWarning(exception.ToString());
        }
    }

    protected override void OnDestroy()
    {
        // Removes this instance's tick action so GameController stops calling into a destroyed
        // view.
        GameController.Instance.RemoveGameTickAction("DressupAssetElementView:" + ID);
    }

	/// <summary>
	/// Before running the command, it passes the cell's local position and the two arrow anchors'
	/// world positions to the view model so the countdown panel can be placed beside this cell.
	/// </summary>
	void OnCountdownTimerButtonClicked( GameObject go )
	{
		if (itemUsed)
		{
			ViewModel.DressupElementViewLocalPosition = DressupAssetElementViewObject.transform.localPosition;
			ViewModel.ForRightArrowGlobalPosition = ForRightArrowObject.transform.position;
			ViewModel.ForLeftArrowGlobalPosition = ForLeftArrowObject.transform.position;
			ViewModel.OpenCountdownPanelCommand.Execute(null);
		}
	}

	private void OnShowNameChanged()
	{
		if (NameBgSprite.gameObject.activeSelf != ViewModel.ShowName)
		{
			NameBgSprite.gameObject.SetActive(ViewModel.ShowName);
		}
		OnStateChanged();
	}

	private void OnIsRefreshingChanged()
	{
		if (ViewModel.IsRefreshing)
		{

		}
	}



	/// <summary>
	/// Brings every overlay in line with the view model; each flag is compared with activeSelf
	/// first so SetActive runs only on a real change.
	/// </summary>
	private void OnRefreshChange()
	{     
		if (LockedContainer.activeSelf != ViewModel.Locked) 
		{
			LockedContainer.SetActive (ViewModel.Locked);
		}

		if( DownloadingContainer.activeSelf != ViewModel.isDownloading )
		{
			DownloadingContainer.SetActive( ViewModel.isDownloading );
		}

		if (NeverOrderedContainer.activeSelf != ViewModel.DisplayNeverOrdered)
		{
			NeverOrderedContainer.SetActive (ViewModel.DisplayNeverOrdered);
		}

		if (NameBgSprite.gameObject.activeSelf != ViewModel.ShowName)
		{
			NameBgSprite.gameObject.SetActive(ViewModel.ShowName);
		}

		if (ImageDesignHeader.gameObject.activeSelf != ViewModel.ShowDesignHeader)
		{
			ImageDesignHeader.gameObject.SetActive(ViewModel.ShowDesignHeader);
		}

		if (ImageHidden.gameObject.activeSelf != ViewModel.ShowHidden)
		{ 
			ImageHidden.gameObject.SetActive(ViewModel.ShowHidden);
		}

		// The thumbnail and its container are hidden together whenever the hidden placeholder is
		// shown.
		if (ItemTexture.gameObject.activeSelf != !ViewModel.ShowHidden)
		{
			ItemTexture.gameObject.SetActive(!ViewModel.ShowHidden);
			ItemTextureContainer.SetActive(!ViewModel.ShowHidden);
		}


		// The collection badge is hidden only for a dressup object that is not a product; it stays
		// visible when there is no dressup object.
		if (ViewModel.DressupObject != null)
		{
			if (!ViewModel.DressupObject.IsProduct())
			{
				ImageCollection.gameObject.SetActive(false);
			}
			else
			{
				ImageCollection.gameObject.SetActive(true);
			}
		}
		else
		{
			ImageCollection.gameObject.SetActive(true);
		}

		if (CheatNameLevelLabel.gameObject.activeSelf != ViewModel.UserDataService.UserData.IsCheating)
		{
			CheatNameLevelLabel.gameObject.SetActive(ViewModel.UserDataService.UserData.IsCheating);
		}

		if (NewItemSprite.gameObject.activeSelf != ViewModel.IsNewItem)
		{
			NewItemSprite.gameObject.SetActive(ViewModel.IsNewItem);
		}

		if (this.DesignNewItemGroup.gameObject.activeSelf != this.ViewModel.IsDesignNewItem)
		{
			this.DesignNewItemGroup.gameObject.SetActive(this.ViewModel.IsDesignNewItem);
		}


		if (this.TimeLimitedGroup.gameObject.activeSelf != this.ViewModel.IsTimeLimited)
		{
			this.TimeLimitedGroup.gameObject.SetActive(this.ViewModel.IsTimeLimited);
		}
		if (this.DesignTimeLimitedGroup.gameObject.activeSelf != this.ViewModel.IsDesignTimeLimited)
		{
			this.DesignTimeLimitedGroup.gameObject.SetActive(this.ViewModel.IsDesignTimeLimited);
		}


		if (WornSprite.gameObject.activeSelf != ViewModel.IsWearing)
		{
			WornSprite.gameObject.SetActive(ViewModel.IsWearing);
		}

		if (FrameSprite.gameObject.activeSelf != !ViewModel.IsWearing)
		{
			FrameSprite.gameObject.SetActive(!ViewModel.IsWearing);
		}

		if (UnlockButton.gameObject.activeSelf != ViewModel.ShowUnlockButton)
		{
			UnlockButton.gameObject.SetActive(ViewModel.ShowUnlockButton);
		}

		OnStateChanged();

		if( ViewModel.DressupObject != null )
		{
			ItemId = ViewModel.DressupObject.GetItemId();

			// The currently worn item counts as owned, so the discount badge appears only for a
			// daily sale item the user does not yet have.
			var hasUserItem = ViewModel.UserDataService.HasUserUnlockItem (ViewModel.DressupObject) || ViewModel.DressupObject is DressupViewModel.CurrentlyWornItem;
			DiscountContainer.SetActive( ViewModel.IsDailyOnSaleItem && !hasUserItem );
		}
		else
		{
			DiscountContainer.SetActive (false);
		}

		// Daily sale items get their own base tint; hover and pressed add 0.2 and 0.3 to green
		// only for them, and to green and blue for normal items.
		UnlockButton.defaultColor = ViewModel.IsDailyOnSaleItem ? DailySpecialColor : NormalColor;
		UnlockButton.hover = ViewModel.IsDailyOnSaleItem ? DailySpecialColor + new Color(0f,0.2f,0f) : NormalColor + new Color(0f,0.2f,0.2f);
		UnlockButton.pressed = ViewModel.IsDailyOnSaleItem ? DailySpecialColor + new Color(0f,0.3f,0f) : NormalColor + new Color(0f,0.3f,0.3f);

	}

	private void OnCollectionSpriteNameChanged()
	{
		if (!string.IsNullOrEmpty(ViewModel.CollectionSpriteName))
		{
			// Free aspect lets MakePixelPerfect apply the sprite's native size; switching to
			// height-based aspect and setting height 70 then scales the width to keep the ratio,
			// e.g. a 120x60 sprite becomes 140x70.
			this.ImageCollection.keepAspectRatio = UIWidget.AspectRatioSource.Free;
			this.ImageCollection.MakePixelPerfect();
			this.ImageCollection.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
			this.ImageCollection.height = 70;
			this.ImageCollection.MarkAsChanged();
		}
	}

	/// <summary>
	/// Locked items get a fixed grey new-item badge and unlocked ones red; in the VIP shop it is
	/// red either way.
	/// </summary>
	public void OnUnlockChange()
	{
		if (ViewModel.Locked == true)
		{
			this.NewItemSprite.color = new Color(0.866666666666667f, 0.866666666666667f, 0.866666666666667f);
		}
		else
		{
			this.NewItemSprite.color = Color.red;
		}
		if (ViewModel.IsVipShop)
		{
			this.NewItemSprite.color = Color.red;
		}
	}

	public void OnTimeLimitedChange()
	{
		// Time-limited cells place the collection badge at y -63.5, others at y -68.
		if (this.ViewModel.IsTimeLimited || this.ViewModel.IsDesignTimeLimited)
		{
			this.ImageCollection.transform.localPosition = new Vector3(0f, -63.5f);
			// The time-limited label shows only when the design header is shown or the item is
			// locked; when neither time flag is set its visibility is left as it was.
			if (ViewModel.ShowDesignHeader || ViewModel.Locked)
			{
				this.TimeLimitedLabel.gameObject.SetActive(true);
			}
			else
			{
				this.TimeLimitedLabel.gameObject.SetActive(false);
			}
		}
		else
		{
			this.ImageCollection.transform.localPosition = new Vector3(0f, -68f);
		}
	}

	public void OnStateChanged()
	{
		// Tag text starts hidden each pass and is shown again only by the customization check at
		// the end.
		TagText.gameObject.SetActive (false);

		// While asset tag info is locked, the info button stays hidden and nothing below runs,
		// including the countdown and customization checks.
		if (!GameController.Instance.UserDataService.IsAssetTagInfoUnlocked) 
		{
			InfoButton.gameObject.SetActive(false);
		  return;
		}
		// In the VIP shop, products show the info button when worn or flagged for it, and other
		// items when worn or showing a name; outside it, products need worn or an unlock button,
		// and other items need worn or both an unlock button and a name.
		if (ViewModel.IsProduct)
		{

			if (ViewModel.getDressupViewModel().SelectedTab == DressupViewModel.DressupTabEnum.VipShop)
			{
				InfoButton.gameObject.SetActive(ViewModel.IsWearing || ViewModel.ShowInfoBtnInVipShop);
			}
			else
			{
				InfoButton.gameObject.SetActive(ViewModel.IsWearing || ViewModel.ShowUnlockButton);
			}
		}
		else
		{
			if (ViewModel.getDressupViewModel().SelectedTab == DressupViewModel.DressupTabEnum.VipShop)
			{
				InfoButton.gameObject.SetActive(ViewModel.IsWearing || ViewModel.ShowName);
			}
			else
			{
				InfoButton.gameObject.SetActive(ViewModel.IsWearing || (ViewModel.ShowUnlockButton && ViewModel.ShowName));
			}
		}
		if (ViewModel.IsSubmittedItem)
		{
			string elementType;
			// Poses and expressions are looked up under their own unlock type; every other kind is
			// looked up as an item.
			if (ViewModel.DressupObject.UnlockType == UnlockTypeEnum.Pose || ViewModel.DressupObject.UnlockType == UnlockTypeEnum.Expression)
			{
				elementType = UserUnlockItem.GetUnlockType(ViewModel.DressupObject.UnlockType);
			}
			else
			{
				elementType = UserUnlockItem.GetUnlockType(UnlockTypeEnum.Item);
			}
			var  userUnlockItem = GameController.Instance.UserDataService.getUserUnlockItemByUnlockId(elementType, ViewModel.DressupObject.GetItemId());
			if (userUnlockItem != null)
			{
				// The countdown counts as running only when the reset time is above
				// ContestService.ZeroTime and no more than the maximum dressup countdown time.
				bool isUsingCountdownTime = ViewModel.TimeForResetCountdownTimer > GameController.Instance.ContestService.ZeroTime && ViewModel.TimeForResetCountdownTimer <= GameController.Instance.ContestService.MaxDressupObjCountdownTime;

				if (ViewModel.getDressupViewModel() != null)
				{
     
					if (ViewModel.getDressupViewModel().IsContest)
					{
						List<ContestRequirement> tempContestRequirements = GameController.Instance.ContestRequirementService.CurrentContestRequirements;
						bool allowReuse = true;
						// Reuse is allowed only if every current contest requirement allows it; a
						// single disallowing requirement turns it off.
						foreach (ContestRequirement contestRequirement in tempContestRequirements)
                        {
							if (!contestRequirement.AllowReuse)
                            {
								allowReuse = false;
							}                         
                        }

						// An item counts as used only in a contest, with a running countdown,
						// while worn, and with reuse disallowed.
						itemUsed = isUsingCountdownTime && ViewModel.IsWearing && !allowReuse;
					}
					else
					{
						CountdownTimerButton.gameObject.SetActive(false);
					}
				}
				else
				{
					CountdownTimerButton.gameObject.SetActive(false);
				}
			}
			else 
			{
				CountdownTimerButton.gameObject.SetActive(false);
			}
		}
		else
		{
			CountdownTimerButton.gameObject.SetActive(false);
		}

		if (ViewModel.DressupObject != null)
		{
			// Each state pass closes the info panel when there is a dressup object.
			InfoContainer.SetActive(false);

			if (ViewModel.DressupItem.CategoryId == 47)
			{
				// For items in this category with a customization record, the info button follows
				// the worn or unlock-plus-name rule and the tag text is shown.
				YouCustomization youCustomization = ViewModel.UserDataService.GetYouCustomizationByItemId(ViewModel.DressupItem.ItemId);
				if (youCustomization != null)
				{
					InfoButton.gameObject.SetActive (ViewModel.IsWearing || (ViewModel.ShowUnlockButton && ViewModel.ShowName));
					TagText.gameObject.SetActive (true);
				}
			}
		}

	}
		#endregion
}
