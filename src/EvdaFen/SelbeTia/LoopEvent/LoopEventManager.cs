/*
 * Keeps in-memory copies of three SQLite tables (event info, event schedules and event ranks),
 * loaded once by the constructor from GlobalData.GetDB() and keyed by id. For each table it tracks
 * the largest LastUpdate seen, so callers can ask the server only for newer rows. The Update
 * methods take a server Hashtable holding a "title" array and "data" rows, merge each row column
 * by column into the cached record, and then call the record's Create or Save. Two lists of
 * enabled info and schedule ids are kept in step with those merges, and getSuitableEventSchList
 * reads them to pick schedules for a client version and day.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelbeTia.Models.DB;
using SQLite;

namespace EvdaFen.SelbeTia.LoopEvent
{
	public class LoopEventManager
	{
        /// <summary>
        /// Caches keyed by EId, EsId and EventId respectively; the Update methods put new records
        /// here before filling them, so lookups and updates share the same objects.
        /// </summary>
        private Dictionary<int, EventInfo>      eventInfoList = new Dictionary<int, EventInfo>();
        private Dictionary<int, EventSchedule>  eventSchList = new Dictionary<int, EventSchedule>();
        private Dictionary<int, EventRank>      eventRankList = new Dictionary<int, EventRank>();

        //储存每个alist的最大的lastupdate时间戳，下次更新server上server比相应时间戳新的数据
        private int eventInfoLastestUpdate = 0;
        private int eventSchLastestUpdate = 0;
        private int eventRankLastestUpdate = 0;

        //储存了启动中的事件，用于从esList中取正确的时间段（一个Event可以有多个时间段的导入）
        private List<int> enableEventInfoIdList = new List<int>();
        private List<int> enableEventSchIdList = new List<int>();

        //构造初始化，将资料在旗下保存
        public LoopEventManager()
		{
			// Each table is read in full; Dictionary.Add throws on a repeated key, so ids must be
			// unique within each table.
			var db = GlobalData.GetDB ();
			var infoTable = db.Table<EventInfo> ();
			var eiList = infoTable.ToList ();
			foreach (var record in eiList) {
				eventInfoList.Add (record.EId, record);

                // Enable is kept as text, and only the exact string "true" counts as enabled.
                if (record.Enable == "true")
                {
                    enableEventInfoIdList.Add(record.EId);
                }

				// This is a running maximum; on an empty table it stays 0, so the next sync would
				// ask for every server row newer than 0.
				if(record.LastUpdate > eventInfoLastestUpdate){
					eventInfoLastestUpdate = record.LastUpdate;
				}
			}

			var scheduleTable = db.Table<EventSchedule> ();
			var esList = scheduleTable.ToList ();
			foreach (var record in esList) {
				eventSchList.Add (record.EsId, record);

                if (record.Enable == "true")
                {
                    enableEventSchIdList.Add(record.EsId);
                }

				if(record.LastUpdate > eventSchLastestUpdate){
					eventSchLastestUpdate = record.LastUpdate;
				}
			}

			var rankTable = db.Table<EventRank> ();
			var erList = rankTable.ToList ();
			foreach (var record in erList) {
				// Each event has at most one rank record, and ranks have no enabled list.
				eventRankList.Add (record.EventId, record);

				if(record.LastUpdate > eventRankLastestUpdate){
					eventRankLastestUpdate = record.LastUpdate;
				}
			}
		}

        //给外部取用资料
        public EventInfo GetEventInfo(int eid)
        {
            // Returns null when the id is absent; the Update methods use that null to decide
            // between creating and saving.
            if (eventInfoList.ContainsKey(eid))
            {
                return eventInfoList[eid];
            }

            return null;
        }

        public EventSchedule GetEventSchedule(int esid)
        {
            if (eventSchList.ContainsKey(esid))
            {
                return eventSchList[esid];
            }

            return null;
        }

        public EventRank GetEventRank(int eid)
        {
            if (eventRankList.ContainsKey(eid))
            {
                return eventRankList[eid];
            }

            return null;
        }

        //查看是否玩过任何事件
        public bool HasJoinAnyEvent
        {
            // Counts only cached ranks, so ids dropped through RemoveEventRankFromList no longer
            // count.
            get { return eventRankList.Count > 0; }
        }

        //移除事件排名
        public void RemoveEventRankFromList(int eid)
        {
            // Changes only the cache; UpdateEventRank deletes the stored row separately with
            // record.Remove().
            if (eventRankList.ContainsKey(eid))
            {
                eventRankList.Remove(eid);
                return;
            }
        }

        //取用lastUpdate
        public int EventInfoLastUpdate
		{
			// These values only ever rise during the object's life, because every write to them
			// comes after a greater-than check.
			get { return eventInfoLastestUpdate; }
		}
		public int EventScheduleLastUpdate
		{
			get { return eventSchLastestUpdate; }
		}
		public int EventRankLastUpdate
		{
			get { return eventRankLastestUpdate; }
		}

        //更新事件信息
        public void UpdateEventInfo(Hashtable data, bool onlyDoTheFirstOne = false)
        {
            // Input without both keys is ignored without any error.
            if (data == null || !data.ContainsKey("data") || !data.ContainsKey("title"))
            {
                return;
            }

            // Each row is an ArrayList of strings whose cells line up by index with titleMapList.
            // For example, title [x, "enable", "last_update"] with row ["7", "true", "1200"] gives
            // record 7 with Enable "true" and LastUpdate 1200.
            ArrayList dataMapList = data["data"] as ArrayList;//记录里的一行row
            ArrayList titleMapList = data["title"] as ArrayList;//表头信息
            int dataNum = 0;

            foreach (ArrayList dataMap in dataMapList)
            {
                // Titles are read at the same index as the cells, so the title list must be at
                // least as long as each row or the indexer throws.
                dataNum = dataMap.Count;

                // Column 0 is always the id; a non-numeric or non-string cell makes int.Parse
                // throw and stops the loop partway.
                int eid = int.Parse(dataMap[0] as string);

                EventInfo record = GetEventInfo(eid);

                bool bIsCreateNew = false;
                if (record == null)
                {
                    record = new EventInfo();
                    record.EId = eid;
                    eventInfoList.Add(eid, record);
                    bIsCreateNew = true;
                }

                for (int i = 1; i < dataNum; i++)
                {
                    string str = dataMap[i] as string;
                    string title = titleMapList[i] as string;

                    // Null titles are skipped, and titles the switch does not know, including the
                    // one for column 0, fall through and are ignored.
                    if (title == null)
                    {
                        continue;
                    }

                    switch (title)
                    {
                        case "enable":
                            // The id list changes only when the value differs or the record is
                            // new, and the Contains checks keep each id in it at most once. For
                            // example, an existing "true" record receiving "false" is removed; a
                            // new record receiving "false" is not in the list, so nothing happens.
                            if (record.Enable != str || bIsCreateNew){
                                if (str == "true") {
                                    if (!enableEventInfoIdList.Contains(record.EId)){
                                        enableEventInfoIdList.Add(record.EId);
                                    }
                                }else{
                                    if (enableEventInfoIdList.Contains(record.EId)){
                                        enableEventInfoIdList.Remove(record.EId);
                                    }
                                }
                            }

                                // Enable is written in every case, even when the list was left
                                // unchanged.
                                record.Enable = str;
                                break;
                        case "platform":
                            record.Platform = str;
                            break;
                        case "version_type":
                            record.VersionType = str;
                            break;
                        case "e_title":
                            record.ETitle = str;
                            break;
                        case "e_content":
                            record.EContent = str;
                            break;
                        case "e_desc":
                            record.EDesc = str;
                            break;
                        case "app":
                            record.App = str;
                            break;
                        case "e_info":
                            record.EInfo = str;
                            break;
                        case "version_info":
                            record.VersionInfo = str;
                            break;
                        case "last_update":
                            // Raising the running maximum here means the next sync uses the newest
                            // timestamp from this batch.
                            record.LastUpdate = int.Parse(str);
                            if (record.LastUpdate > eventInfoLastestUpdate)
                            {
                                eventInfoLastestUpdate = record.LastUpdate;
                            }
                            break;
                        case "condition":
                            record.Condition = str;
                            break;
                        case "prize":
                            record.Prize = str;
                            break;
                    }
                }

                // A record found neither in the cache nor the constructor's load is inserted; any
                // other record is updated in place.
                if (bIsCreateNew)
                {
                    record.Create();
                }
                else
                {
                    record.Save();
                }

                // With this flag only the first row is applied and the rest of the batch is
                // dropped.
                if (onlyDoTheFirstOne)
                {
                    break;
                }
            }
        }

		//更新事件时间
		public void UpdateEventSch(Hashtable data, bool onlyDoTheFirstOne = false)
		{
            if (data == null || !data.ContainsKey("data") || !data.ContainsKey("title"))
            {
                return;
            }

            ArrayList dataMapList = data["data"] as ArrayList;
			ArrayList titleMapList = data["title"] as ArrayList;
			int dataNum = 0;

			foreach (ArrayList dataMap in dataMapList) {
				dataNum = dataMap.Count;

                // Same row layout as UpdateEventInfo, with the schedule id in column 0.
                int esid = int.Parse(dataMap[0] as string);

                EventSchedule record = GetEventSchedule(esid);

                bool bIsCreateNew = false;
                if (record == null) {
                    record = new EventSchedule();
                    record.EsId = esid;
                    eventSchList.Add(esid, record);
                    bIsCreateNew = true;
                }

                for (int i = 1; i < dataNum; i++) {
					string str = dataMap[i] as string;
					string title = titleMapList[i] as string;

                    if (title == null)
					{
						continue;
					}

					switch (title) {
                    // This links the schedule to its EventInfo; getSuitableEventSchList needs that
                    // event to be enabled before the schedule can be used.
                    case "e_id":
                        record.EId = int.Parse(str);
                        break;
					case "enable":
                            // Same rule as for event info: the list changes only on a real change
                            // or a new record, and it never holds duplicates.
                            if (record.Enable != str || bIsCreateNew)
                            {
                                if (str == "true")
                                {
                                    if (!enableEventSchIdList.Contains(record.EsId))
                                    {
                                        enableEventSchIdList.Add(record.EsId);
                                    }
                                }
                                else {
                                    if (enableEventSchIdList.Contains(record.EsId))
                                    {
                                        enableEventSchIdList.Remove(record.EsId);
                                    }
                                }
                            }

                            record.Enable = str;
						break;
					case "period_type":
						record.PeriodType = str;
						break;
					case "start_date":
						// Convert.ToDateTime parses with the current culture and throws
						// FormatException on bad text; a null cell gives DateTime.MinValue.
						record.StartDate = Convert.ToDateTime(str);
						break;
					case "end_date":
						record.EndDate = Convert.ToDateTime(str);
						break;
					case "period_info":
						record.PeriodInfo = str;
						break;
					case "last_update":
                            record.LastUpdate = int.Parse(str);
							// Keeps eventSchLastestUpdate at the largest schedule timestamp seen.
							if(record.LastUpdate > eventSchLastestUpdate){
								eventSchLastestUpdate = record.LastUpdate;
							}
						break;
					case "reset_type":
						record.ResetType = str;
						break;
					}
				}

                if (bIsCreateNew)
                {
                    record.Create();
                }
                else
                {
                    record.Save();
                }

                if (onlyDoTheFirstOne) {
                    break;
                }
            }
        }

        //更新事件排名数据
        public void UpdateEventRank(Hashtable data, bool onlyDoTheFirstOne = false)
        {
            if (data == null || !data.ContainsKey("data") || !data.ContainsKey("title"))
            {
                return;
            }

            ArrayList dataMapList = data["data"] as ArrayList;
            ArrayList titleMapList = data["title"] as ArrayList;
            int dataNum = 0;

            foreach (ArrayList dataMap in dataMapList)
            {
                dataNum = dataMap.Count;

                // Rank rows are keyed by event id, the same key used for the rank cache.
                int eid = int.Parse(dataMap[0] as string);

                EventRank record = GetEventRank(eid);

                bool bIsCreateNew = false;
                if (record == null)
                {
                    record = new EventRank();
                    record.EventId = eid;
                    eventRankList.Add(eid, record);
                    bIsCreateNew = true;
                }

                for (int i = 1; i < dataNum; i++)
                {
                    string str = dataMap[i] as string;
                    string title = titleMapList[i] as string;

                    if (title == null)
                    {
                        continue;
                    }

                    switch (title)
                    {
                        case "win":
                            // Numeric columns go through int.Parse, so an empty or non-numeric
                            // cell throws and leaves later rows unprocessed.
                            record.Win = int.Parse(str);
                            break;
                        case "lost":
                            record.Lost = int.Parse(str);
                            break;
                        case "pic":
                            record.ResultPic = str;
                            break;
                        case "rank_data":
                            record.RankData = str;
                            break;
                        case "rank_score":
                            record.RankScore = int.Parse(str);
                            break;
                        case "result_score":
                            record.ResultScore = int.Parse(str);
                            break;
                        case "last_update":
                            record.LastUpdate = int.Parse(str);
                            if (record.LastUpdate > eventRankLastestUpdate)
                            {
                                eventRankLastestUpdate = record.LastUpdate;
                            }
                            break;
                    }
                }

                // Create or Save runs once per row, after all of that row's columns are applied.
                if (bIsCreateNew)
                {
                    record.Create();
                }
                else
                {
                    record.Save();
                }

                if (onlyDoTheFirstOne)
                {
                    break;
                }
            }

            //处理需要清除的事件排名
            if (!onlyDoTheFirstOne)
            {
                if (data.ContainsKey("reset_eids"))
                {
                    ArrayList resetEventIds = data["reset_eids"] as ArrayList;


                    // Each element is cast to string by the foreach, so a non-string entry throws.
                    foreach (string eidStr in resetEventIds)
                    {
                        int eid = int.Parse(eidStr);
                        EventRank record = GetEventRank(eid);

                        // Ids with no cached rank are skipped; for the rest, the cache entry is
                        // dropped first and then the stored row is removed.
                        if (record != null)
                        {
                            RemoveEventRankFromList(eid);
                            record.Remove();
                        }
                    }
                }
            }
        }


        //取得适用于当前时间和版本的事件时间
        public ArrayList getSuitableEventSchList(string version, DateTime nowTime)
		{
			// nowTime is cut to midnight, so a schedule whose EndDate is later on the same day
			// counts as not yet ended for that whole day. Only the end date is checked here;
			// StartDate is not compared.
			DateTime now = new DateTime (nowTime.Year, nowTime.Month, nowTime.Day);
			// Holds event ids that already passed the version check, so later schedules of the
			// same event skip it.
			ArrayList checkedEventIds = new ArrayList ();
			ArrayList suitableEvent = new ArrayList ();

           	// Walks the enabled schedule ids in list order: constructor load order first, then ids
           	// appended by UpdateEventSch.
           	foreach (int esId in enableEventSchIdList) {
                EventSchedule evSch = GetEventSchedule(esId);

            // A schedule is used only if it is cached and its event id is in the enabled event
            // list.
            if (evSch != null && enableEventInfoIdList.Contains(evSch.EId)) //如果这个事件时间段是打开的而且对应的事件也是打开的
                {
					if (DateTime.Compare (now, evSch.EndDate) > 0) {
						continue;
					}

					// The event already passed, so this schedule is added without reparsing
					// VersionInfo.
					if (checkedEventIds.Contains (evSch.EId)) {
						suitableEvent.Add(new EventObject (GetEventInfo(evSch.EId), evSch));
						continue;
					}

                    EventInfo evInfo = GetEventInfo(evSch.EId);

                    if (evInfo != null)
                    {
						// "version_all" accepts any client version; other VersionType values that
						// match no branch are never returned.
						if (evInfo.VersionType == "version_all") {
                            checkedEventIds.Add(evInfo.EId); //记录已经取出的事件Id
                            suitableEvent.Add(new EventObject (evInfo, evSch));
						} else if (evInfo.VersionType == "version_start") {
							// VersionInfo is JSON text; the event is kept when
							// GlobalData.VersionCompare(version, start_version) is not negative.
							// If it fails, the id is not recorded, so each later schedule of that
							// event repeats the check.
							Hashtable versionInfoData = GlobalData.GetJsonData(evInfo.VersionInfo);
							if (versionInfoData != null && versionInfoData.ContainsKey("start_version")) {
								string startVersion = versionInfoData ["start_version"] as string;

								if (GlobalData.VersionCompare (version, startVersion) >= 0) {
									suitableEvent.Add(new EventObject (evInfo, evSch));
									checkedEventIds.Add (evInfo.EId); //记录已经取出的事件Id
								}
							}
						} else if (evInfo.VersionType == "version_range") {
							// Both ends of the range are inclusive: the compare with start_version
							// must be non-negative and the compare with end_version non-positive,
							// and both keys must be present.
							Hashtable versionInfoData = GlobalData.GetJsonData(evInfo.VersionInfo);
							if (versionInfoData != null && versionInfoData.ContainsKey("start_version") && versionInfoData.ContainsKey("end_version")) {
								string startVersion = versionInfoData ["start_version"] as string;
								string endVersion = versionInfoData ["end_version"] as string;

								if (GlobalData.VersionCompare (version, startVersion) >= 0 && GlobalData.VersionCompare (version, endVersion) <= 0) {
									suitableEvent.Add(new EventObject (evInfo, evSch));
									checkedEventIds.Add (evInfo.EId); //记录已经取出的事件Id
								}
							}
						}
                    }
				}
			}

			// The result is an ArrayList of EventObject, one per accepted schedule, so one event
			// can appear several times with different schedules.
			return suitableEvent;
		}
    } //end. class LoopEventManager
} //end. namespace EvdaFen.SelbeTia.LoopEvent
