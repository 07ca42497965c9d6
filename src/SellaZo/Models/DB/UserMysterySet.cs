/*
 * Models one row of the user_mystery_set table: a set id, an indexed state string and an end time.
 * The key has no AutoIncrement, so its value comes from whoever creates the row. The State and
 * EndTime properties raise PropertyChanged only when their value actually changes. The IDataSetter
 * methods write the backing fields directly and raise nothing, so filling an object from stored
 * data stays silent.
 */
using System.ComponentModel;
using SQLite;
using EvdaFen.Data;

namespace SellaZo.Models.DB
{
    [Table("user_mystery_set")]
    public class UserMysterySet : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for the key; SetInt assigns it directly.
        /// </summary>
        private int _MysterySetId;
        [PrimaryKey, Column("mystery_set_id")]
        public int MysterySetId
        {
            get
            {
                return this._MysterySetId;
            }
            // Skips unchanged values and raises no PropertyChanged, unlike State and EndTime.
            set
            {
                if (this._MysterySetId != value)
                {
                    this._MysterySetId = value;
                }
            }
        }

        /// <summary>
        /// Backing field for State; SetString writes it without notification.
        /// </summary>
        private string _State;
        [Indexed, Column("state")]
        public string State
        {
            get
            {
                return this._State;
            }
            set
            {
                // Equal strings skip both the write and the event.
                if (this._State != value)
                {
                    this._State = value;
                    this.RaisePropertyChanged("State", this._PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Backing field for EndTime.
        /// </summary>
        private System.DateTime _EndTime;
        [Column("end_time")]
        public System.DateTime EndTime
        {
            get
            {
                return this._EndTime;
            }
            set
            {
                // DateTime equality compares ticks only, so two values that differ only in Kind
                // count as equal and raise no event.
                if (this._EndTime != value)
                {
                    this._EndTime = value;
                    this.RaisePropertyChanged("EndTime", this._PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Only the property name "MysterySetId" is handled; any other name, including the column
        /// name "mystery_set_id", is ignored.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
            case @"MysterySetId":
                this._MysterySetId = value;
                break;
            }
        }

        /// <summary>
        /// No float, double or bool columns exist here, so these setters ignore every call.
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
            // Writes _State directly, skipping the equality check and the notification.
            case @"State":
                this._State = value;
                break;
            }
        }

        public virtual void SetDateTime(string columnName, System.DateTime value)
        {
            switch (columnName)
            {
            // EndTime is loaded the same way: the field is assigned without raising
            // PropertyChanged.
            case @"EndTime":
                this._EndTime = value;
                break;
            }
        }

        /// <summary>
        /// The remaining typed setters are empty for the same reason and change nothing.
        /// </summary>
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

        public virtual void SetInt16(string columnName, short value)
        {
            switch (columnName)
            {
            }
        }

        public virtual void SetUInt16(string columnName, ushort value)
        {
            switch (columnName)
            {
            }
        }

        public virtual void SetUInt32(string columnName, uint value)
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

        /// <summary>
        /// Delegate storage for PropertyChanged, passed to RaisePropertyChanged by the State and
        /// EndTime setters.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private PropertyChangedEventHandler _PropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Subscribes without a lock: Delegate.Combine builds the new list, and CompareExchange
            // stores it only if no other thread replaced the field since it was read.
            add
            {
                var eventRef = this._PropertyChanged;
                PropertyChangedEventHandler eventRead;
                do
                {
                    eventRead = eventRef;
                    // On a lost race the returned delegate differs from eventRead, and the loop
                    // retries from that newer value.
                    eventRef = System.Threading.Interlocked.CompareExchange(ref this._PropertyChanged, (PropertyChangedEventHandler) System.Delegate.Combine(eventRead, value), eventRef);
                }
                while (eventRef != eventRead);
            }
            // Mirrors add with Delegate.Remove; a handler that is not subscribed leaves the list
            // unchanged.
            remove
            {
                var eventRef = this._PropertyChanged;
                PropertyChangedEventHandler eventRead;
                do
                {
                    eventRead = eventRef;
                    eventRef = System.Threading.Interlocked.CompareExchange(ref this._PropertyChanged, (PropertyChangedEventHandler) System.Delegate.Remove(eventRead, value), eventRef);
                }
                while (eventRef != eventRead);
            }
        }
    }
}
