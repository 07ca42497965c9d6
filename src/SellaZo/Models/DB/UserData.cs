/*
 * Holds a player's stored profile as one sqlite-net row in the user_data table: currencies,
 * experience and level, VIP points, key and ticket counts, reward dates, device and version
 * strings, plus two [Ignore] values that exist only in memory. Each public property setter
 * compares the new value with its backing field and, only when they differ, stores it and raises
 * PropertyChanged, so bound views refresh only on real changes. The SetX methods are a second
 * write path keyed by property name that assigns the backing fields directly and raises no
 * notifications, which suits filling the object from stored data. Both paths share the same
 * backing fields, so a value written through SetX is what the getters and the table mapping then
 * see.
 */
using System;
using System.ComponentModel;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
    /// <summary>
    /// Each stored property carries a Column attribute with a snake_case column name, but the SetX
    /// switch labels use the C# property names, so a caller of SetInt must pass "UserCoin" and not
    /// "user_coin".
    /// </summary>
    [Table("user_data")]
    public class UserData : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by every property setter except UserId, after a real change only; most setters
        /// pass the property name as a string, while the two ignored properties pass it as a
        /// lambda.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region DataContracts

        /// <summary>
        /// sqlite-net treats UserId as an auto-incrementing key, so the database picks its value
        /// when a new row is inserted; this setter raises no PropertyChanged, so no listener hears
        /// of a key change.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        [Column("user_id")]
        public int UserId
        {
            get { return _UserId; }
            set
            {
                if (_UserId == value)
                    return;
                _UserId = value;
            }
        }

        [Column("user_coin")]
        public int UserCoin
        {
            get { return _UserCoin; }
            set
            {
                // The early return on an equal value keeps events to real changes: setting
                // UserCoin from 100 to 100 raises nothing, while 100 to 150 stores 150 and raises
                // one event for "UserCoin".
                if (_UserCoin == value)
                    return;
                _UserCoin = value;
                this.RaisePropertyChanged("UserCoin", PropertyChanged);
            }
        }

        [Column("user_gem")]
        public int UserGem
        {
            get { return _UserGem; }
            set
            {
                if (_UserGem == value)
                    return;
                _UserGem = value;
                this.RaisePropertyChanged("UserGem", PropertyChanged);
            }
        }

        [Column("user_xp")]
        public int UserXp
        {
            get { return _UserXp; }
            set
            {
                if (_UserXp == value)
                    return;
                _UserXp = value;
                this.RaisePropertyChanged("UserXp", PropertyChanged);
            }
        }

        [Column("user_level")]
        public int UserLevel
        {
            get { return _UserLevel; }
            set
            {
                if (_UserLevel == value)
                    return;
                _UserLevel = value;
                this.RaisePropertyChanged("UserLevel", PropertyChanged);
            }
        }

        [Column("user_vip_pt")]
        public int UserVIP_Pt
        {
            get { return _UserVIPPt; }
            set
            {
                if (_UserVIPPt == value)
                    return;
                _UserVIPPt = value;
                // The name raised keeps the underscore of the property, "UserVIP_Pt", not the
                // field spelling _UserVIPPt; listeners that filter by name must use this form, and
                // the same holds for "UserVIP_Level".
                this.RaisePropertyChanged("UserVIP_Pt", PropertyChanged);
            }
        }

        [Column("user_vip_level")]
        public int UserVIP_Level
        {
            get { return _UserVIPLevel; }
            set
            {
                if (_UserVIPLevel == value)
                    return;
                _UserVIPLevel = value;
                this.RaisePropertyChanged("UserVIP_Level", PropertyChanged);
            }
        }

        [Column("game_time")]
        public float GameTime
        {
            get { return _GameTime; }
            set
            {
                // Float comparison is exact, so any changed bit raises an event; NaN never equals
                // itself, so assigning NaN raises PropertyChanged on every write, even when the
                // field already holds NaN.
                if (_GameTime == value)
                    return;
                _GameTime = value;
                this.RaisePropertyChanged("GameTime", PropertyChanged);
            }
        }

        [Column("sign_out_time")]
        public DateTime SignOutTime
        {
            get { return _SignOutTime; }
            set
            {
                // DateTime equality compares ticks only, so a value with the same instant but a
                // different Kind, such as Utc against Local, returns here and the stored Kind
                // stays the old one; the four Next...Date setters below follow the same rule.
                if (_SignOutTime == value)
                    return;
                _SignOutTime = value;
                this.RaisePropertyChanged("SignOutTime", PropertyChanged);
            }
        }

        [Column("is_first_launch")]
        public bool IsFirstLaunch
        {
            get { return _IsFirstLaunch; }
            set
            {
                if (_IsFirstLaunch == value)
                    return;
                _IsFirstLaunch = value;
                this.RaisePropertyChanged("IsFirstLaunch", PropertyChanged);
            }
        }

        [Column("user_key")]
        public int UserKey
        {
            get { return _UserKey; }
            set
            {
                if (_UserKey == value)
                    return;
                _UserKey = value;
                this.RaisePropertyChanged("UserKey", PropertyChanged);
            }
        }

        [Column("user_max_key")]
        public int UserMaxKey
        {
            get { return _UserMaxKey; }
            set
            {
                if (_UserMaxKey == value)
                    return;
                _UserMaxKey = value;
                this.RaisePropertyChanged("UserMaxKey", PropertyChanged);
            }
        }

        [Column("device_id")]
        public String DeviceId
        {
            get { return _DeviceId; }
            set
            {
                // String == compares contents, so a new string with equal text raises nothing, and
                // assigning null over null also returns early.
                if (_DeviceId == value)
                    return;
                _DeviceId = value;
                this.RaisePropertyChanged("DeviceId", PropertyChanged);
            }
        }

        [Column("user_ticket")]
        public int UserTicket
        {
            get { return _UserTicket; }
            set
            {
                if (_UserTicket == value)
                    return;
                _UserTicket = value;
                this.RaisePropertyChanged("UserTicket", PropertyChanged);
            }
        }

        [Column("next_mystery_box_date")]
        public DateTime NextMysteryBoxDate
        {
            get { return _NextMysteryBoxDate; }
            set
            {
                if (_NextMysteryBoxDate == value)
                    return;
                _NextMysteryBoxDate = value;
                this.RaisePropertyChanged("NextMysteryBoxDate", PropertyChanged);
            }
        }

        [Column("next_vote_ticket_date")]
        public DateTime NextVoteTicketDate
        {
            get { return _NextVoteTicketDate; }
            set
            {
                if (_NextVoteTicketDate == value)
                    return;
                _NextVoteTicketDate = value;
                this.RaisePropertyChanged("NextVoteTicketDate", PropertyChanged);
            }
        }

        [Column("next_clean_up_ticket_date")]
        public DateTime NextCleanupTicketDate
        {
            get { return _NextCleanupTicketDate; }
            set
            {
                if (_NextCleanupTicketDate == value)
                    return;
                _NextCleanupTicketDate = value;
                this.RaisePropertyChanged("NextCleanupTicketDate", PropertyChanged);
            }
        }

        [Column("next_spend_gem_ticket_date")]
        public DateTime NextSpendGemTicketDate
        {
            get { return _NextSpendGemTicketDate; }
            set
            {
                if (_NextSpendGemTicketDate == value)
                    return;
                _NextSpendGemTicketDate = value;
                this.RaisePropertyChanged("NextSpendGemTicketDate", PropertyChanged);
            }
        }

        [Column("mystery_box_pick")]
        public int MysteryBoxPick
        {
            get { return _MysteryBoxPick; }
            set
            {
                if (_MysteryBoxPick == value)
                    return;
                _MysteryBoxPick = value;
                this.RaisePropertyChanged("MysteryBoxPick", PropertyChanged);
            }
        }

        [Column("previous_version")]
        public String PreviousVersion
        {
            get { return _PreviousVersion; }
            set
            {
                if (_PreviousVersion == value)
                    return;
                _PreviousVersion = value;
                this.RaisePropertyChanged("PreviousVersion", PropertyChanged);
            }
        }

        [Column("successful_assist_count")]
        public int SuccessfulAssistCount
        {
            get { return _SuccessfulAssistCount; }
            set
            {
                if (_SuccessfulAssistCount == value)
                    return;
                _SuccessfulAssistCount = value;
                this.RaisePropertyChanged("SuccessfulAssistCount", PropertyChanged);
            }
        }

        /// <summary>
        /// [Ignore] keeps IsCheating out of the user_data table, so it is neither saved nor read
        /// back; it starts as false on each new object, and no SetBool case touches it.
        /// </summary>
        [Ignore]
        public bool IsCheating
        {
            get { return _IsCheating; }
            set
            {
                if (_IsCheating == value)
                    return;
                _IsCheating = value;
                this.RaisePropertyChanged(() => IsCheating, PropertyChanged);
            }
        }

        /// <summary>
        /// Also memory-only: UserContestCount has no column and no SetInt case, so this class never
        /// reads it from storage or writes it there.
        /// </summary>
        [Ignore]
        public int UserContestCount
        {
            get { return _UserContestCount; }
            set
            {
                if (_UserContestCount == value)
                    return;
                _UserContestCount = value;
                this.RaisePropertyChanged(() => UserContestCount, PropertyChanged);
            }
        }

        #endregion DataContracts
        #region DataSetter

        /// <summary>
        /// Stores the value in the backing field named by columnName, with no equality check and no
        /// PropertyChanged, so bound views are not told of values set here. For example,
        /// SetInt("UserCoin", 500) sets _UserCoin to 500 silently, while a null name or an
        /// unmatched one such as "user_coin" leaves every field unchanged.
        /// </summary>
        public virtual void SetInt(String columnName, int value)
        {
            if (columnName == null)
                return;

            switch (columnName)
            {
                case "UserId":
                    _UserId = value;
                    break;
                case "UserCoin":
                    _UserCoin = value;
                    break;
                case "UserGem":
                    _UserGem = value;
                    break;
                case "UserXp":
                    _UserXp = value;
                    break;
                case "UserLevel":
                    _UserLevel = value;
                    break;
                case "UserKey":
                    _UserKey = value;
                    break;
                case "UserMaxKey":
                    _UserMaxKey = value;
                    break;
                // These labels use the property names with underscores, not the field names
                // _UserVIPPt and _UserVIPLevel.
                case "UserVIP_Pt":
                    _UserVIPPt = value;
                    break;
                case "UserVIP_Level":
                    _UserVIPLevel = value;
                    break;
                case "UserTicket":
                    _UserTicket = value;
                    break;
                case "MysteryBoxPick":
                    _MysteryBoxPick = value;
                    break;
                case "SuccessfulAssistCount":
                    _SuccessfulAssistCount = value;
                    break;
            }
        }

        /// <summary>
        /// GameTime is the only float property, so it is the single case; any other name changes
        /// nothing.
        /// </summary>
        public virtual void SetFloat(String columnName, float value)
        {
            if (columnName == null)
                return;

            switch (columnName)
            {
                case "GameTime":
                    _GameTime = value;
                    break;
            }
        }

        /// <summary>
        /// No property has type double, so every call here is a no-op.
        /// </summary>
        public virtual void SetDouble(String columnName, double value)
        {
        }

        /// <summary>
        /// IsFirstLaunch is the only bool handled; IsCheating is also a bool but is not stored, so
        /// it has no case.
        /// </summary>
        public virtual void SetBool(String columnName, bool value)
        {
            if (columnName == null)
                return;

            switch (columnName)
            {
                case "IsFirstLaunch":
                    _IsFirstLaunch = value;
                    break;
            }
        }

        /// <summary>
        /// Both mapped string columns, PreviousVersion and DeviceId, are accepted here. An unknown
        /// name leaves every field as it was.
        /// </summary>
        public virtual void SetString(String columnName, String value)
        {
            if (columnName == null)
                return;

            switch (columnName)
            {
                case "PreviousVersion":
                    _PreviousVersion = value;
                    break;
                case "DeviceId":
                    _DeviceId = value;
                    break;
            }
        }

        /// <summary>
        /// Covers all five DateTime properties and stores the value as given, Kind included, with
        /// none of the tick-only comparison the property setters apply.
        /// </summary>
        public virtual void SetDateTime(String columnName, DateTime value)
        {
            if (columnName == null)
                return;

            switch (columnName)
            {
                case "SignOutTime":
                    _SignOutTime = value;
                    break;
                case "NextMysteryBoxDate":
                    _NextMysteryBoxDate = value;
                    break;
                case "NextVoteTicketDate":
                    _NextVoteTicketDate = value;
                    break;
                case "NextCleanupTicketDate":
                    _NextCleanupTicketDate = value;
                    break;
                case "NextSpendGemTicketDate":
                    _NextSpendGemTicketDate = value;
                    break;
            }
        }

        /// <summary>
        /// None of the properties has type byte, sbyte, short, ushort, uint, long, decimal or byte
        /// array, so this setter and the ones below ignore their arguments.
        /// </summary>
        public virtual void SetByte(String columnName, byte value)
        {
        }

        public virtual void SetSByte(String columnName, sbyte value)
        {
        }

        public virtual void SetInt16(String columnName, short value)
        {
        }

        public virtual void SetUInt16(String columnName, ushort value)
        {
        }

        public virtual void SetUInt32(String columnName, uint value)
        {
        }

        public virtual void SetLong(String columnName, long value)
        {
        }

        public virtual void SetDecimal(String columnName, decimal value)
        {
        }

        public virtual void SetByteArray(String columnName, Byte[] value)
        {
        }
        #endregion DataSetter

        #region Backingstore
        /// <summary>
        /// Backing fields shared by the property accessors and the SetX methods; until set, the
        /// string fields are null, the DateTime fields are DateTime.MinValue and the numbers are
        /// zero.
        /// </summary>
        private int _UserId;
        private int _UserCoin;
        private int _UserGem;
        private int _UserXp;
        private int _UserLevel;
        private int _UserVIPPt;
        private int _UserVIPLevel;
        private float _GameTime;
        private System.DateTime _SignOutTime;
        private bool _IsFirstLaunch;
        private int _UserKey;
        private int _UserMaxKey;
        private String _DeviceId;
        private int _UserTicket;
        private System.DateTime _NextMysteryBoxDate;
        private System.DateTime _NextVoteTicketDate;
        private System.DateTime _NextCleanupTicketDate;
        private System.DateTime _NextSpendGemTicketDate;
        private int _MysteryBoxPick;
        private String _PreviousVersion;
        private int _SuccessfulAssistCount;
        private bool _IsCheating;
        private int _UserContestCount;
        #endregion Backingstore
    }
}
