/*
 * Maps one row of user_vip_reward_item: an auto-assigned row id, a VIP level, and an item given as
 * a type string, an item id and a quantity. Values load through SetInt and SetString by property
 * name without change events. The public setters skip equal values and report changes, except for
 * the id. The two static methods marked Obsolete only forward to UserUnlockItem, so conversions
 * between type strings and UnlockTypeEnum behave exactly as they do there.
 */
using System;
using System.ComponentModel;

using SQLite;
using SellaZo.Services;

using EvdaFen.Data;

namespace SellaZo.Models.DB
{
    [Table("user_vip_reward_item")]
    public class UserVIPRewardItem : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// AutoIncrement lets sqlite-net assign the id on insert. The setter raises no change
        /// event.
        /// </summary>
        private int _UserVIPRewardItemId;
        [PrimaryKey, AutoIncrement, Column("user_vip_reward_item_id")]
        public int UserVIPRewardItemId
        {
            get { return _UserVIPRewardItemId; }
            set
            {
                if (_UserVIPRewardItemId != value)
                {
                    _UserVIPRewardItemId = value;
                }
            }
        }

        private int _VIPLevel;
        [Column("vip_level")]
        public int VIPLevel
        {
            get { return _VIPLevel; }
            set
            {
                if (_VIPLevel != value)
                {
                    _VIPLevel = value;
                    this.RaisePropertyChanged("VIPLevel", PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Free text with no constants in this class. Nothing here checks it against the
        /// UserUnlockItem type strings.
        /// </summary>
        private string _ItemType;
        [Column("item_type")]
        public string ItemType
        {
            get { return _ItemType; }
            set
            {
                if (_ItemType != value)
                {
                    _ItemType = value;
                    this.RaisePropertyChanged("ItemType", PropertyChanged);
                }
            }
        }

        private int _ItemId;
        [Column("item_id")]
        public int ItemId
        {
            get { return _ItemId; }
            set
            {
                if (_ItemId != value)
                {
                    _ItemId = value;
                    this.RaisePropertyChanged("ItemId", PropertyChanged);
                }
            }
        }

        /// <summary>
        /// No bounds check, so zero or negative quantities are stored as given.
        /// </summary>
        private int _ItemQuantity;
        [Column("item_quantity")]
        public int ItemQuantity
        {
            get { return _ItemQuantity; }
            set
            {
                if (_ItemQuantity != value)
                {
                    _ItemQuantity = value;
                    this.RaisePropertyChanged("ItemQuantity", PropertyChanged);
                }
            }
        }

        #endregion




        #region Method

        /// <summary>
        /// Four int columns keyed by property name, such as "VIPLevel". The column name
        /// "vip_level", or any unknown name, is dropped without error.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "UserVIPRewardItemId":
                    _UserVIPRewardItemId = value;
                    break;
                case "VIPLevel":
                    _VIPLevel= value;
                    break;
                case "ItemId":
                    _ItemId = value;
                    break;
                case "ItemQuantity":
                    _ItemQuantity= value;
                    break;
            }
        }

        /// <summary>
        /// ItemType is the only string column.
        /// </summary>
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "ItemType":
                    _ItemType = value;
                    break;
            }
        }

        /// <summary>
        /// This and the other empty setters below cover types that no column of this class uses, so
        /// calls to them do nothing.
        /// </summary>
        public virtual void SetDateTime(string columnName, DateTime value)
        {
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
        #endregion


        #region INotifyPropertyChanged members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion


        /// <summary>
        /// Forwards unchanged to UserUnlockItem.GetUnlockType, so an enum value without its own
        /// case gives "none" here too.
        /// </summary>
        [Obsolete]
        static public string GetUnlockType(UnlockTypeEnum unlockType)
        {
            return UserUnlockItem.GetUnlockType(unlockType);
        }

        /// <summary>
        /// Forwards to UserUnlockItem.GetUnlockTypeEnum, which uses the one shared static table.
        /// Null or unknown text gives NotSpecified.
        /// </summary>
        [Obsolete]
        static public UnlockTypeEnum GetUnlockTypeEnum(string unlockType)
        {
            return UserUnlockItem.GetUnlockTypeEnum(unlockType);
        }

    }
}
