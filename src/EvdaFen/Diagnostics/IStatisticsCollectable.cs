/*
 * Declares statistics logging for purchases, launches, sessions, level-ups and custom events. The
 * two enums tag a purchase by kind and by its start, success or failure stage.
 */
using System;
using System.Collections.Generic;

namespace EvdaFen.Diagnostics
{
	public enum IapType
	{
		IapNormal,
		IapOfferWall
	}

	public enum IapState
	{
		IapStart,
		IapSuccess,
		IapFail
	}

	public interface IStatisticsCollectable
	{
		/// <summary>
		/// Optional arguments default to no parameters, an empty receipt and no local-currency
		/// flag.
		/// </summary>
		void LogIAP(string sku, IapState state, IapType type, Dictionary<string,object> param = null, string receipt = "", bool isUsingLocalCurrency = false);
		void LogApplicationLaunched(Dictionary<string, object> param = null, Action<string, bool> callback = null);
		void LogSession();
		void LogLevelUp(int level, Dictionary<string, object> param = null);
		void LogEvent(string eventName, Dictionary<string, object> param = null);
		/// <summary>
		/// Takes the parameters as one JSON string instead of a dictionary; callers pick this
		/// overload by the type of the second argument.
		/// </summary>
		void LogEvent(string eventName, string jsonString = "");
	}
}
