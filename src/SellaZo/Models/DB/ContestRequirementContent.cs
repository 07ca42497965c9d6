/*
 * Maps a row of contest_requirement_content: a label with two integer values, tied to a parent
 * contest requirement through ContestRequirementId. Loaders can also fill it by property name
 * through the IDataSetter methods.
 */
using SQLite;
using System;
using EvdaFen.Data;

namespace SellaZo.Models.DB
{
    [Table("contest_requirement_content")]
    public class ContestRequirementContent : IDataAccessObject, IDataSetter
    {
        /// <summary>
        /// The database assigns this key on insert. It is separate from ContestRequirementId below,
        /// which points to the owning requirement.
        /// </summary>
        [Column("contest_requirement_content_id")]
        [PrimaryKey][AutoIncrement]
        public int ContestRequirementContentId { get; set; }
        /// <summary>
        /// Indexed because conditions are looked up by their parent requirement. Many content rows
        /// can share one value.
        /// </summary>
        [Column("contest_requirement_id")]
        [Indexed]
        public int ContestRequirementId { get; set; }
        [Column("label")]
        public string Label { get; set; }
        /// <summary>
        /// IntValue and IntValueOr are independent integers, and each stays 0 when the loader never
        /// sets it.
        /// </summary>
        [Column("int_value")]
        public int IntValue { get; set; }
        [Column("int_value_or")]
        public int IntValueOr { get; set; }
        
        /// <summary>
        /// Matches property names, not column names such as "int_value". Names not listed,
        /// including typos, are silently ignored. Label is the only string and comes through
        /// SetString.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "ContestRequirementContentId":
                    ContestRequirementContentId = value;
                    break;
                case "ContestRequirementId":
                    ContestRequirementId = value;
                    break;
                case "IntValue":
                    IntValue = value;
                    break;
                case "IntValueOr":
                    IntValueOr = value;
                    break;
            }
        }
        
        /// <summary>
        /// This setter and the remaining ones have empty switches, so values of these types never
        /// change the object.
        /// </summary>
        public virtual void SetFloat(string columnName, float value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetDouble(string columnName, double value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetBool(string columnName, bool value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "Label":
                    Label = value;
                    break;
            }
        }
        
        public virtual void SetDateTime(string columnName, DateTime value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetByte(string columnName, byte value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetSByte(string columnName, sbyte value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetInt16(string columnName, Int16 value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetUInt16(string columnName, UInt16 value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetUInt32(string columnName, UInt32 value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetLong(string columnName, long value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetDecimal(string columnName, decimal value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetByteArray(string columnName, byte[] value)
        {
            switch (columnName)
            {
            }
        }
    }
}
