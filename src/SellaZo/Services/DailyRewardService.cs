/*
 * Decides whether the once-a-day reward may be claimed and records each claim. The last claim time
 * and the running day count are both read from and written to UserConfigService, so they outlive
 * this object. Init passes the result of GetDailyReward to a callback. GetDailyReward checks
 * server-time readiness and CanGetReward first, then raises the day count, stamps the claim time
 * and selects the DailyRewardList entries for the new day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen;
using SellaZo.Models.DB;
using UnityEngine;
using Rect = UnityEngine.Rect;

namespace SellaZo.Services
{
public class DailyRewardService : MvxNotifyPropertyChanged
{
	public UserDataService UserDataService;

	public DailyRewardService(UserDataService userDataService)
	{
		UserDataService = userDataService;
	}
	
	/// <summary>
	/// The reset boundary is fixed at 15:00, and the stored UTC timestamp is compared against the
	/// most recent boundary.
	/// </summary>
	public TimeSpan ResetHour
	{
		get 
		{
			TimeSpan timeSpan = new TimeSpan(15,0,0);
			return timeSpan;
		}
	}

    /// <summary>
    /// With no stored value this yields DateTime.MinValue, so CanGetReward sees a gap far above 24
    /// hours and allows the first claim. The setter converts to UTC before storing.
    /// </summary>
    public DateTime LastRecieveDate
    {
        get
        {
			DateTime? dt = UserConfigService.Instance.GetDateTime(UserConfigKey.LastRecieveDailyRewardDate);
			
			if(dt.HasValue)
			{
				return dt.Value;
			}
			
			return DateTime.MinValue;
        }
        set
        {
			UserConfigService.Instance.SetDateTime(UserConfigKey.LastRecieveDailyRewardDate, value.ToUniversalTime());
        }
    }

    /// <summary>
    /// Stored values of zero or below read back as 0, so a fresh install starts at 0 and its first
    /// claim raises the count to 1.
    /// </summary>
    public int DailyRewardDayCount
    {
        get
        {
            int dailyRewardDayCount = UserConfigService.Instance.GetInt(UserConfigKey.DailyRewardDayCount);
            if (dailyRewardDayCount > 0)
            {
                return dailyRewardDayCount;
            }
            return 0;
        }
        set
        {
            UserConfigService.Instance.SetInt(UserConfigKey.DailyRewardDayCount, value);
        }
    }

    /// <summary>
    /// A reward is allowed once more than 24 hours have passed. It is also allowed when the
    /// last claim was stored before the most recent 15:00 UTC reset boundary.
    /// </summary>
    public bool CanGetReward
    {
        get
        {
			
			DateTime lastRecieve;
			DateTime now = UnbiasedTime.Instance.Now(true);
			
			lastRecieve = now.ToUniversalTime();
			
			// Example: now is 10:00 UTC and the last claim was 16:00 UTC the day before. The gap
			// is 18 hours, so this test fails. Today's 15:00 is later than now, so the boundary
			// moves back to yesterday's 15:00; 16:00 is not before it, so the result is false. A
			// claim at 14:00 yesterday would give true.
			TimeSpan dt = lastRecieve.Subtract(LastRecieveDate);
          
			if (dt.TotalHours > 24)
			{
				return true;
			}
            
			
			DateTime resetTime = lastRecieve.Date.Add(ResetHour);
			// Before 15:00 the latest boundary that has passed is the previous day's, so one day
			// is taken off.
			if (lastRecieve < resetTime) resetTime = resetTime.AddDays(-1);
            if (LastRecieveDate < resetTime)
            {
                return true;
            }
			
            return false;
        }
    }
	
	/// <summary>
	/// Server start time plus the seconds counted since return. GetDailyReward stamps claims with
	/// this clock, while CanGetReward reads UnbiasedTime.
	/// </summary>
	public System.DateTime CurrentTime
	{
		get
		{
			return GameTime.StartGameServerTime.AddSeconds(GameTime.TimeSinceReturn);
		}
	}

    public enum DailyRewardType
    {
        COIN = 0,
        GEM,
        PRODUCT,
        LOOK,
        WALLPAPER,
        FLOOR_TILE,
        FURNITURE,
        POSE,
    }

    public class DailyReward
    {
        public DailyRewardType type;
        public int id;
        public int amount;
		/// <summary>
		/// Defaults to 1, which is the day count reached on the first claim.
		/// </summary>
		public int date = 1;
    }
System.Action<bool> _InitFinishAction;
	/// <summary>
	/// The callback fires only when the server start time is already known; otherwise it is stored
	/// and not called here.
	/// </summary>
	public void Init(System.Action<bool> initFinishAction)
	{
		_InitFinishAction = initFinishAction;
		if (GameTime.IsStartGameServerTimeReady) _InitService(GameTime.StartGameServerTime.AddSeconds(GameTime.Time));
      
	}

	void _InitService(System.DateTime dt)
	{
        _InitFinishAction(GetDailyReward());
	}

    public List<DailyReward> DailyRewardList;

    public bool GetDailyReward()
    {
		if (GameTime.IsStartGameServerTimeReady == false)
		{
			return false;
		}
        // Returning before the writes below means a refused claim changes neither the count nor
        // the stored time.
        if (this.CanGetReward == false)
        {
            return false;
        }

        // The count is raised before the list is filtered, so the first claim (0 to 1) picks
        // entries whose date is 1.
        DailyRewardDayCount++;

        LastRecieveDate = CurrentTime.ToUniversalTime();

		// DailyRewardList must be assigned before a claim succeeds.
		var items = DailyRewardList.Where(x => x.date == DailyRewardDayCount);
		foreach(var item in items)
        {
            switch (item.type)
            {
                case DailyRewardType.COIN:
                    break;
                case DailyRewardType.GEM:
                    break;
                case DailyRewardType.PRODUCT:
                case DailyRewardType.POSE:
                    break;
                case DailyRewardType.FURNITURE:
                    break;
                case DailyRewardType.LOOK:
                    break;
                case DailyRewardType.WALLPAPER:
                    break;
                case DailyRewardType.FLOOR_TILE:
                    break;
                default:
                    break;
            }
        }

        return true;
    }
}
}
