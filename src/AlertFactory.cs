/*
 * Builds the popups the game shows as Alert values. Each public Create... method picks a title,
 * body text, whether a close button shows, and the action button's label and sprite, then hands
 * them to one of the three Create overloads at the end. Those overloads build the Alert with its
 * AlertActions and AlertIcons lists. The class has no fields, so each call returns a new Alert,
 * and the caller decides how to show it and what its button does. Most builders fill in fixed text
 * or format their arguments; a few choose singular or plural wording or compute a number. The
 * furniture builders also read furniture types and the product behaviour table through
 * GameController.Instance.UserDataService to choose names, sprites and whether a "Get More" button
 * appears.
 */
using System;
using Cirrious.MvvmCross.Plugins.UserInteraction;
using SellaZo.Models;
using System.Collections.Generic;
using System.Linq;
using SellaZo.Models.DB;

public static class AlertFactory
{


	/// <summary>
	/// Shows a close button next to the confirming action so the player can dismiss without
	/// resetting. The named arguments send this call to the first Create overload, which uses the
	/// tick sprite.
	/// </summary>
	public static Alert CreateResetGameAlert()
	{
		return Create (
			"Reset Game?",
			"ould you like to clear EVERYTHING and begin again clean?\nYou will then be able to access game features again.",
			showCloseButton: true,
			actionText: "Yes I am sure!"
		);
	}

	public static Alert CreateCheatRestrictionAlert()
	{
		return Create (
			"Restricted",
			"You may be using a modified game. Please contact support from settings if you believe this to be in error. Thank you.",
			showCloseButton: true,
			actionText: "Okay"
		);
	}

	/// <summary>
	/// Uses the icon overload. The two positional strings after the content are the button label
	/// and its sprite, so an amount of 5 gives a "5 Open" button drawn with the "gem" sprite. The
	/// title is "Ready in " followed by the time text as given.
	/// </summary>
	public static Alert CreateMysteryBoxRefreshAlert(string time, int amount)
	{
		return Create (
			"Ready in " + time, 
			"Open mystery box now?", 
			amount + " Open", 
			"gem", 
			showCloseButton: true);

	}

	public static Alert CreateMysteryBoxTimerAlert()
	{
		return Create (
			string.Format("Can't Reach Mystery Boxes"),
			"Please check your network connection.",
			showCloseButton: true,
			actionText: "Okay"
		);
	}


	/// <summary>
	/// Same shape as CreateConfirmGemSpendAlert further down, with slightly different wording.
	/// </summary>
	public static Alert CreateExpandBoutiqueAlert()
	{
		return Create (
			string.Format("Go Ahead?"),
			"This action would use gems",
			showCloseButton: true,
			actionText: "Okay"
		);
	}

	public static Alert CreateVIPLockedAlert(string title)
	{
		return Create (
			string.Format("{0} Coming Soon!", title),
			"This new status is coming soon. VIP points earned now will count towards it.",
			showCloseButton: true,
			actionText: "Okay"
		);
	}

	public static Alert CreateAskNotificationAlert()
	{
		return Create (
			"Increase your profits",
			"Want to know when your stock is ready to sell?",
			showCloseButton: true,
			actionText: "Okay"
		);
	}

	/// <summary>
	/// Formatting info through "{0}" keeps the text unchanged but turns a null info into an empty
	/// body. No close button is passed, so the default of false applies.
	/// </summary>
	public static Alert CreateCustomAlert(string title, string info)
	{
		return Create (
			title,
			string.Format ("{0}", info),
			actionText: "Okay"
		);
	}

	/// <summary>
	/// The title is left empty and the name is shown in double quotes. For example, "Shop" yields a
	/// body that starts with the quoted name and continues with the already-exists line.
	/// </summary>
	public static Alert CreateNameExistAlert(string name)
	{
		return Create (
			string.Empty,
			string.Format ("\"{0}\" already Exists.\nPlease pick another name.", name),
			actionText: "Okay"
		);
	}


	/// <summary>
	/// Both purchase success builders put the amount and the VIP points on two lines and share the
	/// "Purchase Completed" title through CreatePurchaseSuccessAlert. For example, 100 and 2 give
	/// "100 Cash added!" above "2 VIP point added!".
	/// </summary>
	public static Alert CreatePurchaseCoinsSuccessAlert(int amount, int vipPoint)
	{
		return CreatePurchaseSuccessAlert (
					string.Format ("{0} Cash added!\n{1} VIP point added!", amount, vipPoint)
	     );
	}

	public static Alert CreatePurchaseGemsSuccessAlert(int amount, int vipPoint)
	{
		return CreatePurchaseSuccessAlert (
						string.Format ("{0} Gems added!\n{1} VIP point added!", amount, vipPoint)
		       );
	}
	
	public static Alert CreatePurchaseSuccessAlert(string content)
	{
		return Create (
			"Purchase Completed",
			content,
			actionText: "Okay"
		);
	}

	public static Alert CreateFreeCoinsRewardedSuccessAlert(int amount)
	{
		return Create (
			"Reward",
			string.Format("{0} Cash added!", amount),
			actionText: "Okay"
		);
	}
	public static Alert CreateFreeGemsRewardedSuccessAlert(int amount)
	{
		string content;
		// Only amounts above one take the plural: 3 gives "3 Gems added!", while 1, 0 or any
		// negative amount use the singular "Gem".
		if (amount > 1) 
		{
			content = string.Format ("{0} Gems added!", amount);
		} 
		else 
		{
			content = string.Format ("{0} Gem added!", amount);
		}

		return Create (
			"Reward",
			content,
			actionText: "Okay"
		);
	}

	public static Alert CreatePurchaseFailedAlert()
	{
		return Create (
			"Purchase Failed",
			"There was an error completing this transaction. Please try again later.",
			actionText: "Okay"
		);
	}
	public static Alert CreateRemoveAllFurnitureAlert(int count)
	{
		// Only a count of exactly 1 uses the singular. A count of 0 and every other value take the
		// plural "items" text, and apart from that word both branches build the same alert.
		if (count == 1)
		{
			return Create (
				"Store Furniture?",
				count + " item will be stored",
				showCloseButton: true,
				actionText: "Okay"
			);

		}
		else
		{
			return Create (
				"Store Furniture?",
				count + " items will be stored", 
				showCloseButton: true,
				actionText: "Okay"
			);
		}
	}

	public static Alert CreateRewardDealItemLockedAlert(string itemName, string rewardDealName)
	{
		return Create (
			"Locked Item",
			string.Format ("{0} is in a bouns reward deal.\n", itemName, rewardDealName), 
			showCloseButton: true, 
			actionText: "Okay"
		);
	}

	public static Alert CreateDailyLimitedItemLockedAlert(string itemName)
	{
		return Create (
			"Locked Item",
			string.Format ("{0} is a daily limited item.\n", itemName), 
			showCloseButton: true, 
			actionText: "Okay"
		);
	}

	public static Alert CreateCollectionItemLockedAlert(string itemName, string collectionName)
	{
		return Create (
			"Collection item",
			string.Format ("This item can be found in the {0} collection\n", collectionName), 
			showCloseButton: true, 
			actionText: "Okay"
		);
	}

	public static Alert CreateSpecialItemLockedAlert(string itemName)
	{
		return Create (
			"Locked Item",
			string.Format ("{0} is a special item\n", itemName), 
			showCloseButton: true, 
			actionText: "Okay"
		);
	}

	public static Alert CreateCollectionRewardLockedAlert(string itemName, string collectionName)
	{
		return Create (
			"Collection reward",
			string.Format ("This item is awarded on completing the {0} collection\n", collectionName), 
			showCloseButton: true, 
			actionText: "Okay"
		);
	}

	/// <summary>
	/// The bundle name goes on a second line inside double quotes, with a space before the closing
	/// quote.
	/// </summary>
	public static Alert CreateBundleItemLockedAlert(string itemName, string bundleName)
	{
		return Create (
			"Locked Item",
			"This item is included in the bundle\n" + "\"" + bundleName + " \" ", 
			showCloseButton: true, 
			actionText: "Okay"
		);
	}

	public static Alert CreateVIPItemLockedAlert(string itemName = "", string bundleName = "", int VIPLevel = 0)
	{
		// The short generic message appears only when all three arguments keep their defaults.
		// Supplying any one of them, such as VIPLevel 3 alone, switches to the detailed form. That
		// form uses itemName, possibly empty, as the title and prints whatever level and bundle
		// name were passed.
		if (string.IsNullOrEmpty(itemName) && string.IsNullOrEmpty (bundleName) && VIPLevel == 0)
		{
			return Create (
				"Locked Item",
				"This item is included in the VIP bundle ", 
				showCloseButton: false, 
				actionText: "Okay"
			);
		}
		else
		{
			return Create (
				itemName,
				"This item is included in the VIP level " + VIPLevel + "\n" + "\"" + bundleName + " \" ", 
				showCloseButton: false, 
				actionText: "Okay"
			);
		}
	}

	/// <summary>
	/// The item name serves both as the title and inside the body, and no close button is shown.
	/// </summary>
	public static Alert CreateHighLevelItemLocked(string itemName)
	{
		return Create (
			itemName,
			string.Format("{0} is available to buy at a later level.", itemName),
			showCloseButton: false, 
			actionText: "Okay"
		);
	}
	public static Alert CreateVIP0Alert()
	{
		return Create (
			"VIP",
			"You have no item in VIP.", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}
	public static Alert CreateComingSoonAlert()
	{
		return Create (
			"Coming Soon",
			"Coming Soon.", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}
	public static Alert CreateSorryResetAlert()
	{
		return Create (
			"Important Notice",
			"Hi we've made a huge change to the game with all new story, fashions and deco items - think of it as an all new version of Top Boutique. You've been been awarded huge extra coins and gems for being an active early player, thanks!", 
			showCloseButton: false, 
			actionText: "Okay"
		);

	}

	public static Alert CreateCrossPromoteResetedAlert()
	{
		return Create (
			"Cross Promo Reset",
			"Cross Promo Reset.", 
			showCloseButton: false, 
			actionText: "Okay"
		);

	}


	/// <summary>
	/// The Alert carries only text and sprites, so the "Exit" label does nothing by itself;
	/// whatever shows this alert has to act on it.
	/// </summary>
	public static Alert CreateNotSupportAlert()
	{
		return Create (
			"Sorry, device not supported :(",
			"This game can't run on your device due to high end graphics requirements.  We tried to make it work but were not successful, sorry!",
			actionText: "Exit"
		);
	}

	/// <summary>
	/// The error code is appended to the title after a dash. A null code leaves just "Connection
	/// Failed - ", because string concatenation treats null as empty.
	/// </summary>
	public static Alert CreateConnectionFailedAlert(string ErrorCode)
	{
		return Create (
			"Connection Failed - " + ErrorCode,
			"Please check the network and make sure it is on.",
			actionText: "Okay"
		);
	}

	public static Alert CreateNotEnoughDiskSpaceAlert(string ErrorCode, double DiskSpaceRequired)
	{
		// Divides by 1,000,000 and rounds to two decimals to show megabytes. For example,
		// 15,234,567 becomes 15.23 and the body reads "15.23MB".
		double DiskSpaceRequiredInMB = Math.Round(DiskSpaceRequired/1000000, 2);
		return Create (
			"Disk Full - " + ErrorCode,
			"Please clear " + DiskSpaceRequiredInMB + "MB more of space to Play",
			actionText: "Okay"
		);
	}

	public static Alert CreateUnknownFailedAlert(string ErrorCode)
	{
		return Create (
			"Unexpected Error - " + ErrorCode,
			"Unexpected Error " + ErrorCode + ". Please restart your game.",
			actionText: "Okay"
		);
	}

	/// <summary>
	/// Uses the same title as CreateUnknownFailedAlert; only the body differs, saying a retry is
	/// under way instead of asking for a restart.
	/// </summary>
	public static Alert CreateRetryAlert(string ErrorCode)
	{
		return Create (
			"Unexpected Error - " + ErrorCode,
			"Unexpected Error " + ErrorCode + ". Retrying now.",
			actionText: "Okay"
		);
	}
		
	public static Alert CreateRequiresUnusedAlert()
	{
		return Create (
			"Unused Requirement",
			"Items that haven't been used in dress up challenges in the last 30 days count. You can reset an item early by tapping it's refresh button.",
			actionText: "Okay"
		);
	}

	/// <summary>
	/// Shared single-button builder with the fixed "Sorry..." title. The not-enough-cash,
	/// not-enough-gems, staff-reach and furniture-blocked builders below pass only their sentence.
	/// The furniture alerts also fall back to it when no "Get More" button applies.
	/// </summary>
	public static Alert CreateAttentionAlert(string content)
	{
		return Create (
			"Sorry...",
			content, 
			actionText: "Okay"
		);
	}

	/// <summary>
	/// The VIP level appears in both the title and the body. The action reads "Go" instead of
	/// "Okay", and a close button lets the player decline.
	/// </summary>
	public static Alert CreateUnlockInVipAlert(int vipLevel)
	{
		return Create (
			"Unlock In VIP " + vipLevel,
			"This item is available at VIP " + vipLevel,
			showCloseButton: true,
			actionText: "Go"
		);
	}

	public static Alert CreateNoVipShopItemsAlert()
	{
		return Create (
			"Come Back Soon",
			"Exclusive VIP shop items are available from level 3 and up.",
			showCloseButton: false,
			actionText: "Okay"
		);
	}

	public static Alert CreateVedioAdsLimitReachedAlert()
	{
		return Create (
			"Daily Limit Reached",
			"More videos will be available tomorrow - thanks!",
			showCloseButton: false,
			actionText: "Okay"
		);

	}

	public static Alert CreateVedioAdsNotReadyAlert()
	{
		return Create (
			"Ready Soon",
			"Fetching videos, please try again later",
			showCloseButton: false,
			actionText: "Okay"
		);

	}

	public static Alert CreateVedioAdsNotInterntAlert()
	{
		return Create (
			"No Network",
			"Please go online to watch videos",
			showCloseButton: false,
			actionText: "Okay"
		);

	}

	public static Alert CreateNotEnoughCoinsAlert()
	{
		return CreateAttentionAlert (
			"You need more cash to do that!"
		);
	}

	public static Alert CreateNotEnoughGemsAlert()
	{
		return CreateAttentionAlert (
			"You need more gems to do that!"
		);
	}

	public static Alert CreateStaffCannotReachAlert()
	{
		return CreateAttentionAlert (
			"Your staff can't reach that furniture!"
		);
	}

	public static Alert CreateStaffCannotReachCharacterAlert()
	{
		return CreateAttentionAlert (
			"Your staff can't reach that shopper!"
		);
	}

	public static Alert CreateFurnitureNotFreeAlert()
	{
		return CreateAttentionAlert (
			"Something is placed on top of that furniture!"
		);
	}

	public static Alert CreateStaffNotExistAlert()
	{
		return Create (
			"Not Recruited Yet",
			"Continue playing quests to recruit this staff!", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateStaffInOtherBoutiqueAlert(string staffName, string boutiqueName)
	{
		return Create (
			"Not Here",
			string.Format("{0} is in your {1} boutique.", staffName, boutiqueName), 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	/// <summary>
	/// Builds the body from up to three furniture types. A positive second id gives "A or B", plus
	/// a "Don't forget C" sentence when the third id is also positive. Otherwise a positive first
	/// id gives "A", or "A and C" when there is a third. With neither, only C is named. For
	/// example, ids 4, 0 and 9 give "A and C are needed to sell this item!" using the display names
	/// of types 4 and 9.
	/// </summary>
	public static Alert CreateNoFurnitureAlert(int furnitureTypeId, int furnitureTypeId2, int furnitureTypeId3 = 0)
	{
		// Types one and three are looked up before any id is checked, so these lookups run even
		// for an id of 0. The second type is fetched only inside the branch that uses it.
		FurnitureType displayFurnitureType = GameController.Instance.UserDataService.GetFurnitureType(furnitureTypeId);
		FurnitureType displayFurnitureType3 = GameController.Instance.UserDataService.GetFurnitureType(furnitureTypeId3);
		string popupInfo;

		if (furnitureTypeId2 > 0)
		{
			var displayFurnitureType2 = GameController.Instance.UserDataService.GetFurnitureType(furnitureTypeId2);

			if (furnitureTypeId3 > 0)
			{
				popupInfo = string.Format (
					"{0} or {1} are needed to sell this item! Don't forget {2} too!",
					displayFurnitureType.DisplayName,
					displayFurnitureType2.DisplayName,
					displayFurnitureType3.DisplayName
				);
			}
			else
			{
				popupInfo = string.Format (
					"{0} or {1} are needed to sell this item!",
					displayFurnitureType.DisplayName,
					displayFurnitureType2.DisplayName
				);
			}
		} 
		else if (furnitureTypeId > 0) 
		{
			if (furnitureTypeId3 > 0)
			{
				popupInfo = string.Format (
					"{0} and {1} are needed to sell this item!", 
					displayFurnitureType.DisplayName,
					displayFurnitureType3.DisplayName
				);
			}
			else
			{
				popupInfo = string.Format (
					"{0} are needed to sell this item!", 
					displayFurnitureType.DisplayName
				);
			}
		}
		else
		{
			popupInfo = string.Format (
				"{0} are needed to sell this item!", 
				displayFurnitureType3.DisplayName
			);
		}

		// The "Get More" button with the first type's sprite appears only when the first id is
		// positive and that type is stockable. This test takes priority over the third type.
		if (furnitureTypeId > 0 && displayFurnitureType.IsStockable) 
		{
			return Create (
				"Sorry...",
				popupInfo, 
				"Get More",
				displayFurnitureType.SpriteName,
				showCloseButton: true);
		} 
		else if (furnitureTypeId3 > 0)
		{
			// Otherwise, a positive third id earns the button only if at least one product
			// behaviour row names it as its TryFurnitureTypeId. With no such row, the plain
			// "Sorry..." alert is returned.
			var tryFurnitureProductBehaviour = GameController.Instance.UserDataService.GetProductBehaviourTable().Where(x => x.TryFurnitureTypeId == furnitureTypeId3);
			if (tryFurnitureProductBehaviour.Count() > 0)
			{
				return Create (
					"Sorry...",
					popupInfo, 
					"Get More",
					displayFurnitureType3.SpriteName,
					showCloseButton: true);
			}
			else
			{
				return CreateAttentionAlert (popupInfo);
			}
		}

		// Reached when the first type does not qualify and no positive third id was given.
		return CreateAttentionAlert (popupInfo);
	}

	/// <summary>
	/// Same pattern with two types: a positive second id adds "or B" to the text. Only the first
	/// type decides whether the "Get More" button appears; the second is used for its name alone.
	/// </summary>
	public static Alert CreateNoFreeFurnitureAlert(int furnitureTypeId, int furnitureTypeId2)
	{
		FurnitureType displayFurnitureType = GameController.Instance.UserDataService.GetFurnitureType(furnitureTypeId);
		string popupInfo;

		if (furnitureTypeId2 > 0)
		{
			var displayFurnitureType2 = GameController.Instance.UserDataService.GetFurnitureType(furnitureTypeId2);
			popupInfo = string.Format (
				"No free {0} or {1} available!", 
				displayFurnitureType.DisplayName,
				displayFurnitureType2.DisplayName
			);
		} 
		else
		{
			popupInfo = string.Format (
				"No free {0} available!", 
				displayFurnitureType.DisplayName
			);
		}


		if (displayFurnitureType.IsStockable) 
		{
			return Create (
				"Sorry...",
				popupInfo, 
				"Get More",
				displayFurnitureType.SpriteName,
				showCloseButton: true);
		} 

		return CreateAttentionAlert (popupInfo);
	}

	public static Alert CreateNoFreeSlotsAlert()
	{
		return Create (
			"All Slots full",
			"Tap on the left to unlock more.", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateNetworkProblemAlert(string errorCode = "")
	{
		// Compares exactly with the empty string, so "" or the default shows the plain text. A
		// null code takes the other branch and, since concatenation treats null as empty, ends
		// with a bare "Error Code: " line.
		if (errorCode == string.Empty)
		{
			return Create (
				"Network Problem",
				"Please check the network.",
				showCloseButton: false, 
				actionText: "Okay"
			);
		}
		else
		{
			return Create (
				"Network Problem",
				"Please check the network.\n" + "Error Code: " + errorCode,
				showCloseButton: false, 
				actionText: "Okay"
			);
		} 
	}

	public static Alert CreateFacebookInfo()
	{
		return Create (
			"About Facebook Connect",
			"Enable this for cloud backups. To transfer, connect OLD device FIRST, then the new one and restore. Any questions, please click Email-Us.",
			showCloseButton: false, 
			actionText: "Okay"
		);

	}

	public static Alert CreateLimitedItemLockedPopup(string itemName)
	{
		return Create (
			"Item Locked",
			string.Format ("The Item {0} is a time limited item and is unavailable now.", itemName), 
			showCloseButton: true, 
			actionText: "Okay"
		);
	}

	/// <summary>
	/// The boutique name appears in both the title and the body, so the title alone tells where the
	/// item can be found.
	/// </summary>
	public static Alert CreateBoutiqueLockedItem(string itemName, string boutiqueName)
	{
		return Create (
			string.Format("Available in {0}", boutiqueName),
			string.Format ("The item {0} is exclusive to {1}.", itemName, boutiqueName),
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateLockedByQuestPopup(string questTitle)
	{
		return Create (
			"Item Locked",
			string.Format ("Complete the quest {0} to unlock!", questTitle),
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateLockedVipItem(string itemName, int vipLevel)
	{
		return Create (
			"Item Locked",
			string.Format ("{0} is available at VIP shop", itemName, vipLevel),
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	
	public static Alert CreateOccasionLockedByQuestPopup(string questTitle, string occasionName)
	{
		return Create (
			"Locked by Quest",
			string.Format ("Complete {0} to unlock {1}!", questTitle, occasionName),
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateBoutiqueDownloadingAlert(string boutiqueName)
	{
		return Create (
			"Downloading",
			"Boutique is downloading, try again soon", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateBoutiqueLockedAlert(string boutiqueName)
	{
		return Create (
			"Locked",
			"Boutique is locked", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateContestNoSnapShotAlert()
	{
		return Create (
			"Snapshot first",
			"Please take a snapshot first", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateShowUserPorfileAlert()
	{
		return Create (
			"User Profile",
			"Please try again later", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateContestKeyNotEnoughAlert()
	{
		return Create (
			"Need More Keys",
			"Earn more keys by voting.", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	/// <summary>
	/// Same text as CreateContestKeyNotEnoughAlert, but with a close button and a "Vote For More"
	/// action label.
	/// </summary>
	public static Alert CreateContestKeyNotEnoughWithRedirectAlert()
	{
		return Create (
			"Need More Keys",
			"Earn more keys by voting.", 
			showCloseButton: true, 
			actionText: "Vote For More"
		);
	}

	/// <summary>
	/// votingHours is joined into the format string itself before formatting, so only {0} is filled
	/// from timer. A votingHours value containing a brace would be read as format syntax, and
	/// String.Format would throw a FormatException.
	/// </summary>
	public static Alert CreateContestSubmitedAlert(string timer, string votingHours)
	{
		return Create (
			"Joined & saved to device!",
			string.Format(
				"Voting lasts for " + votingHours + " hours, and starts in {0}.  Good luck!", timer 
			),
			showCloseButton: false, 
			actionText: "Okay"
		);

	}

	public static Alert CreateContestDownloadingAlert()
	{
		return Create (
			"Come Back Later",
			"Challenges are still downloading.", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateNoContestCanEnter()
	{
		return Create (
			"Available Soon",
			"Please try later, and if make sure you have the latest update installed. Thanks!", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateContestTimeoverAlert()
	{
		return Create (
			"Time Over",
			"Sorry - the challenge submission period has ended.", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateContestServerExpectionAlert()
	{
		return Create (
			"Timeout",
			"The challenge action wasn't completed.  Please try again later.", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateContestNoVotingAlert()
	{
		return Create (
			"Available Soon",
			"Please try later, and if make sure you have the latest update installed. Thanks!", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateContestVoteCompletedAlert()
	{
		return Create (
			"Voting completed",
			"You have voted the maximum number of times on this challenge, thanks!", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateContestVoteNotReadyAlert()
	{
		return Create (
			"Not ready",
			"This challenge is not ready for voting", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateContestResultNotJoinedAlert()
	{
		return Create (
			"Not joined",
			"You haven’t joined this challenge", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}
	public static Alert CreateContestResultNoneJoinedAlert()
	{
		return Create (
			"No results yet",
			"After challenges finish voting, your results will show here.  Check back later!", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateContestResultSavedAlert()
	{
		return Create (
			"Saved",
			"The entry was saved to your device’s gallery.  Use your Photos app to see it.", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreatePortfolioSavedAlert()
	{
		return Create (
			"Saved",
			"The portfolio was saved to your device’s gallery.  Use your Photos app to see it.", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateBoutiqueSnapshotSavedAlert()
	{
		return Create (
			"Saved",
			"The boutique snapshot was saved to your device’s gallery.  Use your Photos app to see it.", 
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateContentDownloadingAlert(int level, bool hasInternet)
	{
		return Create (
			"Please try later",
			string.Format("Downloading Level {0}. Please exit and re-open app if no progress in 5 mins.", level),
			showCloseButton: false, 
			actionText: "Okay"
		);
	}

	public static Alert CreateExitGameAlert()
	{
		return Create (
			"Exit Game?",
			"Are you sure?",
			showCloseButton: true,
			actionText: "Okay"
		);
	}

	/// <summary>
	/// keys is the smaller package size suggested instead, placed between fixed phrases.
	/// </summary>
	public static Alert CreateBuyMoreThanMaxKeysAlert(int keys)
	{
		return Create (
			"Choose a Smaller Amount",
			"This would take you over your maximum keys.  Choose the " + keys + " keys package instead.", 
			showCloseButton: true,
			actionText: "Okay"
		);
	}

	public static Alert CreateReachMaxKeysAlert()
	{
		return Create (
			"Maximum Already",
			"You have the maximum number of keys already. Good luck in challenges!", 
			showCloseButton: true,
			actionText: "Okay"
		);
	}

	public static Alert CreateGooglePlayServicesFailLoginAlert()
	{
		return Create (
			"Can't Login",
			"Please check you are online and have updated Google Play Services.", 
			showCloseButton: false,
			actionText: "Okay"
		);
	}

	public static Alert CreateSignedOutAlert()
	{
		return Create (
			"Signed Out",
			"You're signed out of Google Play services.", 
			showCloseButton: false,
			actionText: "Okay"
		);
	}

	/// <summary>
	/// The spend confirmations show a close button so the player can cancel; the gem and cash
	/// variants differ only in the body text.
	/// </summary>
	public static Alert CreateConfirmGemSpendAlert()
	{
		return Create (
			"Go ahead?",
			"This action will use gems.", 
			showCloseButton: true,
			actionText: "Okay"
		);
	}

	public static Alert CreateConfirmCoinSpendAlert()
	{
		return Create (
			"Go ahead?",
			"This is a higher cash action.", 
			showCloseButton: true,
			actionText: "Okay"
		);

	}
	public static Alert CreateConfirmRemoveFurnitureAlert()
	{

		return Create (
			"Go ahead?",
			"There is still product on sale.", 
			showCloseButton: true,
			actionText: "Okay"
		);
	}

	public static Alert CreatSpecialDealNotAvailableAlert() 
	{
		return Create (
			"Sorry...",
			"The Bundle is not Available now.",
			showCloseButton: true,
			actionText: "Okay"
		);
	}

	public static Alert CreateNoMoreSpecialDealAvailableAlert()
	{
		return Create (
			"Need More Deals",
			"Keep playing and more will be available soon.",
			showCloseButton: true,
			actionText: "Okay"
		);
	}

	public static Alert CreateAfterBoughtSpecialDealAlert(int totalDealsBought, string rewardDealName)
	{
		// Reward packs unlock in groups of four purchases, so the number still needed is four
		// minus the remainder. For example, 5 bought gives 3 and 7 gives 1, while an exact
		// multiple such as 0 or 8 gives 4, never 0.
		int available = 4 - (totalDealsBought % 4);
		return Create (
			"Bought",
			string.Format("Buy {0} more pack(s) to unlock {1} Reward Pack", available, rewardDealName),
			showCloseButton: true,
			actionText: "View Deal Rewards"
		);
	}

	public static Alert CreateCloudBackupHintsAlert()
	{
		return Create(
			"Backups happen each session",
			"Restore a higher level backup to the same device in advanced settings.  Multi-device supported later.",
			showCloseButton: true, 
			actionText:"Okay" 
		);
	}
	public static Alert CreateEnableSocialAlert()
	{
		return Create(
			"SOCIAL FEATURE",
			"HI Tester\n Do you want to enable social feature?",
			showCloseButton:true,
			actionText:"Yes - Enable now"
			);
	}

	public static Alert CreateUploadCurrentProgress ()
	{
		return Create(
			"CLOUD BACKUP",
			"Do you want to upload current progress?",
			showCloseButton:true,
			actionText:"Yes"
			);
	}

	public static Alert CreateQuestItemLockedPopup(string itemName, string questName, int questUnlockLevel)
	{
		string levelString = string.Empty;
		// A level of 200 or more leaves levelString empty, so no level is shown. A level of 15
		// appends "at level 15" before the final full stop.
		if (questUnlockLevel < 200)
		{
			levelString = "at level " + questUnlockLevel;
		}

		return Create (
			"Locked Item",
			string.Format ("{0} is unlocked by quest {1} {2}.", itemName, questName, levelString), 
			showCloseButton: true,
			actionText: "Okay"
		);
	}

	public static Alert CreateBundleDealItemLockedPopup(string itemName, string dealName)
	{
		return Create (
			"Locked Item",
			string.Format ("{0} is in the {1}.", itemName, dealName), 
			showCloseButton: true,
			actionText: "Okay"
		);
	}

	public static Alert CreateCollectionItemLockedPopup(string itemName, string collectionName)
	{
		return Create (
			"Locked Item",
			string.Format ("{0} is available in collection {1}.", itemName, collectionName), 
			showCloseButton: true,
			actionText: "Okay"
		);
	}

	public static Alert CreateLimitedEditionItemLockedPopup(string itemName, string brandName)
	{
		return Create (
			"Limited Edition",
			string.Format ("{0} is in the limited edition brand {1}.", itemName, brandName), 
			showCloseButton: true,
			actionText: "Okay"
		);
	}

	public static Alert CreateLimitedEditionLookItemLockedPopup(string itemName)
	{
		return Create (
			"Limited Edition",
			string.Format ("{0} is in the limited edition item.", itemName), 
			showCloseButton: true,
			actionText: "Okay"
		);
	}

	public static Alert CreateQuestEventItemLockedPopup()
	{
		return Create (
			"Locked Item",
			"Part of a locked quest event.", 
			showCloseButton: true,
			actionText: "Okay"
		);
	}
	public static Alert CreateCloudBackupConfrimAlert(int clouduserlevel,int userLevel, DateTime? LastBackupDateTime)
	{
		DateTime restoreTime;
		// A missing backup time is replaced by the current time, which makes the age 0, so no time
		// text is shown.
		if (!LastBackupDateTime.HasValue) 
		{ 
			restoreTime = DateTime.Now; 
		} 
		else 
		{ 
			restoreTime = LastBackupDateTime.Value;
		}
			
	
		// backupMinutesOld holds the age in hours rounded to two places. backupDaysOld holds it in
		// whole days using Math.Round's default round-half-to-even, so 2.5 days becomes 2.
		double backupMinutesOld = Math.Round((DateTime.Now - restoreTime).TotalHours,2);
		double backupDaysOld = Math.Round((DateTime.Now - restoreTime).TotalDays,0);
		string timeText = string.Empty;

		// Ages that round to 0 hours, and backup times in the future, leave timeText empty. Under
		// one hour the hours become minutes, so 0.5 gives "(30m ago)". Over 24 hours days are
		// shown, so 30 hours gives backupDaysOld 1 and "(1d ago)". From 1 up to exactly 24 hours
		// the value is truncated, so 5.75 gives "(5h ago)".
		if (backupMinutesOld > 0)
		{
			if (backupMinutesOld < 1)
			{
				timeText = string.Format ("({0}m ago)", (int)(backupMinutesOld * 60));
			} 

			else if (backupMinutesOld > 24)
			{
				timeText =  string.Format ("({0}d ago)", (int)backupDaysOld );
			} 
			else
			{
				timeText =  string.Format ("({0}h ago)", (int)backupMinutesOld);
			}
			
		} 
		// The cloud level and its age sit on the first line and the device level on the last,
		// separated by two empty lines.
		string content = string.Format("Cloud save - level {0} {1}\n\n\nYour device - level {2}", clouduserlevel, timeText, userLevel);
		
		return Create(
			"Restore Game Progress?",
			content,
			showCloseButton:true,
			actionText:"Yes - Restore now"
		);

	}

	/// <summary>
	/// Single-button builder used by most methods above. The visible label goes on the AlertIcon
	/// together with the fixed "btn_tick" sprite, while the matching AlertAction has an empty title
	/// and Default style. Because this overload takes the bool before actionText, calls that pass
	/// only named showCloseButton and actionText arguments resolve here. Every call builds new
	/// lists, so changing one Alert never affects another.
	/// </summary>
	public static Alert Create(string title, string content, bool showCloseButton = false, string actionText = "Okay")
	{
		return new Alert()
		{
			Title = title,
			Content = content,
			ShowCloseButton = showCloseButton,
			AlertActions = new List<AlertAction>(new AlertAction[]{
					new AlertAction()
					{
						// In all three overloads the action's title stays empty; the label text is
						// stored only on the icon entry.
						Title = string.Empty,
						Style = AlertActionStyle.Default,
					}
				}),
			AlertIcons = new List<AlertIcon>(new AlertIcon[]{
					new AlertIcon()
					{
						SpriteName = "btn_tick",
						Title = actionText
					}
				})
		};
	}

	/// <summary>
	/// Same shape as the overload above, but with a sprite chosen by the caller. Its string
	/// parameters come before the bool, so two extra positional strings after content select this
	/// overload, as in the mystery box and "Get More" alerts.
	/// </summary>
	public static Alert Create(string title, string content, string actionText, string actionIcon, bool showCloseButton = false)
	{
		return new Alert()
		{
			Title = title,
			Content = content,
			ShowCloseButton = showCloseButton,
			AlertActions = new List<AlertAction>(new AlertAction[]{
					new AlertAction()
					{
						Title = string.Empty,
						Style = AlertActionStyle.Default,
					}
				}),
			AlertIcons = new List<AlertIcon>(new AlertIcon[]{
					new AlertIcon()
					{
						SpriteName = actionIcon,
						Title = actionText
					}
				})
		};
	}

	/// <summary>
	/// Two-button variant: the first action uses Default style and the second Cancel. The two icon
	/// entries supply their labels and sprites in the same order, so the two lists keep matching
	/// lengths and order.
	/// </summary>
	public static Alert Create(string title, string content, string actionText1, string actionIcon1, string actionText2, string actionIcon2, bool showCloseButton = false)
	{
		return new Alert()
		{
			Title = title,
			Content = content,
			ShowCloseButton = showCloseButton,
			AlertActions = new List<AlertAction>(new AlertAction[]{
					new AlertAction()
					{
						Title = string.Empty,
						Style = AlertActionStyle.Default,
					},
					new AlertAction()
					{
						Title = string.Empty,
						Style = AlertActionStyle.Cancel,
					},
				}),
			AlertIcons = new List<AlertIcon>(new AlertIcon[]{
					new AlertIcon()
					{
						SpriteName = actionIcon1,
						Title = actionText1
					},
					new AlertIcon()
					{
						SpriteName = actionIcon2,
						Title = actionText2
					},
				})
		};
	}
	
}
