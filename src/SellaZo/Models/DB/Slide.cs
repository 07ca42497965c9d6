/*
 * Maps one slide of a slideshow from the slide table and derives display data from its columns.
 * Rows are filled by property name through SetInt and SetString, and the other typed setters
 * ignore their input. Slides are grouped by SlideshowId and carry Order, SubOrder and NextSubOrder
 * values. Target and Position are compared against the class constants to tell whether the slide
 * belongs to the user and whether it sits on the left. Animation ids are turned into asset paths,
 * and SlideTypeString is parsed into the SlideType enum on each read of Type.
 */
using System;

namespace SellaZo.Models.DB
{
    [SQLite.Table("slide")]
    public class Slide : EvdaFen.Data.IDataAccessObject, SQLite.IDataSetter
    {
        /// <summary>
        /// Target and Position are compared with these exact lowercase strings using ordinal
        /// equality, so "User" or "Left" in the data would not match.
        /// </summary>
        public const string TargetUser = "user";
        public const string TargetCharacter = "character";
        public const string PositionLeft = "left";
        public const string PositionRight = "right";

        public Slide() { }

        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "SlideId":
                    this.SlideId = value;
                    break;
                case "SlideshowId":
                    this.SlideshowId = value;
                    break;
                case "Order":
                    this.Order = value;
                    break;
                case "SubOrder":
                    this.SubOrder = value;
                    break;
                case "TargetCharacterId":
                    this.TargetCharacterId = value;
                    break;
                case "FaceAnimationAssetId":
                    this.FaceAnimationAssetId = value;
                    break;
                case "BodyAnimationAssetId":
                    this.BodyAnimationAssetId = value;
                    break;
                case "SlideBGId":
                    this.SlideBGId = value;
                    break;
                case "NextSubOrder":
                    this.NextSubOrder = value;
                    break;
            }
        }

        public virtual void SetFloat(string columnName, float value) { }
        public virtual void SetDouble(string columnName, double value) { }
        public virtual void SetBool(string columnName, bool value) { }
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "Target":
                    this.Target = value;
                    break;
                case "Content":
                    this.Content = value;
                    break;
                case "Position":
                    this.Position = value;
                    break;
                case "SlideTypeString":
                    this.SlideTypeString = value;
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
        /// Slide ids are not auto-incremented, so each row supplies its own id.
        /// </summary>
        [SQLite.PrimaryKey]
        [SQLite.Column("slide_id")]
        public int SlideId { get; set; }

        /// <summary>
        /// The index lets all slides that share one SlideshowId be looked up together.
        /// </summary>
        [SQLite.Indexed]
        [SQLite.Column("slideshow_id")]
        public int SlideshowId { get; set; }

        [SQLite.Column("order")]
        public int Order { get; set; }

        [SQLite.Column("sub_order")]
        public int SubOrder { get; set; }

        [SQLite.Column("slide_type_string")]
        public string SlideTypeString { get; set; }

        [SQLite.Indexed]
        [SQLite.Column("target")]
        public string Target { get; set; }

        [SQLite.Column("target_character_id")]
        public int TargetCharacterId { get; set; }

        [SQLite.Column("content")]
        public string Content { get; set; }

        [SQLite.Indexed]
        [SQLite.Column("position")]
        public string Position { get; set; }

        [SQLite.Column("face_animation_asset_id")]
        public int FaceAnimationAssetId { get; set; }

        [SQLite.Column("body_animation_asset_id")]
        public int BodyAnimationAssetId { get; set; }

        [SQLite.Column("slide_bg_id")]
        public int SlideBGId { get; set; }

        [SQLite.Column("next_sub_order")]
        public int NextSubOrder { get; set; }

        #endregion

        /// <summary>
        /// Any Target other than exactly "user", including null or "character", makes IsUser false.
        /// In the same way, IsInLeft is false for any Position except "left".
        /// </summary>
        public bool IsUser { get { return Target == TargetUser; } }
        public bool IsInLeft { get { return Position == PositionLeft; } }

        /// <summary>
        /// Asset id 12 gives "3DPackages/Animation/animation.12.solvavo"; an unset id of 0 still yields
        /// a path.
        /// </summary>
        public string FaceAnimationSolvavoPath { get { return String.Format("3DPackages/Animation/animation.{0}.solvavo", FaceAnimationAssetId); } }
        /// <summary>
        /// Uses the same path pattern as the face path, built from BodyAnimationAssetId: id 40
        /// gives "3DPackages/Animation/animation.40.solvavo".
        /// </summary>
        public string BodyAnimationSolvavoPath { get { return String.Format("3DPackages/Animation/animation.{0}.solvavo", BodyAnimationAssetId); } }

        /// <summary>
        /// The Type getter only ever produces PROMPT, CHOICE, RESULT or NORMAL; it never returns
        /// NONE or LINE.
        /// </summary>
        public enum SlideType
        {
            PROMPT,
            CHOICE,
            RESULT,
            NORMAL,
            NONE,
            LINE
        };



        /******************************************************
        *  Convert the string to SlideType.                  *
        ******************************************************/
        public SlideType Type
        {
            get
            {
                // Matching is done on the lowercased text, so "Prompt" and "PROMPT" both give
                // PROMPT. SlideTypeString must be non-null, because ToLower is called on it
                // directly.
                switch (SlideTypeString.ToLower())
                {
                    case "prompt":
                        {
                            return SlideType.PROMPT;
                        }
                    case "choice":
                        {
                            return SlideType.CHOICE;
                        }
                    case "result":
                        {
                            return SlideType.RESULT;
                        }
                    case "normal":
                        {
                            return SlideType.NORMAL;
                        }
                }
                // Any text not matched above, such as "line" or an empty string, falls back to
                // NORMAL.
                return SlideType.NORMAL;
            }
        }

    }
}
