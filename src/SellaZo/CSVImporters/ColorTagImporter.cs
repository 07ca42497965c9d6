/*
 * Reads color tag rows from the CSV and checks that each RGB code has exactly six characters. Each
 * code is converted to a Unity Color, and a ColorTag is created with its three channels. Created
 * tags are also kept in a dictionary keyed by display name.
 */
using System.Collections.Generic;
using EvdaFen.Data;
using SellaZo.Models.DB;
using UnityEngine;

namespace SellaZo.CSVImporters
{
	public class ColorTagImporter : CsvImporter
	{
		/// <summary>
		/// Keyed by DisplayName; Add throws on a repeated name, ending the import after the first
		/// copy was already created.
		/// </summary>
		private IDictionary<string, ColorTag> _ImporterColorTag = new Dictionary<string, ColorTag>();

		public ColorTagImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<ColorTagRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
				   continue;

				if (record.RGBCode == null)
				{
					throw new System.Exception("RGB Code format error: null ->" + record.DisplayName);
				}

				if (record.RGBCode.Length != 6)
				{
					throw new System.Exception("RGB Code format error: not 6 characters ->" + record.DisplayName);
				}

				Color color = hexToColor(record.RGBCode);

				var colorTagObject = new ColorTag
				{
					ColorTagId  = record.ColorID,
					DisplayName = record.DisplayName,
					Red         = color.r,
					Green       = color.g,
					Blue        = color.b
				};
				colorTagObject.Create();
				_ImporterColorTag.Add(record.DisplayName, colorTagObject);
			}
		}

		/// <summary>
		/// Reads hex digit pairs as the red, green and blue bytes, with an optional fourth pair for
		/// alpha. For example, "FF8000" gives bytes 255, 128 and 0 with alpha 255. The Color32 then
		/// converts to a Color of about (1.0, 0.502, 0.0, 1.0), because each byte is divided by
		/// 255.
		/// </summary>
		public static Color hexToColor(string hex)
		{
			hex = hex.Replace ("0x", string.Empty);//in case the string is formatted 0xFFFFFF
			hex = hex.Replace("#", string.Empty);
			byte a = 255;//assume fully visible unless specified in hex
			byte r = byte.Parse(hex.Substring(0,2), System.Globalization.NumberStyles.HexNumber);
			byte g = byte.Parse(hex.Substring(2,2), System.Globalization.NumberStyles.HexNumber);
			byte b = byte.Parse(hex.Substring(4,2), System.Globalization.NumberStyles.HexNumber);

			//Only use alpha if the string has enough characters
			if(hex.Length == 8){
				a = byte.Parse(hex.Substring(6,2), System.Globalization.NumberStyles.HexNumber);
			}
			return new Color32(r,g,b,a);

		}
	}
}
