/*
 * Maps one row of the user_task table: a task id, its state string and two counters. The five
 * constants are the state strings the State column holds, and State is indexed so rows can be
 * looked up by state. Values come in through the property setters, which skip equal values and
 * report changes (except for the key) to RaisePropertyChanged. They can also come in through
 * SetInt and SetString, which write the fields by property name with no comparison or
 * notification.
 */
using System;
using System.ComponentModel;

using SQLite;
using SellaZo.Services;

using EvdaFen.Data;

namespace SellaZo.Models.DB
{
    [Table("user_task")]
    public class UserTask : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        #region Constants
        /// <summary>
        /// State stores these as plain text, so any other spelling read from a row is kept as it is
        /// and matches none of them.
        /// </summary>
        public const string Hidden = "hidden";
        public const string NotAccepted = "not_accepted";
        public const string NewTask = "new_task";
        public const string Started = "started";
        public const string Finished = "finished";
        #endregion

        #region Properties

        private int _TaskId;
        [PrimaryKey, Column("task_id")]
        public int TaskId
        {
            get { return _TaskId; }
            set
            {
                if (_TaskId != value)
                {
                    _TaskId = value;
                }
            }
        }

        /// <summary>
        /// The setter compares with string inequality, which is ordinal and null-safe. Setting null
        /// over null, or the same text again, raises nothing.
        /// </summary>
        private string _State;
        [Indexed, Column("state")]
        public string State
        {
            get { return _State; }
            set
            {
                if (_State != value)
                {
                    _State = value;
                    this.RaisePropertyChanged("State", PropertyChanged);
                }
            }
        }

        private int _FulfillCount;
        [Column("fulfill_count")]
        public int FulfillCount
        {
            get { return _FulfillCount; }
            set
            {
                if (_FulfillCount != value)
                {
                    _FulfillCount = value;
                    this.RaisePropertyChanged("FulfillCount", PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Counter with no bounds check here, so negative values are accepted as given.
        /// </summary>
        private int _SuccessAssistTaskCount;
        [Column("success_assist_task_count")]
        public int SuccessAssistTaskCount
        {
            get { return _SuccessAssistTaskCount; }
            set
            {
                if (_SuccessAssistTaskCount != value)
                {
                    _SuccessAssistTaskCount = value;
                    this.RaisePropertyChanged("SuccessAssistTaskCount", PropertyChanged);
                }
            }
        }


        #endregion




        #region Method

        /// <summary>
        /// Keys are property names such as "FulfillCount". A column name like "fulfill_count", or
        /// any unknown name, falls through and the value is dropped.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "TaskId":
                    _TaskId = value;
                    break;
                case "FulfillCount":
                    _FulfillCount = value;
                    break;
                case "SuccessAssistTaskCount":
                    _SuccessAssistTaskCount = value;
                    break;
            }
        }

        /// <summary>
        /// State is the only string column, and null is stored as given.
        /// </summary>
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "State":
                    _State = value;
                    break;
            }
        }

        /// <summary>
        /// The remaining typed setters are empty because this class has no columns of those types.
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
    }
}
