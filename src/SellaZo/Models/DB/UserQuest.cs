/*
 * Models one row of the user_quest table: a quest id, an indexed state string, an end time and a
 * last-update time. The public constants name the state strings this class defines, though State
 * accepts any string. Property setters raise PropertyChanged on real changes, except for the key.
 * The IDataSetter methods fill fields directly by property name with no notification.
 * UpdateLastUpdateGameTime stamps the current UTC time and saves the row in one call.
 */
using SQLite;
using EvdaFen.Data;
using System;
using System.ComponentModel;

namespace SellaZo.Models.DB
{
    [Table("user_quest")]
    public class UserQuest : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        /// <summary>
        /// These are const, so they can serve as case labels in a switch over State.
        /// </summary>
        public const string NewQuest = "new_quest";
        public const string Started = "started";
        public const string Finished = "finished";
        public const string Rewarded = "rewarded";
        public const string FinishWithoutStart = "finish_without_start";
        public const string Outdated = "outdated";
        
        private int _QuestId;
		
        /// <summary>
        /// No AutoIncrement; the quest id is assigned by the caller.
        /// </summary>
        [PrimaryKey, Column("quest_id")]
        public int QuestId
        {
            get
            {
                return this._QuestId;
            }
            // Changes are written silently; no PropertyChanged is raised for the key.
            set
            {
                if (this._QuestId != value)
                {
                    this._QuestId = value;
                }
            }
        }
		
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
                // Equal strings skip the write and the event.
                if (this._State != value)
                {
                    this._State = value;
                    this.RaisePropertyChanged("State", this._PropertyChanged);
                }
            }
        }
		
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
                // DateTime comparison uses ticks only, so a change that affects only Kind is
                // neither written nor announced.
                if (this._EndTime != value)
                {
                    this._EndTime = value;
                    this.RaisePropertyChanged("EndTime", this._PropertyChanged);
                }
            }
        }
		
        private System.DateTime _LastUpdateGameTime;
		
        [Column("last_update_game_time")]
        public System.DateTime LastUpdateGameTime
        {
            get
            {
                return this._LastUpdateGameTime;
            }
            set
            {
                // Same tick-only comparison as EndTime.
                if (this._LastUpdateGameTime != value)
                {
                    this._LastUpdateGameTime = value;
                    this.RaisePropertyChanged("LastUpdateGameTime", this._PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Assigns through the property, so PropertyChanged fires if the time differs, and only
        /// then calls Save; this order means the saved row carries the new time.
        /// </summary>
        public void UpdateLastUpdateGameTime()
        {
            // Uses the wall-clock UTC time at the moment of the call.
            this.LastUpdateGameTime = DateTime.UtcNow;
            this.Save();
        }

		public virtual void SetInt(string columnName, int value)
		{
			switch(columnName)
			{
			// Only "QuestId" is matched; any other name is ignored.
			case @"QuestId": this._QuestId = value; break;
			}
		}
		
		public virtual void SetFloat(string columnName, float value)
		{
			switch(columnName)
			{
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
			}
		}
		
		public virtual void SetString(string columnName, string value)
		{
			switch(columnName)
			{
			// Writes _State directly, bypassing the change check and the event.
			case @"State": this._State = value; break;
			}
		}
		
		public virtual void SetDateTime(string columnName, System.DateTime value)
		{
			switch(columnName)
			{
			// Both DateTime columns are loaded here without notification; unknown names fall
			// through and change nothing.
			case @"EndTime": this._EndTime = value; break;
			case @"LastUpdateGameTime": this._LastUpdateGameTime = value; break;
			}
		}
		
		/// <summary>
		/// No byte-sized or other remaining column types exist, so these setters are no-ops.
		/// </summary>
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
        /// Delegate storage for PropertyChanged, used by the State, EndTime and LastUpdateGameTime
        /// setters.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private PropertyChangedEventHandler _PropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Lock-free subscribe: retries Delegate.Combine until CompareExchange finds the field
            // unchanged since it was read.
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
            // Mirror of add using Delegate.Remove; an unsubscribed handler leaves the list as it
            // was.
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
