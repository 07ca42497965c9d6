/*
 * Maps a slide background row from slide_bg and derives its image paths and a gradient strength
 * from the stored columns. Rows are filled by property name: SetInt sets the id, Level and
 * Gradient, and SetString sets DisplayName. The other setters ignore their input. The three path
 * properties build on one another starting from SlideBGId, and GradientValue turns the Gradient
 * step into a float.
 */
using System;
using System.ComponentModel;

namespace SellaZo.Models.DB {

    [SQLite.Table("slide_bg")]
    public class SlideBG : EvdaFen.Data.IDataAccessObject, SQLite.IDataSetter
    {
        public SlideBG() { }

        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "SlideBGId":
                    this.SlideBGId = value;
                    break;
                case "Level":
                    this.Level = value;
                    break;
                case "Gradient":
                    this.Gradient = value;
                    break;
            }
        }

        public virtual void SetFloat(string columnName, float value) { }
        public virtual void SetDouble(string columnName, double value) { }
        public virtual void SetBool(string columnName, bool value) { }
        public virtual void SetString(string columnName, string value)
        {
            switch(columnName)
            {
                case "DisplayName":
                    this.DisplayName = value;
                    break;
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
        /// Ids come from the data rather than from AutoIncrement, and every image path below is
        /// built from this id.
        /// </summary>
        [SQLite.PrimaryKey]
        [SQLite.Column("slide_bg_id")]
        public int SlideBGId { get; set; }

        [SQLite.Column("level")]
        public int Level { get; set; }

        [SQLite.Indexed]
        [SQLite.Column("display_name")]
        public string DisplayName { get; set; }

        [SQLite.Column("gradient")]
        public int Gradient { get; set; }

        #endregion

        /// <summary>
        /// The paths chain from ImagePathName. For example, SlideBGId 7 gives "SlideBG/7", then
        /// ImagePath "SlideBG/7.etc1.pvr", then SlideBGPath "Images/2x/SlideBG/7.etc1.pvr".
        /// </summary>
        public string ImagePath { get { return string.Format("{0}.etc1.pvr", ImagePathName); } }
        public string ImagePathName { get { return string.Format("SlideBG/{0}", SlideBGId); } }
        public string SlideBGPath { get { return string.Format("Images/2x/{0}", ImagePath); } }

        public float GradientValue
        {
            get
            {
                // Steps 0 to 4 add 0.3 per step, running from 0 up to 1.2, so step 3 gives 0.9.
                // Any value outside 0 to 4, negative or larger, gives 0, the same as step 0.
                switch (Gradient)
                {
                    case 0: return 0f;
                    case 1: return 0.3f;
                    case 2: return 0.6f;
                    case 3: return 0.9f;
                    case 4: return 1.2f;
                    default: return 0f;
                }
            }
        }
    }
}
