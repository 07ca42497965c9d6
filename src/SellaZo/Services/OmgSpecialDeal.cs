using System;
using System.Collections.Generic;
using System.Globalization;
using SellaZo.Models.DB;

namespace SellaZo.Services
{
	/// <summary>
	/// One special deal as the game offers it: the deal's row, the player's record of it and its
	/// contents. T is the countdown in hours, P the chance to be offered at a session start, N how
	/// many times it may be shown; a seasonal deal runs between its season's start and end
	/// (MinValue where the row gives none).
	/// </summary>
	public class OmgSpecialDeal
	{
		public OmgSpecialDeal(UserDataService userDataService, SpecialDeal specialDeal, IList<SpecialDealContent> contents)
		{
			SpecialDealInfo = specialDeal;
			Contents = contents;
			UserSpecialDeal = userDataService.GetUserSpecialDeal(specialDeal.SpecialDealId);
			SeasonalStartTime = ParseTime(specialDeal.SeasonalStartTimeStr);
			SeasonalEndTime = ParseTime(specialDeal.SeasonalEndTimeStr);
		}

		public SpecialDeal SpecialDealInfo { get; private set; }
		public UserSpecialDeal UserSpecialDeal { get; private set; }
		public IList<SpecialDealContent> Contents { get; private set; }
		public DateTime SeasonalStartTime { get; private set; }
		public DateTime SeasonalEndTime { get; private set; }

		public int SpecialDealId { get { return SpecialDealInfo.SpecialDealId; } }
		public int TriggerQuestId { get { return SpecialDealInfo.TriggerQuestId; } }
		public int VariableN { get { return SpecialDealInfo.VariableN; } }
		public float InsertChance { get { return SpecialDealInfo.VariableP; } }
		public int TotalCountdownSeconds { get { return SpecialDealInfo.VariableT * 3600; } }
		public bool IsSeasonalDeal { get { return SpecialDealInfo.DealType == "seasonal_deal"; } }

		static DateTime ParseTime(string text)
		{
			DateTime time;
			return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out time) ? time : DateTime.MinValue;
		}
	}
}
