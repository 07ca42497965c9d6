/*
 * Maps one selbetia_user row: an auto-incremented id, account and device fields, and a ProfilePic
 * path built from the id.
 */
using UnityEngine;
using SQLite;

namespace SelbeTia.Models.DB
{
    [Table("selbetia_user")]
    public class SelbeTiaUser
    {
        /// <summary>
        /// AutoIncrement lets SQLite assign the id on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Column("selbetia_user_id")]
        public int SelbeTiaUserId { get; set; }

        [Indexed]
        [Column("facebook_user_id")]
        public string FacebookUserId { get; set; }

        [Column("device_unique_id")]
        public string DeviceUniqueId { get; set; }

        [Column("auto_generate_name")]
        public string AutoGenerateName { get; set; }

        [Indexed]
        [Column("is_registered")]
        public string IsRegistered { get; set; }

        [Column("username")]
        public string Username { get; set; }

        [Indexed]
        [Column("username_changed")]
        public string UsernameChanged { get; set; }

        [Column("password")]
        public string Password { get; set; }

        [Column("email")]
        public string Email { get; set; }

        [Column("status")]
        public string Status { get; set; }

        /// <summary>
        /// Builds a relative path from the user id, so user 42 gives "42/pro_pic.jpg". The path
        /// follows the id, so it changes once an id is assigned on insert.
        /// </summary>
        public string ProfilePic
        {
            get
            {
                return string.Format("{0}/pro_pic.jpg", SelbeTiaUserId);
            }
        }

        [Indexed]
        [Column("email_confirmation")]
        public string EmailConfirmation { get; set; }
    }

}
