/*
 * Maps feature_tag, pairing an integer tag id with a display name, and builds the tag's icon path
 * from its id. Fields can also be set by property name through the IDataSetter methods, of which
 * only SetInt and SetString act.
 */
using SQLite;
using System;
using EvdaFen.Data;

namespace SellaZo.Models.DB
{
    [Table("feature_tag")]
    public class FeatureTag : IDataAccessObject, IDataSetter
    {
        /// <summary>
        /// The key is supplied, without AutoIncrement. Both icon paths below depend only on this
        /// value.
        /// </summary>
        [Column("feature_tag_id")]
        [PrimaryKey]
        public int FeatureTagId { get; set; }
        /// <summary>
        /// The text for the tag, which stays null until it is loaded.
        /// </summary>
        [Column("display_name")]
        public string DisplayName { get; set; }
        
        /// <summary>
        /// Both paths are computed on each read and are not stored in a [Column]. FeatureTagId 3
        /// gives "FeatureTag/icon/3.png", which FeatureTagThumbnail turns into
        /// "Images/2x/FeatureTag/icon/3.png".
        /// </summary>
        public string Thumbnail { get { return string.Format("FeatureTag/icon/{0}.png", FeatureTagId); } }
        
        public string FeatureTagThumbnail { get { return string.Format("Images/2x/{0}", Thumbnail); } }
        
        /// <summary>
        /// Only "FeatureTagId" is matched. Column names like "feature_tag_id" and any unknown name
        /// are ignored.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "FeatureTagId":
                    FeatureTagId = value;
                    break;
            }
        }
        
        /// <summary>
        /// Empty, like every other typed setter below except SetString, so values of these types
        /// are dropped.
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
        
        /// <summary>
        /// DisplayName is stored as given. Nothing checks it for null or empty.
        /// </summary>
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "DisplayName":
                    DisplayName = value;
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
