/*
 * Maps one row of new_quest_state_record: a quest state keyed by its record id and tied to a
 * device, a user and a quest. It also holds an indexed state text, the IsCompletedByRightIq int
 * and a last update stamp.
 */
using UnityEngine;
using SQLite;

namespace SelbeTia.Models.DB
{
    [Table("new_quest_state_record")]
    public class NewQuestStateRecord : IDataAccessObject
    {

        [PrimaryKey]
        [Column("quest_state_record_id")]
        public int QuestStateRecordId { get; set; }

        [Indexed]
        [Column("device_id")]
        public int DeviceId { get; set; }

        [Indexed]
        [Column("selbetia_user_id")]
        public int SelbeTiaUserId { get; set; }

        [Indexed]
        [Column("quest_id")]
        public int QuestId { get; set; }

        [Indexed]
        [Column("state")]
        public string State { get; set; }

        [Column("is_completed_by_right_iq")]
        public int IsCompletedByRightIq { get; set; }

        [Column("last_update")]
        public int LastUpdate { get; set; }

    }
}
