/*
 * Maps a row of the achievement table for SQLite. It can also fill itself column by column through
 * the IDataSetter methods. Those methods take the property name rather than the SQL column name
 * and ignore unknown names. Only the int and string setters assign anything; the other typed
 * setters are empty because the class has no fields of those types.
 */
using System;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
    [Table("achievement")]
    public class Achievement : IDataAccessObject, IDataSetter
    {
        public Achievement()
        {
        }
        
        #region Trigger Type
        /// <summary>
        /// Known values for TriggerType; the property itself is a free string, so nothing restricts
        /// it to these.
        /// </summary>
        public const string TriggerLevelUp = "level_up";
        public const string TriggerQuestComplete = "quest_complete";
        #endregion

        #region Public Methods
        /// <summary>
        /// Keys are property names such as "VariableN", not column names like "variable_n". An
        /// unmatched key is skipped silently, so a misspelt name leaves the field at its default.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "AchievementId": this.AchievementId = value; break;
                case "VariableN": this.VariableN = value; break;
                case "ListOrder": this.ListOrder = value; break;
            }
        }
        /// <summary>
        /// Empty because no field has this type; virtual, so a subclass can handle its own columns.
        /// </summary>
        public virtual void SetFloat(string columnName, float value) { }
        public virtual void SetDouble(string columnName, double value) { }
        public virtual void SetBool(string columnName, bool value) { }
        /// <summary>
        /// Same keying as SetInt; TriggerType can receive any string here, not only the constants
        /// above.
        /// </summary>
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "TriggerType": this.TriggerType = value; break;
                case "AchievementName": this.AchievementName = value; break;
                case "Description": this.Description = value; break;
                case "GoogleAchievementIdStr": this.GoogleAchievementIdStr = value; break;
            }
        }
        public virtual void SetDateTime(string columnName, DateTime value) { }
        public virtual void SetByte(string columnName, Byte value) { }
        public virtual void SetSByte(string columnName, SByte value) { }
        public virtual void SetInt16(string columnName, Int16 value) { }
        public virtual void SetUInt16(string columnName, UInt16 value) { }
        public virtual void SetUInt32(string columnName, UInt32 value) { }
        public virtual void SetLong(string columnName, Int64 value) { }
        public virtual void SetDecimal(string columnName, decimal value) { }
        public virtual void SetByteArray(string columnName, Byte[] value) { }
        #endregion

        #region Predefined Fields
        /// <summary>
        /// Marked AutoIncrement, unlike Animation and the layer-conflict table, which require the
        /// key to be given.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("achievement_id")]
        public int AchievementId { get; set; }
        
        [Column("trigger_type")]
        public string TriggerType { get; set; }

        [Column("variable_n")]
        public int VariableN { get; set; }

        [Column("achievement_name")]
        public string AchievementName { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("list_order")]
        public int ListOrder { get; set; }

        [Column("google_achievement_id_str")]
        public string GoogleAchievementIdStr { get; set; }
        #endregion
    }
}
