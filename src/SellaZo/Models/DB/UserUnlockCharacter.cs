/*
 * Maps one row of user_unlock_character, which records an unlocked character by its unlock id
 * along with a state, a boutique id and a state end date. The row id is AutoIncrement, so
 * sqlite-net assigns it when the row is inserted. Values load through SetInt and SetDateTime,
 * which write fields by property name without notifying. Each of the three Update methods changes
 * one property through its setter and then calls Save, so a call gives at most one change event
 * and exactly one Save.
 */
using System;
using System.ComponentModel;

using SQLite;
using SellaZo.Services;

using EvdaFen.Data;


namespace SellaZo.Models.DB
{
    [Table("user_unlock_character")]
    public class UserUnlockCharacter : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Assigned by the database on insert, so a new object holds 0 until then. The setter
        /// raises no notification.
        /// </summary>
        private int _UserUnlockCharacterId;
        [PrimaryKey, AutoIncrement, Column("user_unlock_character_id")]
        public int UserUnlockCharacterId
        {
            get { return _UserUnlockCharacterId; }
            set
            {
                if (_UserUnlockCharacterId != value)
                {
                    _UserUnlockCharacterId = value;
                }
            }
        }

        /// <summary>
        /// Indexed so rows can be found by unlock id. The index is not unique, so several rows may
        /// share one id.
        /// </summary>
        private int _UnlockId;
        [Indexed, Column("unlock_id")]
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

        // The states of an unlocked character.
        public const int STATE_ACTIVATED = 1;
        /// <summary>
        /// State is an int and accepts any value; only these two are named here.
        /// </summary>
        public const int STATE_DEACTIVATED = 2;

        private int _State;
        [Column("state")]
        public int State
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

        private int _BoutiqueId;
        [Column("boutique_id")]
        public int BoutiqueId
        {
            get { return _BoutiqueId; }
            set
            {
                if (_BoutiqueId != value)
                {
                    _BoutiqueId = value;
                    this.RaisePropertyChanged("BoutiqueId", PropertyChanged);
                }
            }
        }

        private DateTime _StateEndDate;
        [Column("state_end_date")]
        public DateTime StateEndDate
        {
            get { return _StateEndDate; }
            set
            {
                if (_StateEndDate != value)
                {
                    _StateEndDate = value;
                    this.RaisePropertyChanged("StateEndDate", PropertyChanged);
                }
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Four int columns map here by property name. State is written directly, so a value
        /// outside the two named states is kept without any check.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "UserUnlockCharacterId":
                    _UserUnlockCharacterId = value;
                    break;
                case "UnlockId":
                    _UnlockId = value;
                    break;
                case "State":
                    _State = value;
                    break;
                case "BoutiqueId":
                    _BoutiqueId = value;
                    break;
            }
        }

        public virtual void SetString(string columnName, string value)
        {
        }

        /// <summary>
        /// StateEndDate is the only DateTime column; other names are ignored.
        /// </summary>
        public virtual void SetDateTime(string columnName, DateTime value)
        {
            switch (columnName)
            {
                case "StateEndDate":
                    _StateEndDate = value;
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

        /// <summary>
        /// The default of 1 equals STATE_ACTIVATED, so UpdateState() with no argument activates.
        /// Save runs even when the value is unchanged and the setter raised nothing.
        /// </summary>
        public void UpdateState(int state = 1)
        {
            State = state;
            this.Save();
        }
        /// <summary>
        /// Defaults to 0. Like the other Update methods, it calls Save on every call, whether or
        /// not the value changed.
        /// </summary>
        public void UpdateBoutiqueId(int boutiqueId = 0)
        {
            BoutiqueId = boutiqueId;
            this.Save();
        }
        /// <summary>
        /// Has no default, so the caller must pass the end date. Save follows the assignment.
        /// </summary>
        public void UpdateStateEndDate(DateTime stateEndDate)
        {
            StateEndDate = stateEndDate;
            this.Save();
        }
    }
}
