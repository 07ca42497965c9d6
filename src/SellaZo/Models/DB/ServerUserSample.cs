/*
 * Maps a row of the server_user_sample table: a generated table id plus device identifiers, a
 * platform id, a name and a free-form ExtraData string. Values arrive through the IDataSetter
 * methods, keyed by property name. SetInt handles only TableId, SetString handles the five text
 * properties, and every other setter discards its input.
 */
using System;

namespace SellaZo.Models.DB
{
    [SQLite.Table("server_user_sample")]
    public class ServerUserSample : EvdaFen.Data.IDataAccessObject, SQLite.IDataSetter
    {
        public ServerUserSample() { }

        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "TableId":
                    this.TableId = value;
                    break;
            }
        }

        public virtual void SetFloat(string columnName, float value) { }
        public virtual void SetDouble(string columnName, double value) { }
        public virtual void SetBool(string columnName, bool value) { }
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "DeviceUniqueId":
                    this.DeviceUniqueId = value;
                    break;
                case "DeviceMd5Id":
                    this.DeviceMd5Id = value;
                    break;
                case "PlatformId":
                    this.PlatformId = value;
                    break;
                case "Name":
                    this.Name = value;
                    break;
                case "ExtraData":
                    this.ExtraData = value;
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
        /// TableId is the only int column, and sqlite-net assigns it on insert through
        /// AutoIncrement. None of the other columns is marked indexed or unique here, so the same
        /// device id can appear in several rows.
        /// </summary>
        [SQLite.PrimaryKey]
        [SQLite.AutoIncrement]
        [SQLite.Column("table_id")]
        public int TableId { get; set; }

        [SQLite.Column("device_unique_id")]
        public string DeviceUniqueId { get; set; }

        [SQLite.Column("device_md5_id")]
        public string DeviceMd5Id { get; set; }

        [SQLite.Column("platform_id")]
        public string PlatformId { get; set; }

        [SQLite.Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// ExtraData is kept as an opaque string; nothing in this class parses it.
        /// </summary>
        [SQLite.Column("extra_data")]
        public string ExtraData { get; set; }


        #endregion

    }
}
