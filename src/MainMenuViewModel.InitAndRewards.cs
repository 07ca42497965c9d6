/*
 * Partial view model for the main menu: it keeps purchased special deals and deal-collector
 * rewards in step with the user's data, refreshes the XP, key and VIP displays, and hands out
 * rewards from polls and rewarded-video ads. Init rebuilds the bought-deal list first, because the
 * deal-collector unlock and the one-time unlocked-item check both read it. Several Prepare methods
 * attach event handlers that later set UserDataService.RewardedVideoAvailble or grant currency and
 * items. The commands expose cheat actions, the deal collector panel and a full reset. PauseGame
 * stops timers, writes a timing log line and disconnects the database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;

using AdColony;

using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;

using EvdaFen;
using EvdaFen.CustomerService;
using EvdaFen.IO;
using EvdaFen.Threading;

using SellaZo.Models;
using SellaZo.Models.DB;
using SellaZo.Services;


using Prime31;

using UnityEngine;

public partial class MainMenuViewModel : BaseViewModel
{
    public bool EnableBoostToggle
    {
        get { return _EnableBoostToggle; }
        set
        {
            // The change notification is raised on every set, even when the value is the same.
            _EnableBoostToggle = value;

            RaisePropertyChanged(() => this.EnableBoostToggle);
        }
    }

    public string message
    {
        get
        {
            return _StartMessage;
        }
        set
        {
            _StartMessage = value;
            // Each assignment also logs a "Startup_MainMenu" event, with the value placed in a
            // small JSON object under "Event".
            Mvx.Resolve<StatisticsService>().LogEvent("Startup_MainMenu", "{\"Event\":\"" + _StartMessage + "\"}");
        }
    }

    /// <summary>
    /// Coroutine that yields a ContinueAfterSeconds(3f) before sending a Tenjin "LevelUp" event for
    /// the given level.
    /// </summary>
    public IEnumerator SendLevel1Statistic(string level)
    {
        yield return new ContinueAfterSeconds(3f);
        int int_level = 0;
        // TryParse leaves int_level at 0 on failure, so "12" sends 12 but "abc" or null sends 0.
        int.TryParse(level,out int_level);
        TenjinService.SendEvent("LevelUp", int_level);
    }

    public void ResumMuicsHackOnEnterGame()
    {
        // Setting MusicOn to false and then true runs the setter twice, but only when music is
        // already on; with music off nothing changes.
        if (GameController.Instance.SoundService.MusicOn)
        {
            GameController.Instance.SoundService.MusicOn = false;
            GameController.Instance.SoundService.MusicOn = true;
        }
    }

    /// <summary>
    /// Order matters here: the bought special deals are gathered first, and the deal-collector
    /// unlock and the unlocked-item check below both depend on that list.
    /// </summary>
    public void Init()
    {
        ShowTakeBoutiqueSnapShot = false;
        ShowBoutiqueSnapshotPreview = false;

        // Copies every special deal the user has a record for with BoughtQty above zero into the
        // bought-deals list.
        foreach (var special_deal in UserDataService.GetSpecialDeals())
        {
            if (UserDataService.IsUserSpecialDeal(special_deal.SpecialDealId))
            {
                var user_special_deal = UserDataService.GetUserSpecialDeal(special_deal.SpecialDealId);
                if (user_special_deal != null)
                {
                    if (user_special_deal.BoughtQty > 0)
                    {
                        UserDataService.AddUserBoughtSpecialDeal(special_deal.SpecialDealId);
                    }
                }
                else
                {
                    continue;
                }
            }
        }
        // Ids of all bought deals; they drive both the collector button and the item check below.
        List<int> bought_special_deals_ids = UserDataService.GetUserBoughtSpecialDeals().Select(x => x.SpecialDealId).ToList();
        bool show_deal_collector_btn = bought_special_deals_ids.Count > 0;
        // The setter also ANDs the value with EnableDealCollector, so the button stays hidden
        // while that flag is off.
        ShowDealCollectorBtn = show_deal_collector_btn;
        if (GameController.Instance.EnableDealCollector)
        {            
            if (show_deal_collector_btn)
            {
                // One reward set per four bought deals, using integer division: 9 bought deals
                // gives 2, and 3 bought deals gives 0.
                int allow_count = bought_special_deals_ids.Count / 4;
                int reward_deal_total_count = UserDataService.RewardDealSetList.Count;
                int user_reward_deal_count = UserDataService.UserRewardDealList.Count;

                // The cap keeps GetRange in bounds. For example, 30 bought deals allow 7, but with
                // 5 reward sets only 5 are taken.
                if (allow_count > reward_deal_total_count)
                {
                    allow_count = reward_deal_total_count;
                }
                // Reward sets are earned in list order, so only the first allow_count entries of
                // RewardDealSetList qualify.
                var can_check_reward_deal_ids = UserDataService.RewardDealSetList.GetRange(0, allow_count).Select(x => x.RewardDealSetId).ToList();
                // Removes the sets the user already has. List.Remove drops only the first matching
                // id.
                for (int i = 0; i < user_reward_deal_count; i++)
                {
                    if (can_check_reward_deal_ids.Contains(UserDataService.UserRewardDealList.ElementAt(i)))
                    {
                        can_check_reward_deal_ids.Remove(UserDataService.UserRewardDealList.ElementAt(i));
                    }
                }

                // Unlocks each qualifying set the user does not have yet; ids with no matching set
                // are skipped.
                for (int i = 0; i < can_check_reward_deal_ids.Count; i++)
                {
                    var reward_deal_set = UserDataService.GetRewardDealSet(can_check_reward_deal_ids.ElementAt(i));
                    if (reward_deal_set != null)
                    {
                        UserDataService.UnlockRewardDealContents(reward_deal_set);
                    }
                }

            }
        }


        // This block runs only while the preference is false. After one full pass it is set to
        // true and saved, so later Init calls skip it.
        bool is_checked_unlocked_deal_item = Preferences.Instance.GetBool("is_checked_user_unlocked_deal_item");
        if (!is_checked_unlocked_deal_item)
        {
            List<string> invalid_unlocked_deal_item_keys = new List<string>();
            // Marks an unlocked item as invalid when its entity is tied to a deal (DealId > 0)
            // that is not in the bought list. Items with no deal, entities that are not found,
            // "occasion" entries and unknown types all stay valid.
            foreach (var item in UserDataService.UserUnlockItemDict)
            {
                bool valid_deal_id = true;
                switch (item.Value.UnlockType)
                {
                    case "expression":
                        {
                            var expression = UserDataService.GetExpression(item.Value.UnlockId);
                            if (expression != null && expression.DealId > 0 && !bought_special_deals_ids.Contains(expression.DealId))
                            {
                                Debug.Log("Expression " + expression.ExpressionId + ": " + expression.DealId);
                                valid_deal_id = false;
                            }
                            break;
                        }
                    case "floor_tile":
                        {
                            var floor_tile = UserDataService.GetFloorTile(item.Value.UnlockId);
                            if (floor_tile != null && floor_tile.DealId > 0 && !bought_special_deals_ids.Contains(floor_tile.DealId))
                            {
                                Debug.Log("FloorTile " + floor_tile.FloorTileId + ": " + floor_tile.DealId);
                                valid_deal_id = false;
                            }
                            break;
                        }

                    case "furniture":
                        {
                            var furniture = UserDataService.GetFurniture(item.Value.UnlockId);
                            if (furniture != null && furniture.DealId > 0 && !bought_special_deals_ids.Contains(furniture.DealId))
                            {
                                Debug.Log("Furniture " + furniture.FurnitureId + ": " + furniture.DealId);
                                valid_deal_id = false;
                            }
                            break;
                        }
                    case "pose":
                        {
                            var pose = UserDataService.GetPose(item.Value.UnlockId);
                            if (pose != null && pose.DealId > 0 && !bought_special_deals_ids.Contains(pose.DealId))
                            {
                                Debug.Log("Pose " + pose.PoseId + ": " + pose.DealId);
                                valid_deal_id = false;
                            }
                            break;
                        }
                    case "prop":
                        {
                            var props = UserDataService.GetProps(item.Value.UnlockId);
                            if (props != null && props.DealId > 0 && !bought_special_deals_ids.Contains(props.DealId))
                            {
                                Debug.Log("Props " + props.PropsId + ": " + props.DealId);
                                valid_deal_id = false;
                            }
                            break;
                        }
                    case "wallpaper":
                        {
                            var wallpaper = UserDataService.GetWallpaper(item.Value.UnlockId);
                            if (wallpaper != null && wallpaper.DealId > 0 && !bought_special_deals_ids.Contains(wallpaper.DealId))
                            {
                                Debug.Log("Wallpaper " + wallpaper.WallpaperId + ": " + wallpaper.DealId);
                                valid_deal_id = false;
                            }
                            break;
                        }
                    case "item":
                        {
                            var unlockItem = UserDataService.GetItem(item.Value.UnlockId);
                            if (unlockItem != null && unlockItem.DealId > 0 && !bought_special_deals_ids.Contains(unlockItem.DealId))
                            {
                                Debug.Log("Item " + unlockItem.ItemId + ": " + unlockItem.DealId);
                                valid_deal_id = false;
                            }
                            break;
                        }
                    case "occasion":
                        {
                            break;
                        }
                }

                if (!valid_deal_id)
                {
                    invalid_unlocked_deal_item_keys.Add(item.Key);
                }
            }

            // Keys are collected during the first loop and handled here, so the calls below run
            // only after enumeration of UserUnlockItemDict has ended.
            foreach (var key in invalid_unlocked_deal_item_keys)
            {
                // Every key came from the dictionary in the pass above, so the indexer finds it;
                // only a null value is skipped.
                var uui = UserDataService.UserUnlockItemDict[key];
                if (uui != null)
                {
                    Debug.Log("StatisticsService.LogRemoveUnlockedDealItem(uui);");
                    StatisticsService.LogRemoveUnlockedDealItem(uui);
                }
            }

            Preferences.Instance.SetBool("is_checked_user_unlocked_deal_item", true);
            Preferences.Instance.Save();
        }

        Debug.Log("Init ShowDealCollectorBtn: " + ShowDealCollectorBtn);

        // Any other main state is sent back to normal when the menu initialises.
        if (_state != MainState.Normal)
        {
            StateService.Instance.GoToNormalState();
        }

#region Nag Button Check Logic
		// The day key is the UTC date from UnbiasedTime, formatted as month_day_year (for example
		// "3_7_2021"). Any change from the stored key, including the first run when nothing is
		// stored, triggers DailyUpdate once and then stores the new key.
		string current_date = UnbiasedTime.Instance.Now().ToUniversalTime().ToString("M_d_yyyy");
		string prev_date = Preferences.Instance.GetString("user_last_login_date");
		if (current_date != prev_date)
		{
			Preferences.Instance.SetString("user_last_login_date", current_date);
			DailyUpdate();
		}
#endregion
    }

    /// <summary>
    /// Picks today's global video limit at random, from the payer range if the user has paid and
    /// from the free range otherwise.
    /// </summary>
    public void DailyUpdate()
    {
        int video_limit_today = 0;
        if (CustomerService.Instance.HasUserPay())
        {
            // With int arguments, UnityEngine.Random.Range excludes the maximum, so a range of 3
            // to 6 yields 3, 4 or 5.
            video_limit_today = UnityEngine.Random.Range(GameController.Instance.GlobalVideoLimitPayerMin, GameController.Instance.GlobalVideoLimitPayerMax);
        }
        else
        {
            video_limit_today = UnityEngine.Random.Range(GameController.Instance.GlobalVideoLimitFreeMin, GameController.Instance.GlobalVideoLimitFreeMax);
        }
        UserDataService.GlobalVideoLimitToday = video_limit_today;
    }

    /// <summary>
    /// The header message subscription is released before base disposal, and only if a token was
    /// stored.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (_headerUIMessageToken != null)
        {
            Unsubscribe(_headerUIMessageToken);
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The default parameters let this be used as a PropertyChanged handler and also be called with
    /// no arguments.
    /// </summary>
    private void UpdateXp(object sender = null, PropertyChangedEventArgs e = null)
    {
        RaisePropertyChanged(() => XpBarLabelText);
        RaisePropertyChanged(() => XpBarProgress);
    }

    /// <summary>
    /// Runs the level-up sequence: it queues the level-up popup, updates quests for the new level,
    /// reloads slots, resets decorate state on the main thread, may enter popup state, then logs
    /// analytics.
    /// </summary>
    public void UpdateLevel(object sender = null, PropertyChangedEventArgs e = null)
    {
		Log ("start");
        GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.Levelup);
        Log ("1");
        GameController.Instance.QuestService.LevelUp();
        Log ("2");
        // Passes the level now stored in UserData, so the level must already be updated before
        // this is called.
        GameController.Instance.QuestService.ReachLevel(UserDataService.UserData.UserLevel);
        Log ("3");

        SlotPanel.ReloadSlotList (false);
		// The decorate and special-deal refresh is queued to run later on the main thread, so it
		// can run after the rest of this method.
		UIThreadDispatcher.Instance.EnqueueOnMainThread (
			() => {
		        DecorateViewModel.InitFurnitureType(0);
		        DecorateViewModel.ResetUIState();
		        DecorateViewModel.FurnitureCapacityViewModel.OnLevelUp();
                GameController.Instance.SpecialDealService.OnStartSession();
				UpdateNagButtonState();
			});

        
        // Enters popup state only when the menu is not already in it and GameController allows it.
        // The popup queued above is shown through that state.
        if (_state != MainState.Popup && GameController.Instance.CanGoPopupState() )
        {
            StateService.Instance.GoToPopupState();
        }
        Log ("4");

        Log ("5");
        // The disk-full popup counter starts again from zero on each level.
        UserDataService.UserStatLogger.TotalDiskFullPopups = 0;
        GameController.Instance.DelayedTriggerLevelBundleDownload();
        Log ("6");

        // The Facebook event name combines platform and level, for example
        // "{Platform}_LevelUp_12".
        Prime31.FacebookCombo.logEvent(string.Format("{0}_LevelUp_{1}", Platform, UserDataService.UserData.UserLevel.ToString()), null);
		TenjinService.SendEvent ("LevelUp",UserDataService.UserData.UserLevel);
    }

	void Log(string s)
	{
	}

    private void UpdateKey(object sender = null, PropertyChangedEventArgs e = null)
    {
        RaisePropertyChanged(() => KeyLabelText);
    }

    public string KeyLabelText
    {
        // Shows current keys over the maximum, for example "3/5".
        get { return String.Format("{0}/{1}", UserDataService.UserData.UserKey, UserDataService.UserData.UserMaxKey); }
    }

    public string XpBarLabelText
    {
        get { return String.Format("{0}/{1}", UserDataService.UserData.UserXp, CurrentLevelConfig.RequireXp); }
    }

    public float XpBarProgress
    {
        // Float division gives the fill fraction, for example 30 XP with 120 required gives 0.25.
        // A RequireXp of zero gives infinity or NaN rather than an exception.
        get { return (float)UserDataService.UserData.UserXp / (float)CurrentLevelConfig.RequireXp; }
    }

    public string VipPtBarLabelText
    {
        get { return String.Format("{0}/{1}", UserDataService.UserData.UserVIP_Pt, UserDataService.GetVIPLevelConfig(CurrentVIP_LevelConfig.VipLevel).RequirePoints); }
    }

    public float VipPtBarProgress
    {
        // Uses the same points-over-requirement ratio as the label above, with the requirement
        // looked up for the current VIP level.
        get { return (float)UserDataService.UserData.UserVIP_Pt / (float)UserDataService.GetVIPLevelConfig(CurrentVIP_LevelConfig.VipLevel).RequirePoints; }
    }

    public ICommand ToggleCheatCommand
    {
        get
        {
            // The command is created on first access and the same instance is reused after that.
            return _ToggleCheatCommand ??
                   (_ToggleCheatCommand = new MvxCommand(ToggleCheating));
        }
    }

    /// <summary>
    /// Flips cheat mode. Turning it on counts toggles, and the count opens extra debug tools on
    /// some multiples.
    /// </summary>
    private void ToggleCheating()
    {
        UserDataService.UserData.IsCheating = !UserDataService.UserData.IsCheating;
        if (UserDataService.UserData.IsCheating)
        {
            UserDataService.UserStatLogger.IsCheatMode = true;

            if (ToggleTime % 1 == 0)
            {
                GameObject devManager = GameObject.Find("DevManager(NGUI)");
                if (devManager != null)
                {
                    // Switches the enabled state of the debug console button on the dev manager
                    // object, if that object and its component exist.
                    DebugConsoleButton dcl = devManager.GetComponent<DebugConsoleButton>();
                    if (dcl != null)
                    {
                        dcl.enabled = !dcl.enabled;
                    }
                }
            }
            ToggleTime++;

            // The counter is checked after the increment: the FPS graph toggles when ToggleTime
            // reaches 7, 14, 21 and so on, and the header UI toggles at 19, 39, 59 and so on.
            if (ToggleTime % 7 == 0) GameController.Instance.ToggleFPSGraph();

            if (ToggleTime % 20 == 19) GameController.Instance.TogglHeaderUI();
        }

        // The available mystery sets are refreshed with the new cheat flag in both directions,
        // unless the mystery feature is locked.
        if (!GameController.Instance.IsMysteryLocked)
        {
            GameController.Instance.MysteryService.UpdateAvailableMysterySet(UserDataService.UserData.IsCheating);
        }
    }

    /// <summary>
    /// Each call adds one more PollDidResponded handler, and every attached handler runs on each
    /// poll response.
    /// </summary>
    void PrepareForPollJoyReward()
    {
        var pollService = Mvx.Resolve<EvdaFen.Services.Polljoy.IPolljoyService>();
        pollService.PollDidResponded += (poll) =>
        {
            int amount = poll.VirtualAmount;
            // The currency name is lowercased and trimmed, so " Coin " matches "coin". Unknown
            // names grant nothing but are still logged below.
            string type = poll.VirtualCurrency.ToLower().Trim();
            switch (type)
            {
                // For vip, coin, gem, key and ticket, amount is a quantity. For the other cases it
                // is used as an id to look up the entity to grant.
                case "vip":
                    UserDataService.EarnVIP_Pt(amount, TransactionPlace.POLL);
                    break;

                case "coin":
                    UserDataService.EarnCoin(amount, TransactionPlace.POLL);
                    Mvx.Resolve<StatisticsService>().LogTransaction(StatisticsService.TransactionType.coins_in, StatisticsService.TransactionSubType.poll, StatisticsService.TransactionSubSubType.none, amount, 0, string.Empty, 0, string.Empty);
                    OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent("PollReward", UserDataService.UserData.UserLevel, amount);
                    break;

                case "gem":
                    UserDataService.EarnGem(amount, TransactionPlace.POLL);
                    Mvx.Resolve<StatisticsService>().LogTransaction(StatisticsService.TransactionType.gems_in, StatisticsService.TransactionSubType.poll, StatisticsService.TransactionSubSubType.none, amount, 0, string.Empty, 0, string.Empty);
                    OmgGoogleAnalyticsService.Instance.LogEconomyGemInEvent("PollReward", UserDataService.UserData.UserLevel, amount);
                    break;

                case "deal":
                    // The deal's contents are unlocked first. VIP points are then awarded from the
                    // deal's own VipPoint, but only if the deal is found.
                    UserDataService.UnlockSpecialDealContents(amount);
                    var sd = UserDataService.GetSpecialDeal(amount);
                    if (sd != null)
                    {
                        UserDataService.EarnVIP_Pt(sd.VipPoint, TransactionPlace.POLL);
                    }
                    break;

                case "prod":
                    var prod = UserDataService.GetProduct(amount);
                    if (prod != null)
                    {
                        UserDataService.AddUserUnlockItem(prod);
                    }
                    break;

                case "pose":
                    var pose = UserDataService.GetPose(amount);
                    if (pose != null)
                    {
                        UserDataService.AddUserUnlockItem(pose);
                    }
                    break;

                case "youcus":
                    var youCus = UserDataService.GetYouCustomization(amount);
                    if (youCus != null)
                    {
                        UserDataService.AddUserUnlockItem(youCus);
                    }
                    break;

                case "furn":
                    var furniture = UserDataService.GetFurniture(amount);
                    // A furniture unlock is added only once, but a found furniture piece always
                    // adds one to inventory, even if it was already unlocked.
                    if (furniture != null && !UserDataService.HasUserUnlockItem("furniture", furniture.FurnitureId))
                    {
                        UserDataService.AddUserUnlockItem(furniture);
                    }
                    if (furniture != null)
                    {
                        UserDataService.IncrementUserFurnitureInventory(furniture.FurnitureId);
                    }
                    break;

                case "wall":
                    var wp = UserDataService.GetWallpaper(amount);
                    if (wp != null && !UserDataService.HasUserUnlockItem("wallpaper", wp.WallpaperId))
                    {
                        UserDataService.AddUserUnlockItem("wallpaper", wp.WallpaperId);
                    }
                    break;

                case "tile":
                    var ft = UserDataService.GetFloorTile(amount);
                    if (ft != null && !UserDataService.HasUserUnlockItem("floor_tile", ft.FloorTileId))
                    {
                        UserDataService.AddUserUnlockItem("floor_tile", ft.FloorTileId);
                    }
                    break;

                case "reward":
                    var ct = UserDataService.GetContest(amount);
                    // The contest's RewardGreatValue is treated as an item id and unlocked once.
                    if (ct != null && !UserDataService.HasUserUnlockItem("item", ct.RewardGreatValue))
                    {
                        UserDataService.AddUserUnlockItem("item", ct.RewardGreatValue);
                    }
                    break;

                case "key":
                    UserDataService.EarnKey(amount);
                    break;

                case "ticket":
                    UserDataService.EarnTicket(amount, TransactionPlace.NONE);
                    break;

                case "cq":
                    // Here amount is a quest id, which is force-finished with true passed as the
                    // second argument.
                    GameController.Instance.QuestService.ForceFinishQuest(amount, true);
                    break;

            }

            GameController.Instance.Log(string.Format("{0}:{1}:{2}", poll.PollText, poll.VirtualCurrency, poll.VirtualAmount));
        };
    }

    /// <summary>
    /// Availability starts as false and follows AdMob events: true when an ad is received, false on
    /// failure, and false again after a reward, when the next ad is requested right away.
    /// </summary>
    void PrepareForAdmobReward()
    {
        UserDataService.RewardedVideoAvailble = false;
        AdMob.rewardBasedAdReceivedEvent += () =>
        {
            UserDataService.RewardedVideoAvailble = true;
        };

        AdMob.rewardBasedAdFailedEvent += (error) =>
        {
            UserDataService.RewardedVideoAvailble = false;
        };

        // This handler grants nothing itself; it only resets availability and loads the next ad.
        AdMob.rewardBasedAdRewardedUserEvent += (message, amount) =>
        {
            UserDataService.RewardedVideoAvailble = false;
            AdMob.requestRewardBasedAd(EvdaFenApplicationDetails.CurrentDetails.AdmobInfo.RewardedAdsId, EvdaFenApplicationDetails.CurrentDetails.AdmobInfo.RewardedAdsId);
        };

        // Initial request, so an ad can load before the first reward event.
        AdMob.requestRewardBasedAd(EvdaFenApplicationDetails.CurrentDetails.AdmobInfo.RewardedAdsId, EvdaFenApplicationDetails.CurrentDetails.AdmobInfo.RewardedAdsId);
    }

    /// <summary>
    /// Works only when an AdColony service is registered; otherwise availability is left as it was.
    /// </summary>
    void PrepareForAdColonyReward()
    {
        EvdaFen.Services.Adcolony.IAdColonyService ads;
        Mvx.TryResolve(out ads);
        
        if (ads != null)
        {
            // Availability is first read from the gems V4VC zone and then kept in step with change
            // events.
            UserDataService.RewardedVideoAvailble = ads.IsV4VCAvailable(EvdaFenApplicationDetails.CurrentDetails.AdColonyInfo.V4VCGemsZoneId);
            ads.AdAvailabilityChanged += (available, zone_id) =>
            {
                // Availability changes for other zones are ignored.
                if(zone_id == EvdaFenApplicationDetails.CurrentDetails.AdColonyInfo.V4VCGemsZoneId)
                {
                    if (available)
                    {
                        Debug.LogWarning("zone_id:" + zone_id + " available");
                        UserDataService.RewardedVideoAvailble = true;
                    }
                    else
                    {
                        Debug.LogWarning("zone_id:" + zone_id + "not available");
                        UserDataService.RewardedVideoAvailble = false;
                    }
                 }
            };
        }
    }


    public bool ShowDealCollectorBtn
    {
        get{ return _ShowDealCollectorBtn;}
        set
        {
            // The stored value is true only when both the caller's value and EnableDealCollector
            // are true.
            _ShowDealCollectorBtn = value && GameController.Instance.EnableDealCollector; 
            RaisePropertyChanged(() => this.ShowDealCollectorBtn);
        }
    }
    
    public ICommand ShowDealCollectorPanelCommand
    {
        get
        {
            return _ShowDealCollectorPanelCommand ??
                   (_ShowDealCollectorPanelCommand = new MvxCommand(ShowDealCollectorPanel));
        }
    }

    private void ShowDealCollectorPanel()
    {
		// The close-up asset is hidden while the panel is open and is shown again by the callback
		// passed to ShowViewModel. SlotPanel is hidden and marked as not hideable, and it is not
		// restored here.
		OrderViewModel.HideCloseUpAsset ();
		SlotPanel.IsShow = false;     
		SlotPanel.CanHide = false;     

        var param = new DealCollectorPanelViewModel.Params
        {
            pageNumber = 0,
            showStampingAnimation = false
        };
		
		ShowViewModel<DealCollectorPanelViewModel>(param, null,(temp) => {
			OrderViewModel.ShowCloseUpAsset ();
		});
        // The event name includes the level, for example "click_deal_collector_icon_lv12".
        TenjinService.SendEvent("click_deal_collector_icon_lv" + UserDataService.UserData.UserLevel, 1);
    }

    public ICommand GainXpCommand
    {
        get
        {
            return _GainXpCommand ??
                   (_GainXpCommand = new MvxCommand(GainXp));
        }
    }

    /// <summary>
    /// Toggles the XP details box on every call; XP is granted only in cheat mode.
    /// </summary>
    private void GainXp()
    {
        ShowXpDetailsBox = !ShowXpDetailsBox;

        if (!UserDataService.UserData.IsCheating)
        {
            return;
        }
        // Two presses in cheat mode level the user up. With RequireXp 100, the first press sets XP
        // to 0 and grants 99. The second press, seeing 99, grants 1 to reach 100.
        var current_level_xp = UserDataService.GetLevelConfig(UserDataService.UserData.UserLevel).RequireXp;
        var gain = current_level_xp - 1;
        if (UserDataService.UserData.UserXp == current_level_xp - 1)
        {
            gain = 1;
        }
        else
        {
            UserDataService.UserData.UserXp = 0;
            gain = current_level_xp - 1;
        }
        UserDataService.EarnXp(gain, StatisticsService.TransactionSubType.cheat, StatisticsService.TransactionSubSubType.none);

    }

    public ICommand GainCoinsCommand
    {
        get
        {
            return _GainCoinsCommand ??
                   (_GainCoinsCommand = new MvxCommand(GainCoins));
        }
    }

    /// <summary>
    /// Outside cheat mode this opens the coin purchase panel. In cheat mode it grants 100000 coins
    /// and logs the transaction as a cheat.
    /// </summary>
    private void GainCoins()
    {
		if (!UserDataService.UserData.IsCheating) {
			if (GameController.Instance.IsOrderTabOpen) {

				ShowIapPanel (CurrencyType.CURRENCY_COIN);
				
			} else {
				ShowIapPanel (CurrencyType.CURRENCY_COIN);
				
			}
			return;
		} else {

			int coins = 100000;
			UserDataService.EarnCoin (coins, TransactionPlace.CHEAT);
			Mvx.Resolve<StatisticsService> ().LogTransaction (StatisticsService.TransactionType.coins_in, StatisticsService.TransactionSubType.cheat, StatisticsService.TransactionSubSubType.none, coins, 0, string.Empty, 0, string.Empty);
		}
    }

    public ICommand GainGemsCommand
    {
        get
        {
            return _GainGemsCommand ??
                   (_GainGemsCommand = new MvxCommand(GainGems));
        }
    }

    /// <summary>
    /// Outside cheat mode this opens the gem purchase panel. In cheat mode it grants 1000 gems,
    /// logs the transaction and then calls GainKeys.
    /// </summary>
    private void GainGems()
    {
		if (!UserDataService.UserData.IsCheating) {
			if (GameController.Instance.IsOrderTabOpen) {
				ShowIapPanel (CurrencyType.CURRENCY_GEM);
			} else {
				ShowIapPanel (CurrencyType.CURRENCY_GEM);
			}
			return;
		} else {
			int gem = 1000;

			UserDataService.EarnGem (gem, TransactionPlace.CHEAT);
			Mvx.Resolve<StatisticsService> ().LogTransaction (StatisticsService.TransactionType.gems_in, StatisticsService.TransactionSubType.cheat, StatisticsService.TransactionSubSubType.none, gem, 0, string.Empty, 0, string.Empty);

             GainKeys();
		}
    }

	public ICommand ResetGameCommand
	{
		get
		{
			return _ResetGameCommand ??
				(_ResetGameCommand = new MvxCommand(ResetGame));
		}
	}

	/// <summary>
	/// Preferences are closed first. The user database is disconnected and deleted only if one is
	/// registered and connected. Then a RestartGameMessage is published.
	/// </summary>
	private void ResetGame()
	{

        Preferences.Instance.Close();

        DatabaseManager db;
        if(Mvx.TryResolve(out db))
        {
            if (db.IsConnected)
            {
                // The database is disconnected before the user database is deleted.
                db.Disconnect();
                db.DeleteUserDb();
            }
        }

		Publish (new RestartGameMessage (this));
	}

	/// <summary>
	/// Pause handler: saves game time, writes a timing log line, schedules notifications, stops the
	/// game tick and the session timer, then disconnects the database and notifies Vungle.
	/// </summary>
	private void PauseGame(PauseGameMessage message)
	{
		IsPaused = true;

		UserDataService.SaveGameTime();

        // Fields are joined with commas into one log line: a "Pause" tag, local time, unbiased
        // time and its offset, then several GameTime values.
        string[] pause_log = new string[] { 
				"Pause",
				DateTime.Now.ToString(), 
				UnbiasedTime.Instance.Now(false).ToString(), 
				UnbiasedTime.Instance.timeOffset.ToString(),
				EvdaFen.GameTime.Time.ToString(),
				EvdaFen.GameTime.ElapsedOfflineGameTime.ToString(),
				EvdaFen.GameTime.CurrentGameTime.ToString(),
				EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn).ToString(),
			    EvdaFen.GameTime.Calculated.ToString()
        };
        AppDelegate.TimeLog.LogToTransactionFile(String.Join(",",pause_log), true);
        NotificationController.ScheduleNotifications();
        
        GameController.Instance.EnableGameTick(false);
        UserDataService.UserStatLogger.SessionTime.Stop();
        // The total is copied between Stop and Reset of SessionTime, before the reset clears it.
        UserDataService.UserStatLogger.TotalSessionTime = UserDataService.UserStatLogger.TotalSessionTimeRunTime;
        UserDataService.UserStatLogger.SessionTime.Reset();
		DatabaseManager dbm;
		// The database is disconnected only if one is registered and currently connected.
		if (Mvx.TryResolve (out dbm)) {
			if (dbm.IsConnected) {
				dbm.Disconnect ();
			}
		}

        VungleService vs = Mvx.Resolve<VungleService>();
        vs.OnPause();
	}
}
