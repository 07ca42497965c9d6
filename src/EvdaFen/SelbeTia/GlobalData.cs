/*
 * Holds process-wide state as static members: a lazily created SQLite connection wrapper,
 * cross-promo settings, and preference-backed values that save at once on each write.
 * InitSelbeTiaDB must run before GetDB, and DetachSelbeTiaDB clears the connection so a later
 * InitSelbeTiaDB builds a new one. A list of resume entries is kept as one JSON array string under
 * a single preference key. The add, read and delete methods each decode that string by wrapping it
 * in an object, and they match entries with IsHashtableValueEqual. Cheat flags come from an
 * optional JSON file that is read once and cached.
 */
using System;
using System.Collections;
using UnityEngine;

namespace EvdaFen.SelbeTia
{
	internal static class GlobalData
	{
		/// <summary>
		/// Preference key holding the JSON array of resume entries; ResetCrossPromoData deletes it
		/// along with the cross-promo keys.
		/// </summary>
		const string RESUME = "resume";

		private static int
			serverTime;

		private static bool
			crossPromoEnable;

		private static int
			appsLiftTimeValue;

		private static int
			appsLiftTimeValueInSec;

		/// <summary>
		/// Null until InitSelbeTiaDB runs and again after DetachSelbeTiaDB; GetDB reads the
		/// connection through it.
		/// </summary>
		private static SelbeTiaDBConnection
			selbeTiaConnection;

		/// <summary>
		/// Preference keys for the cross-promo values; ResetCrossPromoData deletes all six of them.
		/// </summary>
		const string APPS_PRIORITY              = "apps_priority";
		const string NEXT_APP_PRIORITY_INDEX    = "next_app_priority_index";
		const string CROSS_PROMO_SLOT_1         = "cross_promo_slot_1";
		const string CROSS_PROMO_SLOT_1_ASSIGN_TIME = "cross_promo_slot_1_assign_time";
		const string CROSS_PROMO_SLOT_2         = "cross_promo_slot_2";
		const string CROSS_PROMO_SLOT_2_ASSIGN_TIME = "cross_promo_slot_2_assign_time";

		public static int
			ServerTime {
				get {
					return serverTime;
				}
				set {
					serverTime = value;
				}
		}

		public static void
			InitSelbeTiaDB ()
		{
			// Only the first call, or the first call after DetachSelbeTiaDB, builds and connects;
			// later calls keep the existing connection.
			if (selbeTiaConnection == null) {
				selbeTiaConnection = new SelbeTiaDBConnection {
						Name = "selbetia.db",
						AttachmentNames = null
				};

				// Once the connection is made, the callback reads the Instance of each of the
				// three managers.
				selbeTiaConnection.ConnectDB (connection => {
					var appsPriorityManager = AppsPriorityManager.Instance;
					var questManager = QuestManager.Instance;
					var playerStateManager = PlayerStateManager.Instance;
				});
			}

			// These retry settings are applied on every call, whether or not a connection already
			// existed.
			EvdaFen.Net.HttpRequestControl.RetryDelay = 0.3f;
			EvdaFen.Net.HttpRequestControl.MaxRetries = 1;
		}

		public static SQLite.ISQLiteConnection
			GetDB ()
		{
			// Throws NullReferenceException if InitSelbeTiaDB has not been called first.
			return selbeTiaConnection.Connection;
		}

		public static void
			DetachSelbeTiaDB ()
		{
			if (selbeTiaConnection != null) {
				// An open transaction is committed before Close so that its changes are kept.
				if (selbeTiaConnection.Connection.IsInTransaction) {
					selbeTiaConnection.Connection.Commit ();
				}
				selbeTiaConnection.Connection.Close ();
				selbeTiaConnection = null;
			}
		}

		public static void
			DisposeDB ()
		{}

		//////////////////////////////////////////////////////////////////////////////////////////////
		public static bool
			CrossPromoEnable {
				get {
					return crossPromoEnable;
				}
				set {
					crossPromoEnable = value;
				}
		}

		public static int
			AppsLiftTimeValue {
				get {
					return appsLiftTimeValue;
				}
				set {
					appsLiftTimeValue = value;
					// Keeps the seconds value in step with the day value: 3 days gives 3 * 86400 =
					// 259200. Setting AppsLiftTimeValueInSecond directly does not change the day
					// value.
					AppsLiftTimeValueInSecond = appsLiftTimeValue * OneDayInSecond;
				}
		}

		public static int
			AppsLiftTimeValueInSecond {
				get {
					return appsLiftTimeValueInSec;
				}
				set {
					appsLiftTimeValueInSec = value;
				}
		}

		//For cross promo
		public static void
			ResetCrossPromoData ()
		{
			EvdaFen.IO.Preferences.Instance.DeleteKey (APPS_PRIORITY);
			EvdaFen.IO.Preferences.Instance.DeleteKey (NEXT_APP_PRIORITY_INDEX);
			EvdaFen.IO.Preferences.Instance.DeleteKey (CROSS_PROMO_SLOT_1);
			EvdaFen.IO.Preferences.Instance.DeleteKey (CROSS_PROMO_SLOT_2);
			EvdaFen.IO.Preferences.Instance.DeleteKey (CROSS_PROMO_SLOT_1_ASSIGN_TIME);
			EvdaFen.IO.Preferences.Instance.DeleteKey (CROSS_PROMO_SLOT_2_ASSIGN_TIME);
			EvdaFen.IO.Preferences.Instance.DeleteKey(RESUME);
		}

		public static string
			AppsPriorityString {
				get {
					return EvdaFen.IO.Preferences.Instance.GetString (APPS_PRIORITY);
				}
				set {
					// Each preference setter here calls Save right after writing, so every
					// assignment is persisted at once.
					EvdaFen.IO.Preferences.Instance.SetString (APPS_PRIORITY, value);
					EvdaFen.IO.Preferences.Instance.Save();
				}
		}

		public static int
			NextAppPriorityIndex {
				get {
					return EvdaFen.IO.Preferences.Instance.GetInt (NEXT_APP_PRIORITY_INDEX);
				}
				set {
					EvdaFen.IO.Preferences.Instance.SetInt (NEXT_APP_PRIORITY_INDEX, value);
					EvdaFen.IO.Preferences.Instance.Save ();
				}
		}

		public static int
			CrossPromoAppSlot1 {
				get {
					return EvdaFen.IO.Preferences.Instance.GetInt (CROSS_PROMO_SLOT_1);
				}
				set {
					EvdaFen.IO.Preferences.Instance.SetInt (CROSS_PROMO_SLOT_1, value);
					EvdaFen.IO.Preferences.Instance.Save ();
				}
		}

		public static int
			CrossPromoAppSlot1AssignTime {
				get {
					return EvdaFen.IO.Preferences.Instance.GetInt (CROSS_PROMO_SLOT_1_ASSIGN_TIME);
				}
				set {
					EvdaFen.IO.Preferences.Instance.SetInt (CROSS_PROMO_SLOT_1_ASSIGN_TIME, value);
					EvdaFen.IO.Preferences.Instance.Save ();
				}
		}

		public static int
			CrossPromoAppSlot2 {
				get {
					return EvdaFen.IO.Preferences.Instance.GetInt (CROSS_PROMO_SLOT_2);
				}
				set {
					EvdaFen.IO.Preferences.Instance.SetInt (CROSS_PROMO_SLOT_2, value);
					EvdaFen.IO.Preferences.Instance.Save ();
				}
		}

		public static int
			CrossPromoAppSlot2AssignTime {
				get {
					return EvdaFen.IO.Preferences.Instance.GetInt (CROSS_PROMO_SLOT_2_ASSIGN_TIME);
				}
				set {
					EvdaFen.IO.Preferences.Instance.SetInt (CROSS_PROMO_SLOT_2_ASSIGN_TIME, value);
					EvdaFen.IO.Preferences.Instance.Save ();
				}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this device has been registered.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the device has been registered; otherwise, <c>false</c>.
		/// </value>
		public static bool HasRegDevice {
			get
			{
				// Any stored value above zero reads as true; the setter writes only 1 or 0.
				return EvdaFen.IO.Preferences.Instance.GetInt("reg_device") > 0;
			}
			set
			{
				EvdaFen.IO.Preferences.Instance.SetInt("reg_device", value ? 1 : 0);
				EvdaFen.IO.Preferences.Instance.Save();
			}
		}
		/// <summary>
		/// One day in second.
		/// </summary>
		/// <returns>The day in second.</returns>
		public static int OneDayInSecond { get { return 24 * 60 * 60; } }

		public static Hashtable MakeResumeString(string token, int qsid, int state)
		{
			Hashtable data = new Hashtable ();
			data.Add ("token", token);
			// qsid and state are stored as decimal strings, so 12 becomes "12", because
			// IsHashtableValueEqual compares values as strings.
			data.Add ("qsid", string.Format ("{0}", qsid));
			data.Add ("state", string.Format ("{0}", state));

			return data;
		}

		public static bool IsHashtableValueEqual(Hashtable value1, Hashtable value2, ArrayList valueKey = null)
		{
			// The same reference, including both null, counts as equal without any key being
			// checked.
			if (value1 == value2)
				return true;

			// Without a key list, value1's keys are checked, and keys present only in value2 are
			// ignored.
			if (valueKey == null)
				valueKey = new ArrayList (value1.Keys);

			int find = 0;
			foreach(string key in valueKey)
			{
				if (!value2.ContainsKey (key))
					break;

				// Values are compared as strings; a value that is not a string reads as null on
				// its side.
				if (value2[key] as string != value1[key] as string)
					break;

				find++;
			}

			// True only when the loop matched every key without breaking; an empty key list gives
			// 0 == 0 and so returns true.
			if (find == valueKey.Count)
				return true;

			return false;
		}

		public static void AddToResumeList(Hashtable obj)
		{
			string data = EvdaFen.IO.Preferences.Instance.GetString(RESUME);
			// With no stored list yet, the entry becomes a one-element array.
			if (data == string.Empty)
			{
				var arr = new Hashtable[]{obj};
				EvdaFen.IO.Preferences.Instance.SetString(RESUME, MiniJSON.jsonEncode(arr));
				EvdaFen.IO.Preferences.Instance.Save();
			}
			else
			{
				// The stored text is a bare JSON array, so it is wrapped as the value of a
				// "resume" member to decode into a Hashtable. The array is then taken back out as
				// an ArrayList.
				Hashtable HashObj = MiniJSON.jsonDecode("{\"resume\":" + data + "}") as Hashtable;
				ArrayList arrList = HashObj[RESUME] as ArrayList;
				ArrayList valueKeys = new ArrayList(obj.Keys);

				// Matching uses only obj's keys. A stored entry with the same values on those keys
				// but with extra keys still counts as already present, and nothing is written.
				foreach(Hashtable ht in arrList)
				{
					if (IsHashtableValueEqual(ht, obj, valueKeys))
						return;
				}

				arrList.Add(obj);
				EvdaFen.IO.Preferences.Instance.SetString(RESUME, MiniJSON.jsonEncode(arrList.ToArray()));
				EvdaFen.IO.Preferences.Instance.Save();
			}
		}

		public static System.Collections.Generic.List<Hashtable> GetQuestStateResumeList()
		{
			System.Collections.Generic.List<Hashtable> hashList = new System.Collections.Generic.List<Hashtable>();

			string data = EvdaFen.IO.Preferences.Instance.GetString(RESUME);
			if (data != string.Empty)
			{
				Hashtable HashObj = MiniJSON.jsonDecode("{\"resume\":" + data + "}") as Hashtable;
				ArrayList arrList = HashObj[RESUME] as ArrayList;

				foreach(Hashtable ht in arrList)
				{
					// Each entry is returned as a shallow copy; with nothing stored, the list is
					// empty.
					Hashtable clone = ht.Clone () as Hashtable;
					hashList.Add(clone);
				}
			}

			return hashList;
		}

		public static void DeleteFromResumeList(Hashtable obj)
		{
			string data = EvdaFen.IO.Preferences.Instance.GetString(RESUME);
			if (data != string.Empty)
			{
				Hashtable HashObj = MiniJSON.jsonDecode("{\"resume\":" + data + "}") as Hashtable;
				ArrayList arrList = HashObj[RESUME] as ArrayList;
				ArrayList valueKeys = new ArrayList(obj.Keys);
				System.Collections.Generic.List<Hashtable> delList = new System.Collections.Generic.List<Hashtable>();

				// Matches are collected first and removed afterwards, because removing from
				// arrList inside its own foreach would end the enumeration with an exception. An
				// obj with fewer keys removes every entry that agrees on those keys.
				foreach(Hashtable ht in arrList)
				{
					if(IsHashtableValueEqual(ht, obj, valueKeys))
						delList.Add (ht);
				}

				// Preferences are rewritten only when at least one entry was removed.
				if (delList.Count > 0)
				{
					foreach(Hashtable ht in delList)
					{
						arrList.Remove (ht);
					}

					EvdaFen.IO.Preferences.Instance.SetString (RESUME, MiniJSON.jsonEncode (arrList.ToArray ()));
					EvdaFen.IO.Preferences.Instance.Save ();
				}
			}
		}

		public static Hashtable GetJsonData(string jsonStr)
		{
			var decodeObj = MiniJSON.jsonDecode(jsonStr);
			// Returns null when decoding fails; a top-level value that is not an object also
			// yields null through the as cast.
			if (decodeObj != null)
				return decodeObj as Hashtable;
			else
				return null;
		}

		/// <summary>
		/// Version compare.
		/// </summary>
		/// <returns>0 if version1 equals version2, 1 if version1 is greater, otherwise -1.</returns>
		public static int VersionCompare(string version1, string version2)
		{
			//version style like [major version].[minor version].[trivial version]
			string[] splits1 = version1.Split(new char[]{'.'});
			// Any version without exactly three dot-separated parts yields -1, even when both
			// strings are identical.
			string[] splits2 = version2.Split(new char[]{'.'});

			if (splits1.Length != 3 || splits2.Length != 3)
				return -1;

			// Parts are compared as text first and parsed only when they differ. For "1.2.10"
			// against "1.2.9", major and minor match, then 10 >= 9 gives 1.
			if (splits1[0] == splits2[0])
			{
				if (splits1[1] == splits2[1])
				{
					if (splits1[2] == splits2[2])
						return 0;
					else
						return (int.Parse(splits1[2]) >= int.Parse(splits2[2])) ? 1 : -1;
				}
				else
					return (int.Parse(splits1[1]) >= int.Parse(splits2[1])) ? 1 : -1;
			}
			else
			{
				return (int.Parse(splits1[0]) >= int.Parse(splits2[0])) ? 1 : -1;
			}
		}


		#region Cheat functions
		/// <summary>
		/// Null means not yet read; each cheat flag is computed on first access and cached for the
		/// rest of the run.
		/// </summary>
		static bool? _isCheatOn = null;
		static Hashtable CheatData = null;

		public static bool IsCheatOn
		{
			get
			{
				if (_isCheatOn == null)
				{
					var CheatFile = EvdaFen.IO.StoragePath.Instance.GetSecureDocumentPath("cross_promo_cheat_on.txt");
					// The file's presence alone turns cheats on. Its contents, when they decode to
					// a JSON object, fill CheatData for IsBeta and ActiveAllApp.
					_isCheatOn = System.IO.File.Exists(CheatFile);

					if (_isCheatOn.Value)
					{
						var data = System.IO.File.ReadAllText(CheatFile);
						CheatData = EvdaFen.SelbeTia.GlobalData.GetJsonData(data);
					}
				}

				return _isCheatOn.Value;
			}
		}

		static bool? _isBeta = null;

		public static bool IsBeta
		{
			get
			{
				if (_isBeta == null)
				{
					if (IsCheatOn && CheatData != null && CheatData.ContainsKey("beta"))
					{
						// The "beta" value must be a string holding an integer, and anything above
						// zero means true.
						_isBeta = int.Parse(CheatData["beta"] as string) > 0;
					}
					else
					{
						_isBeta = false;
					}
				}

				return _isBeta.Value;
			}
		}

		static bool? _activeAllApp = null;

		public static bool ActiveAllApp
		{
			get
			{
				if (_activeAllApp == null)
				{
					if (IsCheatOn && CheatData != null && CheatData.ContainsKey ("active_all_app"))
					{
						// Follows the same rule as IsBeta, read from the "active_all_app" entry.
						_activeAllApp = int.Parse (CheatData ["active_all_app"] as string) > 0;
					}
					else
					{
						_activeAllApp = false;
					}
				}

				return _activeAllApp.Value;
			}
		}
		#endregion
	}
}
