/*
 * Stores one placed furniture record: its furniture, product and color ids, two counts, a coin
 * value, a cleanup time, its position, rotation and attachment, four texture values, and the
 * boutique id it belongs to. sqlite-net maps the class to the user_furniture table through its
 * Table, Column, PrimaryKey and Indexed attributes. The Set* methods let a loader fill backing
 * fields by name without going through the properties. The public setters skip unchanged values
 * and, except for the key, raise PropertyChanged so bound views can update. Members marked Ignore
 * hold runtime-only companions: linked Furniture and Product objects and a lazily built character
 * queue.
 */
using System;
using System.ComponentModel;
using EvdaFen.Data;
using SQLite;
using UnityEngine;

namespace SellaZo.Models.DB
{
    /// <summary>
    /// Table names the SQLite table, and each mapped property carries its own Column name, so a
    /// property rename leaves the stored schema alone; the Set* switches match on property names,
    /// so a loader passing names as strings must follow such a rename.
    /// </summary>
    [Table("user_furniture")]
    public class UserFurniture : IDataAccessObject, IDataSetter, INotifyPropertyChanged

    {
        /// <summary>
        /// Backing fields are written both by the Set* methods and by the property setters; only
        /// the property path compares values and raises change notifications.
        /// </summary>
        private int _UserFurnitureId;
        private int _FurnitureId;
        private int _ProductId;
        private int _FurnitureColorId;
        private int _Quantity;
        private int _MaxQuantity;
        private int _OfflineCoinGain;
        private float _NextCleanUpTime;
        private float _PositionX;
        private float _PositionY;
        private float _PositionZ;
        private int _RotationY;
        private int _AttachedToId;
        private bool _IsWallAttachedTo;
        private float _TextureTilingAndOffsetX;
        private float _TextureTilingAndOffsetY;
        private float _TextureTilingAndOffsetZ;
        private float _TextureTilingAndOffsetW;
        private int _UserBoutiqueId;
        /// <summary>
        /// Not persisted; it stays null until the CharacterQueue getter first runs.
        /// </summary>
        private CharacterQueue<CharacterAIModel> _characterQueue;

        /// <summary>
        /// Raised by every column property setter except UserFurnitureId, and only when the new
        /// value differs from the stored one; the Set* methods never raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fills an int field by name during a load. The cases compare against nameof, so the
        /// caller must pass the C# property name such as "FurnitureId", not the column name
        /// "furniture_id"; any other string falls through with no effect and no error. Writing the
        /// field directly means no equality check and no PropertyChanged, so listeners are not told
        /// about loaded values.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case nameof(UserFurnitureId):
                    _UserFurnitureId = value;
                    break;
                case nameof(FurnitureId):
                    _FurnitureId = value;
                    break;
                case nameof(ProductId):
                    _ProductId = value;
                    break;
                case nameof(FurnitureColorId):
                    _FurnitureColorId = value;
                    break;
                case nameof(Quantity):
                    _Quantity = value;
                    break;
                case nameof(MaxQuantity):
                    _MaxQuantity = value;
                    break;
                case nameof(OfflineCoinGain):
                    _OfflineCoinGain = value;
                    break;
                case nameof(RotationY):
                    _RotationY = value;
                    break;
                case nameof(AttachedToId):
                    _AttachedToId = value;
                    break;
                case nameof(UserBoutiqueId):
                    _UserBoutiqueId = value;
                    break;
            }
        }

        /// <summary>
        /// Same name matching as SetInt, covering the float columns: NextCleanUpTime, the three
        /// position axes and the four texture components.
        /// </summary>
        public virtual void SetFloat(string columnName, float value)
        {
            switch (columnName)
            {
                case nameof(NextCleanUpTime):
                    _NextCleanUpTime = value;
                    break;
                case nameof(PositionX):
                    _PositionX = value;
                    break;
                case nameof(PositionY):
                    _PositionY = value;
                    break;
                case nameof(PositionZ):
                    _PositionZ = value;
                    break;
                case nameof(TextureTilingAndOffsetX):
                    _TextureTilingAndOffsetX = value;
                    break;
                case nameof(TextureTilingAndOffsetY):
                    _TextureTilingAndOffsetY = value;
                    break;
                case nameof(TextureTilingAndOffsetZ):
                    _TextureTilingAndOffsetZ = value;
                    break;
                case nameof(TextureTilingAndOffsetW):
                    _TextureTilingAndOffsetW = value;
                    break;
            }
        }

        /// <summary>
        /// This class has no double, string, date, byte, short, unsigned, long, decimal or blob
        /// columns, so this and the other empty typed setters accept a value and drop it.
        /// </summary>
        public virtual void SetDouble(string columnName, double value)
        {
        }

        /// <summary>
        /// IsWallAttachedTo is the only bool column, so it is the single case here.
        /// </summary>
        public virtual void SetBool(string columnName, bool value)
        {
            switch (columnName)
            {
                case nameof(IsWallAttachedTo):
                    _IsWallAttachedTo = value;
                    break;
            }
        }

        public virtual void SetString(string columnName, string value)
        {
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

        /// <summary>
        /// AutoIncrement lets SQLite generate this key on insert; the setter raises no
        /// PropertyChanged, so a key assigned after insert goes unnoticed by listeners.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("user_furniture_id")]
        public int UserFurnitureId
        {
            get => _UserFurnitureId;
            set
            {
                if (_UserFurnitureId == value)
                    return;
                _UserFurnitureId = value;
            }
        }


        /// <summary>
        /// Indexed makes sqlite-net build an index on furniture_id for lookups filtered by it; it
        /// does not make values unique, so many rows can share one FurnitureId.
        /// </summary>
        [Indexed, Column("furniture_id")]
        public int FurnitureId
        {
            get => _FurnitureId;
            set
            {
                if (_FurnitureId == value)
                    return;
                _FurnitureId = value;
                // The field is updated before the event is raised, so handlers that read
                // FurnitureId inside the callback already see the new value.
                this.RaisePropertyChanged(nameof(this.FurnitureId), this.PropertyChanged);
            }
        }


        [Indexed, Column("product_id")]
        public int ProductId
        {
            get => _ProductId;
            set
            {
                if (_ProductId == value)
                    return;
                _ProductId = value;
                this.RaisePropertyChanged(nameof(this.ProductId), this.PropertyChanged);
            }
        }


        [Indexed, Column("furniture_color_id")]
        public int FurnitureColorId
        {
            get => _FurnitureColorId;
            set
            {
                if (_FurnitureColorId == value)
                    return;
                _FurnitureColorId = value;
                this.RaisePropertyChanged(nameof(this.FurnitureColorId), this.PropertyChanged);
            }
        }


        /// <summary>
        /// Quantity and MaxQuantity are independent columns; no setter here clamps Quantity to
        /// MaxQuantity or rejects negatives, so any int is stored as given.
        /// </summary>
        [Column("quantity")]
        public int Quantity
        {
            get => _Quantity;
            set
            {
                if (_Quantity == value)
                    return;
                _Quantity = value;
                this.RaisePropertyChanged(nameof(this.Quantity), this.PropertyChanged);
            }
        }


        [Column("max_quantity")]
        public int MaxQuantity
        {
            get => _MaxQuantity;
            set
            {
                if (_MaxQuantity == value)
                    return;
                _MaxQuantity = value;
                this.RaisePropertyChanged(nameof(this.MaxQuantity), this.PropertyChanged);
            }
        }


        [Column("offline_coin_gain")]
        public int OfflineCoinGain
        {
            get => _OfflineCoinGain;
            set
            {
                if (_OfflineCoinGain == value)
                    return;
                _OfflineCoinGain = value;
                this.RaisePropertyChanged(nameof(this.OfflineCoinGain), this.PropertyChanged);
            }
        }


        [Column("next_clean_up_time")]
        public float NextCleanUpTime
        {
            get => _NextCleanUpTime;
            set
            {
                // Float setters compare with ==, so assigning NaN never matches a stored NaN and
                // raises PropertyChanged on every set, while 0.0 and -0.0 compare equal and
                // setting the second one is dropped without notice.
                if (_NextCleanUpTime == value)
                    return;
                _NextCleanUpTime = value;
                this.RaisePropertyChanged(nameof(this.NextCleanUpTime), this.PropertyChanged);
            }
        }


        /// <summary>
        /// The three axes are separate columns, so moving the item means three setter calls and up
        /// to three PropertyChanged events, one per axis that changed.
        /// </summary>
        [Column("position_x")]
        public float PositionX
        {
            get => _PositionX;
            set
            {
                if (_PositionX == value)
                    return;
                _PositionX = value;
                this.RaisePropertyChanged(nameof(this.PositionX), this.PropertyChanged);
            }
        }


        [Column("position_y")]
        public float PositionY
        {
            get => _PositionY;
            set
            {
                if (_PositionY == value)
                    return;
                _PositionY = value;
                this.RaisePropertyChanged(nameof(this.PositionY), this.PropertyChanged);
            }
        }


        [Column("position_z")]
        public float PositionZ
        {
            get => _PositionZ;
            set
            {
                if (_PositionZ == value)
                    return;
                _PositionZ = value;
                this.RaisePropertyChanged(nameof(this.PositionZ), this.PropertyChanged);
            }
        }
        /// <summary>
        /// Rotation is stored as an int, unlike the float position columns, so only whole numbers
        /// fit here.
        /// </summary>
        [Column("rotation_y")]
        public int RotationY
        {
            get => _RotationY;
            set
            {
                if (_RotationY == value)
                    return;
                _RotationY = value;
                this.RaisePropertyChanged(nameof(this.RotationY), this.PropertyChanged);
            }
        }


        /// <summary>
        /// AttachedToId and IsWallAttachedTo are stored side by side with nothing in this class
        /// tying them together; a new instance starts with 0 and false.
        /// </summary>
        [Column("attached_to_id")]
        public int AttachedToId
        {
            get => _AttachedToId;
            set
            {
                if (_AttachedToId == value)
                    return;
                _AttachedToId = value;
                this.RaisePropertyChanged(nameof(this.AttachedToId), this.PropertyChanged);
            }
        }


        [Column("is_wall_attached_to")]
        public bool IsWallAttachedTo
        {
            get => _IsWallAttachedTo;
            set
            {
                if (_IsWallAttachedTo == value)
                    return;
                _IsWallAttachedTo = value;
                this.RaisePropertyChanged(nameof(this.IsWallAttachedTo), this.PropertyChanged);
            }
        }


        /// <summary>
        /// Each of the four TextureTilingAndOffset components X, Y, Z and W has its own column and
        /// change event; nothing here packs them into one vector.
        /// </summary>
        [Column("texture_tiling_and_offset_x")]
        public float TextureTilingAndOffsetX
        {
            get => _TextureTilingAndOffsetX;
            set
            {
                if (_TextureTilingAndOffsetX == value)
                    return;
                _TextureTilingAndOffsetX = value;
                this.RaisePropertyChanged(nameof(this.TextureTilingAndOffsetX), this.PropertyChanged);
            }
        }


        [Column("texture_tiling_and_offset_y")]
        public float TextureTilingAndOffsetY
        {
            get => _TextureTilingAndOffsetY;
            set
            {
                if (_TextureTilingAndOffsetY == value)
                    return;
                _TextureTilingAndOffsetY = value;
                this.RaisePropertyChanged(nameof(this.TextureTilingAndOffsetY), this.PropertyChanged);
            }
        }


        [Column("texture_tiling_and_offset_z")]
        public float TextureTilingAndOffsetZ
        {
            get => _TextureTilingAndOffsetZ;
            set
            {
                if (_TextureTilingAndOffsetZ == value)
                    return;
                _TextureTilingAndOffsetZ = value;
                this.RaisePropertyChanged(nameof(this.TextureTilingAndOffsetZ), this.PropertyChanged);
            }
        }


        [Column("texture_tiling_and_offset_w")]
        public float TextureTilingAndOffsetW
        {
            get => _TextureTilingAndOffsetW;
            set
            {
                if (_TextureTilingAndOffsetW == value)
                    return;
                _TextureTilingAndOffsetW = value;
                this.RaisePropertyChanged(nameof(this.TextureTilingAndOffsetW), this.PropertyChanged);
            }
        }


        /// <summary>
        /// Indexed column for the owning boutique's id, so queries that filter by boutique can use
        /// the index.
        /// </summary>
        [Indexed, Column("user_boutique_id")]
        public int UserBoutiqueId
        {
            get => _UserBoutiqueId;
            set
            {
                if (_UserBoutiqueId == value)
                    return;
                _UserBoutiqueId = value;
                this.RaisePropertyChanged(nameof(this.UserBoutiqueId), this.PropertyChanged);
            }
        }
       
        /// <summary>
        /// Ignore keeps Furniture and Product out of the table, so a row read from SQLite comes
        /// back with both null until other code assigns them; nothing here checks them against the
        /// stored FurnitureId and ProductId.
        /// </summary>
        [Ignore]
        public Furniture Furniture { get; set; }

        [Ignore]
        public Product Product { get; set; }

        /// <summary>
        /// Read-only and not persisted: the queue lives only in memory and starts empty for every
        /// instance, including each one created by a database read.
        /// </summary>
        [Ignore]
        public CharacterQueue<CharacterAIModel> CharacterQueue
        {
            get
            {
                // Created on first access, so an instance that is never asked for a queue
                // allocates none; later reads return the same queue.
                if (this._characterQueue == null)
                {
                    this._characterQueue = new CharacterQueue<CharacterAIModel>();
                }

                return this._characterQueue;
            }
        }
        
    }
}
