/*
 * Maps the user_contest table: one row per contest, holding the user's vote and submission counts,
 * ranking, total users, a Rewarded value, a submitted path, a free text Meta string and a server
 * record id. ContestId is the primary key without AutoIncrement, so the caller supplies it, and a
 * second insert with the same ContestId violates the key. A loader fills the object through SetInt
 * and SetString, which write backing fields directly and raise no PropertyChanged. Code that
 * assigns through the properties gets a notification for every column except ContestId, and only
 * when the value really changes.
 */
using System;
using System.ComponentModel;
using EvdaFen.Data;
using SQLite;
using System.Collections.Generic;

namespace SellaZo.Models.DB
{
    [Table("user_contest")]
    public class UserContest : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        public UserContest()
        {
        }

        /// <summary>
        /// Shared by all instances and built on the first SetInt call. It maps each int column's
        /// property name to a case number in the switch below, so a name added here needs a
        /// matching case with the same number.
        /// </summary>
        static Dictionary<string, int> SetIntMatching;
        public virtual void SetInt(string columnName, int value)
        {
            // Dictionary lookups throw on a null key, so a null name returns early and is ignored
            // like an unknown one.
            if (columnName == null) return;
            // The capacity of 9 equals the number of entries, so the table is built without
            // resizing.
            if(SetIntMatching == null) SetIntMatching = new Dictionary<string, int>(9) 
            {
                {"ContestId",0},{"VotedCount",1},{"SubmittedCount",2},{"Rewarded",3},
                {"Ranking",4},{"TotalUser",5},{"UserLastUpdate",6},{"ContestLastUpdate",7},
                {"ServerRecordId",8}
            };
            int index;
            // Example: SetInt("Ranking", 3) finds index 4 and writes 3 to _Ranking with no event.
            // A name missing from the table, such as "ranking", skips the switch entirely.
            if (SetIntMatching.TryGetValue(columnName, out index))
            {
                switch (index)
                {
                    case 0: 
                        _ContestId = value;
                        break;
                    case 1: 
                        _VotedCount = value;
                        break;
                    case 2: 
                        _SubmittedCount = value;
                        break;
                    // Rewarded is an int column, so it arrives here; SetBool is empty and never
                    // touches it.
                    case 3: 
                        _Rewarded = value;
                        break;
                    case 4: 
                        _Ranking = value;
                        break;
                    case 5: 
                        _TotalUser = value;
                        break;
                    case 6: 
                        _UserLastUpdate = value;
                        break;
                    case 7: 
                        _ContestLastUpdate = value;
                        break;
                    case 8: 
                        _ServerRecordId = value;
                        break;
                }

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
        /// <summary>
        /// Uses a plain string switch rather than the lookup table; a null name matches no case, so
        /// no guard is needed here.
        /// </summary>
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "SubmittedPath":
                    _SubmittedPath = value;
                    break;
                case "Meta":
                    _Meta = value;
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

        public event PropertyChangedEventHandler PropertyChanged;

        private int _ContestId;

        /// <summary>
        /// Unlike the other user tables there is no AutoIncrement, so the id must be set before
        /// insert. Like the key setters elsewhere, it raises no change notification.
        /// </summary>
        [global::SQLite.PrimaryKey]
        [global::SQLite.Column("contest_id")]
        public int ContestId
        {
            get
            {
                return this._ContestId;
            }
            set
            {
                if (this._ContestId != value)
                {
                    this._ContestId = value;
                }
            }
        }

        private int _VotedCount;

        [global::SQLite.Column("voted_count")]
        public int VotedCount
        {
            get
            {
                return this._VotedCount;
            }
            set
            {
                // Each counter setter compares first, so reassigning VotedCount from 5 to 5 raises
                // nothing, while 5 to 6 raises one notification naming VotedCount.
                if (this._VotedCount != value)
                {
                    this._VotedCount = value;
                    this.RaisePropertyChanged("VotedCount", PropertyChanged);
                }
            }
        }

        private int _SubmittedCount;

        [global::SQLite.Column("submitted_count")]
        public int SubmittedCount
        {
            get
            {
                return this._SubmittedCount;
            }
            set
            {
                if (this._SubmittedCount != value)
                {
                    this._SubmittedCount = value;
                    this.RaisePropertyChanged("SubmittedCount", PropertyChanged);
                }
            }
        }

        private string _SubmittedPath;

        [global::SQLite.Column("submitted_path")]
        public string SubmittedPath
        {
            get
            {
                return this._SubmittedPath;
            }
            set
            {
                // SubmittedPath and Meta start as null on a new object, and a change from null to
                // any string, even an empty one, raises a notification.
                if (this._SubmittedPath != value)
                {
                    this._SubmittedPath = value;
                    this.RaisePropertyChanged("SubmittedPath", PropertyChanged);
                }
            }
        }

        private int _Rewarded;

        [global::SQLite.Column("rewarded")]
        public int Rewarded
        {
            get
            {
                return this._Rewarded;
            }
            set
            {
                if (this._Rewarded != value)
                {
                    this._Rewarded = value;
                    this.RaisePropertyChanged("Rewarded", PropertyChanged);
                }
            }
        }

        private int _Ranking;

        [global::SQLite.Column("ranking")]
        public int Ranking
        {
            get
            {
                return this._Ranking;
            }
            set
            {
                if (this._Ranking != value)
                {
                    this._Ranking = value;
                    this.RaisePropertyChanged("Ranking", PropertyChanged);
                }
            }
        }

        private int _TotalUser;

        [global::SQLite.Column("total_user")]
        public int TotalUser
        {
            get
            {
                return this._TotalUser;
            }
            set
            {
                if (this._TotalUser != value)
                {
                    this._TotalUser = value;
                    this.RaisePropertyChanged("TotalUser", PropertyChanged);
                }
            }
        }

        /// <summary>
        /// UserLastUpdate and ContestLastUpdate are plain ints with no conversion in this class;
        /// their meaning is set by the code that writes them.
        /// </summary>
        private int _UserLastUpdate;

        [global::SQLite.Column("user_last_update")]
        public int UserLastUpdate
        {
            get
            {
                return this._UserLastUpdate;
            }
            set
            {
                if (this._UserLastUpdate != value)
                {
                    this._UserLastUpdate = value;
                    this.RaisePropertyChanged("UserLastUpdate", PropertyChanged);
                }
            }
        }

        private int _ContestLastUpdate;

        [global::SQLite.Column("contest_last_update")]
        public int ContestLastUpdate
        {
            get
            {
                return this._ContestLastUpdate;
            }
            set
            {
                if (this._ContestLastUpdate != value)
                {
                    this._ContestLastUpdate = value;
                    this.RaisePropertyChanged("ContestLastUpdate", PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Stored apart from ContestId, so the local key and the server's record id can differ;
        /// nothing here links or checks the two.
        /// </summary>
        private int _ServerRecordId;

        [global::SQLite.Column("server_record_id")]
        public int ServerRecordId
        {
            get
            {
                return this._ServerRecordId;
            }
            set
            {
                if (this._ServerRecordId != value)
                {
                    this._ServerRecordId = value;
                    this.RaisePropertyChanged("ServerRecordId", PropertyChanged);
                }
            }
        }

        private string _Meta;

        [global::SQLite.Column("meta")]
        public string Meta
        {
            get
            {
                return this._Meta;
            }
            // Meta is stored and compared as a whole string; this class neither parses nor checks
            // its contents.
            set
            {
                if (this._Meta != value)
                {
                    this._Meta = value;
                    this.RaisePropertyChanged("Meta", PropertyChanged);
                }
            }
        }
    }
}
