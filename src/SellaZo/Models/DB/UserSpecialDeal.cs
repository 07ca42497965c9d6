/*
 * Maps one row of the user_special_deal table, keyed by special deal id, with how many were
 * bought, how often and when the deal was last seen, and a stop time. Values arrive in two ways.
 * The public setters skip equal values and, except for the key, pass the property name to
 * RaisePropertyChanged. The typed Set methods write the backing fields directly, with no
 * comparison or notification. The Set methods choose a field by property name, not by the
 * snake_case name in the Column attribute, and they ignore any name they do not know.
 */
using System;
using System.ComponentModel;

using SQLite;
using SellaZo.Services;

using EvdaFen.Data;


namespace SellaZo.Models.DB
{
    [Table("user_special_deal")]
    public class UserSpecialDeal : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Primary key chosen by the caller: it has no AutoIncrement, so the id must be set before
        /// a row is inserted. Its setter raises no change notification.
        /// </summary>
        private int _SpecialDealId;
        [PrimaryKey, Column("special_deal_id")]
        public int SpecialDealId
        {
            get { return _SpecialDealId; }
            set
            {
                if (_SpecialDealId != value)
                {
                    _SpecialDealId = value;
                }
            }
        }

        private int _BoughtQty;
        [Column("bought_qty")]
        public int BoughtQty
        {
            get { return _BoughtQty; }
            set
            {
                if (_BoughtQty != value)
                {
                    _BoughtQty = value;
                    this.RaisePropertyChanged("BoughtQty", PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Count and date of sightings are plain fields. Nothing in this class increments or stamps
        /// them, so callers have to keep them in step.
        /// </summary>
        private int _TotalSeen;
        [Column("total_seen")]
        public int TotalSeen
        {
            get { return _TotalSeen; }
            set
            {
                if (_TotalSeen != value)
                {
                    _TotalSeen = value;
                    this.RaisePropertyChanged("TotalSeen", PropertyChanged);
                }
            }
        }

        private DateTime _LastSeenDate;
        [Column("last_seen_date")]
        public DateTime LastSeenDate
        {
            get { return _LastSeenDate; }
            set
            {
                if (_LastSeenDate != value)
                {
                    _LastSeenDate = value;
                    this.RaisePropertyChanged("LastSeenDate", PropertyChanged);
                }
            }
        }

        private DateTime _StopDateTime;
        [Column("stop_date_time")]
        public DateTime StopDateTime
        {
            get { return _StopDateTime; }
            set
            {
                if (_StopDateTime != value)
                {
                    _StopDateTime = value;
                    this.RaisePropertyChanged("StopDateTime", PropertyChanged);
                }
            }
        }

        #endregion




        #region Method

        /// <summary>
        /// Writes an int by property name, so "SpecialDealId" matches while "special_deal_id" falls
        /// through the switch and is dropped. No notification fires, so listeners see no event for
        /// values set this way.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "SpecialDealId":
                    _SpecialDealId = value;
                    break;
                case "BoughtQty":
                    _BoughtQty = value;
                    break;
                case "TotalSeen":
                    _TotalSeen = value;
                    break;
            }
        }

        /// <summary>
        /// Empty because no column of this class is a string. The same holds for every empty typed
        /// setter below: calls to them have no effect.
        /// </summary>
        public virtual void SetString(string columnName, string value)
        {
        }

        /// <summary>
        /// Covers both DateTime columns. A DateTime that is never set stays at DateTime.MinValue,
        /// the default of the type.
        /// </summary>
        public virtual void SetDateTime(string columnName, DateTime value)
        {
            switch (columnName)
            {
                case "LastSeenDate":
                    _LastSeenDate = value;
                    break;
                case "StopDateTime":
                    _StopDateTime = value;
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
    }
}
