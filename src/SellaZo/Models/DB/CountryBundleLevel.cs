/*
 * Maps country_bundle_level, which holds one row per country code with an integer
 * BundleLevelAhead. It also supports field-by-field loading through IDataSetter, where the string
 * key and the integer arrive through different setters.
 */
using SQLite;
using System;
using EvdaFen.Data;

namespace SellaZo.Models.DB
{
    [Table("country_bundle_level")]
    public class CountryBundleLevel : IDataAccessObject, IDataSetter
    {
        /// <summary>
        /// A string primary key without AutoIncrement, so every row must carry its own unique code.
        /// Inserting a second row with the same code fails on the primary key constraint.
        /// </summary>
        [Column("country_code")]
        [PrimaryKey]
        public string CountryCode { get; set; }
        /// <summary>
        /// Stays 0 if the loader never supplies it.
        /// </summary>
        [Column("bundle_level_ahead")]
        public int BundleLevelAhead { get; set; }
        
        /// <summary>
        /// Only BundleLevelAhead is handled here. The key, CountryCode, is set through SetString,
        /// so a loader must call both to build a full row.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "BundleLevelAhead":
                    BundleLevelAhead = value;
                    break;
            }
        }
        
        /// <summary>
        /// Every other typed setter in this class is an empty switch and ignores its input.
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
        /// Matches the property name "CountryCode", not the column name "country_code". Other names
        /// are dropped.
        /// </summary>
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "CountryCode":
                    CountryCode = value;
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
