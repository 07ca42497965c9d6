/*
 * Developer-only debug panels drawn with Unity's immediate-mode GUILayout. They let a tester
 * change quests, levels, contests, currencies, boosters, furniture and customers, and trigger
 * popups on demand. Each DevGUICallBack method is redrawn on every GUI pass, and text fields write
 * back into fields of the partial class so typed values persist between passes. Buttons either
 * change the services reached through GameController.Instance and UserDataService directly, or
 * call the helper methods lower down. Most popup helpers enqueue a state on QueuePopupService and
 * only switch into the popup state when GameController allows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvdaFen.IO;
using UnityEngine;

using EvdaFen.CustomerService;
using Cirrious.MvvmCross.ViewModels;
using DG.Tweening;
using EvdaFen.Services.Adcolony;
using EvdaFen.Services.Polljoy;
using SellaZo.Models.DB;
using SellaZo.Services;

using Cirrious.CrossCore;
using EvdaFen.Data;
using EvdaFen.Simulation;
using EvdaFen.Threading;
using EvdaFen;

public partial class MainMenuViewModel : BaseViewModel
{
    /// <summary>
    /// Main tester window. Every control below is re-created each GUI pass, so a button's body runs
    /// only on the pass where CreateGUIButton reports a click. Several branches parse text typed
    /// into the fields further down, such as cheatId, level and contestIdStr.
    /// </summary>
    [DevGUICallBack("Game Dev Tester", 500, 500)]
    public void GameDevTester()
    {
        // Marks a fixed set of quests plus the quest typed in the CheatQuestId field as rewarded,
        // saving each one.
        if (CreateGUIButton("cheat quest finish"))
        {
            // The last entry comes from the CheatQuestId text field, so the typed id is affected
            // along with the fixed ids.
            var questList =
                new List<OmgQuest>
                {
                    GameController.Instance.QuestService.GetQuest(6145),
                    GameController.Instance.QuestService.GetQuest(6146),
                    GameController.Instance.QuestService.GetQuest(6147),
                    GameController.Instance.QuestService.GetQuest(6148),
                    GameController.Instance.QuestService.GetQuest(6290),
                    GameController.Instance.QuestService.GetQuest(6289),                   
                    GameController.Instance.QuestService.GetQuest(int.Parse(cheatId)),

                };
            foreach (var quest in questList)
            {
                // GetQuest can yield null for an id the player doesn't have, and such entries are
                // skipped rather than dereferenced.
                if (quest == null) continue;

                // The state is stored as the lower-cased enum name, so the status is written in
                // the same string form the quest record stores.
                quest.UserQuest.State = OmgQuestService.QuestStatus.Rewarded.ToString().ToLower();
                quest.UserQuest.Save();
            }
		}

		// Same quest set as above, but each quest's end time is pushed two minutes into the past
		// so it reads as expired.
		if (CreateGUIButton("cheat quest timeout"))
		{
			var questList =
				new List<OmgQuest>
				{
					GameController.Instance.QuestService.GetQuest(6145),
					GameController.Instance.QuestService.GetQuest(6146),
					GameController.Instance.QuestService.GetQuest(6147),
					GameController.Instance.QuestService.GetQuest(6148),
					GameController.Instance.QuestService.GetQuest(6290),
					GameController.Instance.QuestService.GetQuest(6289),
					GameController.Instance.QuestService.GetQuest(int.Parse(cheatId)),

				};
			foreach (var quest in questList)
			{
				if (quest == null) continue;

				// Uses UtcNow, so EndTime is compared in UTC; two minutes back is enough to be
				// already past regardless of the current moment.
				quest.UserQuest.EndTime = DateTime.UtcNow.AddMinutes(-2);
				quest.UserQuest.Save();
			}
		}

		// Restarts two quest events by fixed numeric argument; the second argument is passed as
		// true to both calls.
		if (CreateGUIButton("cheat quest restart"))
		{
			GameController.Instance.QuestService.HackRestartQuestEvent(23, true);
            GameController.Instance.QuestService.HackRestartQuestEvent(8, true);
		}

        GUILayout.Label("FakeServerDate (e.g 20180627)");
        // TextField returns the edited text, which is stored back so it survives to the next GUI
        // pass; input is capped at 10 characters.
        this.fakeServerTime = GUILayout.TextField(fakeServerTime, 10);
        if (CreateGUIButton("Update FakeServerDate"))
        {
            // The raw text is handed to GameController unparsed; the label's sample shows the
            // expected year-month-day digit form.
            GameController.Instance.FakeServerTime = fakeServerTime;

            // Flips the DevManager's visibility, the same toggle as the button below, before
            // trying to show the daily special.
            DevSingleTon<DevManager>.Instance.visible = !DevSingleTon<DevManager>.Instance.visible;

            TryShowDailySpecial(false, false, true);
        }

        if (CreateGUIButton("Toggle DevManager"))
        {
            DevSingleTon<DevManager>.Instance.visible = !DevSingleTon<DevManager>.Instance.visible;
        }

        if (CreateGUIButton("Toggle Cheat Mode"))
        {
            ToggleCheating();

        }

        if (CreateGUIButton("Show Daily Special"))
        {
            TryShowDailySpecial(true, false, false);

        }

        GUILayout.Label("CheatQuestId");
        // Shared by the quest-finish and quest-timeout buttons above and by Cheat Add Quest below;
        // capped at 5 characters.
        cheatId = GUILayout.TextField(cheatId, 5);
        if (CreateGUIButton("Cheat Add Quest"))
        {
            // int.Parse expects digits only; the parsed id is stored on GameController before
            // CheatUnlockQuest runs, so that call sees it.
            GameController.Instance.CheatUnlockQuestId = int.Parse(cheatId);
            CheatUnlockQuest();
        }

        GUILayout.Label("Search By Name/Tag");
        searchStr = GUILayout.TextField(searchStr, 100);
        if (CreateGUIButton("Search Name/Tag in DecorateViewModel (Furniture)"))
        {
            DecorateViewModel.OnSearch(searchStr);
        }

        GUILayout.Label("cheat target level");
        level = GUILayout.TextField(level, 5);
        // Raises the player to the typed level by granting the summed XP of every level between
        // the current and target level.
        if (CreateGUIButton("Cheat level"))
        {
            int tempLevel = 0;
            if (int.TryParse(level, out tempLevel))
            {
                // A zero or unparsable target returns from the whole method, so the controls after
                // this one are not drawn on that pass.
                if (tempLevel == 0) return;
            }
            else
            {
                return;
            }

            // Read before any XP is granted, so the range below starts from the level the player
            // has now.
            var currentLevel = UserDataService.UserData.UserLevel;

            var xp = 0;
            // Picks levels strictly above the current level and up to the target. With current 5
            // and target 8 it sums RequireXp of levels 6, 7 and 8. A target at or below the
            // current level selects nothing, so xp stays 0.
            Func<LevelConfig, bool> cb = x => x.UserLevel > currentLevel && x.UserLevel <= tempLevel;
            foreach (var q in UserDataService.LevelConfigList.Where(cb))
            {
                xp += q.RequireXp;
            }

            // All XP goes through EarnXp in one call, so any level-up handling lives in that
            // service rather than here.
            UserDataService.EarnXp(xp);

            // UserLevel is read after EarnXp, so bundle downloads are requested for every level
            // from 1 up to the level the player now holds.
            for (int i = 1; i <= UserDataService.UserData.UserLevel; i++)
            {
                GameController.Instance.OmgBundleUpdateService.DownloadBundlePriority(i);
            }
        }

        if (CreateGUIButton("Show Download progress"))
        {
            GameController.Instance.OmgBundleUpdateService.GetDownloadProgress();
        }

        GUILayout.Label("Fake Result Contest ID");
        contestIdStr = GUILayout.TextField(contestIdStr, 5);

        GUILayout.Label("Fake Result Contest Ranking (N/10000)");
        contestRanking = GUILayout.TextField(contestRanking, 5);

        GUILayout.Label("Fake Result Contest TotalUsers");
        contestTotalUsers = GUILayout.TextField(contestTotalUsers, 5);

        // Builds or updates a stored contest record with the typed rank and user count. Marking it
        // unrewarded with a submitted path lets CheatShowContestResultPopup pick it up.
        if (CreateGUIButton("Cheat Add Contest Fake Result"))
        {
            // All three fields go through int.Parse and must hold plain digits.
            int contestId = int.Parse(contestIdStr);
            int rank = int.Parse(contestRanking);
            int totalUsers = int.Parse(contestTotalUsers);

            Contest contest = GameController.Instance.ContestService.GetContest(contestId);

            UserContest fakeUserContest = GameController.Instance.ContestService.GetUserContest(contestId);
            // A new record is created only when none exists for the id; otherwise the existing
            // record is overwritten field by field.
            if (fakeUserContest == null)
            {
                fakeUserContest = new UserContest();
                fakeUserContest.ContestId = contestId;
                fakeUserContest.Create();
            }
            fakeUserContest.Ranking = rank;
            // A non-null SubmittedPath plus Rewarded = 0 is exactly the filter
            // CheatShowContestResultPopup uses to find uncollected contests.
            fakeUserContest.SubmittedPath = "http://data.example/images/galleries/7719/fake01-20141017333705.jpg";
            fakeUserContest.Rewarded = 0;
            fakeUserContest.ServerRecordId = -1000;
            fakeUserContest.UserLastUpdate = 1487844929;
            fakeUserContest.TotalUser = totalUsers;
            fakeUserContest.Save();

            // An entry already in the dictionary under this id is left as is; only a missing one
            // is added.
            if (!GameController.Instance.ContestService.UserContestDictionary.ContainsKey(fakeUserContest.ContestId))
            {
                GameController.Instance.ContestService.
                    UserContestDictionary[fakeUserContest.ContestId] = fakeUserContest;
            }

            // Registers the id with the contest service as finished, and the log below points to
            // F3 for viewing the result popup.
            GameController.Instance.ContestService.AddFakeinishedContest(fakeUserContest.ContestId);

            Debug.Log("Added Fake Contest Result: " + contestId + " with rank " + rank);
            Debug.Log("Hints: F3 can test result popup");
        }

        GUILayout.Label("Next MysteryBox Time(sec)");
        this._NextBoxTime = GUILayout.TextField(_NextBoxTime, 100);
        if (CreateGUIButton("Update Next Mystery Box Time"))
        {
            // Seconds are parsed as a float and truncated to whole seconds by the int cast, so
            // 90.7 becomes 90.
            float sec = float.Parse(_NextBoxTime);
            TimeSpan span = new TimeSpan(0, 0, (int)sec);
            // TimePeriod is stored in hours: 90 seconds gives a TotalHours of 0.025.
            MysteryService.TimePeriod = (float)span.TotalHours;
            // The next box date is offset from the server start time by the time since return plus
            // the TimePeriod value.
            UserDataService.UserData.NextMysteryBoxDate =
                GameTime.StartGameServerTime.AddSeconds(GameTime.TimeSinceReturn + MysteryService.TimePeriod);
        }

        if (CreateGUIButton("Count Remove furniture"))
        {
            Debug.Log("Idle Furniture: " + GameController.Instance.FurnitureService.getIdleFurnitureNumber());
        }

        // Both collection views are switched back to normal mode through published messages before
        // the furniture is removed.
        if (CreateGUIButton("Remove All furniture"))
        {
            Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
            Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
            GameController.Instance.FurnitureService.RemoveAllFurniture();
        }

        if (CreateGUIButton("Toggle UI Show/Hide"))
        {
            GameController.Instance.TogglHeaderUI();
        }

        if (CreateGUIButton("Toggle Scene UI Show/Hide"))
        {
            GameController.Instance.ToggleSceneUI();
        }

        if (CreateGUIButton("All furniture to Clean up state"))
        {

            // Forces every furniture view model into the CleanUp popover state in one pass.
            foreach (var view in GameController.Instance.FurnitureService.FurnitureViewList)
            {
                view.ViewModel.State = FurnitureViewModel.PopoverState.CleanUp;
            }


        }

        // The label shows the current successful-assist count over the cap for the current VIP
        // level and level config; clicking zeroes only the count.
        if (CreateGUIButton(string.Format("Reset daily assist count - Now: {0}/{1}", this.UserDataService.UserData.SuccessfulAssistCount, this.UserDataService.getVipAssistCap(this.UserDataService.CurrentVIPLevelConfig.VipLevel,this.UserDataService.CurrentLevelConfig.MaxAssistCap))))
        {
            this.UserDataService.UserData.SuccessfulAssistCount = 0;
        }

        // Labels read the current flags each pass, so the ON/OFF text updates on the pass after a
        // toggle.
        if (CreateGUIButton(string.Format("Toggle shopper request assistance: {0}", 
            GameController.Instance.CharacterService.CheatAssistEnabled ? "ON" : "OFF")))
        {
            GameController.Instance.ToggleShopperAssist();
        }

        if (CreateGUIButton(string.Format("Toggle check assist icon: {0}",
            GameController.Instance.CharacterService.CheckIconEnabled ? "ON" : "OFF")))
        {
            GameController.Instance.ToggleIconChange();
        }

        GUILayout.Label("Check OccasionId");
        occasionId = GUILayout.TextField(occasionId, 5);

        // Shows ON whenever CheatOccasionId is non-zero. Clicking parses the OccasionId field and
        // passes it to the toggle.
        if (CreateGUIButton (string.Format ("Toggle Check Specific Assist Icon: {0}",
            GameController.Instance.CheatOccasionId == 0 ? "OFF" : "ON"))) {
            GameController.Instance.ToggleSpecificIconChange (int.Parse (occasionId));
        }

        // Logs free space for the cache, secure document and streaming-assets paths, each as raw
        // bytes and as decimal megabytes.
        if (CreateGUIButton ("Check AvailiableSpace in MB")) {
			long availiableSpaceCachePathMBNeeded = PlatformFileUtilities.Instance.GetAvailableSpaceInBytes(StoragePath.Instance.CachePath);
			long availiableSpaceSecureDocumentPathhMBNeeded = PlatformFileUtilities.Instance.GetAvailableSpaceInBytes(StoragePath.Instance.SecureDocumentPath);
			long availiableSpaceStreamingAssetsPathMBNeeded = PlatformFileUtilities.Instance.GetAvailableSpaceInBytes(StoragePath.Instance.StreamingAssetsPath);
			// Bytes are divided by 1,000,000 and rounded to two places, so 2,345,678,901 bytes
			// logs as 2345.68.
			double availiableSpaceCachePathMB = Math.Round((availiableSpaceCachePathMBNeeded / 1000000.00), 2);
			double availiableSpaceSecureDocumentPathMB = Math.Round((availiableSpaceSecureDocumentPathhMBNeeded / 1000000.00), 2);
			double availiableSpaceStreamingAssetsPathMB = Math.Round((availiableSpaceStreamingAssetsPathMBNeeded / 1000000.00), 2);
			Debug.Log("availiableSpaceCachePathMBNeeded: " + availiableSpaceCachePathMB + " " + availiableSpaceCachePathMBNeeded);
			Debug.Log("availiableSpaceSecureDocumentPathhMBNeeded: " + availiableSpaceSecureDocumentPathMB + " " + availiableSpaceSecureDocumentPathhMBNeeded);
			Debug.Log("availiableSpaceStreamingAssetsPathMBNeeded: " + availiableSpaceStreamingAssetsPathMB + " " + availiableSpaceStreamingAssetsPathMBNeeded);
		}

        if (CreateGUIButton("Add Animation Quest:"))
        {
            // Adds two fixed quest ids, passing true for both flags on each call.
            GameController.Instance.QuestService.AddQuest(4151, true, true);
            GameController.Instance.QuestService.AddQuest(4152, true, true);
        }

        if (CreateGUIButton("Show new contest popup"))
        {
            // After the contest-started panel closes, its callback always runs DoPopup(0) and
            // ignores the IsGoContest value it receives.
            ShowViewModel<ContestStartedPanelViewModel>(null, null, IsGoContest =>
            {
                DoPopup(0);
            });
        }

        if (CreateGUIButton("Reset Active Contest"))
        {
            GameController.Instance.ContestRequirementService.RemoveActiveContest();
        }

        if (CreateGUIButton("find item by product id in order panel"))
        {
            findItemInOrderPanel();
        }

        GUILayout.Label("Product Id");
        productId = GUILayout.TextField(productId, 10);

        // Unlocks a single product only if the typed text parses and ProductList has that key;
        // anything else does nothing.
        if (CreateGUIButton("Unlock Product by product id "))
        {
            var id = 0;

            if (int.TryParse(productId, out id))
            {
                if (UserDataService.ProductList.ContainsKey(id))
                {
                    UserDataService.AddUserUnlockItem(UserDataService.ProductList[id]);
                }
            }
        }

        if (CreateGUIButton("Unlock All Product"))
        {

            // Unlocks every product whose entry is non-null, one AddUserUnlockItem call each.
            foreach (var item in UserDataService.ProductList)
            {
                if (item.Value != null)
                {
                    UserDataService.AddUserUnlockItem(item.Value);
                }
            }
        }

        if (CreateGUIButton("Cheat Buy Deal"))
        {
            CheatBuyDeal();
        }

        if (CreateGUIButton("Cheat Unlock All Deal"))
        {
            // Only logs a reminder; the unlock call itself does not check the download level.
            Debug.Log("Please make sure reach package download level");
            GameController.Instance.SpecialDealService.CheatUnlockAllDeal(false);
        }

        if (CreateGUIButton("TenjinService.IsOrganicUser"))
        {
            var isOrganic = TenjinService.IsOrganicUser();
            Debug.Log("IsOrganicUser:" + isOrganic);
        }



        if (CreateGUIButton("Add Voting Key"))
        {
            // Adds or removes one voting key per click through the service, not by editing
            // UserData.
            UserDataService.EarnKey(1);
        }

        if (CreateGUIButton("Reduce Voting Key"))
        {
            UserDataService.SpendKey(1);
        }

        if (CreateGUIButton("Reset Gem"))
        {
            // Zeroes the stored value and saves immediately, bypassing any spend logic.
            UserDataService.UserData.UserGem = 0;
            UserDataService.UserData.Save();
        }
        if (CreateGUIButton("Reset Cash"))
        {
            UserDataService.UserData.UserCoin = 0;
            UserDataService.UserData.Save();
        }

        if (CreateGUIButton("Reduce SoldOutBoosterRemainTime"))
        {
            // Shortens the remaining booster time by half of its full period, so a period of 3600
            // removes 1800, then refreshes the timer.
            UserDataService.AddSoldOutBoosterTime(-1 * GameController.Instance.SellFasterTimePeriodN / 2);
            UserDataService.UpdateBoosterTimer();
            Debug.Log("Reduced SoldOutBoosterRemainTime");
        }
        if (CreateGUIButton("Reduce TipsBoosterRemainTime"))
        {
            UserDataService.AddTipsBoosterTime(-1 * GameController.Instance.TipsTimePeriodN / 2);
            UserDataService.UpdateBoosterTimer();
            Debug.Log("Reduced TipsBoosterRemainTime");
        }

        // Reset Daily Ads Limit
        if (CreateGUIButton("Reset Daily Ads Limit"))
        {
            // Calls DailyUpdate directly and then logs GlobalVideoLimitToday to show the limit it
            // leaves behind.
            DailyUpdate();
            Debug.Log("Reseted Daily Ads Limit, new limit: "+UserDataService.GlobalVideoLimitToday);
        }

        if (CreateGUIButton("AddCustomer"))
        {
            GameController.Instance.AddCustomer();
        }
        

        // The label reflects IsLockedCamera as read during this pass.
        if (CreateGUIButton("Lock Camera : " + (GameController.Instance.IsLockedCamera ? "ON" : "OFF")))
        {
            ToggleCheatLockCamera();
        }

        if (CreateGUIButton("F2: Show ContestWinner Popup"))
        {
            CheatShowContestWinnerPopup();
        }

        if (CreateGUIButton("F3: Show ContestResult Popup"))
        {
            CheatShowContestResultPopup();
        }

        if (CreateGUIButton("F4: Show ContestStarted Popup"))
        {
            CheatShowContestStartedPopup();
        }

        // F-key labels name shortcuts for the same helpers; here a no-free-slots alert is built by
        // AlertFactory and shown through HackShowAlert.
        if (CreateGUIButton("F6: Show Alert Popup"))
        {
            HackShowAlert(AlertFactory.CreateNoFreeSlotsAlert());
        }

        if (CreateGUIButton("F7: Show SalesReport Popup"))
        {
            CheatShowSalesReportPopup();
        }

        if (CreateGUIButton("Toggle FPS Graph"))
        {
            GameController.Instance.ToggleFPSGraph();
        }

        if (CreateGUIButton("Check Memeory"))
        {
            // Resolves the statistics service from the MvvmCross container, which throws if none
            // is registered.
            var memeoryUsuage =
                        Mvx.Resolve<SellaZo.Services.StatisticsService>().GetMemeoryUsuage();
            Debug.Log("GetMemeoryUsuage: " + memeoryUsuage);
        }
        if (CreateGUIButton("AdColony ShowV4VC"))
        {
            IAdColonyService adcolonyService;
            // TryResolve is used so the button silently does nothing on builds with no AdColony
            // service registered.
            if (Mvx.TryResolve(out adcolonyService))
            {
                var v4vcZoneId = EvdaFenApplicationDetails.CurrentDetails.AdColonyInfo.V4VCGemsZoneId;
                Debug.Log("IsV4VCAvailable: " + adcolonyService.IsV4VCAvailable(v4vcZoneId));
                // Availability is only logged, not checked, so ShowV4VC is attempted either way
                // and its result is logged.
                bool shown = adcolonyService.ShowV4VC(true, v4vcZoneId);
                Debug.Log("ShowV4VC success? " + shown);
            }
        }

        if (CreateGUIButton("Polljoy"))
        {
            // Requests a poll with the app version, current level, session, time since install and
            // a payer/non-payer type chosen from purchase history.
            var polljoyService = Mvx.Resolve<IPolljoyService>();
            polljoyService.GetPoll(EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion, this.UserDataService.UserData.UserLevel,
                Polljoy.Session, PolljoyCore.getTimeSinceInstall(),
                EvdaFen.CustomerService.CustomerService.Instance.HasUserPay() ? PJUserType.PJPayUser : PJUserType.PJNonPayUser, string.Empty, polljoyService);
        }

        if (CreateGUIButton("Polljoy Get 1000 Level"))
        {
            var polljoyService = Mvx.Resolve<IPolljoyService>();
            // Same request as above but with a fixed level of 1000 in place of the player's level.
            polljoyService.GetPoll(EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion, 1000,
                Polljoy.Session, PolljoyCore.getTimeSinceInstall(),
                EvdaFen.CustomerService.CustomerService.Instance.HasUserPay() ? PJUserType.PJPayUser : PJUserType.PJNonPayUser, string.Empty, polljoyService);
        }
    }

    /// <summary>
    /// Flips the camera lock and then derives pan, zoom and yaw from the new value, so all three
    /// stay the inverse of the lock.
    /// </summary>
    public void ToggleCheatLockCamera()
    {
        GameController.Instance.IsLockedCamera = !GameController.Instance.IsLockedCamera;
        // Must run after the flip above; reading IsLockedCamera first would set the permissions
        // from the old state.
        CameraController.Instance.AllowPanning = !GameController.Instance.IsLockedCamera;
        CameraController.Instance.AllowZooming = !GameController.Instance.IsLockedCamera;
        CameraController.Instance.AllowYawing = !GameController.Instance.IsLockedCamera;
    }

    /// <summary>
    /// Queues the winner popup and enters the popup state right away only when GameController
    /// allows it. Otherwise the state waits in the queue.
    /// </summary>
    public void CheatShowContestWinnerPopup()
    {
        GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestWinner);

        if (GameController.Instance.CanGoPopupState())
        {
            StateService.Instance.GoToPopupState();
        }
    }

    /// <summary>
    /// Opens the opening dialog of quest 4001. It does so only if that quest exists and
    /// UserDataService says the dialog may play.
    /// </summary>
    public void CheatShowDialog()
    {
        var tutorial_quest_id = 4001;
        var tutorialQuest = GameController.Instance.QuestService.GetQuest(tutorial_quest_id);
        if (tutorialQuest != null && UserDataService.CanPlayDialog(tutorialQuest.OpenDialogId))
        {
            SingleAvatarDialogViewModel.Parameters parameters = new SingleAvatarDialogViewModel.Parameters();
            parameters.SlideShowId = tutorialQuest.OpenDialogId;
            // AutoSwitchStatusBar is turned off for this dialog; the dialog is keyed by the
            // quest's OpenDialogId.
            parameters.AutoSwitchStatusBar = false;
            ShowViewModel<SingleAvatarDialogViewModel>(parameters);
        }
    }
    /// <summary>
    /// Builds and queues result popups for every contest the user submitted to but has not
    /// collected a reward for. Each popup waits until both its images have loaded.
    /// </summary>
    public void CheatShowContestResultPopup()
    {
        // Uncollected means SubmittedPath set and Rewarded equal to 0, the same fields the
        // fake-result button writes.
        List<UserContest> userContestList = this.UserDataService.GetUserContestTable()
            .Where(x => x.SubmittedPath != null && x.Rewarded == 0)
            .ToList();

        List<Contest> contestList = new List<Contest>();
        foreach (var x in userContestList)
        {
            // User-contest rows whose contest can't be found are dropped here.
            var c = GameController.Instance.ContestService.GetContest(x.ContestId);
            if (c != null)
            {
                contestList.Add(c);
            }
        }

        // Logged when no row survives the filter and lookup; the loop below then does nothing.
        if (contestList.Count == 0)
        {
            Debug.Log("Cannot load ContestResult, No uncollected Contests");
        }

        if (contestList.Count > 0)
        {
            foreach (var contest in contestList)
            {
                // The user record is fetched again from ContestService rather than reused from the
                // table query, and contests without one are skipped.
                UserContest userContest = GameController.Instance.ContestService.GetUserContest(contest.ContestId);

                if (userContest != null)
                {
                    // Refreshes the contest and its top-ten list, then builds the popup data in
                    // the callback. On failure it only logs.
                    GameController.Instance.ContestService.UpdateContestAndTopTen(contest, (success, errorCode) =>
                    {
                        if (success)
                        {
                            // ****************calculate the score ******************
                            int score = ContestService.GetScore(userContest.Ranking, userContest.TotalUser, contest.BasePercent);

                            var topTenList = GameController.Instance.ContestService.GetTopTenList(contest);

                            ContestService.TopTenData winnerData;
                            // Uses the first top-ten entry as the winner. With no list, a
                            // placeholder winner with rank 1, score 100 and record id 1 is built.
                            if (topTenList != null && topTenList.Count > 0)
                            {
                                winnerData = topTenList[0];
                            }
                            else
                            {
                                winnerData = new ContestService.TopTenData();
                                winnerData.Rank = 1;
                                winnerData.Score = 100;
                                winnerData.ImagePath = "http://images.example/icon/android.png";
                                winnerData.RecordId = 1;
                            }

                            ContestService.ResultPopupData resultPopupData = new ContestService.ResultPopupData();
                            resultPopupData.Contest = contest;
                            resultPopupData.UserContest = userContest;
                            resultPopupData.WinnerData = winnerData;
                            resultPopupData.Score = score;
                            // The three reward flags come from the same check with arguments 0, 2
                            // and 1, matched to the gem, coin and item fields.
                            resultPopupData.IsGemRewarded = GameController.Instance.ContestService.CanShowGoodGreatRewardInResult(contest, 0);
                            resultPopupData.IsCoinRewarded = GameController.Instance.ContestService.CanShowGoodGreatRewardInResult(contest, 2);
                            resultPopupData.IsItemRewarded = GameController.Instance.ContestService.CanShowGoodGreatRewardInResult(contest, 1);

                            // The reward item is looked up from the contest's RewardGreatValue.
                            Item rewardItem = this.UserDataService.GetItem(contest.RewardGreatValue);
                            resultPopupData.RewardItem = rewardItem;

                            // Shared by both image callbacks below. Whichever load completes
                            // second brings it to 2 and queues the popup, so the popup is added
                            // once.
                            int loadedCount = 0;

                            // Loads the user's submitted image as an enumerator run through the
                            // main-thread dispatcher; the raw bytes go into the popup data.
                            UIThreadDispatcher.Instance.EnqueueOnMainThread(
                                ContestService.LoadImageAsyncEnumerator(userContest.ServerRecordId, userContest.SubmittedPath,
                                        (rid, load_success, rawData) =>
                                        {
                                            // A failed load never increments the counter, so if
                                            // either image fails this contest's popup is never
                                            // queued.
                                            if (load_success)
                                            {
                                                loadedCount++;
                                                Debug.Log(loadedCount);
                                                resultPopupData.UserSubmittedImageRaw = rawData;
                                                // Reaching 2 means both images are stored in
                                                // resultPopupData, so it is safe to queue now.
                                                if (loadedCount == 2)
                                                {
                                                    GameController.Instance.ContestService.ContestResultPopupDataQueue.Add(resultPopupData);
                                                    Debug.Log("Result Popup Load Success");
                                                    GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestResult);
                                                    if (GameController.Instance.CanGoPopupState())
                                                    {
                                                        StateService.Instance.GoToPopupState();
                                                    }
                                                }
                                            }
                                        }));

                            // Loads the winner's image the same way; its callback mirrors the one
                            // above and stores WinnerImageRaw.
                            UIThreadDispatcher.Instance.EnqueueOnMainThread(
                                ContestService.LoadImageAsyncEnumerator(winnerData.RecordId, winnerData.ImagePath,
                                        (rid, load_success, rawData) =>
                                        {
                                            if (load_success)
                                            {
                                                loadedCount++;
                                                Debug.Log(loadedCount);
                                                resultPopupData.WinnerImageRaw = rawData;
                                                if (loadedCount == 2)
                                                {
                                                    GameController.Instance.ContestService.ContestResultPopupDataQueue.Add(resultPopupData);
                                                    Debug.Log("Result Popup Load Success");
                                                    GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestResult);
                                                    if (GameController.Instance.CanGoPopupState())
                                                    {
                                                        StateService.Instance.GoToPopupState();
                                                    }
                                                }
                                            }
                                        }));


                        }
                        else
                        {
                            Debug.Log("Cannot load ContestResult, UpdateContestAndTopTen Fail");
                        }
                    }, true);
                }
                
            }
        }
    }

    /// <summary>
    /// Queues the contest-started popup only when a newest enterable contest exists; otherwise it
    /// just logs.
    /// </summary>
    public void CheatShowContestStartedPopup()
    {
        if (GameController.Instance.ContestService.NewestEnterableContest != null)
        {
            GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestStarted);

            if (GameController.Instance.CanGoPopupState())
            {
                StateService.Instance.GoToPopupState();
            }
        }
        else
        {
            Debug.Log("No new enterable contests");
        }
    }

    /// <summary>
    /// Queues the sales report popup and enters the popup state immediately if GameController
    /// allows it.
    /// </summary>
    public void CheatShowSalesReportPopup()
    {
        GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SalesReport);

        if (GameController.Instance.CanGoPopupState())
        {
            StateService.Instance.GoToPopupState();
        }
    }

    /// <summary>
    /// Second tester window: injects contest ids into the contest service's cheat lists and
    /// requests their downloads.
    /// </summary>
    [DevGUICallBack("Contest Requirement Tester", 500, 500)]
    public void ContestRequirementTester()
    {
        GUILayout.Label("Cheating Contest List: " + cheatingContestList);

        // The contest table is read once and cached in reverse order; later table changes are not
        // reloaded into this list.
        if (this._contestList == null)
        {
            this._contestList = this.UserDataService.Connection.Table<Contest>().ToList();
            this._contestList.Reverse();
        }

        GUILayout.Label("CheatContestId");
        this.CheatContestIds = GUILayout.TextField(CheatContestIds, 100);
        // CreateGUIButton is evaluated first, so the button is drawn every pass even when the id
        // field is empty.
        if (CreateGUIButton("Cheat Add Contest Button")
            && CheatContestIds != string.Empty)
        {
            // Accepts a comma-separated list. Each part is trimmed, so "12, 15" yields 12 and 15,
            // and non-numeric parts are skipped without a log.
            String[] splitArray = CheatContestIds.Split(',');
            foreach (var str in splitArray)
            {
                var contestId_str = str.Trim();

                int contestId;
                if (int.TryParse(contestId_str, out contestId))
                {
                    var contest = this.UserDataService.GetContest(contestId);
                    if (contest != null)
                    {
                        // The display string gets a trailing comma per added id, and the same id
                        // can be added more than once.
                        cheatingContestList += contestId + ",";
                        GameController.Instance.ContestService.CheatContestIds.Add(contestId);
                        GameController.Instance.ContestService.CheatContestList.Add(contest);
                        // Each known contest is recorded in both cheat collections and has its
                        // download requested. Unknown ids are only logged.
                        GameController.Instance.OmgBundleUpdateService.CheatDownloadContest(contestId);
                    }
                    else
                    {
                        Debug.Log("no this contest : " + contestId);
                    }
                }
            }
        }
        // Clears the display string and both cheat collections; downloads already requested are
        // not undone.
        if (CreateGUIButton("cleaar cheatingContestList"))
        {
            cheatingContestList = string.Empty;
            GameController.Instance.ContestService.CheatContestIds.Clear();
            GameController.Instance.ContestService.CheatContestList.Clear();
        }
    }

    /// <summary>
    /// Third tester window: one button per eligible customer character, each spawning that customer
    /// on click.
    /// </summary>
    [DevGUICallBack("Customer Tester", 500, 500)]
    public void CustomerTester()
    {
        // Outside play mode the game services are not running, so nothing is drawn.
        if (!Application.isPlaying)
            return;

        // The eligible list is cached on first draw using the level at that moment. Later level
        // changes aren't reflected while characterList stays non-null.
        if (characterList == null)
        {
            // Eligible means type "customer" with both unlock and spawn levels at or below the
            // player's level.
            characterList = UserDataService.CharacterList
                .Where(x => x.CharacterType == "customer" &&
                    x.UnlockLevel <= UserDataService.UserData.UserLevel &&
                    x.SpawnLevel <= UserDataService.UserData.UserLevel).ToList();
        }


        foreach (var item in characterList)
        {
            if (CreateGUIButton(string.Format("ID: {0}, {1} ( Spawn lv: {2})",
                item.CharacterId, item.DisplayName, item.SpawnLevel)))
            {
                // The character is spawned only when the bundle for its unlock level is
                // downloaded; otherwise a warning is logged.
                if (GameController.Instance.OmgBundleUpdateService.IsItemDownloaded(item.UnlockLevel))
                    GameController.Instance.CharacterService.AddCustomer(item);
                else
                {
                    Debug.LogWarning("Item not Downloaded for character: " + item.DisplayName);
                }
            }
        }

    }
}
