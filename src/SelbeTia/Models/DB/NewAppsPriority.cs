/*
 * Maps one app's row in the new_apps_priority table: the id, names, priority, state, per-platform
 * store paths and last update stamp. The state and can_download columns are indexed for queries.
 */
using UnityEngine;
using SQLite;

namespace SelbeTia.Models.DB
{
    [Table("new_apps_priority")]
    public class NewAppsPriority : IDataAccessObject
    {

        /// <summary>
        /// The app id is supplied rather than auto-incremented, so rows keep the ids they are
        /// given.
        /// </summary>
        [PrimaryKey]
        [Column("app_id")]
        public int AppId { get; set; }

        [Column("app_name")]
        public string AppName { get; set; }

        [Column("app_short_form")]
        public string AppShortForm { get; set; }

        [Column("priority")]
        public int Priority { get; set; }

        [Indexed]
        [Column("state")]
        public string State { get; set; }

        [Column("ios_path")]
        public string IosPath { get; set; }

        [Column("android_path")]
        public string AndroidPath { get; set; }

        [Column("kindle_path")]
        public string KindlePath { get; set; }

        [Column("last_update")]
        public int LastUpdate { get; set; }
        /// <summary>
        /// this sign is for the outer link
        /// </summary>
        [Indexed]
        [Column("can_download")]
        public string CanDownload { get; set; }

    }



}
