/*
 * Maps customer_name, which pairs an integer id with a name string. Rows can be built by property
 * name through the IDataSetter methods, of which only SetInt and SetString do anything.
 */
using SQLite;
using System;
using EvdaFen.Data;

namespace SellaZo.Models.DB
{
    [Table("customer_name")]
    public class CustomerName : IDataAccessObject, IDataSetter
    {
        /// <summary>
        /// There is no AutoIncrement, so ids come from the data rather than from SQLite, and a
        /// duplicate id violates the primary key.
        /// </summary>
        [Column("customer_name_id")]
        [PrimaryKey]
        public int CustomerNameId { get; set; }
        /// <summary>
        /// The only text field. It stays null on a new object until SetString("Name", ...) or the
        /// ORM fills it.
        /// </summary>
        [Column("name")]
        public string Name { get; set; }
        
        /// <summary>
        /// Only "CustomerNameId" is recognised. Any other name, including the column name
        /// "customer_name_id", is ignored.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "CustomerNameId":
                    CustomerNameId = value;
                    break;
            }
        }
        
        /// <summary>
        /// An empty switch, so float values never reach the object, and the same holds for the
        /// other empty setters below.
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
        /// Name is assigned exactly as given, null included. Nothing here trims or checks it.
        /// </summary>
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "Name":
                    Name = value;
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
