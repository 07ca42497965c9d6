/*
 * Keeps the list of special deals currently offered to the player, starting from the stored deal
 * definitions and each user's deal record, and restores unexpired deals at construction. Session
 * start, level-up and quest completion each rebuild the eligible pool and then move chosen deals
 * into ActiveDeals. _createActiveDeal gives each new deal a stop time and keeps the earliest stop
 * time in _nextTimeup. CheckDealStatus compares that time to now and calls UpdateActiveDeals to
 * drop bought or expired deals. The class also stores shown-deal id lists in preferences, and
 * downloads deal images with retries on a shared worker pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Amib.Threading;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Data;
using EvdaFen.IO;
using EvdaFen.Net.FileDownloader;
using EvdaFen.Services.SaveToGallery;
using SellaZo.Models.DB;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Hashtable = System.Collections.Hashtable;
using Random = UnityEngine.Random;

namespace SellaZo.Services
{
    /// <summary>
    /// Derives from MvxNotifyPropertyChanged so that bindings on ActiveDealCount get the change
    /// notifications raised below.
    /// </summary>
    public class SpecialDealService : MvxNotifyPropertyChanged
    {
        #region Deal Notification Management
        	protected UserDataService _userDataService;

            private QuestService _questService;


			/// <summary>
			/// Builds one OmgSpecialDeal per stored definition, paired with that deal's content. It
			/// then restores deals that are still running.
			/// </summary>
			public SpecialDealService( UserDataService userDataService, QuestService questService)
			{
                this._userDataService = userDataService;
                this._questService = questService;

				// These lists must exist before _initActiveDeals runs, because that method adds to
				// ActiveDeals.
				ActiveDeals = new List<OmgSpecialDeal>();
				_eligibleDealPool = new List<OmgSpecialDeal>();
				_omgSpecialDealList = new List<OmgSpecialDeal>(); // all the possible deals

				var specialDeals = UserDataService.GetSpecialDeals();

				foreach (var specialDeal in specialDeals)
				{
					UserSpecialDeal userSpecialDeal = _userDataService.GetUserSpecialDeal(specialDeal.SpecialDealId);
					_omgSpecialDealList.Add(new OmgSpecialDeal(UserDataService, specialDeal, UserDataService.GetSpecialDealContent(specialDeal.SpecialDealId)));
				}

				_initActiveDeals();
			}

			public UserDataService UserDataService
			{
				get { return _userDataService; }
			}

			public IList<OmgSpecialDeal> ActiveDeals { get; protected set; }

			/// <summary>
			/// Matches on SpecialDealId rather than object reference, so an equal id from another
			/// OmgSpecialDeal instance also counts.
			/// </summary>
			public bool IsActiveDeal(int dealId)
			{
				foreach (var deal in ActiveDeals)
				{
					if (deal.SpecialDealId == dealId)
					{
						return true;
					}
				}

				return false;
			}

			private List<int> _showDealIdList;

			/// <summary>
			/// Loads the list from the "show_deal_list" preference on first read. Stored items come
			/// back as objects and go through Convert.ToInt32. A missing preference gives an empty
			/// list.
			/// </summary>
			public List<int> ShowDealIdList
			{
				get
				{
					if (_showDealIdList == null)
					{
						_showDealIdList = new List<int>();
						var showArrayList = Preferences.Instance.GetArrayList("show_deal_list");
						if (showArrayList != null)
						{
							foreach (var showArrayListObject in showArrayList)
							{
								_showDealIdList.Add(Convert.ToInt32(showArrayListObject));
							}
						}
					}
					return _showDealIdList;
				}
			}

			/// <summary>
			/// Reading ShowDealIdList first makes sure the backing field is loaded before the
			/// direct Add. Duplicate ids are ignored, and the change stays in memory until
			/// SaveShowDealIdList.
			/// </summary>
			public void AddShowDealId(int dealId)
			{
				if (!ShowDealIdList.Contains(dealId))
				{
                    _showDealIdList.Add(dealId);
				}
			}

			/// <summary>
			/// Overwrites the whole stored list with the in-memory one and then flushes
			/// preferences.
			/// </summary>
			public void SaveShowDealIdList()
			{
				var showArrayList = new ArrayList(ShowDealIdList);
				Preferences.Instance.SetArrayList("show_deal_list", showArrayList);
				Preferences.Instance.Save();
			}

			private List<int> _showDealIconIdList;

			/// <summary>
			/// Same lazy load as ShowDealIdList, but it uses its own preference key, so the two
			/// lists are tracked separately.
			/// </summary>
			public List<int> ShowDealIconIdList
			{
				get
				{
					if (_showDealIconIdList == null)
					{
						_showDealIconIdList = new List<int>();
						var showArrayList = Preferences.Instance.GetArrayList("show_deal_icon_list");
						if (showArrayList != null)
						{
							foreach (var showArrayListObject in showArrayList)
							{
								_showDealIconIdList.Add(Convert.ToInt32(showArrayListObject));
							}
						}
					}

					return _showDealIconIdList;
				}
			}

			
			public void AddShowDealIconId(int dealId)
			{
				if (!ShowDealIconIdList.Contains(dealId))
				{
				    _showDealIconIdList.Add(dealId);
				}
			}

			public void SaveShowDealIconIdList()
			{
				var showArrayList = new ArrayList(ShowDealIconIdList);
				Preferences.Instance.SetArrayList("show_deal_icon_list", showArrayList);
				Preferences.Instance.Save();
			}

            

			/// <summary>
			/// _eligibleDealPool is cleared and refilled by _updateEligibleDeals.
			/// _omgSpecialDealList is the full catalogue built in the constructor. _nextTimeup
			/// holds the earliest stop time among active deals, with DateTime.MinValue meaning
			/// none.
			/// </summary>
			protected IList<OmgSpecialDeal> _eligibleDealPool { get; set; }
			protected IList<OmgSpecialDeal> _omgSpecialDealList { get; set; }
			private DateTime _nextTimeup;

			public int ActiveDealCount
			{
				get
				{
					return ActiveDeals.Count;
				}
			}

			/// <summary>
			/// Every stop-time and seasonal-window comparison in this class uses this value,
			/// converted to UTC.
			/// </summary>
			public DateTime GetCurrentTime()
			{
				return UnbiasedTime.Instance.Now(true).ToUniversalTime();
			}


			public bool IsShowingPopup { get; set; }

			/// <summary>
			/// Counts a view and sets the stop time to now plus the countdown, clipped to the
			/// seasonal end. Example: a 86400-second countdown at 10:00 with a seasonal end at
			/// 18:00 the same day gives a stop time of 18:00. The record is saved before the deal
			/// is inserted at index 0, so the newest deal comes first. No duplicate check is made
			/// here; callers rely on ActiveDeals.Contains or on the pool excluding active deals.
			/// </summary>
			protected void _createActiveDeal(OmgSpecialDeal omgSpecialDeal)
			{
				omgSpecialDeal.UserSpecialDeal.LastSeenDate = GetCurrentTime();
				omgSpecialDeal.UserSpecialDeal.TotalSeen++;

				DateTime stopDateTime = GetCurrentTime().AddSeconds(omgSpecialDeal.TotalCountdownSeconds);

				if (omgSpecialDeal.IsSeasonalDeal &&
					omgSpecialDeal.SeasonalEndTime != DateTime.MinValue &&
					stopDateTime >= omgSpecialDeal.SeasonalEndTime)
				{
					stopDateTime = omgSpecialDeal.SeasonalEndTime;
				}

				omgSpecialDeal.UserSpecialDeal.StopDateTime = stopDateTime;
				// Keeps _nextTimeup at the earliest stop time, so CheckDealStatus wakes up for the
				// first deal to expire.
				if (_nextTimeup == DateTime.MinValue || stopDateTime < _nextTimeup)
				{
					_nextTimeup = stopDateTime;
				}
                omgSpecialDeal.UserSpecialDeal.Save();
				ActiveDeals.Insert(0, omgSpecialDeal);
				RaisePropertyChanged(() => ActiveDealCount);
				OmgGoogleAnalyticsService.Instance.LogSpecialDealWithLevel("ShowDeal", omgSpecialDeal.SpecialDealId, UserDataService.UserData.UserLevel);
			}

            /// <summary>
            /// Matches by id and does not stop at the first match, so with repeated ids the last
            /// match is moved. Returns false when the deal is not active. No count notification is
            /// raised because the count is unchanged.
            /// </summary>
            public bool moveActiveDealToTop(SpecialDeal specialDeal)
            {
                if (ActiveDeals != null)
                {
                    OmgSpecialDeal activeDeal = null;
                    foreach (OmgSpecialDeal active in ActiveDeals)
                    {
                        if (active.SpecialDealId == specialDeal.SpecialDealId)
                        {
                            activeDeal = active;
                        }
                    }
                    if (activeDeal != null)
                    {
                        ActiveDeals.Remove(activeDeal);
                        ActiveDeals.Insert(0, activeDeal);
                        return true;
                    }
                }
                return false;
            }

			/// <summary>
			/// Only deals whose MinBundleLevel equals the new level exactly are considered. The
			/// pool is rebuilt first so those deals pass the same eligibility rules, and one popup
			/// is queued however many deals were added.
			/// </summary>
			public void OnLevelUp(int level)
			{
				var addDeals = false;
				var omgSpecialDealsByLevelQuery = _omgSpecialDealList.Where(x => x.SpecialDealInfo.MinBundleLevel == level).ToList();
				if (omgSpecialDealsByLevelQuery != null && omgSpecialDealsByLevelQuery.Count > 0)
				{
					_updateEligibleDeals();

					foreach (var omgSpecialDealByLevel in omgSpecialDealsByLevelQuery)
					{
						if (_eligibleDealPool.Contains(omgSpecialDealByLevel) && !ActiveDeals.Contains(omgSpecialDealByLevel))
						{
							_createActiveDeal(omgSpecialDealByLevel);
							addDeals = true;
						}
					}

					if (addDeals)
					{
						GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SpecialDeal);
					}
				}
			}

			/// <summary>
			/// Same flow as OnLevelUp, but keyed on TriggerQuestId.
			/// </summary>
			public void OnQuestComplete(int questId)
			{
				var addDeals = false;
				var omgSpecialDealsByQuestQuery = _omgSpecialDealList.Where(x => x.TriggerQuestId == questId).ToList();
				if (omgSpecialDealsByQuestQuery != null && omgSpecialDealsByQuestQuery.Count > 0)
				{
					_updateEligibleDeals();

					foreach (var omgSpecialDealByQuest in omgSpecialDealsByQuestQuery)
					{
						if (_eligibleDealPool.Contains(omgSpecialDealByQuest) && !ActiveDeals.Contains(omgSpecialDealByQuest))
						{
							_createActiveDeal(omgSpecialDealByQuest);
							addDeals = true;
						}
					}

					if (addDeals)
					{
						GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SpecialDeal);
					}
				}
			}

			/// <summary>
			/// Puts deals straight into the pool without the checks in _updateEligibleDeals. Bought
			/// deals are skipped unless showInactive is set, and a non-null id list limits which
			/// deals are unlocked. A deal already in the pool is left as it is and is not activated
			/// here.
			/// </summary>
			public void CheatUnlockAllDeal(bool showInactive = false, int[] OnlyUnlockEarlyDealIds = null)
			{
				var addDeals = false;
				foreach (OmgSpecialDeal deal in _omgSpecialDealList)
				{
					if (deal != null)
					{
						if (!showInactive && deal.UserSpecialDeal.BoughtQty >= 1)
						{
							//Does not show deals that your already purchased
							continue;
						}

						if (OnlyUnlockEarlyDealIds != null && !OnlyUnlockEarlyDealIds.Contains(deal.SpecialDealId))
						{
							continue;
						}

						if (!_eligibleDealPool.Contains(deal))
						{
							_eligibleDealPool.Add(deal);
							if (!ActiveDeals.Contains(deal))
							{
								_createActiveDeal(deal);
							}
						}
					}
				}

				if (addDeals)
				{
					GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SpecialDeal);
				}
			}


			/// <summary>
			/// Each eligible deal is rolled on its own against InsertChance. One of the passing
			/// deals is then picked at random, so at most one deal starts per session. Example:
			/// chances 0.5 and 0.2 give a 0.5 × 0.8 = 0.4 chance that none starts.
			/// </summary>
			public void OnStartSession()
			{
				_updateEligibleDeals();

				var deals = new List<OmgSpecialDeal>();
				foreach (var omgSpecialDeal in _eligibleDealPool)
				{
					var insertChance = omgSpecialDeal.InsertChance;
					if (Random.Range(0.0f, 1.0f) <= insertChance)
					{
						deals.Add(omgSpecialDeal);
					}
				}
				if (deals.Count > 0)
				{
					var nextDeal = deals.GetRandomElement();
					_createActiveDeal(nextDeal);
				}

                // Runs after the new deal is created, so a seasonal deal created this session is
                // also aligned to its seasonal end.
                _updateSessionDealsEndtime();

				// The review unlock applies only from user level 4 and only to the configured
				// early-deal ids.
				if (GameController.Instance.ShowAllDealEarlyForReview && UserDataService.UserData.UserLevel >= 4)
				{
					GameController.Instance.SpecialDealService.CheatUnlockAllDeal(false, GameController.Instance.UnlockEarlyDealIds);
				}
			}

			/// <summary>
			/// Deals are collected first and removed afterward, because removing from ActiveDeals
			/// while enumerating it would throw. A deal is dropped once it is bought or its stop
			/// time has passed.
			/// </summary>
			public void UpdateActiveDeals()
			{
				var dealsToRemove = new List<OmgSpecialDeal>();
				foreach (var specialDeal in ActiveDeals)
				{
					if (specialDeal.UserSpecialDeal.BoughtQty > 0 || GetCurrentTime() >= specialDeal.UserSpecialDeal.StopDateTime)
					{
						dealsToRemove.Add(specialDeal);
					}
				}

				foreach (var dealToRemove in dealsToRemove)
				{
					ActiveDeals.Remove(dealToRemove);
				}

				if (dealsToRemove.Count > 0)
				{
					RaisePropertyChanged(() => ActiveDealCount);
				}

				// still has deal
				if (ActiveDeals.Count > 0)
				{
					// Recomputed from the remaining deals, because the removed deal may have held
					// the earliest stop time.
					_nextTimeup = ActiveDeals.Min(x => x.UserSpecialDeal.StopDateTime);
				}
				else
				{
					_nextTimeup = DateTime.MinValue;
				}
			}

			/// <summary>
			/// A cheap check suited to frequent polling: it does nothing until the earliest stop
			/// time has passed, and does nothing when no deal is active.
			/// </summary>
			public void CheckDealStatus()
			{
				// time to remove deal
				if (_nextTimeup != DateTime.MinValue && _nextTimeup <= GetCurrentTime())
				{
					UpdateActiveDeals();
				}
			}

			/// <summary>
			/// Restores deals that were shown before, are unexpired and are unbought. They are
			/// added in random order, and _nextTimeup tracks the earliest stop time.
			/// </summary>
			protected void _initActiveDeals()
			{
				var randomDealsToDisplay = new List<OmgSpecialDeal>();
				// decide what deals are active on login
				foreach (var deal in _omgSpecialDealList)
				{
					// already seen this deals
					if (deal.UserSpecialDeal.StopDateTime != DateTime.MinValue &&
						GetCurrentTime() < deal.UserSpecialDeal.StopDateTime &&
						deal.UserSpecialDeal.BoughtQty == 0)
					{
						randomDealsToDisplay.Add(deal);
					}
				}
				// active deals
				while (randomDealsToDisplay.Count > 0)
				{
					var omgSpecialDeal = randomDealsToDisplay.GetRandomElement();
					ActiveDeals.Add(omgSpecialDeal);
					RaisePropertyChanged(() => ActiveDealCount);

					if (_nextTimeup == DateTime.MinValue || omgSpecialDeal.UserSpecialDeal.StopDateTime < _nextTimeup)
					{
						_nextTimeup = omgSpecialDeal.UserSpecialDeal.StopDateTime;
					}

					randomDealsToDisplay.Remove(omgSpecialDeal);
				}
			}
			/// <summary>
			/// Moves each active seasonal deal's stop time to the seasonal end, which can lengthen
			/// or shorten it. An exception is logged and ends the loop, so later deals in that pass
			/// are not updated.
			/// </summary>
			protected void _updateSessionDealsEndtime()
			{
				try
				{
					foreach (var activeDeal in ActiveDeals)
					{
						if (activeDeal.IsSeasonalDeal &&
							activeDeal.UserSpecialDeal.StopDateTime != activeDeal.SeasonalEndTime &&
							activeDeal.SeasonalEndTime != DateTime.MinValue)
						{
							activeDeal.UserSpecialDeal.StopDateTime = activeDeal.SeasonalEndTime;
						    activeDeal.UserSpecialDeal.Save();
						}
					}
				}
				catch (Exception exception)
				{
					Debug.LogException(exception);
				}
			}

        	/// <summary>
        	/// Rebuilds the pool from scratch. A deal is excluded if it is active, bought, tied to
        	/// a bundle not yet downloaded, above the user's level, in cooldown or over its view
        	/// cap. It must then pass either the seasonal check or the trigger-quest check.
        	/// </summary>
        	protected void _updateEligibleDeals()
			{
				_eligibleDealPool.Clear();

				foreach (var deal in _omgSpecialDealList)
				{
					// skip if this deal is already active
					if (ActiveDeals.Contains(deal))
					{
						continue;
					}

					// skip if already bought the deal
					if (deal.UserSpecialDeal.BoughtQty > 0)
					{
						continue;
					}

                    // Deals above level 3 also need their level bundle downloaded before they can
                    // be offered.
                    if (deal.SpecialDealInfo.MinBundleLevel > 3 && !GameController.Instance.OmgBundleUpdateService.IsLevelBundleDownloaded(deal.SpecialDealInfo.MinBundleLevel))
                    {
                        continue;
                    }
                    // skip if this deal is not yet available to user
                    if (deal.SpecialDealInfo.MinBundleLevel > UserDataService.UserData.UserLevel)
                    {
                        continue;
                    }

                    // With VariableM set, a deal that expired earlier on the current UTC day is
                    // held back until the next day. Example: a stop time of 02:00 with now at
                    // 10:00 the same day is skipped.
                    if (deal.SpecialDealInfo.VariableM > 0 && deal.UserSpecialDeal.StopDateTime != DateTime.MinValue && GetCurrentTime() >= deal.UserSpecialDeal.StopDateTime)
                    {
                        var stopTime = deal.UserSpecialDeal.StopDateTime.Date;
                        if (stopTime == GetCurrentTime().Date)
                        {
                            continue;
                        }
                    }

                    // Caps how many times the deal is shown: once TotalSeen reaches
                    // deal.VariableN, the deal is no longer offered.
                    if (deal.SpecialDealInfo.VariableN > 0 && deal.UserSpecialDeal.TotalSeen >= deal.VariableN)
                    {
                        continue;
                    }

					if (deal.IsSeasonalDeal)
					{
						if (UserDataService.UserData.UserLevel >= deal.SpecialDealInfo.SeasonalMinLevel)
						{
							// The window bounds are inclusive. When both bounds are
							// DateTime.MinValue, no window applies and the deal is eligible at any
							// time.
							if (GetCurrentTime() >= deal.SeasonalStartTime && GetCurrentTime() <= deal.SeasonalEndTime ||
								deal.SeasonalStartTime == DateTime.MinValue && deal.SeasonalEndTime == DateTime.MinValue)
							{
								_eligibleDealPool.Add(deal);
							}
						}
					}
					else
					{
						// A non-seasonal deal becomes eligible only after its trigger quest exists
						// and has been rewarded.
						OmgQuest omgQuest = _questService.GetQuest(deal.TriggerQuestId);

						if (omgQuest != null && omgQuest.IsRewarded())
						{
							_eligibleDealPool.Add(deal);
						}
					}
				}
			}

			/// <summary>
			/// Steps with wraparound. With 3 deals, next from index 2 gives 0. Previous from 0
			/// gives -1 % 3 = -1 in C#, which is reset to 2. A deal not in the list (IndexOf -1)
			/// gives 0 going forward and the last deal going back.
			/// </summary>
			public OmgSpecialDeal GetNextDeal(OmgSpecialDeal currentDeal, bool isNextDeal)
			{
				if (ActiveDeals.Count == 0)
				{
					return null;
				}

				int currentDealIndex = ActiveDeals.IndexOf(currentDeal);
				if (isNextDeal)
				{
					currentDealIndex = ++currentDealIndex % ActiveDeals.Count();
				}
				else
				{
					currentDealIndex = --currentDealIndex % ActiveDeals.Count();
					if (currentDealIndex < 0)
					{
						currentDealIndex = ActiveDeals.Count() - 1;
					}
				}
				currentDeal = ActiveDeals[currentDealIndex];

				return currentDeal;
			}

			/// <summary>
			/// Returns the first catalogue deal for the quest, or null when none matches.
			/// </summary>
			public OmgSpecialDeal GetSpecialDealByQuestId(int questId)
			{
				return _omgSpecialDealList.Where(x => x.TriggerQuestId == questId).FirstOrDefault();
			}

			/// <summary>
			/// Does not wrap. At index 0, or when the deal is not in the list, the index goes
			/// negative and the indexer throws. The catch then returns the deal that was passed in.
			/// </summary>
			public OmgSpecialDeal GetPreviousDeal(OmgSpecialDeal currentDeal)
			{
				if (ActiveDeals.Count == 0)
				{
					return null;
				}

				int currentDealIndex = ActiveDeals.IndexOf(currentDeal);
				currentDealIndex = --currentDealIndex % ActiveDeals.Count();
				try
				{
					currentDeal = ActiveDeals[currentDealIndex];

					return currentDeal;
				}
				catch (Exception)
				{
					return currentDeal;
				}
			}
        #endregion

        #region stringunload 

			/// <summary>
			/// The three dictionaries are keyed by deal id and created empty on first read; this
			/// class only creates them and never fills them.
			/// </summary>
			private Dictionary<int, string> _dealUrlDict;

			public Dictionary<int, string> DealUrlDict
			{
				get
				{
					if (_dealUrlDict == null)
					{
						_dealUrlDict = new Dictionary<int, string>();
					}
					return _dealUrlDict;
				}
			}

			private Dictionary<int, bool> _dealEnableUrlDict;

			public Dictionary<int, bool> DealEnableUrlDict
			{
				get
				{
					if (_dealEnableUrlDict == null)
					{
						_dealEnableUrlDict = new Dictionary<int, bool>();
					}
					return _dealEnableUrlDict;
				}
			}

			private Dictionary<int, int> _dealUrlVersionDict;

			public Dictionary<int, int> DealUrlVersionDict
			{
				get
				{
					if (_dealUrlVersionDict == null)
					{
						_dealUrlVersionDict = new Dictionary<int, int>();
					}
					return _dealUrlVersionDict;
				}
			}

            private ISaveToGalleryService _galleryService;

			#region downloader

			/// <summary>
			/// A shared static pool: 1 to 4 lowest-priority workers, idle threads retired after 10
			/// seconds, and work-item exceptions sent to Debug.LogException.
			/// </summary>
			static SmartThreadPool _stp;
			static SmartThreadPool STP
			{
				get
				{
					if (_stp == null)
					{
						var stpInfo = new STPStartInfo();
						stpInfo.IdleTimeout = 10 * 1000;
						stpInfo.MaxWorkerThreads = 4;
						stpInfo.MinWorkerThreads = 1;
						stpInfo.ThreadPriority = System.Threading.ThreadPriority.Lowest;
						_stp = new SmartThreadPool(stpInfo);
						_stp.ExceptionDelegate += UnityEngine.Debug.LogException;
					}
					return _stp;
				}
			}

            /// <summary>
            /// Resolved from the Mvx container on first use and cached after that.
            /// </summary>
            public ISaveToGalleryService GalleryService
            {
                get
                {
                    if (_galleryService == null)
                    {
                        _galleryService = Mvx.Resolve<ISaveToGalleryService>();
                    }
                    return _galleryService;
                }
            }


            /// <summary>
            /// Writes the bytes to a temporary file named by deal id and version, then passes its
            /// path to the callback. Exceptions thrown by the callback are swallowed, but a failed
            /// write propagates to the caller.
            /// </summary>
            public void SaveToGallery( int dealId , int version , byte[] rawData , Action<string> callback )
            {
                string filepath = StoragePath.Instance.GetTemporaryPath(string.Format("specialdeal_{0}_{1}.jpg", dealId, version));
                File.WriteAllBytes(filepath, rawData);
                try
                {
                    callback(filepath);

                }
                catch (Exception)
                {
                }
            }

		    /// <summary>
		    /// A coroutine: the download runs on STP while this yields once per frame. An empty
		    /// path ends it without calling the callback.
		    /// </summary>
		    public static IEnumerator LoadImageAsyncEnumerator(string path, Action<bool, byte[]> callback)
			{
				if (string.IsNullOrEmpty(path))
				{
					yield break;
				}
				
				var sw = new Stopwatch();
				sw.Start();
				Exception httpe = null;
				var ms = new MemoryStream();


				// Each OnError lowers retryCount, and the loop ends after an attempt without error
				// or once retryCount reaches 0.
				int retryCount = 50;
				bool breakout = false;
				int HttpStatusCode = 0;
				bool Complete = false;
				while(!breakout)
				{
					bool Error = false;
					HttpStatusCode = 0;
					// Each attempt creates a new downloader but writes into the same stream ms.
					var httpfiledownloader = new EvdaFen.Net.FileDownloader.HTTPRequestFileDownloader(path, ms);
					httpfiledownloader.OnComplete += delegate(IFileDownloader theobj) 
					{ 
						
					};
					httpfiledownloader.OnError += delegate (IFileDownloader theobj, Exception exc)
					{
						Error = true;
						retryCount--;	
					};
					
					
					var res = STP.QueueWorkItem( () => httpfiledownloader.Download() );
					
					// Yielding null hands control back for a frame until the pool reports the work
					// item done or cancelled.
					while( !res.IsCompleted && !res.IsCanceled )
					{	
						yield return null;
					}
					
					HttpStatusCode = httpfiledownloader.HTTPStatusCode;
					if( !Error || retryCount == 0 )
					{
						breakout = true;
					}

					// A download counts as complete when the stream length matches the reported
					// nonzero total. An HTTP status from 300 to 599 ends the retries and is
					// logged.
					if( ms.Length == httpfiledownloader.TotalLength && httpfiledownloader.TotalLength > 0 )
					{
						Complete = true;
						break;
					}
					else if( httpfiledownloader.HTTPStatusCode >= 300 && httpfiledownloader.HTTPStatusCode <= 599 )
					{
						UnityEngine.Debug.LogException (new Exception("ContestService::LoadImageAsyncEnumerator::Path : " + path ));
						break;	
					}	
				}
				
				
				sw.Stop();
				// Fails when nothing was read or the last status was above 299, for example a 404,
				// so the callback gets false and null. The stream is closed only after the
				// callback returns.
				if (ms.Length == 0 || HttpStatusCode > 299)
				{
					var e = new Exception("ContestService::Failed Loading Image:" + path + ":" + ms.Length + ":" + HttpStatusCode + ":" + retryCount );
					UnityEngine.Debug.LogException(e);
					callback(false, null);
				}
				else
				{
					callback(true, ms.ToArray());
					// Return the raw bytes
				}
				ms.Close();
				yield break;
			}
			
			#endregion

			#endregion
        }
    }
