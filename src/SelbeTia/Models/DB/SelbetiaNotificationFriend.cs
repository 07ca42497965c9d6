/*
 * Maps one selbetia_notification_friend row: an auto-incremented id with the message title,
 * content and app text.
 */
using UnityEngine;
using SQLite;

namespace SelbeTia.Models.DB
{
    [Table("selbetia_notification_friend")]
    public class SelbetiaNotificationFriend
    {
        [PrimaryKey, AutoIncrement]
        [Column("selbetia_notification_id")]
        public int SelbetiaNotificationId { get; set; }

        [Column("message_title")]
        public string MessageTitle { get; set; }

        [Column("message_content")]
        public string MessageContent { get; set; }

        [Column("app")]
        public string App { get; set; }


    }

}
