/*
 * Maps one row of the SQLite table "props" to an object and adds values derived from its columns.
 * Values arrive either through the sqlite-net [Column] mapping or through the IDataSetter methods.
 * Those methods pick a property by its C# name and throw for unknown int or string names and for
 * any float, double or bool call. The remaining members read those same properties back. Three ids
 * alias key and category columns, and Thumbnail builds a path from PropsId. GetPropsColors parses
 * PropsColors into Unity Colors, and GetPropsOfType returns the bundle and resource path of one of
 * four type slots.
 */
using System;
using System.Collections.Generic;
using EvdaFen.Data;
using SQLite;
using UnityEngine;

namespace SellaZo.Models.DB
{
	/// <summary>
	/// Each instance is one props row; the [Column] names are the SQLite column names, while the
	/// setter switches key on C# property names instead, so "props_id" in the table corresponds to
	/// the key "PropsId" in SetInt.
	/// </summary>
	[Table("props")]
	public class Props : IDataAccessObject, IDataSetter, IAssetTag
	{
		[PrimaryKey]
		[Column("props_id")]
		public int	PropsId { get; set; }

		/// <summary>
		/// The six ids MetaCategoryId through DealId are the only columns besides the key marked
		/// [Indexed], so SQLite keeps indexes on them; the string and tag columns have none.
		/// </summary>
		[Indexed]
		[Column("meta_category_id")]
		public	int	MetaCategoryId { get; set; }

		[Indexed]
		[Column("category_id")]
		public	int	CategoryId { get; set; }

		[Indexed]
		[Column("parent_category_id")]
		public  int	ParentCategoryId { get; set; }

		[Indexed]
		[Column("brand_id")]
		public int	BrandId { get; set; }

		[Indexed]
		[Column("collection_id")]
		public	int CollectionId { get; set; }

		[Indexed]
		[Column("deal_id")]
		public  int DealId { get; set; }

		[Column("props_name")]
		public	string PropsName { get; set; }

		[Column("display_graphics_bundle_name")]
		public	string DisplayGraphicsBundleName { get; set; }

		[Column("display_graphics_resource_path")]
		public	string DisplayGraphicsResourcePath { get; set; }

		/// <summary>
		/// Slots 1 to 4 each pair a type name with a bundle name and a resource path;
		/// GetPropsOfType reads the three columns of a slot together by their shared number.
		/// </summary>
		[Column("props_type_1")]
		public	string PropsType1 { get; set; }

		[Column("props_bundle_name_1")]
		public	string PropsBundleName1 { get; set; }

		[Column("props_resource_path_1")]
		public	string PropsResourcePath1 { get; set; }

		[Column("props_type_2")]
		public	string PropsType2 { get; set; }

		[Column("props_bundle_name_2")]
		public	string PropsBundleName2 { get; set; }

		[Column("props_resource_path_2")]
		public	string PropsResourcePath2 { get; set; }

		[Column("props_type_3")]
		public	string PropsType3 { get; set; }

		[Column("props_bundle_name_3")]
		public	string PropsBundleName3 { get; set; }

		[Column("props_resource_path_3")]
		public	string PropsResourcePath3 { get; set; }

		[Column("props_type_4")]
		public	string PropsType4 { get; set; }

		[Column("props_bundle_name_4")]
		public	string PropsBundleName4 { get; set; }

		[Column("props_resource_path_4")]
		public	string PropsResourcePath4 { get; set; }

		/// <summary>
		/// GetPropsColors reads each '#' in this text followed by six hex digits, so its entries
		/// must keep that form.
		/// </summary>
		[Column("props_colors")]
		public	string PropsColors { get; set; }

		[Column("color_tag_id_1")]
		public int	ColorTagId1 { get; set; }

		[Column("color_tag_id_2")]
		public int	ColorTagId2 { get; set; }

		[Column("color_tag_id_3")]
		public int	ColorTagId3 { get; set; }

		[Column("feature_tag_id_1")]
		public int	FeatureTagId1 { get; set; }

		[Column("feature_tag_id_2")]
		public int	FeatureTagId2 { get; set; }

		[Column("feature_tag_id_3")]
		public int	FeatureTagId3 { get; set; }

		[Column("feature_tag_id_4")]
		public int	FeatureTagId4 { get; set; }

		[Column("feature_tag_id_5")]
		public int	FeatureTagId5 { get; set; }

		[Column("feature_tag_id_6")]
		public int	FeatureTagId6 { get; set; }

		/// <summary>
		/// IsAwardItem, IsUsedItem and LastSubmitedContestId are constants here: false, false and 0
		/// for every props row, whatever the columns hold.
		/// </summary>
		public bool IsAwardItem
		{
			get { return false; }
		}

		public bool IsUsedItem
		{
			get { return false; }
		}

		public int LastSubmitedContestId
		{
			get { return 0; }
		}

		/// <summary>
		/// ParentTypeId, SpecificId and TypeId are read-only aliases of ParentCategoryId, PropsId
		/// and CategoryId, so setting those properties changes these ids too.
		/// </summary>
		public int ParentTypeId
		{
			get { return ParentCategoryId; }
		}

		public int SpecificId
		{
			get { return PropsId; }
		}

		public int TypeId
		{
			get { return CategoryId; }
		}

		#region IDataSetter implementation
		#pragma warning disable 0693
		/// <summary>
		/// Assigns the int property named by its C# name; any name not listed, including a column
		/// name such as "props_id", throws InvalidOperationException.
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
			switch (columnName) {
			case "PropsId": PropsId = value; break;
			case "MetaCategoryId": MetaCategoryId = value; break;
			case "CategoryId": CategoryId = value; break;
			case "ParentCategoryId": ParentCategoryId = value; break;
			case "BrandId": BrandId = value; break;
			case "CollectionId": CollectionId = value; break;
			case "DealId": DealId = value; break;
			case "ColorTagId1": ColorTagId1 = value; break;
			case "ColorTagId2": ColorTagId2 = value; break;
			case "ColorTagId3": ColorTagId3 = value; break;
			case "FeatureTagId1": FeatureTagId1 = value; break;
			case "FeatureTagId2": FeatureTagId2 = value; break;
			case "FeatureTagId3": FeatureTagId3 = value; break;
			case "FeatureTagId4": FeatureTagId4 = value; break;
			case "FeatureTagId5": FeatureTagId5 = value; break;
			case "FeatureTagId6": FeatureTagId6 = value; break;

			default: throw new InvalidOperationException("columnName " + columnName + " not defined in setter");
			}
		}

		/// <summary>
		/// Props has no float, double or bool property, so SetFloat, SetDouble and SetBool throw
		/// InvalidOperationException for every column name.
		/// </summary>
		public virtual void SetFloat(string columnName, float value)
		{
			switch (columnName) {

			default: throw new InvalidOperationException("columnName " + columnName + " not defined in setter");
			}
		}

		public virtual void SetDouble(string columnName, double value)
		{
			switch (columnName) {

			default: throw new InvalidOperationException("columnName " + columnName + " not defined in setter");
			}
		}

		public virtual void SetBool(string columnName, bool value)
		{
			switch (columnName) {

			default: throw new InvalidOperationException("columnName " + columnName + " not defined in setter");
			}
		}

		/// <summary>
		/// String counterpart of SetInt, with the same property-name keys and the same exception
		/// for names not listed.
		/// </summary>
		public virtual void SetString(string columnName, string value)
		{
			switch (columnName) {
			case "PropsName": PropsName = value; break;
			case "DisplayGraphicsBundleName": DisplayGraphicsBundleName = value; break;
			case "DisplayGraphicsResourcePath": DisplayGraphicsResourcePath = value; break;
			case "PropsType1": PropsType1 = value; break;
			case "PropsBundleName1": PropsBundleName1 = value; break;
			case "PropsResourcePath1": PropsResourcePath1 = value; break;
			case "PropsType2": PropsType2 = value; break;
			case "PropsBundleName2": PropsBundleName2 = value; break;
			case "PropsResourcePath2": PropsResourcePath2 = value; break;
			case "PropsType3": PropsType3 = value; break;
			case "PropsBundleName3": PropsBundleName3 = value; break;
			case "PropsResourcePath3": PropsResourcePath3 = value; break;
			case "PropsType4": PropsType4 = value; break;
			case "PropsBundleName4": PropsBundleName4 = value; break;
			case "PropsResourcePath4": PropsResourcePath4 = value; break;
			case "PropsColors": PropsColors = value; break;

			default: throw new InvalidOperationException("columnName " + columnName + " not defined in setter");
			}
		}

		/// <summary>
		/// From here down each setter has only a default that breaks, so every call is ignored
		/// without error, unlike the throwing setters above.
		/// </summary>
		public virtual void SetDateTime(string columnName, DateTime value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetByte(string columnName, byte value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetSByte(string columnName, sbyte value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetInt16(string columnName, short value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetUInt16(string columnName, ushort value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetUInt32(string columnName, uint value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetLong(string columnName, long value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetDecimal(string columnName, decimal value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetByteArray(string columnName, byte[] value)
		{
			switch (columnName) {

			default: break;
			}
		}
		#pragma warning restore 0693
		#endregion

		#region IAssetTag implementation

		/// <summary>
		/// Turns each '#' entry of PropsColors into an opaque Color with channels in 0..1; null
		/// text returns an empty array.
		/// </summary>
		public Color[] GetPropsColors() {
			List<Color> colors = new List<Color>();

			if(PropsColors != null) {
				// After a match at i the search resumes at i + 7, just past the six digits, so any
				// characters between entries are skipped; a '#' with fewer than six characters
				// after it, or non-hex digits, makes Substring or Parse throw.
				for(int i = PropsColors.IndexOf('#'); i > -1; i = PropsColors.IndexOf('#', i + 7)) {
					// Each two-digit pair is divided by 255: "#FF8000" gives r = 255/255 = 1, g =
					// 128/255 ≈ 0.502, b = 0.
					float r = (float)UInt32.Parse(PropsColors.Substring(i + 1, 2), System.Globalization.NumberStyles.HexNumber) / 255.0f;
					float g = (float)UInt32.Parse(PropsColors.Substring(i + 3, 2), System.Globalization.NumberStyles.HexNumber) / 255.0f;
					float b = (float)UInt32.Parse(PropsColors.Substring(i + 5, 2), System.Globalization.NumberStyles.HexNumber) / 255.0f;
					colors.Add(new Color(r, g, b));
				}
			}

			return colors.ToArray();
		}

		/// <summary>
		/// Built from PropsId alone, e.g. PropsId 42 gives "Images/2x/Props/icon/42.png".
		/// </summary>
		public string Thumbnail {
			get { return string.Format("Images/2x/Props/icon/{0}.png", this.PropsId); }
		}

		/// <summary>
		/// Returns through the refs the bundle name and resource path of the first slot, checked
		/// from 1 to 4, whose type equals propsType ignoring case.
		/// </summary>
		public void GetPropsOfType(string propsType, ref string propsBundleName, ref string propsResourcePath) {
			// Both outputs are cleared first, so a type matching no slot yields null for both
			// instead of leaving the caller's earlier values.
			propsBundleName = null;
			propsResourcePath = null;

			// Equals is called on propsType, so a null propsType throws NullReferenceException,
			// while a null PropsTypeN simply fails to match and the next slot is tried.
			if(propsType.Equals(PropsType1, StringComparison.OrdinalIgnoreCase)) {
				propsBundleName = PropsBundleName1;
				propsResourcePath = PropsResourcePath1;
			} else if(propsType.Equals(PropsType2, StringComparison.OrdinalIgnoreCase)) {
				propsBundleName = PropsBundleName2;
				propsResourcePath = PropsResourcePath2;
			} else if(propsType.Equals(PropsType3, StringComparison.OrdinalIgnoreCase)) {
				propsBundleName = PropsBundleName3;
				propsResourcePath = PropsResourcePath3;
			} else if(propsType.Equals(PropsType4, StringComparison.OrdinalIgnoreCase)) {
				propsBundleName = PropsBundleName4;
				propsResourcePath = PropsResourcePath4;
			}
		}

		#endregion
	}
}
