/*
 * Maps one row of user_unlock_item, which records one unlocked thing by a type string and an id,
 * plus dress-up, decorating and contest submission times and counters. The type strings are the
 * constants. Two static methods convert between them and UnlockTypeEnum; the string-to-enum
 * direction uses a dictionary built on first use and shared by all instances. As in the other row
 * classes, property setters skip equal values and notify, while the typed Set methods write fields
 * by property name without notifying. The Update and Reset methods stamp times with
 * DateTime.UtcNow or DateTime.MinValue through the setters and then call Save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using SQLite;
using SellaZo.Services;

using EvdaFen.Data;


using UnityEngine;

namespace SellaZo.Models.DB
{
    [Table("user_unlock_item")]
    public class UserUnlockItem : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// GetUnlockType returns NotSpecified for any enum value without its own case. "none" is
        /// not a key in the lookup table, so it converts back to UnlockTypeEnum.NotSpecified only
        /// through the miss path.
        /// </summary>
        public const string NotSpecified = "none";
        public const string Furniture = "furniture";
        public const string Wallpaper = "wallpaper";
        public const string FloorTile = "floor_tile";
        public const string Item = "item";
        public const string Prop = "prop";
        public const string Pose = "pose";
        public const string Occasion = "occasion";
        public const string Expression = "expression";

        #endregion

        #region Properties

        private int _UserUnlockItemId;
        [PrimaryKey, AutoIncrement, Column("user_unlock_item_id")]
        public int UserUnlockItemId
        {
            get { return _UserUnlockItemId; }
            set
            {
                if (_UserUnlockItemId != value)
                {
                    _UserUnlockItemId = value;
                }
            }
        }

        /// <summary>
        /// Indexed so rows can be filtered by type. The value is free text, and GetUnlockTypeEnum
        /// turns any text outside the eight table keys into NotSpecified.
        /// </summary>
        private string _UnlockType;
        [Indexed, Column("unlock_type")]
        public string UnlockType
        {
            get { return _UnlockType; }
            set
            {
                if (_UnlockType != value)
                {
                    _UnlockType = value;
                    this.RaisePropertyChanged("UnlockType", PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Only UnlockType carries an index. UnlockId is a plain column with no uniqueness, so the
        /// same id can be stored under several types.
        /// </summary>
        private int _UnlockId;
        [Column("unlock_id")]
        public int UnlockId
        {
            get { return _UnlockId; }
            set
            {
                if (_UnlockId != value)
                {
                    _UnlockId = value;
                    this.RaisePropertyChanged("UnlockId", PropertyChanged);
                }
            }
        }

        /// <summary>
        /// The Update methods below write these game-time fields in UTC. A row that never had one
        /// set holds DateTime.MinValue.
        /// </summary>
        private DateTime _DressupLastUpdateGameTime;
        [Column("dressup_last_update_game_time")]
        public DateTime DressupLastUpdateGameTime
        {
            get { return _DressupLastUpdateGameTime; }
            set
            {
                if (_DressupLastUpdateGameTime != value)
                {
                    _DressupLastUpdateGameTime = value;
                    this.RaisePropertyChanged("DressupLastUpdateGameTime", PropertyChanged);
                }
            }
        }

        private DateTime _OrderDecorateLastUpdateGameTime;
        [Column("order_decorate_last_update_game_time")]
        public DateTime OrderDecorateLastUpdateGameTime
        {
            get { return _OrderDecorateLastUpdateGameTime; }
            set
            {
                if (_OrderDecorateLastUpdateGameTime != value)
                {
                    _OrderDecorateLastUpdateGameTime = value;
                    this.RaisePropertyChanged("OrderDecorateLastUpdateGameTime", PropertyChanged);
                }
            }
        }

        private DateTime _LastSubmitedGameTime;
        [Column("last_submited_game_time")]
        public DateTime LastSubmitedGameTime
        {
            get { return _LastSubmitedGameTime; }
            set
            {
                if (_LastSubmitedGameTime != value)
                {
                    _LastSubmitedGameTime = value;
                    this.RaisePropertyChanged("LastSubmitedGameTime", PropertyChanged);
                }
            }
        }
        /// <summary>
        /// Only UpdateSubmitedGameTimeAndCount increments this; ResetSubmitedGameTime leaves it
        /// unchanged.
        /// </summary>
        private int _SubmitedCount;
        [Column("submited_count")]
        public int SubmitedCount
        {
            get { return _SubmitedCount; }
            set
            {
                if (_SubmitedCount != value)
                {
                    _SubmitedCount = value;
                    this.RaisePropertyChanged("SubmitedCount", PropertyChanged);
                }
            }
        }

        private int _LastSubmitedContestId;
        [Column("last_submited_contest_id")]
        public int LastSubmitedContestId
        {
            get { return _LastSubmitedContestId; }
            set
            {
                if (_LastSubmitedContestId != value)
                {
                    _LastSubmitedContestId = value;
                    this.RaisePropertyChanged("LastSubmitedContestId", PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Lazy cache for GetUnlockTypeEnum, null until the first call with a non-null argument. It
        /// is static, so one table serves every instance.
        /// </summary>
        static private Dictionary<string, UnlockTypeEnum> _UnlockTypeTable;

        #endregion

        #region Method

        /// <summary>
        /// Int columns map by property name, e.g. "SubmitedCount". The snake_case column name, or
        /// any other name, is ignored, and no change event fires.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "UserUnlockItemId":
                    _UserUnlockItemId = value;
                    break;
                case "UnlockId":
                    _UnlockId = value;
                    break;
                case "SubmitedCount":
                    _SubmitedCount = value;
                    break;
                case "LastSubmitedContestId":
                    _LastSubmitedContestId = value;
                    break;
            }
        }

        /// <summary>
        /// UnlockType is the only string column. The value is stored without being checked against
        /// the constants.
        /// </summary>
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "UnlockType":
                    _UnlockType = value;
                    break;
            }
        }

        /// <summary>
        /// Three DateTime columns, matched by property name like the others.
        /// </summary>
        public virtual void SetDateTime(string columnName, DateTime value)
        {
            switch (columnName)
            {
                case "DressupLastUpdateGameTime":
                    _DressupLastUpdateGameTime = value;
                    break;
                case "OrderDecorateLastUpdateGameTime":
                    _OrderDecorateLastUpdateGameTime = value;
                    break;
                case "LastSubmitedGameTime":
                    _LastSubmitedGameTime = value;
                    break;
            }
        }

        /// <summary>
        /// Empty because this class has no columns of the remaining types, so these calls do
        /// nothing.
        /// </summary>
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
        /// Maps each of the eight named enum members to its constant, so UnlockTypeEnum.FloorTile
        /// gives "floor_tile". Any other value, UnlockTypeEnum.NotSpecified included, falls out of
        /// the switch and yields "none".
        /// </summary>
        static public string GetUnlockType(UnlockTypeEnum unlockType)
        {
            switch (unlockType)
            {
                case UnlockTypeEnum.Furniture: return Furniture;
                case UnlockTypeEnum.Wallpaper: return Wallpaper;
                case UnlockTypeEnum.FloorTile: return FloorTile;
                case UnlockTypeEnum.Item: return Item;
                case UnlockTypeEnum.Prop: return Prop;
                case UnlockTypeEnum.Pose: return Pose;
                case UnlockTypeEnum.Occasion: return Occasion;
                case UnlockTypeEnum.Expression: return Expression;
            }
            return NotSpecified;
        }
        /// <summary>
        /// A null argument returns NotSpecified at once, without building the table. The first
        /// non-null call adds the eight constant-to-enum pairs, and capacity 8 matches that count.
        /// Matching uses the default string comparer, which is case-sensitive: "wallpaper" returns
        /// Wallpaper, while "Wallpaper" or "none" misses and returns NotSpecified.
        /// </summary>
        static public UnlockTypeEnum GetUnlockTypeEnum(string unlockType)
        {
            if (unlockType != null)
            {
                if (_UnlockTypeTable == null)
                {
                    _UnlockTypeTable = new Dictionary<string, UnlockTypeEnum>(8);
                    _UnlockTypeTable.Add(Furniture, UnlockTypeEnum.Furniture);
                    _UnlockTypeTable.Add(Wallpaper, UnlockTypeEnum.Wallpaper);
                    _UnlockTypeTable.Add(FloorTile, UnlockTypeEnum.FloorTile);
                    _UnlockTypeTable.Add(Item, UnlockTypeEnum.Item);
                    _UnlockTypeTable.Add(Prop, UnlockTypeEnum.Prop);
                    _UnlockTypeTable.Add(Pose, UnlockTypeEnum.Pose);
                    _UnlockTypeTable.Add(Occasion, UnlockTypeEnum.Occasion);
                    _UnlockTypeTable.Add(Expression, UnlockTypeEnum.Expression);
                }
                UnlockTypeEnum value;
                if (_UnlockTypeTable.TryGetValue(unlockType, out value))
                    return value;
            }
            return UnlockTypeEnum.NotSpecified;
        }

        /// <summary>
        /// The stamp is UTC, and Save is called after it.
        /// </summary>
        public void UpdateDressupLastUpdateGameTime()
        {
            DressupLastUpdateGameTime = DateTime.UtcNow;
            this.Save();
        }
        public void UpdateOrderDecorateLastUpdateGameTime()
        {
            OrderDecorateLastUpdateGameTime = DateTime.UtcNow;
            this.Save();
        }
        /// <summary>
        /// SubmitedCount is read and written through the property, so the increment raises a
        /// change, e.g. a count of 2 becomes 3. The time, count and contest id are all set before
        /// the single Save, so one Save covers all three.
        /// </summary>
        public void UpdateSubmitedGameTimeAndCount(int contestId)
        {
            LastSubmitedGameTime = DateTime.UtcNow;
            ++SubmitedCount;
            LastSubmitedContestId = contestId;
            this.Save();
        }
        /// <summary>
        /// Sets the time back to DateTime.MinValue, the same value a never-set row holds.
        /// SubmitedCount and LastSubmitedContestId are left unchanged.
        /// </summary>
        public void ResetSubmitedGameTime()
        {
            LastSubmitedGameTime = DateTime.MinValue;
            this.Save();
        }
    }
}
