/*
 * Maps one player_state_record row and adds an in-memory FinishedQuest list parsed from the
 * ExtraParameter JSON. The list is cached on first read and rebuilt after ResetFinishedQuestList,
 * which PlayerStateManager.Update calls when extra_parameter changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SQLite;

namespace SelbeTia.Models.DB
{
    [Table("player_state_record")]
    public class PlayerStateRecord : IDataAccessObject
    {
        [PrimaryKey]
        [Column("psr_id")]
        public int PsrId { get; set; }

        [Indexed]
        [Column("device_id")]
        public int DeviceId { get; set; }

        [Indexed]
        [Column("selbetia_user_id")]
        public int SelbeTiaUserId { get; set; }

        [Column("belong_app")]
        public int BelongApp { get; set; }

        [Column("level")]
        public int Level { get; set; }

        [Indexed]
        [Column("tutorial_finish")]
        public string TutorialFinish { get; set; }


        [Column("extra_parameter")]
        public string ExtraParameter { get; set; }

        [Column("last_update")]
        public int LastUpdate { get; set; }


        /// <summary>
        /// Holds the parsed list; null means it has not been parsed yet.
        /// </summary>
        private List<int> _finishedQuest = null;

        /// <summary>
        /// Reads target_quest from the JSON, so {"target_quest":[3,8]} gives [3, 8]. A null or
        /// empty ExtraParameter, a null result from GetJsonData, or a missing key gives an empty
        /// list. Each item is converted to text and parsed, so 3 and "3" both work.
        /// </summary>
        public List<int> FinishedQuest
        {
            get
            {
                if (_finishedQuest == null)
                {
                    _finishedQuest = new List<int>();
                    if (!string.IsNullOrEmpty(ExtraParameter))
                    {
                        Hashtable ht = global::EvdaFen.SelbeTia.GlobalData.GetJsonData(ExtraParameter);
                        if (ht != null)
                        {
                            if (ht.ContainsKey("target_quest"))
                            {
                                ArrayList arrayList = ht["target_quest"] as ArrayList;
                                for (int i = 0; i < arrayList.Count; i++)
                                {
                                    string qsid = arrayList[i].ToString();
                                    _finishedQuest.Add(int.Parse(qsid));
                                }
                            }
                        }
                    }
                }
                return _finishedQuest;
            }
        }

        /// <summary>
        /// Call this after changing ExtraParameter; otherwise FinishedQuest keeps returning the old
        /// list.
        /// </summary>
        public void ResetFinishedQuestList()
        {
            _finishedQuest = null;
        }

    }
}
