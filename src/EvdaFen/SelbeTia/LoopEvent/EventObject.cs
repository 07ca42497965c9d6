using System;
using System.Collections;
using EvdaFen.SelbeTia;

namespace EvdaFen.SelbeTia.LoopEvent
{
    /// <summary>
    /// Event object.
    /// </summary>
	public class EventObject
    {
		global::SelbeTia.Models.DB.EventInfo info;
		global::SelbeTia.Models.DB.EventSchedule sch;

		Hashtable detail;
		Hashtable periodInfo;
		Hashtable condition;
		Hashtable prize;
		ArrayList prizeList;

		public EventObject(global::SelbeTia.Models.DB.EventInfo i, global::SelbeTia.Models.DB.EventSchedule s)
        {
            info = i;
            sch = s;

			detail = GlobalData.GetJsonData(i.EInfo);
			periodInfo = GlobalData.GetJsonData(s.PeriodInfo);
			condition = GlobalData.GetJsonData(i.Condition);
			prize = GlobalData.GetJsonData(i.Prize);

			// Throws NullReferenceException if Prize does not decode to an object. prizeList is
			// null when there is no "prize" key.
			prizeList = prize["prize"] as ArrayList;
        }

		public int EventInfoId
		{
			get
			{
				return info.EId;
			}
		}

		public int EventSchId
		{
			get
			{
				return sch.EsId;
			}
		}

		public string Title
		{
			get
			{
				return info.ETitle;
			}
		}

		public string Content
		{
			get
			{
				return info.EContent;
			}
		}

		public string Desc
		{
			get
			{
				return info.EDesc;
			}
		}

		public Hashtable InfoDetail
		{
			get
			{
				return detail;
			}
		}

		public Hashtable Condition
		{
			get
			{
				return condition;
			}
		}

		public string ResetType
		{
			get
			{
				return sch.ResetType;
			}
		}

		public ArrayList PrizeList
		{
			get
			{
				return prizeList;
			}
		}

		/// <summary>
		/// To caculate how much hous remain for giving user to challange for current schedule of event, this is main method.
		/// It depends onb current time(UtcNow).
		/// </summary>
		/// <returns>≥0 if not end, else -1 if this sch event is closed.</returns>
		/// <param name="nowTime"></param>
		public int RemainHour(DateTime nowTime)
		{
			// Before StartDate the event is never open, whatever the period type.
			if (DateTime.Compare(nowTime, sch.StartDate) < 0)
			{
				//not valid for challange
				return -1;
			}

			//continue means maybe this event can not start every day at first day(may have personalized sch.StartDate)
			//continue event started every day must start from today at 23:59:59 to tomorow at 23:59:59 forever.
			if (sch.PeriodType == "continue")
			{
				UnityEngine.Debug.Log ("eid:" + EventInfoId);
				// For "continue", period_info must hold start_hour and end_hour as strings, or
				// int.Parse throws.
				int start_hour = int.Parse(periodInfo["start_hour"] as string);
				int end_hour = int.Parse(periodInfo["end_hour"] as string);

				UnityEngine.Debug.Log ("startHour:" + start_hour + "endHour:" + end_hour);

				// Midnight of the start date plus start_hour, for example StartDate 5th with
				// start_hour 9 gives the 5th at 09:00. DateTimeKind is not kept.
				DateTime continueSchStart = new DateTime(sch.StartDate.Year, sch.StartDate.Month, sch.StartDate.Day);
				continueSchStart = continueSchStart.AddHours(start_hour);
				UnityEngine.Debug.Log("sch start:" + continueSchStart.ToString());

				DateTime continueSchEnd = new DateTime(sch.EndDate.Year, sch.EndDate.Month, sch.EndDate.Day);
				continueSchEnd = continueSchEnd.AddHours(end_hour);
				UnityEngine.Debug.Log("sch end:" + continueSchEnd.ToString());

				if (DateTime.Compare(nowTime, continueSchStart) >= 0)
				{
					// Rounded up, so 1.2 hours left gives 2. Once the end has passed the result is
					// 0 or negative.
					return UnityEngine.Mathf.CeilToInt((float)(continueSchEnd.Subtract(nowTime).TotalHours));
				}
			}
			//Continue for every week or daily
			//But daily_start style can not have multi enable event(need add a extension in EventStatus to record on/off state of daily event schedule)
			//contnue in week can have few event schedule set in one week
			else if (sch.PeriodType == "continue_in_week" || sch.PeriodType == "daily_start")
			{
				int start_week = int.Parse(periodInfo["start_week"] as string);
				int end_wwek = int.Parse(periodInfo["end_week"] as string);
				int start_hour = int.Parse(periodInfo["start_hour"] as string);
				int end_hour = int.Parse(periodInfo["end_hour"] as string);

				DayOfWeek nowWeekDay = nowTime.DayOfWeek;
				bool inWeekday = false;
				int nowHour = nowTime.Hour;

				//check today is in "start_week" and "end_week" range
				///when start is greater then end, EX: start Fri(5) end Tue(2)
				if (start_week > end_wwek)
				{
					//">" mean tomorrow or "<=" mean today(and cannot grater then or equal end time)
					if (nowWeekDay >= (DayOfWeek)start_week || 
						nowWeekDay <= (DayOfWeek)end_wwek)
					{
						inWeekday = true;
					}
				}
				//when start is smaller then or equal to end, EX: start Mon(1) end Thu(4)
				else if ((DayOfWeek)start_week <= nowWeekDay &&
						 nowWeekDay <= (DayOfWeek)end_wwek)
				{
					inWeekday = true;
				}

				if (inWeekday)
				{
					//start_week and end_week are in same day
					//this is for a daily reset event(ex: rank battle, pvp time-res event)
					//cannot happened when PeriodType is "daily_start"
					if (start_week == end_wwek)
					{
						// Same-day window, for example 10 to 22 at hour 15 gives 7. At hour
						// end_hour it gives 0, which IsActiveEvent treats as inactive.
						if (nowWeekDay == (DayOfWeek)start_week && start_hour <= nowHour && nowHour <= end_hour)
						{
							return end_hour - nowHour;
						}
					}
					else if (sch.PeriodType == "continue_in_week")
					{
						if ((nowWeekDay == (DayOfWeek)start_week && nowHour < start_hour) ||
							(nowWeekDay == (DayOfWeek)end_wwek && nowHour > end_hour))
						{
							//for today is matching start_week, but time is before today
							//for today is matching end_week, but time is after today
							//is not start, return invalid
							return -1;
						}

						// Counts the whole days between today and end_week. For example, Thu (4)
						// to Tue (2) gives -2 + 7 = 5, minus today = 4.
						int remainDay = end_wwek - (int)nowWeekDay;
						if (remainDay < 0)
							remainDay += 7;
						remainDay--;

						// Rest of today plus whole days plus end_hour on the last day, for example
						// Thu at 20 to Tue at 10 gives 4 + 96 + 10 = 110.
						return 24 - nowHour + remainDay * 24 + end_hour;
					}
				}
			}

			// "daily_start" over a multi-day range falls through here and always returns -1.
			return -1;
		}

		/// <summary>
		/// Determines whether this instance is active event the specified nowTime.
		/// </summary>
		/// <returns><c>true</c> if this instance is active event the specified nowTime; otherwise, <c>false</c>.</returns>
		/// <param name="nowTime">Now time.</param>
		public bool IsActiveEvent(DateTime nowTime)
		{
			// Only strictly positive hours count, so a result of 0 at the end of a window is
			// inactive.
			if (RemainHour(nowTime) > 0)
				return true;
			return false;
		}
    }
}
