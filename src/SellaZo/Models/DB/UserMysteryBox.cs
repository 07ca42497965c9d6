/*
 * Models one row of the user_mystery_box table: a reward held by the user, described by a content
 * type string, a content id, an amount and an indexed state string. A row can be filled through
 * the public properties or through the IDataSetter methods. Those methods take a property name and
 * write the matching backing field or auto-property directly, so loading a row raises no change
 * event. RewardType turns the stored type string into a MysteryBoxTypeEnum. GetThumbnail and
 * DisplayName both switch on it: catalogue rewards are looked up through the passed
 * UserDataService, and currency, ticket and XP rewards return fixed strings.
 */
using SQLite;
using EvdaFen.Data;
using System.ComponentModel;

namespace SellaZo.Models.DB
{
    [Table("user_mystery_box")]
    public class UserMysteryBox : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for the auto-incremented key; SetInt writes it directly when a row is
        /// loaded.
        /// </summary>
        private int _UserMysteryBoxId;
        [PrimaryKey, AutoIncrement, Column("user_mystery_box_id")]
        public int UserMysteryBoxId
        {
            get
            {
                return this._UserMysteryBoxId;
            }
            // Skips the write when the value is unchanged and, unlike State, raises no
            // PropertyChanged, so observers never hear of key changes.
            set
            {
                if (this._UserMysteryBoxId != value)
                {
                    this._UserMysteryBoxId = value;
                }
            }
        }

        /// <summary>
        /// Raw type string from content_type; RewardType lowercases it before matching, so "Item"
        /// and "item" both give MysteryBoxTypeEnum.Item.
        /// </summary>
        [Column("content_type")]
        public string ContentTypeName
        {
            get; set;
        }

        /// <summary>
        /// Id of the reward record; which table it refers to depends on RewardType, e.g. a
        /// furniture id for Furniture. GetThumbnail and DisplayName do not read it for cash, gem,
        /// ticket or XP rewards.
        /// </summary>
        [Column("content_id")]
        public int ContentId
        {
            get; set;
        }

        [Column("amount")]
        public int Amount
        {
            get; set;
        }

        /// <summary>
        /// Backing field for State; SetString assigns it directly, so a loaded state raises no
        /// event.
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
                // String != compares by value, so assigning the same state twice writes and
                // notifies only once.
                if (this._State != value)
                {
                    this._State = value;
                    this.RaisePropertyChanged("State", this._PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Three string values for box state. State itself is an unconstrained string, so nothing
        /// in this class limits it to these.
        /// </summary>
        public class BoxState
        {
            public static string CLOSE = "closed";
            public static string OPEN = "opened";
            public static string SHOW = "showed";
        }

        /// <summary>
        /// Matches on property names, not snake_case column names, and is case-sensitive; unlisted
        /// names are ignored without error, e.g. SetInt("amount", 5) changes nothing because only
        /// "Amount" matches.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
            // Writes the backing field, bypassing the property's equality check.
            case @"UserMysteryBoxId":
                this._UserMysteryBoxId = value;
                break;
            case @"ContentId":
                this.ContentId = value;
                break;
            case @"Amount":
                this.Amount = value;
                break;
            }
        }

        /// <summary>
        /// The class has no float, double or bool columns, so these setters have no cases and every
        /// call is a no-op.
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
            // Assigns _State directly, so a row loaded this way raises no PropertyChanged for
            // State, unlike assigning the property.
            case @"State":
                this._State = value;
                break;
            case @"ContentTypeName":
                this.ContentTypeName = value;
                break;
            }
        }

        /// <summary>
        /// The remaining typed setters are empty as well, because no column of those types exists;
        /// any call changes nothing.
        /// </summary>
        public virtual void SetDateTime(string columnName, System.DateTime value)
        {
            switch (columnName)
            {
            }
        }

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
        /// Holds the combined subscriber delegate that the State setter passes to
        /// RaisePropertyChanged.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private PropertyChangedEventHandler _PropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Lock-free subscribe: read the current delegate, build a new one with
            // Delegate.Combine, and let CompareExchange store it only if the field still holds
            // what was read.
            add
            {
                var eventRef = this._PropertyChanged;
                PropertyChangedEventHandler eventRead;
                do
                {
                    eventRead = eventRef;
                    // CompareExchange returns the field's actual value; if another thread changed
                    // it in the meantime, that value differs from eventRead and the loop combines
                    // again from the newer delegate.
                    eventRef = System.Threading.Interlocked.CompareExchange(ref this._PropertyChanged, (PropertyChangedEventHandler) System.Delegate.Combine(eventRead, value), eventRef);
                }
                while (eventRef != eventRead);
            }
            // Same compare-and-swap loop using Delegate.Remove; removing a handler that was never
            // added leaves the delegate as it was, and the loop ends after one pass.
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
        
        /// <summary>
        /// Recomputed on every read by a chain of lowercase comparisons; e.g. "FLOOR_TILE" lowers
        /// to "floor_tile" and returns FloorTile, while "floortile" matches nothing. A null
        /// ContentTypeName throws NullReferenceException at ToLower.
        /// </summary>
        public MysteryBoxTypeEnum RewardType
        {
            get
            {
                string type = this.ContentTypeName.ToLower();
                if (type == "none")
                    return MysteryBoxTypeEnum.None;
                else if (type == "item")
                    return MysteryBoxTypeEnum.Item;
                else if (type == "furniture")
                    return MysteryBoxTypeEnum.Furniture;
                else if (type == "wallpaper")
                    return MysteryBoxTypeEnum.Wallpaper;
                else if (type == "floor_tile")
                    return MysteryBoxTypeEnum.FloorTile;
                else if (type == "pose")
                    return MysteryBoxTypeEnum.Pose;
                else if (type == "lowcash")
                    return MysteryBoxTypeEnum.LowCash;
                else if (type == "mediumcash")
                    return MysteryBoxTypeEnum.MediumCash;
                else if (type == "highcash")
                    return MysteryBoxTypeEnum.HighCash;
                else if (type == "lowgem")
                    return MysteryBoxTypeEnum.LowGem;
                else if (type == "highgem")
                    return MysteryBoxTypeEnum.HighGem;
                else if (type == "ticket")
                    return MysteryBoxTypeEnum.Ticket;
                else if (type == "xp")
                    return MysteryBoxTypeEnum.XP;

                // Any unmatched string ends here: a warning naming the box id is logged and None
                // is returned, so GetThumbnail and DisplayName then return empty strings.
                UnityEngine.Debug.LogWarning("Cannot specify type from UserMysteryBox: " + this.UserMysteryBoxId);
                return MysteryBoxTypeEnum.None;
            }
        }

        /// <summary>
        /// Returns a thumbnail string for the reward. Catalogue rewards are looked up through the
        /// given service, while cash, gem, ticket and XP rewards return fixed names with no lookup.
        /// None, and lookups that find nothing, leave the empty string set at the start.
        /// </summary>
        public string GetThumbnail(UserDataService UserDataService)
        {
            string img = string.Empty;

            switch(this.RewardType)
            {
            case MysteryBoxTypeEnum.None:
                break;
            // Fetches the item by ContentId, then prefers a YouCustomization for that item; a
            // Product is tried only when no customization exists, and if both are missing the
            // result stays empty.
            case MysteryBoxTypeEnum.Item:
                Item item = UserDataService.GetItem (this.ContentId);
                YouCustomization customization = UserDataService.GetYouCustomizationByItemId(item.ItemId);
                if (customization != null) {
                    img = UserDataService.GetDressupObjectThumbnail (customization, true);
                } else {
                    Product product = UserDataService.GetProductByItemId (item.ItemId);
                    if (product != null) {
                        img = UserDataService.GetDressupObjectThumbnail (product, true);
                    }
                }

                break;
            case MysteryBoxTypeEnum.Furniture:
                img = UserDataService.GetFurnitureThumbnail(this.ContentId);
                break;
            case MysteryBoxTypeEnum.Wallpaper:
                img = UserDataService.GetWallpaperThumbnail(this.ContentId);
                break;
            case MysteryBoxTypeEnum.FloorTile:
                img = UserDataService.GetFloorTileThumbnail(this.ContentId);
                break;
            case MysteryBoxTypeEnum.Pose:
                // Poses use the same dressup-object thumbnail call as item rewards, with the same
                // second argument true.
                img = UserDataService.GetDressupObjectThumbnail(UserDataService.GetPose(this.ContentId), true);
                break;
            // Currency tiers share icons: all three cash tiers return "coin" and both gem tiers
            // return "gem", so the thumbnail does not show the tier.
            case MysteryBoxTypeEnum.LowCash:
                return "coin";
            case MysteryBoxTypeEnum.MediumCash:
                return "coin";
            case MysteryBoxTypeEnum.HighCash:
                return "coin";
            case MysteryBoxTypeEnum.LowGem:
                return "gem";
            case MysteryBoxTypeEnum.HighGem:
                return "gem";
            case MysteryBoxTypeEnum.Ticket:
                return "ticket";
            case MysteryBoxTypeEnum.XP:
                return "bigstar_shadow";
            }

            return img;
        }

        /// <summary>
        /// Follows the same branches as GetThumbnail, reading Name or DisplayName from the
        /// looked-up record. A null result from GetFurniture, GetWallpaper, GetFloorTile or GetPose
        /// leaves the name empty instead of being dereferenced.
        /// </summary>
        public string DisplayName(UserDataService UserDataService)
        {
            string name = string.Empty;

            switch(this.RewardType)
            {
            case MysteryBoxTypeEnum.None:
                break;
            // Uses the same order as the thumbnail: customization name first, then product name,
            // else empty.
            case MysteryBoxTypeEnum.Item:
                Item item = UserDataService.GetItem (this.ContentId);
                YouCustomization customization = UserDataService.GetYouCustomizationByItemId(item.ItemId);
                if (customization != null) {
                    name = customization.Name;
                } else {
                    Product product = UserDataService.GetProductByItemId (item.ItemId);
                    if (product != null) {
                        name = product.Name;
                    }
                }
                break;
            case MysteryBoxTypeEnum.Furniture:
                Furniture furn = UserDataService.GetFurniture (this.ContentId);
                if (furn != null)
                {
                    name = furn.DisplayName;
                }
                break;
            case MysteryBoxTypeEnum.Wallpaper:
                Wallpaper wallp = UserDataService.GetWallpaper (this.ContentId);
                if (wallp != null)
                {
                    name = wallp.DisplayName;
                }
                break;
            case MysteryBoxTypeEnum.FloorTile:
                FloorTile tile = UserDataService.GetFloorTile (this.ContentId);
                if (tile != null)
                {
                    name = tile.DisplayName;
                }
                break;
            case MysteryBoxTypeEnum.Pose:
                Pose pose = UserDataService.GetPose (this.ContentId);
                if (pose != null)
                {
                    name = pose.Name;
                }
                break;
            // Cash and XP names begin with a space while gem and ticket names do not; e.g. "500" +
            // DisplayName gives "500 cash" for a LowCash box but "5gem" for a LowGem one.
            case MysteryBoxTypeEnum.LowCash:
                return " cash";
            case MysteryBoxTypeEnum.MediumCash:
                return " cash";
            case MysteryBoxTypeEnum.HighCash:
                return " cash";
            case MysteryBoxTypeEnum.LowGem:
                return "gem";
            case MysteryBoxTypeEnum.HighGem:
                return "gem";
            case MysteryBoxTypeEnum.Ticket:
                return "ticket";
            case MysteryBoxTypeEnum.XP:
                return " XP";
            }

            return name;
        }
    }
}
