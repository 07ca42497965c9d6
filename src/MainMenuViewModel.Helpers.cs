/*
 * Helper and handler members of the main menu view model. Resuming the game recomputes game time,
 * applies offline progress and queues return popups, ads and session hooks. Commands wire menu
 * buttons to ads, cheat key resets and a coming-soon alert. Debug callbacks drive an Android text
 * prompt through one shared callback field. Other helpers hash a device identifier, probe the
 * Android SDK level, fetch a remote file list and route contest "go" shortcuts to the order or
 * decorate screens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using SellaZo.Services;
using System.Security.Cryptography;

using SellaZo.Models.DB;

using EvdaFen.Threading;
using Prime31;

using Debug = UnityEngine.Debug;
using System.Linq;
using Ionic.Zip;
using EvdaFen.Services.Chartboost;

public partial class MainMenuViewModel : BaseViewModel
{
	#region Private Methods
	/// <summary>
	/// Runs when the game returns to the foreground. The session timer restarts before anything
	/// else so resumed time is counted.
	/// </summary>
	private void ResumeGame(ResumeGameMessage message)
	{
		this.IsPaused = false;
		this.UserDataService.UserStatLogger.SessionTime.Start();

		// Game time is derived from the saved game time, the sign-out time and the current
		// unbiased UTC time. This call must come first, because the offline calculations and the
		// log line below read the CurrentGameTime and ElapsedOfflineGameTime values it sets.
		EvdaFen.GameTime.Calculate(this.UserDataService.UserData.GameTime, this.UserDataService.UserData.SignOutTime, UnbiasedTime.Instance.Now(true).ToUniversalTime());

		this.UserDataService.OfflineGameCalculations(EvdaFen.GameTime.CurrentGameTime, EvdaFen.GameTime.ElapsedOfflineGameTime);


		// Appends one comma-joined resume record holding wall-clock time, unbiased time, offset
		// and game-time values. This keeps a trace of how the offline time was reached.
		AppDelegate.TimeLog.LogToTransactionFile(string.Join(",", new string[]{
			"resume",
			DateTime.Now.ToString(),
			UnbiasedTime.Instance.Now(false).ToString(),
			UnbiasedTime.Instance.timeOffset.ToString(),
			EvdaFen.GameTime.Time.ToString(),
			EvdaFen.GameTime.ElapsedOfflineGameTime.ToString(),
			EvdaFen.GameTime.CurrentGameTime.ToString(),
			EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn).ToString(),
			EvdaFen.GameTime.Calculated.ToString()}),
		                                         	true);

		// Offline asset changes, saving game time and the return popups all run only when the
		// furniture service exists.
		if(GameController.Instance.FurnitureService != null)
		{
			int offlineRemoveAssetCount, offlineAddAssetCount;
			// Reports through out parameters how many assets were removed and added while the
			// player was away. The popups below use these counts.
			GameController.Instance.FurnitureService.OfflineRemoveAsset(out offlineRemoveAssetCount, out offlineAddAssetCount);
			
			this.UserDataService.SaveGameTime();

			// On the first launch the return popups and the return ad are skipped.
			if(!isFirstLaunch)
			{
				UIThreadDispatcher.Instance.EnqueueOnMainThread(ShowReturnPopups(offlineRemoveAssetCount, offlineAddAssetCount, false));
				
				// The return ad is queued only when at least 1800 assets were added offline. For
				// example, 1799 shows only the popups.
				if(offlineAddAssetCount >= 1800)
				{
					UIThreadDispatcher.Instance.EnqueueOnMainThread(ShowReutrnGameAds());
				}
			}
			
			if(GameController.Instance.MysteryService.IsUnlockFirstItem)
			{
				UIThreadDispatcher.Instance.EnqueueOnMainThread(CheckAndShowMysteryPanel(false));
			}
		}
		
		if(GameController.Instance.SpecialDealService != null)
		{
			GameController.Instance.SpecialDealService.OnStartSession();
		}

		// The same rewarded-ads id is passed for both arguments.
		Prime31.AdMob.requestRewardBasedAd(
				EvdaFenApplicationDetails.CurrentDetails.AdmobInfo.RewardedAdsId, EvdaFenApplicationDetails.CurrentDetails.AdmobInfo.RewardedAdsId);

		{
			var vungle = Mvx.Resolve<VungleService>();
			vungle.OnResume();
		}
	}

	#endregion Private Methods

	#region Comamnds
	/// <summary>
	/// Like the other commands, this is built lazily on first access and then cached in its backing
	/// field, so bindings always see the same instance.
	/// </summary>
	public ICommand ShowNagAdsCommand
	{
		get { return _ShowNagAdsCommand ?? (_ShowNagAdsCommand = new MvxCommand(ShowNagAds)); }
	}
	/// <summary>
	/// Shows an interstitial only if a Chartboost service is registered. The nag button is hidden
	/// either way.
	/// </summary>
	private void ShowNagAds()
	{
		IChartboostService chartBoost;
		if(Mvx.TryResolve<IChartboostService>(out chartBoost))
		{
			chartBoost.ShowInterstitial("None");
		}
		ShowNagButton = false;
	}

	public ICommand GainKeysCommand
	{
		get { return _GainKeysCommand ?? (_GainKeysCommand = new MvxCommand(GainKeys)); }
	}
	/// <summary>
	/// Resets keys only for a user flagged as cheating; otherwise it does nothing.
	/// </summary>
	private void GainKeys()
	{
		if( this.UserDataService.UserData.IsCheating )
		{
			GameController.Instance.ContestService.CheatResetKey();
		}
	}

	public ICommand ContestCommand
	{
		get { return _ContestCommand ?? (_ContestCommand = new MvxCommand(OnContestButtonClicked)); }
	}
	private void OnContestButtonClicked()
	{
		ShowAlert(AlertFactory.CreateComingSoonAlert(), null, null);
	}
	#endregion Comamnds
	
	#region Message Handling
	private void UpdateHeaderUI(HeaderUIMessage message) 
	{
		// The slot bar's ability to hide follows the message. A forced hide closes it at once,
		// even if CanHide is false.
		SlotPanel.CanHide = message.CanExpandSlotBar;
		
		if (message.ForceHideSlotBar) 
		{
			SlotPanel.IsShow = false; // 隱藏道具背包
		} 
	}
	#endregion Message Handling
	
	#region DebugButton Callback Methods
	/// <summary>
	/// In the editor with a preset product id it jumps straight to the order state. It then also
	/// opens the Android prompt.
	/// </summary>
	private void findItemInOrderPanel() {
		if(Application.isEditor && GameController.Instance.ProductId != 0)
		{
			StateService.Instance.GoToOrderState(GameController.Instance.ProductId, 0, 0);
		}
		EtceteraAndroid.showAlertPrompt("Find the item in order panel", "Enter the product id", "product id", string.Empty, "Find!", "Cancel");
		
		// The handler removes itself after the first answer, so one prompt leads to one
		// navigation. Removal goes through the showAlertPromptCb field, so that field must still
		// hold this delegate when the event fires.
		showAlertPromptCb = (string str) =>
		{
			StateService.Instance.GoToOrderState(System.Int32.Parse(str), 0, 0);
			EtceteraAndroidManager.promptFinishedWithTextEvent -= this.showAlertPromptCb;
		};
		EtceteraAndroidManager.promptFinishedWithTextEvent += this.showAlertPromptCb;
	}
	
	/// <summary>
	/// Adds the preset quest only when a non-zero cheat quest id is set.
	/// </summary>
	private void CheatUnlockQuest() {
		if( GameController.Instance.CheatUnlockQuestId != 0 ) {
			GameController.Instance.QuestService.AddQuest( GameController.Instance.CheatUnlockQuestId, true, true );
		}
	}

	/// <summary>
	/// Works like findItemInOrderPanel: an editor shortcut for a preset deal id, then a prompt
	/// whose handler unlocks the typed deal id and unsubscribes itself.
	/// </summary>
	private void CheatBuyDeal() {
		if( UnityEngine.Application.isEditor && GameController.Instance.CheatUnlockDealId != 0 ) {
			this.UserDataService.UnlockSpecialDealContents( GameController.Instance.CheatUnlockDealId );
		}

		EtceteraAndroid.showAlertPrompt("Cheat Buy Deal", "Enter the deal id", "Deal id", "Deal id", "Buy", "Cancel");
		showAlertPromptCb = (string str) => {
			this.UserDataService.UnlockSpecialDealContents( Int32.Parse(str) );
			EtceteraAndroidManager.promptFinishedWithTextEvent -= this.showAlertPromptCb;
		};
		EtceteraAndroidManager.promptFinishedWithTextEvent += this.showAlertPromptCb;
	}

	#endregion DebugButton Callback Methods

	#region Helper
	/// <summary>
	/// Empty input returns an empty string. Otherwise it returns the MD5 digest as lowercase hex,
	/// two characters per byte, so 16 bytes become 32 characters; a byte of 10 becomes "0a". The
	/// input is encoded with the platform default encoding.
	/// </summary>
	private static string getMd5Hash(string input)
	{
		if(input == string.Empty)
		{
			return string.Empty;
		}
		
		// Create a new instance of the MD5CryptoServiceProvider object.
		MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
		
		// Convert the input string to a byte array and compute the hash.
		byte[] data = md5Hasher.ComputeHash(System.Text.Encoding.Default.GetBytes(input));
		
		// Create a new Stringbuilder to collect the bytes
		// and create a string.
		System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();
		
		// Loop through each byte of the hashed data 
		// and format each one as a hexadecimal string.
		for (int i = 0; i < data.Length; i++) 
		{
			sBuilder.Append(data[i].ToString("x2"));
		}
		
		// Return the hexadecimal string.
		return sBuilder.ToString();
	}
	
	private int GetSDKLevel()
	{
		// Reads Build.VERSION.SDK_INT through JNI. The using block releases the Java class
		// reference.
		using (AndroidJavaClass buildVersion = new AndroidJavaClass("android.os.Build$VERSION"))
		{
			int SDK_INT = buildVersion.GetStatic<int>("SDK_INT");
			return SDK_INT;
		}
	}
	
	/// <summary>
	/// Builds an identifier in up to three tries and always returns the MD5 of the result.
	/// </summary>
	private static string generateDeviceUniqueIdentifier(bool oldBehavior)
	{
		string uniqueId = string.Empty;
		
		AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject ajo = ajc.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaClass ac = new AndroidJavaClass("android.content.Context");
		string service = ac.GetStatic<string>("TELEPHONY_SERVICE");
		AndroidJavaObject systemService = ajo.Call<AndroidJavaObject>("getSystemService", service);
		
		bool noPermission = false;
		// Any exception from the telephony call counts as missing permission. A null result is
		// normalized to empty below.
		try
		{
			uniqueId = systemService.Call<string>("getDeviceId");
			Debug.Log("try1: "+uniqueId);
		}
		catch (Exception)
		{
			noPermission = true;
		}
		
		if (uniqueId == null) uniqueId = string.Empty;
		
		// True when permission failed or the telephony id came back empty.
		if (noPermission || (!noPermission && uniqueId == string.Empty))
		{
			if (noPermission) Debug.Log("noPermission");
			if (!noPermission && uniqueId == string.Empty) Debug.Log("!noPermission && id == ''");
            // Only when oldBehavior is false does it fall back to the Settings.Secure Android id.
            // With oldBehavior true, a missing telephony id goes straight to the network-address
            // fallback.
            if (!oldBehavior)
            {
				AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
				string deviceIDConstant = secure.GetStatic<string>("ANDROID_ID");
				AndroidJavaObject resolver = ajo.Call<AndroidJavaObject>("getContentResolver" );
				uniqueId = secure.CallStatic<string>("getString", resolver, deviceIDConstant);
				if (uniqueId == null) uniqueId = string.Empty;
            }
		}
		// Last fallback: the wlan0 address file. Colons are stripped, so "aa:bb:cc:dd:ee:ff"
		// becomes "aabbccddeeff". If the file can't be read, mac keeps its initial value.
		if (uniqueId == string.Empty)
		{
			string mac = "00000000000000000000000000000000";
			try
			{
				StreamReader srIFconfig = new StreamReader("/sys/class/net/wlan0/address");
				
				mac = srIFconfig.ReadLine();
				srIFconfig.Close();
			}
			catch (Exception){}
			
			uniqueId = mac.Replace(":",string.Empty);
		}
		return getMd5Hash(uniqueId);
	}
	
	/// <summary>
	/// An iterator that yields the WWW request until it finishes. It then logs either the error or
	/// the downloaded file list text.
	/// </summary>
	public IEnumerable DownloadModifiedAsset()
	{
		var baseURL = "http://downloads.example:10001/Download/omg/bundles/0.0";		
		var w = new WWW(baseURL + "/filelist.txt");
		yield return w;
		
		if(w.error != null)
		{
			Debug.Log(w.error);
		}
		else
		{
			Debug.Log(w.text);
		}
	}
	
	public void OnContestRequirementGoCallback(object goParameter) 
	{
		// A direct cast: a null parameter stays null and fails the check below.
		ContestRequirementGoParameter reqGoParam = (ContestRequirementGoParameter)goParameter;

		if( reqGoParam != null && reqGoParam.ShortcutCondition != null ) {
			if( reqGoParam.Requirement.RequirementType == "BoutiqueStockItem" ) {
				bool isHiddenBlocking = false;
				if( reqGoParam.ShortcutCondition.Label == "SpecificItem" ) {
					// An id of zero or less in IntValue falls back to IntValueOr. For example,
					// IntValue 0 with IntValueOr 42 gives 42, while IntValue 7 gives 7. The same
					// rule picks every id below.
					int productId = reqGoParam.ShortcutCondition.IntValue<=0 ? reqGoParam.ShortcutCondition.IntValueOr : reqGoParam.ShortcutCondition.IntValue;
					var product = GameController.Instance.UserDataService.GetProductByItemId(productId);
					if( null!=product && product.IsHidden && !GameController.Instance.UserDataService.HasUserUnlockItem(product) ) {
						isHiddenBlocking = true;
						GameController.Instance.ShowPopupWhenItemIsHidden(product, true);
					}
				} else if( reqGoParam.ShortcutCondition.Label == "Brand" ) {
					int brandId = reqGoParam.ShortcutCondition.IntValue<=0 ? reqGoParam.ShortcutCondition.IntValueOr : reqGoParam.ShortcutCondition.IntValue;
					var brand = UserDataService.GetBrand(brandId);
					// A brand whose display name contains "vip" in any case blocks users at VIP
					// level 0 and shows the VIP popup.
					if( null!=brand && brand.DisplayName.ToLower().Contains("vip") && UserDataService.CurrentVIPLevelConfig.VipLevel==0 ) {
						isHiddenBlocking = true;
						GameController.Instance.ShowPopupWhenNoItemInVIP();
					}
				}

				// Navigation goes to the order screen only when no hidden-item or VIP popup was
				// shown.
				if( !isHiddenBlocking ) {
					GameController.Instance.MainMenuViewModel.OrderViewModel.OnContestRequirementGoCallback(goParameter);
				}

			} else if( reqGoParam.Requirement.RequirementType == "BoutiqueMannequin" ||  reqGoParam.Requirement.RequirementType == "BoutiqueDressStaff" ) {
				// Mannequin and staff-dressing requirements just return to the normal state.
				StateService.Instance.GoToNormalState(null);
			} else if( reqGoParam.Requirement.RequirementType == "BoutiqueFurniture" ) {
				bool isHiddenBlocking = false;
				if( reqGoParam.ShortcutCondition.Label == "Furniture" ) {
					int furnitureId = reqGoParam.ShortcutCondition.IntValue<=0 ? reqGoParam.ShortcutCondition.IntValueOr : reqGoParam.ShortcutCondition.IntValue;
					var item = GameController.Instance.UserDataService.GetFurniture(furnitureId);
					if( null!=item && item.IsHidden && !GameController.Instance.UserDataService.HasUserUnlockItem(item) ) {
						isHiddenBlocking = true;
						GameController.Instance.ShowPopupWhenFurnitureIsHidden(item, true);
					}
				} else if( reqGoParam.ShortcutCondition.Label == "Wallpaper" ) {
					int wallpaperId = reqGoParam.ShortcutCondition.IntValue<=0 ? reqGoParam.ShortcutCondition.IntValueOr : reqGoParam.ShortcutCondition.IntValue;
					var item = GameController.Instance.UserDataService.GetWallpaper(wallpaperId);
					if( null!=item && item.IsHidden && !GameController.Instance.UserDataService.HasUserUnlockItem(item) ) {
						isHiddenBlocking = true;
						GameController.Instance.ShowPopupWhenWallpaperIsHidden(item, true);
					}
				} else if( reqGoParam.ShortcutCondition.Label == "FloorTile" ) {
					int floorTileId = reqGoParam.ShortcutCondition.IntValue<=0 ? reqGoParam.ShortcutCondition.IntValueOr : reqGoParam.ShortcutCondition.IntValue;
					var item = GameController.Instance.UserDataService.GetFloorTile(floorTileId);
					if( null!=item && item.IsHidden && !GameController.Instance.UserDataService.HasUserUnlockItem(item) ) {
						isHiddenBlocking = true;
						GameController.Instance.ShowPopupWhenFloorTileIsHidden(item, true);
					}
				}

				// Decor items that are hidden and not yet unlocked show their popup instead of
				// opening the decorate screen.
				if( !isHiddenBlocking ) {
					this.DecorateViewModel.OnContestRequirementGoCallback(goParameter);
				}
			} else {
				// Any other requirement type goes to the decorate view model unchanged.
				this.DecorateViewModel.OnContestRequirementGoCallback(goParameter);
			}
		}
	}

	#endregion Helper

	#region Temporary 
	/// <summary>
	/// An immediate-mode GUI button 50 pixels high. It returns true on the frame it is clicked, so
	/// it only works while GUI events are being drawn.
	/// </summary>
	private bool CreateGUIButton(string text)
	{
		return GUILayout.Button(text, GUILayout.Height(50)); 
	}
	#endregion
}
