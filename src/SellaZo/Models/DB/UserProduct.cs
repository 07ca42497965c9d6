/*
 * Models one row of the user_product table, keyed by product id, with two float columns for first
 * order time and first rack time. The float properties raise PropertyChanged when they change; the
 * key does not. SetInt and SetFloat load the fields directly by property name without
 * notification, and the other typed setters ignore all input.
 */
using SQLite;
using EvdaFen.Data;
using System.ComponentModel;

namespace SellaZo.Models.DB
{
    [Table("user_product")]
    public class UserProduct : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        private int _ProductId;
		
        /// <summary>
        /// No AutoIncrement, so the product id is supplied by the caller rather than generated.
        /// </summary>
        [PrimaryKey, Column("product_id")]
        public int ProductId
        {
            get
            {
                return this._ProductId;
            }
            // Skips unchanged values and raises no change event.
            set
            {
                if (this._ProductId != value)
                {
                    this._ProductId = value;
                }
            }
        }
		
        /// <summary>
        /// Backing field for FirstOrderTime; SetFloat writes it directly.
        /// </summary>
        private float _FirstOrderTime;
		
        [Column("first_order_time")]
        public float FirstOrderTime
        {
            get
            {
                return this._FirstOrderTime;
            }
            set
            {
                // Floats are compared exactly: 1.0f to 1.0000001f counts as a change. Because NaN
                // != NaN is true, assigning NaN over NaN raises the event every time.
                if (this._FirstOrderTime != value)
                {
                    this._FirstOrderTime = value;
                    this.RaisePropertyChanged("FirstOrderTime", this._PropertyChanged);
                }
            }
        }
		
        /// <summary>
        /// Backing field for FirstRackTime; it has the same exact-comparison behaviour as
        /// FirstOrderTime.
        /// </summary>
        private float _FirstRackTime;
		
        [Column("first_rack_time")]
        public float FirstRackTime
        {
            get
            {
                return this._FirstRackTime;
            }
            set
            {
                if (this._FirstRackTime != value)
                {
                    this._FirstRackTime = value;
                    this.RaisePropertyChanged("FirstRackTime", this._PropertyChanged);
                }
            }
        }

		/// <summary>
		/// Only "ProductId" is handled; other names, including the column name "product_id", are
		/// ignored.
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
			switch(columnName)
			{
			case @"ProductId": this._ProductId = value; break;
			}
		}
		
		/// <summary>
		/// Both float columns are loaded here by property name, writing the fields without raising
		/// PropertyChanged.
		/// </summary>
		public virtual void SetFloat(string columnName, float value)
		{
			switch(columnName)
			{
			case @"FirstOrderTime": this._FirstOrderTime = value; break;
			case @"FirstRackTime": this._FirstRackTime = value; break;
			}
		}
		
		/// <summary>
		/// No other column types exist, so this and the following setters do nothing.
		/// </summary>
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
			}
		}
		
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
        /// Delegate storage for PropertyChanged, read by the two float setters.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private PropertyChangedEventHandler _PropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Lock-free subscribe: CompareExchange installs the combined delegate only if the
            // field still matches the snapshot, otherwise the loop repeats with the newer value.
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
            // Same loop with Delegate.Remove; removing an absent handler leaves the delegate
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
