/*
 * Maps one row of the reward_deal_set_content table, which links a reward deal set to one piece of
 * content and a quantity, and exposes that row to the unlock system through IUnlockableElement. A
 * loader fills each instance through the IDataSetter methods. These match on property names such
 * as "ContentId", not on the snake_case column names. Only SetInt and SetString store anything,
 * and a name or type not listed is dropped without error. The unlock id is read straight from
 * ContentId and the unlock type is looked up from ContentTypeName, so both must be set before the
 * row is used for unlocking.
 */
using UnityEngine;
using System.ComponentModel;
using System;

namespace SellaZo.Models.DB
{
    [SQLite.Table("reward_deal_set_content")]
    public class RewardDealSetContent : EvdaFen.Data.IDataAccessObject, SQLite.IDataSetter, INotifyPropertyChanged, IUnlockableElement
    {
        public RewardDealSetContent() { }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void SetInt(string columnName, int value)
        {
            // Four int properties are routed here. ContentTypeName is a string, so it can arrive
            // only through SetString; sending it to SetInt would silently lose it.
            switch (columnName)
            {
            case "RewardDealSetContentId":
                this.RewardDealSetContentId = value;
                break;
            case "RewardDealSetId":
                this.RewardDealSetId = value;
                break;
            case "ContentId":
                this.ContentId = value;
                break;
            case "Quantity":
                this.Quantity = value;
                break;
            }
        }

        public virtual void SetFloat(string columnName, float value)
        {
        }
        
        public virtual void SetDouble(string columnName, double value)
        {
        }

        public virtual void SetBool(string columnName, bool value)
        {
        }
        
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
            case "ContentTypeName":
                this.ContentTypeName = value;
                break;
            }
        }
        
        public virtual void SetDateTime(string columnName, DateTime value)
        {
        }

        public virtual void SetByte(string columnName, byte value)
        {
        }
        
        public virtual void SetSByte(string columnName, sbyte value)
        {
        }
        
        public virtual void SetInt16(string columnName, short value)
        {
        }
        
        public virtual void SetUInt16(string columnName, ushort value)
        {
        }
        
        public virtual void SetUInt32(string columnName, uint value)
        {
        }
        
        public virtual void SetLong(string columnName, long value)
        {
        }
        
        public virtual void SetDecimal(string columnName, decimal value)
        {
        }
        
        public virtual void SetByteArray(string columnName, byte[] value)
        {
        }

        #region Database Access Unit original data

        /// <summary>
        /// AutoIncrement on an int primary key lets sqlite-net assign the id when the row is
        /// inserted, so a new row can leave it at 0.
        /// </summary>
        [SQLite.PrimaryKey]
        [SQLite.AutoIncrement]
        [SQLite.Column("reward_deal_set_content_id")]
        public int RewardDealSetContentId { get; set; }

        [SQLite.Indexed]
        [SQLite.Column("reward_deal_set_id")]
        public int RewardDealSetId { get; set; }

        [SQLite.Column("content_type")]
        public string ContentTypeName { get; set; }

        [SQLite.Column("content_id")]
        public int ContentId { get; set; }

        [SQLite.Column("quantity")]
        public int Quantity { get; set; }

        #endregion

        /// <summary>
        /// The type name is resolved by UserUnlockItem.GetUnlockTypeEnum on every read, so whatever
        /// that method does with a null or unknown name applies here.
        /// </summary>
        UnlockTypeEnum IUnlockableElement.UnlockType { get { return UserUnlockItem.GetUnlockTypeEnum(ContentTypeName); } }

        /// <summary>
        /// Both flags are fixed for every row: content granted this way never needs a dressup
        /// purchase and is always reported as hidden.
        /// </summary>
        public bool RequiresPurchaseInDressup { get { return false; } }

        public bool IsHidden { get { return true; } }

        int IUnlockableElement.UnlockId { get { return ContentId; } }
    }
}
