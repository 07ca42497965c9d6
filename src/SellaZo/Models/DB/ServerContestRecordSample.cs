/*
 * Maps one contest record row of the server_contest_record_sample table: per-device vote and win
 * counts, the submitted image path, a reward marker, and platform and brand tags. A loader sets
 * values by property name through the IDataSetter methods. Six int properties go through SetInt
 * and five string properties go through SetString, while all other typed setters do nothing.
 * Dispatch depends on both the name and the type, so a value sent to the wrong setter, such as
 * SubmittedCount through SetInt, is silently lost.
 */
using System;

namespace SellaZo.Models.DB
{
    [SQLite.Table("server_contest_record_sample")]
    public class ServerContestRecordSample : EvdaFen.Data.IDataAccessObject, SQLite.IDataSetter
    {
        public ServerContestRecordSample() { }

        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "RecordId":
                    this.RecordId = value;
                    break;
                case "SelfVotedCount":
                    this.SelfVotedCount = value;
                    break;
                case "OtherVotedCount":
                    this.OtherVotedCount = value;
                    break;
                case "WinCount":
                    this.WinCount = value;
                    break;
                case "Rewarded":
                    this.Rewarded = value;
                    break;
                case "LastUpdate":
                    this.LastUpdate = value;
                    break;
            }
        }

        public virtual void SetFloat(string columnName, float value) { }
        public virtual void SetDouble(string columnName, double value) { }
        public virtual void SetBool(string columnName, bool value) { }
        public virtual void SetString(string columnName, string value)
        {
            // SubmittedCount is stored as text, which is why it is set here and not in SetInt.
            switch (columnName)
            {
                case "UserDeviceId":
                    this.UserDeviceId = value;
                    break;
                case "SubmittedImagePath":
                    this.SubmittedImagePath = value;
                    break;
                case "SubmittedCount":
                    this.SubmittedCount = value;
                    break;
                case "Platform":
                    this.Platform = value;
                    break;
                case "Brand":
                    this.Brand = value;
                    break;

            }
        }

        public virtual void SetDateTime(string columnName, DateTime value) { }
        public virtual void SetByte(string columnName, byte value) { }
        public virtual void SetSByte(string columnName, sbyte value) { }
        public virtual void SetInt16(string columnName, short value) { }
        public virtual void SetUInt16(string columnName, ushort value) { }
        public virtual void SetUInt32(string columnName, uint value) { }
        public virtual void SetLong(string columnName, long value) { }
        public virtual void SetDecimal(string columnName, decimal value) { }
        public virtual void SetByteArray(string columnName, byte[] value) { }

        #region Database Access Unit original data

        /// <summary>
        /// Because of AutoIncrement, sqlite-net generates the id on insert, so a record created in
        /// code can leave it at 0.
        /// </summary>
        [SQLite.PrimaryKey]
        [SQLite.AutoIncrement]
        [SQLite.Column("record_id")]
        public int RecordId { get; set; }

        [SQLite.Column("user_device_id")]
        public string UserDeviceId { get; set; }

        [SQLite.Column("self_voted_count")]
        public int SelfVotedCount { get; set; }

        [SQLite.Column("other_voted_count")]
        public int OtherVotedCount { get; set; }

        [SQLite.Column("win_count")]
        public int WinCount { get; set; }

        [SQLite.Column("submitted_image_path")]
        public string SubmittedImagePath { get; set; }

        [SQLite.Column("submitted_count")]
        public string SubmittedCount { get; set; }

        [SQLite.Column("rewarded")]
        public int Rewarded { get; set; }

        [SQLite.Column("last_update")]
        public int LastUpdate { get; set; }

        /// <summary>
        /// Platform and Brand each get their own index when the table is created, so queries
        /// filtered on either column avoid a full scan.
        /// </summary>
        [SQLite.Indexed]
        [SQLite.Column("platform")]
        public string Platform { get; set; }

        [SQLite.Indexed]
        [SQLite.Column("brand")]
        public string Brand { get; set; }


        #endregion

    }
}
