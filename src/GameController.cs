/*
 * Holds the scene's single controller in the static Instance, from Awake until that same object is
 * destroyed. Besides the feature switches and open-panel flags, it runs a tick once per whole
 * second of game time: the user data ticks first, then every action registered under a string key.
 * It also starts coroutine-based delays, times code sections with stopwatches kept by key, sends
 * unlock events to the statistics collector and writes to the Unity log. The tick actions and
 * stopwatches live in dictionaries, so using a key again replaces what it held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using EvdaFen;
using EvdaFen.Diagnostics;
using EvdaFen.IO;
using SellaZo.Services;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

/// <summary>
/// The scene's game controller, one per scene: the switches and settings of the game's features
/// (set in the scene or from the server's configuration), the state of the open panels, the game
/// tick and small timing helpers.
/// </summary>
public partial class GameController : MonoBehaviour
{
    public enum ScreenRatioEnum
    {
        IPAD,
        WIDE
    }

    public enum RewardAdsMode
    {
        SoldOutBoost,
        TipsBoost,
        SlotSpeedUp
    }

    public class BoutiqueChangedEvent : UnityEvent
    {
    }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still points at the destroyed object, so
    /// a newer controller is never unset by an older one going away.
    /// </summary>
    public static GameController Instance { get; private set; }

    // Feature switches and settings.
    public bool IsSocialFeatureEnabled;
    public bool IsVIPFeatureEnabled;
    public bool MysteryFeature;
    public bool ExpandBoutiqueFeature;
    public bool DailySpecialFeature;
    public bool EnableDealCollector;
    public bool EnableContestWinnerItem;
    public bool EnableContestWinnerName;
    public bool EnableVideoOccasion;
    public bool EnableTenjin;
    public bool EnableBoostTips;
    public bool EnableBoostSoldOut;
    public bool EnableSpeedUpButton;
    public bool ShowSpecialDealInfo;
    public bool ShowUpdateMessage;
    public bool ShowAllDealEarlyForReview;
    public bool IapNoReceiptBlock;
    public bool PreserveSolvavo;
    public bool UseMecanim;
    public bool CanTryGoogleLogin;
    public bool IsMaintain;
    public bool IsChallengeMaintain;
    public bool IsChallengeLimitVote;
    public bool IsDailyQuestABTest;
    public bool IsBundleDownloadLevelABTest;
    public bool IsConfirmedCheat;
    public bool ThisCityOnlyQuest;
    public bool RemoveFurnitureWithStock;
    public bool NoFurnitureToSellNotify;
    public bool ConfirmCoinSpend;
    public bool ConfirmGemSpend;
    public bool ConfirmGemSlotPurchase;
    public bool ConfirmGemLookPurchases;
    public bool ConfirmOrderUnlock;
    public bool ConfirmQuickSell;
    public bool ConfirmExpandToggle;
    public int MysteryUnlockLevel;
    public int DailySpecialUnlockLevel;
    public int ProfileUnlockLevel;
    public int BoostTipsUnlockLevel;
    public int BoostSoldOutUnlockLevel;
    public int SpeedUpButtonUnlockLevel;
    public int BundleDownloadLevel;
    public int BundleDownloadABTestLevel;
    public int MaxGemAmount;
    public int TipsGems;
    public int TipsTimePeriodN;
    public int SellFasterGems;
    public int SellFasterTimePeriodN;
    public float SellFasterSpeedupPercent;
    public float SpeedUpSlotsPercentReduced;
    public int ContestTopTenExpireMinutes;
    public int GlobalVideoLimitFreeMin;
    public int GlobalVideoLimitFreeMax;
    public int GlobalVideoLimitPayerMin;
    public int GlobalVideoLimitPayerMax;
    public int CheatOccasionId;
    public int CheatUnlockDealId;
    public int CheatUnlockQuestId;
    public int ProductId;
    public int[] UnlockEarlyDealIds;
    public string ExpandBoutiqueName = string.Empty;
    public string ChallengeMaintainMsg = string.Empty;
    public string SocialMsg = string.Empty;
    public string FurnitureDownloadPath = string.Empty;
    public string UserBackupZipPath = string.Empty;
    public string FakeServerTime = string.Empty;
    public Transform Entrance;
    public Transform SpawnPoint;
    public Camera DialogCamera;
    public int DialogLightMode;
    public ParticleSystem FireEffect;
    public Vector3 LastCameraPosition;
    public ScreenCapturer ScreenCapturer;
    public ScreenCapturer OthographicScreenCapturer;

    // What is showing or open.
    public bool IsAlertViewShowing;
    public bool IsCollectCurrencyPanelShowing;
    public bool IsIapPanelShowing;
    public bool IsMysteryPanelShowing;
    public bool IsProfilePanelShowing;
    public bool IsQuestPanelViewShowing;
    public bool IsSettingPanelShowing;
    public bool IsVipPanelShowing;
    public bool IsVipLevelupShowing;
    public bool IsDialogPlaying;
    public bool IsDressupTabOpen;
    public bool IsDecorateTabOpen;
    public bool IsOrderTabOpen;
    public bool IsLockedCamera;
    public bool IsEnteredGame;
    public bool SelectClubRequest;
    public bool CanClickToClose;
    public bool CanAutoShowMysteryPenal = true;
    public int AutoShowMysteryPenalCount;
    public bool NeedAssist;
    public bool AssistTask;
    public bool switchingMap;
    public bool UsePhysics;
    public bool IsVIPLevelUp;
    public bool ShopLoading;
    public RewardAdsMode CurrentRewardAdsMode;

    public readonly SoundService SoundService = new SoundService();
    public readonly QueuePopupService QueuePopupService = new QueuePopupService();

    public bool Inited { get; private set; }
    public int CurrentBoutiqueId { get; private set; }
    public BoutiqueChangedEvent CurrentBoutiqueChanged = new BoutiqueChangedEvent();

    /// <summary>
    /// The UTC time at which the game's Time was 0: StartGameTimeInUTC plus GameTime.Time is now.
    /// </summary>
    public DateTime StartGameTimeInUTC { get; private set; }

    /// <summary>
    /// At most one action per key; AddGameTickAction with a used key replaces the earlier action.
    /// </summary>
    private readonly Dictionary<string, Action<float>> _gameTickActions = new Dictionary<string, Action<float>>();
    private readonly Dictionary<string, Stopwatch> _profiles = new Dictionary<string, Stopwatch>();
    private bool _gameTickEnabled = true;
    /// <summary>
    /// Starts at -1 so the very first Update, at game second 0, already ticks.
    /// </summary>
    private int _lastTickSecond = -1;
    /// <summary>
    /// -1 means the number has not been computed yet; DeviceIdNum fills it on first read.
    /// </summary>
    private int _deviceIdNum = -1;

    void Awake()
    {
        Instance = this;
        // Subtracting the game time already elapsed gives the UTC moment that game time 0 stands
        // for; if GameTime.Time is 12.5 at Awake, the start is now minus 12.5 seconds.
        StartGameTimeInUTC = DateTime.UtcNow.AddSeconds(-GameTime.Time);
    }

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// Once every second of game time, the user's game ticks (from the first tick the start gives
    /// it: slots, customers, online sales, boosters) and each registered tick action gets the game time.
    /// </summary>
    void Update()
    {
        // Truncation picks the whole second: 3.9 gives 3. If a long frame jumps from second 3 to
        // 6, only one tick runs, not three.
        int second = (int)GameTime.Time;
        if (!_gameTickEnabled || second == _lastTickSecond)
            return;
        _lastTickSecond = second;
        // The user data ticks only once its game time is set up; tick actions run either way.
        if (UserDataService != null && UserDataService.IsInitedGameTime)
            UserDataService.GameTick(GameTime.CurrentGameTime);
        // Iterates a copy, so an action may add or remove tick actions without breaking the loop.
        foreach (var action in new List<Action<float>>(_gameTickActions.Values))
            action(GameTime.Time);
    }

    /// <summary>
    /// The device's number from 0 to 99, the same on every start: rollouts of a feature to a
    /// percentage of players enable it where the number is below the percentage.
    /// </summary>
    public int DeviceIdNum
    {
        get
        {
            // Computed once and cached; later reads return the stored value.
            if (_deviceIdNum < 0)
            {
                int sum = 0;
                foreach (char c in EvdaFen.SystemInfo.DeviceUniqueIdentifier)
                    sum += c;
                // Sums the character codes of the identifier and keeps the remainder by 100; an
                // identifier "AB" gives 65 + 66 = 131, so 31.
                _deviceIdNum = sum % 100;
            }
            return _deviceIdNum;
        }
    }

    /// <summary>
    /// The daily quests of the A/B test, as the server's configuration stored them ("3,7,12").
    /// </summary>
    public Dictionary<int, bool> DailyQuestIds
    {
        get
        {
            var ids = new Dictionary<int, bool>();
            // Reparsed on every read. Entries are trimmed, parts that are not integers are
            // skipped, and duplicates collapse into one key: "3, x,3" gives only 3.
            foreach (string id in Preferences.Instance.GetString(UserConfigKey.DailyQuestIds).Split(','))
            {
                int questId;
                if (int.TryParse(id.Trim(), out questId))
                    ids[questId] = true;
            }
            return ids;
        }
    }

    public ScreenRatioEnum ScreenRatioType
    {
        // Ratios up to 4:3 (1.333) plus 0.01 of tolerance count as iPad-like: 1024x768 is IPAD,
        // while 3:2 (1.5) and 16:9 (1.78) are WIDE.
        get { return getScreenRatio() <= 4f / 3f + 0.01f ? ScreenRatioEnum.IPAD : ScreenRatioEnum.WIDE; }
    }

    /// <summary>
    /// The long side of the screen over the short side, e.g. 1.78 for 16:9.
    /// </summary>
    public float getScreenRatio()
    {
        float w = Screen.width, h = Screen.height;
        // Long side over short side makes the result the same in portrait and landscape; the floor
        // of 1 avoids dividing by zero when a side is 0.
        return Mathf.Max(w, h) / Mathf.Max(1f, Mathf.Min(w, h));
    }

    /// <summary>
    /// A popup may open only while no panel, dialog or tab is showing.
    /// </summary>
    public bool CanGoPopupState()
    {
        // A single flag left true blocks every popup until it is cleared.
        return !(IsAlertViewShowing || IsCollectCurrencyPanelShowing || IsIapPanelShowing || IsMysteryPanelShowing
            || IsProfilePanelShowing || IsQuestPanelViewShowing || IsSettingPanelShowing || IsVipPanelShowing
            || IsVipLevelupShowing || IsDialogPlaying || IsDressupTabOpen || IsDecorateTabOpen || IsOrderTabOpen);
    }

    /// <summary>
    /// The icon of a currency: ticket, gem, and coin for the others.
    /// </summary>
    public string GetCurrencySpriteName(CurrencyType currencyType)
    {
        // Keys and any other currency fall through to the coin icon.
        return currencyType == CurrencyType.CURRENCY_TICKET ? "ticket" : (currencyType == CurrencyType.CURRENCY_GEM ? "gem" : "coin");
    }

    public bool IsDialogCameraRunning
    {
        get { return DialogCamera != null && DialogCamera.gameObject.activeSelf; }
    }

    public void TurnOnDialogCamera()
    {
        // Unlike IsDialogCameraRunning, this and TurnOffDialogCamera need DialogCamera to be
        // assigned.
        DialogCamera.gameObject.SetActive(true);
    }

    public void TurnOffDialogCamera()
    {
        DialogCamera.gameObject.SetActive(false);
    }

    public void SetCurrentBoutiqueId(int boutiqueId)
    {
        // Setting the id already current does nothing, so listeners of CurrentBoutiqueChanged hear
        // only real changes.
        if (CurrentBoutiqueId == boutiqueId)
            return;
        CurrentBoutiqueId = boutiqueId;
        CurrentBoutiqueChanged.Invoke();
    }

    /// <summary>
    /// A Unix time stamp (seconds) as UTC date and time.
    /// </summary>
    public DateTime GetDateTime(long timeStamp)
    {
        // Counts seconds from the Unix epoch in UTC; 86400 gives exactly one day after it.
        return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timeStamp);
    }

    public void AddGameTickAction(string key, Action<float> action)
    {
        _gameTickActions[key] = action;
    }

    public void RemoveGameTickAction(string key)
    {
        _gameTickActions.Remove(key);
    }

    public void EnableGameTick(bool enable)
    {
        // While disabled, neither the user data nor the tick actions run, and _lastTickSecond
        // stays put, so the first Update after enabling ticks at once when the second has moved
        // on.
        _gameTickEnabled = enable;
    }

    public void Delay(float seconds, Action action)
    {
        // The coroutine runs on this MonoBehaviour; if the object is destroyed or deactivated
        // first, the action never runs.
        StartCoroutine(DelayRoutine(seconds, action));
    }

    public void DelayFrame(int frames, Action action)
    {
        StartCoroutine(DelayFrameRoutine(frames, action));
    }

    IEnumerator DelayRoutine(float seconds, Action action)
    {
        // WaitForSeconds counts scaled time, so a changed Time.timeScale stretches or shortens the
        // wait.
        yield return new WaitForSeconds(seconds);
        action();
    }

    IEnumerator DelayFrameRoutine(int frames, Action action)
    {
        // With 0 or fewer frames the loop never yields, and the action runs inside the DelayFrame
        // call itself.
        for (int i = 0; i < frames; i++)
            yield return null;
        action();
    }

    /// <summary>
    /// Logs that the player unlocked an item of a category at a place, paying gems or coins.
    /// </summary>
    public void SendUIUnlockStatistics(TransactionPlace place, string category, bool isGem)
    {
        LogUnlock("UIUnlock", place, category, isGem);
    }

    /// <summary>
    /// Logs that the player unlocked an item before reaching its level.
    /// </summary>
    public void SendUIEarlyUnlockStatistics(TransactionPlace place, string category, bool isGem)
    {
        LogUnlock("UIEarlyUnlock", place, category, isGem);
    }

    public void SendContestUnlockStatistics(string contestType, int contestId, string category, bool isGem)
    {
        LogContestUnlock("ContestUnlock", contestType, contestId, category, isGem);
    }

    public void SendContestEarlyUnlockStatistics(string contestType, int contestId, string category, bool isGem)
    {
        LogContestUnlock("ContestEarlyUnlock", contestType, contestId, category, isGem);
    }

    void LogUnlock(string eventName, TransactionPlace place, string category, bool isGem)
    {
        // Each event carries the place name, the category and "gem" or "coin" as the currency.
        StatisticsCollector.Instance.LogEvent(eventName, new Dictionary<string, object>
        {
            { "place", place.ToString() },
            { "category", category },
            { "currency", isGem ? "gem" : "coin" }
        });
    }

    void LogContestUnlock(string eventName, string contestType, int contestId, string category, bool isGem)
    {
        // Same as LogUnlock, but the place is replaced by the contest's type and id.
        StatisticsCollector.Instance.LogEvent(eventName, new Dictionary<string, object>
        {
            { "contest_type", contestType },
            { "contest_id", contestId },
            { "category", category },
            { "currency", isGem ? "gem" : "coin" }
        });
    }

    public void StartProfile(string key)
    {
        // Starting a key that is already running throws its old stopwatch away and starts a new
        // one.
        _profiles[key] = Stopwatch.StartNew();
    }

    public void EndProfile(string key)
    {
        Stopwatch stopwatch;
        // Ending a key that was never started, or already ended, does nothing.
        if (!_profiles.TryGetValue(key, out stopwatch))
            return;
        _profiles.Remove(key);
        // Writes, for example, "LoadShop: 120 ms" for a key named LoadShop.
        Log(string.Format("{0}: {1} ms", key, stopwatch.ElapsedMilliseconds));
    }

    public void Log(string message)
    {
        Debug.Log(message);
    }

    public void LogWarning(string message)
    {
        Debug.LogWarning(message);
    }

    public void LogError(string message)
    {
        Debug.LogError(message);
    }
}
