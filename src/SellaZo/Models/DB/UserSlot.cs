/*
 * Models one row of the user_slot table: a slot id, an indexed product id, a float receive time
 * and a purchase flag. SlotState and Slot are marked Ignore, so sqlite-net maps no column to them;
 * they live only on the object and are not restored when a row is loaded. IsEmpty is derived from
 * SlotState. The IDataSetter methods fill only the stored columns, by property name, without
 * raising PropertyChanged.
 */
using SQLite;
using EvdaFen.Data;
using System.Linq.Expressions;
using System.ComponentModel;

namespace SellaZo.Models.DB
{
    [Table("user_slot")]
    public class UserSlot : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        private int _SlotId;
        /// <summary>
        /// No AutoIncrement, so the slot id comes from the caller.
        /// </summary>
        [PrimaryKey, Column("slot_id")]
        public int SlotId
        {
            get
            {
                return this._SlotId;
            }
            // Key changes are written without notification.
            set
            {
                if (this._SlotId != value)
                {
                    this._SlotId = value;
                }
            }
        }
		
        private int _ProductId;
        /// <summary>
        /// Indexed, so queries that filter slots by product id can use the index.
        /// </summary>
        [Indexed, Column("product_id")]
        public int ProductId
        {
            get
            {
                return this._ProductId;
            }
            set
            {
                // Raises ProductId changes only when the value actually differs.
                if (this._ProductId != value)
                {
                    this._ProductId = value;
                    this.RaisePropertyChanged("ProductId", this._PropertyChanged);
                }
            }
        }
		
        private float _ReceiveTime;
        [Column("receive_time")]
        public float ReceiveTime
        {
            get
            {
                return this._ReceiveTime;
            }
            set
            {
                // Exact float comparison, so any bit-level difference counts as a change; NaN over
                // NaN notifies every time.
                if (this._ReceiveTime != value)
                {
                    this._ReceiveTime = value;
                    this.RaisePropertyChanged("ReceiveTime", this._PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Backing field for RequiresPurchasing, loaded by SetBool.
        /// </summary>
        private bool _RequiresPurchasing;
        [Column("requires_purchasing")]
        public bool RequiresPurchasing
        {
            get
            {
                return this._RequiresPurchasing;
            }
            set
            {
                if(this._RequiresPurchasing != value)
                {
                    this._RequiresPurchasing = value;
                    this.RaisePropertyChanged("RequiresPurchasing", this._PropertyChanged);
                }
            }
        }
		
        /// <summary>
        /// Not restored by any IDataSetter method, so after loading it keeps its default value
        /// until assigned.
        /// </summary>
        private SlotState _SlotState;

        [Ignore]
        public SlotState SlotState
        {
            get
            {
                return this._SlotState;
            }
            // Unlike the other setters, this one has no equality check and raises PropertyChanged
            // on every assignment, even when the value is unchanged. It passes a lambda instead of
            // a name string.
            set
            {
                this._SlotState = value;
                this.RaisePropertyChanged(() => SlotState, this._PropertyChanged);
            }
        }

        /// <summary>
        /// Holds an object that is never saved to the table.
        /// </summary>
        [Ignore]
        public Slot Slot {get;set;}

        [Ignore]
        public bool IsEmpty
        {
            get
            {
                // Counts both the enum's zero value and SlotState.Empty as empty, so a slot whose
                // SlotState was never assigned is empty whichever value Empty has.
                return this.SlotState == 0 || this.SlotState == SlotState.Empty;
            }
        }


		/// <summary>
		/// Loads both int columns by property name; column names such as "slot_id" match nothing.
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
			switch(columnName)
			{
			case @"SlotId": this._SlotId = value; break;
			case @"ProductId": this._ProductId = value; break;
			}
		}
		
		public virtual void SetFloat(string columnName, float value)
		{
			switch(columnName)
			{
			// ReceiveTime is the only float column.
			case @"ReceiveTime": this._ReceiveTime = value; break;
			}
		}
		
		public virtual void SetDouble(string columnName, double value)
		{
			switch(columnName)
			{
			}
		}
		
		public virtual void SetBool(string columnName, bool value)
		{
			switch(columnName)
			{
			// RequiresPurchasing is the only bool column; its field is written without
			// notification.
			case @"RequiresPurchasing": this._RequiresPurchasing = value; break;
			}
		}
		
		/// <summary>
		/// No string or other remaining column types exist, so these setters ignore every call.
		/// </summary>
		public virtual void SetString(string columnName, string value)
		{
			switch(columnName)
			{
			}
		}
		
		public virtual void SetDateTime(string columnName, System.DateTime value)
		{
			switch(columnName)
			{
			}
		}
		
		public virtual void SetByte(string columnName, byte value)
		{
			switch(columnName)
			{
			}
		}
		
		public virtual void SetSByte(string columnName, sbyte value)
		{
			switch(columnName)
			{
			}
		}
		
		public virtual void SetInt16(string columnName, short value)
		{
			switch(columnName)
			{
			}
		}
		
		public virtual void SetUInt16(string columnName, ushort value)
		{
			switch(columnName)
			{
			}
		}
		
		public virtual void SetUInt32(string columnName, uint value)
		{
			switch(columnName)
			{
			}
		}
		
		public virtual void SetLong(string columnName, long value)
		{
			switch(columnName)
			{
			}
		}
		
		public virtual void SetDecimal(string columnName, decimal value)
		{
			switch(columnName)
			{
			}
		}
		
		public virtual void SetByteArray(string columnName, byte[] value)
		{
			switch(columnName)
			{
			}
		}

        /// <summary>
        /// Delegate storage for PropertyChanged, used by the ProductId, ReceiveTime,
        /// RequiresPurchasing and SlotState setters.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private PropertyChangedEventHandler _PropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Lock-free subscribe: CompareExchange stores the combined delegate only if the field
            // is unchanged since it was read, otherwise the loop retries.
            add
            {
                var eventRef = this._PropertyChanged;
                PropertyChangedEventHandler eventRead;
                do
                {
                    eventRead = eventRef;
                    eventRef = System.Threading.Interlocked.CompareExchange(ref this._PropertyChanged, (PropertyChangedEventHandler) System.Delegate.Combine(eventRead, value), eventRef);
                }
                while (eventRef != eventRead);
            }
            // Same retry loop with Delegate.Remove; removing an absent handler leaves the delegate
            // as it was.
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
