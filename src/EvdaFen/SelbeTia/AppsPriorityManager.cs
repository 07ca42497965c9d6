/*
 * Keeps an in-memory map from app id to its NewAppsPriority row. The map is loaded from the
 * database once, when the single shared instance is built, and later merged with server rows
 * through Update. Setting App picks the current app id by short form. ResetSortList then lists the
 * other apps in the current app's state in ascending priority, holding a priority-zero app apart
 * as a separate slot. Callers walk that list as a ring with GetNextPriorityAppId, and
 * UpdateLastAppsPriority stores its joined ids in GlobalData so that a changed order restarts the
 * saved index at zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelbeTia.Models.DB;
using UnityEngine;
using EvdaFen.IO;

namespace EvdaFen.SelbeTia
{
	/// <summary>
	/// Apps priority manager.
	/// </summary>
	class AppsPriorityManager
	{
		/// <summary>
		/// Highest LastUpdate seen among loaded or merged rows; it starts at 0, so any positive
		/// value replaces it.
		/// </summary>
		int lastestUpdate = 0;
		/// <summary>
		/// Id of the last priority-zero app found by ResetSortList in the current app's state; 0
		/// means none, which HavePriorityZero relies on.
		/// </summary>
		int masterSlotAppId = 0;
		/// <summary>
		/// Resolved from App's short form, and it keeps its old value when no row matches.
		/// </summary>
		int appId = 0;
		string app = string.Empty;
		Dictionary<int, NewAppsPriority> appsPriorityList = new Dictionary<int, NewAppsPriority>();
		/// <summary>
		/// App ids in the current app's state, without the current app or priority-zero apps,
		/// ordered by ascending Priority; only ResetSortList rebuilds it, and Update only removes
		/// from it.
		/// </summary>
		List<int> sortedAppsPriorityList = new List<int>();
		/// <summary>
		/// Built when the type is first used, so the constructor's database read happens at that
		/// moment.
		/// </summary>
		static readonly AppsPriorityManager instance = new AppsPriorityManager();
		
		AppsPriorityManager ()
		{
			SQLite.ISQLiteConnection dbconn = GlobalData.GetDB();
			SQLite.ITableQuery<NewAppsPriority> app_priority = dbconn.Table<NewAppsPriority>();
			List<NewAppsPriority> appsPriority = new List<NewAppsPriority>(app_priority);
			// Dictionary.Add throws on a repeated key, so AppId must be unique across the table
			// rows.
			foreach (var item in appsPriority) {
				appsPriorityList.Add(item.AppId, item);
				// Called after the row is stored; with ActiveAllApp set, every loaded row's State
				// becomes active in memory, so all apps share one state when ResetSortList
				// compares them.
				CheckDebugOn(item);
				if (item.LastUpdate > lastestUpdate)
					lastestUpdate = item.LastUpdate;
			}
		}
		
		public string App {
			get {
				return app;
			}
			// Scans the map and takes the first row whose short form equals the value; if none
			// matches, appId keeps its previous value rather than resetting to 0.
			set {
				app = value;
				foreach (KeyValuePair<int, NewAppsPriority> a in appsPriorityList) {
					if (app == a.Value.AppShortForm){
						appId = a.Key;
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Gets the app identifier.
		/// </summary>
		/// <value>
		/// The app identifier.
		/// </value>
		public int AppId {
			get {
				return appId;
			}
		}
		
		public static AppsPriorityManager Instance {
			get {
				return instance;
			}
		}
		
		public int LastestUpdate {
			get {
				return lastestUpdate;
			}
			set {
				lastestUpdate = value;
			}
		}
		
		/// <summary>
		/// Changes State only on the object it is given; Update calls it after Create or Save.
		/// </summary>
		void CheckDebugOn(NewAppsPriority app)
		{
			if (GlobalData.ActiveAllApp)
				app.State = "active";
		}
		
		/// <summary>
		/// Update the specified data from server.
		/// </summary>
		/// <param name='data'>
		/// Data.
		/// </param>
		public void Update(Hashtable data, bool onlyDoTheFirstOne = false)
		{
			// Expects data to hold an ArrayList of rows, each an ArrayList of strings, and title
			// to hold the column names at the same positions; without either key nothing changes.
			if (data == null || !data.ContainsKey("data") || !data.ContainsKey("title"))
				return;
			
#region print log
			Debug.Log("apps update start onlyDoTheFirstOne:" + onlyDoTheFirstOne);
#endregion
			
			var dataList = data["data"] as ArrayList;
			var keyList = data["title"] as ArrayList;
			int dataCount = 0; //fields count
			foreach (ArrayList fields in dataList) {
				dataCount = fields.Count;
				#region first is apps id
				// Column 0 is always read as the app id, whatever title[0] says, which is why the
				// field loop starts at 1.
				int apps_id = int.Parse(fields[0] as string);
				NewAppsPriority appsInfo = GetAppsInfo(apps_id);
				bool needCreate = false;
				if (appsInfo == null) {
					appsInfo = new NewAppsPriority();
					appsInfo.AppId = apps_id;
					// A new id goes into the map before its fields are filled, and is persisted
					// with Create below instead of Save.
					appsPriorityList.Add(apps_id, appsInfo);
					needCreate = true;
				}
				#endregion
				// Columns are matched by name through keyList, so their order may vary and unknown
				// names are ignored; for example, title [id, priority, state] with row
				// ["5","3","active"] sets Priority 3 and State active on app 5.
				for (int i = 1; i < dataCount; i ++) {
					var value = fields[i] as string;
					var key = keyList[i] as string;
					switch(key) {
					case "state":
						appsInfo.State = value;
						// A state change drops the app from the sorted list at once, since that
						// list only holds apps sharing the current app's state; a full update
						// rebuilds it below.
						if (sortedAppsPriorityList.Contains(appsInfo.AppId))
							sortedAppsPriorityList.Remove(appsInfo.AppId);
						break;
					case "can_download":
						appsInfo.CanDownload = value;
						break;
					case "app_name":
						appsInfo.AppName = value;
						break;
					case "app_short_form":
						appsInfo.AppShortForm = value;
						break;
					case "priority":
						appsInfo.Priority = int.Parse(value);
						break;
					case "ios_path":
						appsInfo.IosPath = value;
						break;
					case "android_path":
						appsInfo.AndroidPath = value;
						break;
					case "kindle_path":
						appsInfo.KindlePath = value;
						break;
					case "last_update":
						appsInfo.LastUpdate = int.Parse(value);
						if (appsInfo.LastUpdate > lastestUpdate)
							lastestUpdate = appsInfo.LastUpdate;
						break;
					}
				}
				if (needCreate)
					appsInfo.Create();
				else
					appsInfo.Save();
				CheckDebugOn(appsInfo);
				// With onlyDoTheFirstOne, just the first row is merged, and the re-resolution and
				// re-sort below are skipped, so the sorted list can lag until ResetSortList runs.
				if (onlyDoTheFirstOne)
					break;
			}
			if (!onlyDoTheFirstOne) {
				// Re-runs the App setter with the same name so appId follows any short form just
				// merged.
				App = app; //updata appId by appShortForm
				ResetSortList();
			}
			
#region print log
			Debug.Log("apps update end onlyDoTheFirstOne:" + onlyDoTheFirstOne);
#endregion
		}
		
		/// <summary>
		/// Updates the last apps priority.
		/// </summary>
		public void UpdateLastAppsPriority()
		{
			// Joins the sorted ids into a key such as _7_3 for ids 7 then 3, skipping ids without
			// a row or with Priority 0.
			string sortString = string.Empty;
			foreach (var appId in sortedAppsPriorityList) {
				var info = GetAppsInfo(appId);
				if (info != null && info.Priority != 0) //priority 0 not include
					sortString += "_" + appId;
			}
			var lastAppsPriority = GlobalData.AppsPriorityString;
			// When the key differs from the stored one, it is replaced and NextAppPriorityIndex
			// restarts at 0, so a saved position is not reused against a different order.
			if (lastAppsPriority == string.Empty || lastAppsPriority != sortString) {
				GlobalData.AppsPriorityString = sortString;
				GlobalData.NextAppPriorityIndex = 0;
			}
		}
		
		/// <summary>
		/// Reset the app flow list
		/// </summary>
		public void ResetSortList()
		{
			// Both outputs are cleared first, so when the current app has no row, the list stays
			// empty and no priority-zero app is reported.
			masterSlotAppId = 0;
			sortedAppsPriorityList.Clear();
			var curAppInfo = GetAppsInfo(AppId);
			if (curAppInfo == null) {
				return;
			}
			foreach (KeyValuePair<int, NewAppsPriority> a in appsPriorityList) {
				var info = a.Value;
				// Only apps with the same State as the current app qualify, and the current app is
				// left out by short form; if several have Priority 0, the last one in dictionary
				// order wins.
				if (info.State == curAppInfo.State && info.AppShortForm != App){
					if (info.Priority == 0) {
						masterSlotAppId = info.AppId;
					} else {
						if (!sortedAppsPriorityList.Contains(info.AppId))
							sortedAppsPriorityList.Add(info.AppId);
					}
				}
			}
			// Ascending priority: ids with priorities 4, 1, 2 end up ordered 1, 2, 4, and
			// List.Sort gives equal priorities no fixed order.
			sortedAppsPriorityList.Sort((int appId1, int appId2) => {
				var info1 = GetAppsInfo(appId1);
				var info2 = GetAppsInfo(appId2);
				return info1.Priority.CompareTo(info2.Priority);
			});
		}
		
		/// <summary>
		/// Gets the apps info.
		/// </summary>
		/// <returns>
		/// The apps info.
		/// </returns>
		/// <param name='appId'>
		/// App identifier.
		/// </param>
		public NewAppsPriority GetAppsInfo(int appId)
		{
			if (appsPriorityList.ContainsKey(appId))
				return appsPriorityList[appId];
			return null;
		}
		
		public int GetAppsCount()
		{
			return sortedAppsPriorityList.Count;
		}
		
		/// <summary>
		/// Walks the ring from startPriortyIndex with modulo and returns the first id not in
		/// ignorList, plus the index after it; for list [10,20,30], start 2 and ignore [30], it
		/// returns appId 10 and nextPriorityIndex 1. The table is empty when the list is empty or
		/// every id is ignored.
		/// </summary>
		public Hashtable GetNextPriorityAppId(int startPriortyIndex, List<int> ignorList)
		{
			Hashtable p = new Hashtable();
			if (sortedAppsPriorityList.Count == 0) {
				return p;
			}
			for (int i = 0; i < sortedAppsPriorityList.Count; i++) {
				int index = (startPriortyIndex + i) % sortedAppsPriorityList.Count;
				var info = GetAppsInfo(sortedAppsPriorityList[index]);
				if (!ignorList.Contains(info.AppId)) {
					p.Add("appId", info.AppId);
					p.Add("nextPriorityIndex", (startPriortyIndex + i + 1) % sortedAppsPriorityList.Count);
					break;
				}
			}
			
			return p;
		}
		
		public int GetPriorityIndexByAppId(int appId)
		{
			for (int i = 0; i < sortedAppsPriorityList.Count; i ++) {
				if (sortedAppsPriorityList[i] == appId)
					return i;
			}
			return -1;
		}
		
		/// <summary>
		/// Returns the first match in dictionary order, or null when no short form matches.
		/// </summary>
		public NewAppsPriority GetAppsInfoByName(string appShortName)
		{
			foreach (KeyValuePair<int,NewAppsPriority> app in appsPriorityList) {
				var value = app.Value;
				if (value.AppShortForm == appShortName){
					return value;
				}
			}
			return null;
		}
		
		public bool HavePriorityZero()
		{
			return (masterSlotAppId > 0);
		}
		
		public int GetPriorityZeroAppId()
		{
			return masterSlotAppId;
		}
		
		/// <summary>
		/// Takes the first two sorted ids, or three when a priority-zero app exists, capped by the
		/// list length; the priority-zero id itself is never in the result.
		/// </summary>
		public List<int> GetPriorityList()
		{
			List<int> l = new List<int>();
			int count = 2;
			if (HavePriorityZero())
				count = 3;
			if (sortedAppsPriorityList.Count < count)
				count = sortedAppsPriorityList.Count;
			for (int i = 0; i < count; i ++) {
				l.Add(sortedAppsPriorityList[i]);
			}
			return l;
		}
	}
}
