/*
 * Maps a special deal row from special_deal. A row holds the deal's name, type and store sku, its
 * level and quest triggers, seasonal start and end as text, several tuning variables, the coins,
 * gems and VIP points it grants, and a price string. Values are assigned by property name: ints
 * through SetInt, VariableP through SetFloat and the text fields through SetString. Every case
 * returns at once, and a name no case matches is ignored. Image and thumbnail paths are derived
 * from SpecialDealId, and the Get methods add the "Images/2x/" prefix.
 */
using System;

namespace SellaZo.Models.DB
{
    [SQLite.Table("special_deal")]
    public class SpecialDeal : EvdaFen.Data.IDataAccessObject, SQLite.IDataSetter
    {
        public const string SeasonalDeal = "seasonal_deal";
        public const string QuestDeal = "quest_deal";

        public SpecialDeal() { }

        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "SpecialDealId":
                    this.SpecialDealId = value;
                    return;
                case "MinBundleLevel":
                    this.MinBundleLevel = value;
                    return;
                case "TriggerQuestId":
                    this.TriggerQuestId = value;
                    return;
                case "SeasonalMinLevel":
                    this.SeasonalMinLevel = value;
                    return;
                case "VariableT":
                    this.VariableT = value;
                    return;
                case "VariableN":
                    this.VariableN = value;
                    return;
                case "VariableM":
                    this.VariableM = value;
                    return;
                case "CoinGain":
                    this.CoinGain = value;
                    return;
                case "GemGain":
                    this.GemGain = value;
                    return;
                case "VipPoint":
                    this.VipPoint = value;
                    return;
            }
        }

        /// <summary>
        /// VariableP is the only float column, so it is the only value SetFloat keeps. The other
        /// Variable fields are ints and must come through SetInt.
        /// </summary>
        public virtual void SetFloat(string columnName, float value)
        {
            switch (columnName)
            {
                case "VariableP":
                    this.VariableP = value;
                    return;
            }
        }

        public virtual void SetDouble(string columnName, double value) { }
        public virtual void SetBool(string columnName, bool value) { }
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "DealName":
                    this.DealName = value;
                    return;
                case "DealType":
                    this.DealType = value;
                    return;
                case "Sku":
                    this.Sku = value;
                    return;
                // Seasonal start and end are kept as raw strings. Nothing in this class parses
                // them into dates, and SetDateTime stores nothing.
                case "SeasonalStartTimeStr":
                    this.SeasonalStartTimeStr = value;
                    return;
                case "SeasonalEndTimeStr":
                    this.SeasonalEndTimeStr = value;
                    return;
                // USDCost is text, not a number, so it is set here rather than through SetFloat or
                // SetDecimal.
                case "USDCost":
                    this.USDCost = value;
                    return;
            }
        }

        public virtual void SetDateTime(string columnName, DateTime value) { }
        public virtual void SetByte(string columnName, byte value) { }
        public virtual void SetSByte(string columnName, sbyte value) { }
        public virtual void SetInt16(string columnName, short value) { }
        public virtual void SetUInt16(string columnName, ushort value) { }
        public virtual void SetUInt32(string columnName, uint value) { }
        public virtual void SetLong(string columnName, long value) { }
        public virtual void SetDecimal(string columnName, decimal value) { }
        public virtual void SetByteArray(string columnName, byte[] value) { }

        #region Database Access Unit original data

        /// <summary>
        /// The id is not auto-incremented; it is supplied by the data and also names the deal's
        /// image files.
        /// </summary>
        [SQLite.PrimaryKey]
        [SQLite.Column("special_deal_id")]
        public int SpecialDealId { get; set; }

        [SQLite.Column("deal_name")]
        public string DealName { get; set; }

        [SQLite.Column("deal_type")]
        public string DealType { get; set; }

        [SQLite.Column("sku")]
        public string Sku { get; set; }

        [SQLite.Column("min_bundle_level")]
        public int MinBundleLevel { get; set; }

        [SQLite.Column("trigger_quest_id")]
        public int TriggerQuestId { get; set; }

        [SQLite.Column("seasonal_start_time_str")]
        public string SeasonalStartTimeStr { get; set; }

        [SQLite.Column("seasonal_end_time_str")]
        public string SeasonalEndTimeStr { get; set; }

        [SQLite.Column("seasonal_min_level")]
        public int SeasonalMinLevel { get; set; }

        [SQLite.Column("variable_t")]
        public int VariableT { get; set; }

        [SQLite.Column("variable_p")]
        public float VariableP { get; set; }

        [SQLite.Column("variable_n")]
        public int VariableN { get; set; }

        [SQLite.Column("variable_m")]
        public int VariableM { get; set; }

        [SQLite.Column("coin_gain")]
        public int CoinGain { get; set; }

        [SQLite.Column("gem_gain")]
        public int GemGain { get; set; }

        /// <summary>
        /// The column name keeps the uppercase "USD_cost" spelling, unlike the other snake_case
        /// columns, so queries must use it as written.
        /// </summary>
        [SQLite.Column("USD_cost")]
        public string USDCost { get; set; }

        [SQLite.Column("vip_point")]
        public int VipPoint { get; set; }

        #endregion


        #region paths
        /// <summary>
        /// Id 5 gives "SpecialDeal/5.png" and the thumbnail "SpecialDeal/icon/5.png". An unset id
        /// of 0 still produces a path.
        /// </summary>
        public string DealImage { get { return string.Format("SpecialDeal/{0}.png", SpecialDealId); } }
        public string Thumbnail { get { return string.Format("SpecialDeal/icon/{0}.png", SpecialDealId); } }

        /// <summary>
        /// Prefixes DealImage with "Images/2x/", so id 5 gives "Images/2x/SpecialDeal/5.png".
        /// </summary>
        public string GetDealImage()
        {
            return string.Format("Images/2x/{0}", DealImage);
        }

        /// <summary>
        /// Adds the same prefix to the thumbnail, so id 5 gives "Images/2x/SpecialDeal/icon/5.png".
        /// </summary>
        public string GetThumbnail()
        {
            return string.Format("Images/2x/{0}", Thumbnail);
        }
        #endregion
    }
}
