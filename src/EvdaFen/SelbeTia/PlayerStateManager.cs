/*
 * Keeps an in-memory cache of player state records, loaded from the SQLite table when the
 * singleton is first used and then kept in step with server rows passed to Update. Records are
 * found by record id, or by app id through a second map from app id to record id. It also tracks
 * the highest LastUpdate seen, which SelbeTiaQuest sends back as psrLastUpdate. ResetAllData calls
 * Remove on each cached record and empties both maps and the stamp.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SelbeTia.Models.DB;
using SQLite;

namespace EvdaFen.SelbeTia
{
    class PlayerStateManager
    {


        /// <summary>
        /// Highest LastUpdate among cached records, 0 when none are loaded. The constructor and
        /// Update only ever raise it; the public setter and ResetAllData can set any value.
        /// </summary>
        private int lastestUpdate = 0;

        /// <summary>
        /// Built by the static initializer, so the database load in the constructor runs the first
        /// time the class is used.
        /// </summary>
        private static readonly PlayerStateManager instance = new PlayerStateManager();

        /// <summary>
        /// Maps a record id to its cached record. Lookups return these same instances, and Update
        /// edits and saves them in place.
        /// </summary>
        private Dictionary<int, PlayerStateRecord> playerStateList = new Dictionary<int, PlayerStateRecord>();

        /// <summary>
        /// Maps an app id to a record id, so each app has one record here. During the load the
        /// first row read for an app wins, while Update's belong_app column replaces the entry, so
        /// the last row updated wins.
        /// </summary>
        private Dictionary<int, int> appsPlayerStateList = new Dictionary<int, int>();

        private PlayerStateManager()
        {
            ISQLiteConnection db = GlobalData.GetDB();

            ITableQuery<PlayerStateRecord> psrList = db.Table<PlayerStateRecord>();

            List<PlayerStateRecord> records = System.Linq.Enumerable.ToList<PlayerStateRecord>(psrList);

            foreach (PlayerStateRecord psr in records)
            {
                // A row whose id was already seen is skipped whole, so it neither enters the app
                // map nor raises the stamp.
                if (!playerStateList.ContainsKey(psr.PsrId))
                {
                    playerStateList.Add(psr.PsrId, psr);
                    if (!appsPlayerStateList.ContainsKey(psr.BelongApp))
                    {
                        appsPlayerStateList.Add(psr.BelongApp, psr.PsrId);
                    }
                    if (psr.LastUpdate > lastestUpdate)
                    {
                        lastestUpdate = psr.LastUpdate;
                    }
                }

            }
        }

        /// <summary>
        /// Deletes the database rows and empties the dictionaries, so lookups no longer
        /// return the removed records.
        /// </summary>
        public void ResetAllData()
        {
            foreach (KeyValuePair<int,global::SelbeTia.Models.DB.PlayerStateRecord> kv in playerStateList)
            {
                kv.Value.Remove();
            }
            playerStateList.Clear();
            appsPlayerStateList.Clear();
            // After this reset the next quest-state or event request sends psrLastUpdate 0.
            lastestUpdate = 0;
        }

        public static PlayerStateManager Instance
        {
            get { return instance; }
        }

        public int LastestUpdate
        {
            get { return lastestUpdate; }
            set { lastestUpdate = value; }
        }


        public PlayerStateRecord GetPlayerStateRecord(int psrid)
        {
            PlayerStateRecord ret = null;
            if (playerStateList.ContainsKey(psrid))
            {
                ret = playerStateList[psrid];
            }
            return ret;
        }

        /// <summary>
        /// Does two lookups, app id to record id and then record id to record. Returns null when
        /// the app has no entry or its record id is not cached.
        /// </summary>
        public PlayerStateRecord GetPlayerStateRecordByAppId(int appId)
        {
            PlayerStateRecord ret = null;
            if (appsPlayerStateList.ContainsKey(appId))
            {
                ret = GetPlayerStateRecord(appsPlayerStateList[appId]);
            }
            return ret;
        }

        /// <summary>
        /// Applies a server table: data["title"] holds the column names and data["data"] holds rows
        /// of strings in the same order, with the record id in column 0. Example: titles [id,
        /// level, last_update] with row ["7","3","1200"] load or create record 7, set Level to 3
        /// and LastUpdate to 1200, and raise LastestUpdate to 1200 if it was lower. When
        /// onlyDoTheFirstOne is set, the loop stops after the first row.
        /// </summary>
        public void Update(Hashtable data, bool onlyDoTheFirstOne = false)
        {

            if (data == null || !data.ContainsKey("data") || !data.ContainsKey("title")) { return; }
            Debug.Log("player state update start");
            ArrayList dataList = data["data"] as ArrayList;
            ArrayList titleList = data["title"] as ArrayList;
            int total = 0;
            foreach (ArrayList row in dataList)
            {
                total = row.Count;
                // If the id is not numeric, int.Parse throws and the loop ends; rows before it
                // have already gone through Create or Save.
                int psrId = int.Parse(row[0] as string);
                PlayerStateRecord psr = GetPlayerStateRecord(psrId);
                bool isCreateMode = false;
                if (psr == null)
                {
                    psr = new PlayerStateRecord();
                    psr.PsrId = psrId;
                    isCreateMode = true;
                }
                // Starts at 1 because column 0 holds the id. Titles that no case below matches are
                // skipped.
                for (int i = 1; i < total; i++)
                {
                    string val = row[i] as string;
                    string tit = titleList[i] as string;
                    if (tit == null) { continue; }
                    switch (tit)
                    {
                        case "device_id":
                            psr.DeviceId = int.Parse(val);
                            break;
                        case "selbetia_user_id":
                            psr.SelbeTiaUserId = int.Parse(val);
                            break;
                        case "tutorial_finish":
                            psr.TutorialFinish = val;
                            break;
                        case "belong_app":
                            psr.BelongApp = int.Parse(val);
                            if (appsPlayerStateList.ContainsKey(psr.BelongApp))
                            {
                                appsPlayerStateList[psr.BelongApp] = psr.PsrId;
                            }
                            else
                            {
                                appsPlayerStateList.Add(psr.BelongApp, psr.PsrId);
                            }
                            break;
                        case "level":
                            psr.Level = int.Parse(val);
                            break;
                        case "extra_parameter":
                            psr.ExtraParameter = val;
                            // Drops the cached FinishedQuest list, so the next read parses the new
                            // text.
                            psr.ResetFinishedQuestList();
                            break;
                        case "last_update":
                            psr.LastUpdate = int.Parse(val);
                            if (psr.LastUpdate > lastestUpdate)
                            {
                                lastestUpdate = psr.LastUpdate;
                            }
                            break;
                    }

                }
                // A new record is created in the database first and only then added to the cache.
                // An existing record is saved in place.
                if (isCreateMode)
                {                    
                    psr.Create();
                    playerStateList.Add(psr.PsrId, psr);
                }
                else
                {
                    psr.Save();
                }

                if (onlyDoTheFirstOne)
                {
                    break;
                }

            }

            Debug.Log("player state update end");
        }


    }
}
