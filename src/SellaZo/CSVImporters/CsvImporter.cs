namespace SellaZo.CSVImporters
{
	using System;
	using System.Globalization;
	using System.Runtime.CompilerServices;

	using LINQtoCSV;

	using EvdaFen.IO;

	using UnityEngine;
	using SellaZo.Models.DB;

	/// <summary>
	/// The Csv _importer.
	/// </summary>
	public abstract class CsvImporter
	{
		/// <summary>
		/// The csv filename.
		/// </summary>
		protected string csvFilename;

		/// <summary>
		/// The csv context.
		/// </summary>
		protected CsvContext csvContext;

		/// <summary>
		/// The csv file description.
		/// </summary>
		protected CsvFileDescription csvFileDescription;

		/// <summary>
		/// Initializes a new instance of the <see cref="CsvImporter"/> class.
		/// </summary>
		/// <param name="csvFilename">
		/// The csv filename.
		/// </param>
		public CsvImporter(string csvFilename)
		{
			// Stores only the bare file name; CsvFilePath resolves it under Assets/Project/CSV
			// each time it is read.
			this.csvFilename = csvFilename;
			this.csvContext = new CsvContext();
			// Columns are bound by header name to attributed record properties; extra trailing
			// fields are tolerated, and reading stops after the first data error.
			this.csvFileDescription = new CsvFileDescription()
			{
				SeparatorChar = ',',
				EnforceCsvColumnAttribute = true,
				FirstLineHasColumnNames = true,
				IgnoreTooManyDataFieldsException = true,
				MaximumNbrExceptions = 1,
			};
		}

		/// <summary>
		/// Gets the CSV file path.
		/// </summary>
		public string CsvFilePath
		{
			get
			{
				// Logs the resolved path on every access, so each Read call produces one log line.
				var s = StoragePath.Instance.GetApplicationPath("Assets", "Project", "CSV", this.csvFilename);

				Debug.Log("Reading Path " + s);

				return s;
			}
		}

		/// <summary>
		/// The Import.
		/// </summary>
		public abstract void Import();

		/// <summary>
		/// The parse int.
		/// </summary>
		/// <param name="s">
		/// The string to parse.
		/// </param>
		/// <returns>
		/// The <see cref="int"/>.
		/// </returns>
		protected int ParseInt(string s, bool asWarning = false)
		{
			// Null or empty input yields 0 without a warning, so a blank cell and a literal "0"
			// are indistinguishable.
			if (string.IsNullOrEmpty(s))
			{
				return 0;
			}

			try
			{
				// Invariant culture with thousands separators: "1,250" parses as 1250 regardless
				// of device locale.
				return int.Parse(s, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
			}
			catch (System.Exception e)
			{
				string msg = string.Format("ParseInt failed: {0}", s);
				// With asWarning the failure is logged and 0 is returned; otherwise a
				// FormatException wrapping the cause is thrown.
				if (asWarning)
				{
					UnityEngine.Debug.LogWarning(msg);
				}
				else
				{
					throw new System.FormatException(msg, e);
				}
			}

			return 0;
		}
		
		/// <summary>
		/// The parse float.
		/// </summary>
		/// <param name="s">
		/// The string to parse.
		/// </param>
		/// <returns>
		/// The <see cref="float"/>.
		/// </returns>
		protected float ParseFloat(string s, bool asWarning = false)
		{
			try
			{
				// Unlike ParseInt there is no empty check, so null or "" always fails and, without
				// asWarning, throws.
				return float.Parse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
			}
			catch (System.Exception e)
			{
				string msg = string.Format("ParseFloat failed: {0}", s);
				if (asWarning)
				{
					UnityEngine.Debug.LogWarning(msg);
				}
				else
				{
					throw new System.FormatException(msg, e);
				}
			}

			return 0f;
		}

		/// <summary>
		/// Helper method for parsing a Vector3.
		/// </summary>
		/// <param name="s">
		/// The string to parse.
		/// </param>
		/// <returns>
		/// The <see cref="Vector3"/>.
		/// </returns>
		protected Vector3 ParseVector3(string s)
		{
			// Expects exactly "x,y,z"; fewer than three parts throws IndexOutOfRangeException,
			// extra parts are ignored.
			var fields = s.Split(',');
			return new Vector3(this.ParseFloat(fields[0]), this.ParseFloat(fields[1]), this.ParseFloat(fields[2]));
		}

		/// <summary>
		/// The parse bundle name.
		/// </summary>
		/// <param name="resourcePath">The resourcepath from the csv data.</param>
		/// <returns> The bundle name. </returns>
		protected string ParseBundleName(string resourcePath)
		{
			// Example: "Project/AssetBundles/shoes/red/boot01" gives "shoes.boot01", the first
			// folder joined to the file name. The path needs a '/' after the prefix is stripped,
			// or Substring throws.
			var bundleResourcePath = resourcePath.Replace("Project/AssetBundles/", string.Empty);
			string assetBundleNamePrefix = bundleResourcePath.Substring(0, bundleResourcePath.IndexOf('/'));
			string fileNameOnly = bundleResourcePath.Substring(bundleResourcePath.LastIndexOf('/') + 1);
			
			return string.Format("{0}.{1}", assetBundleNamePrefix, fileNameOnly);
		}
		
		/// <summary>
		/// Gets the Type of unlock from the input s.
		/// </summary>
		/// <param name="s">The s.</param>
		/// <returns>The unlock type.</returns>
		protected string GetUnlockTypeString(string s)
		{
			// Matching is case and whitespace insensitive; unrecognised text falls through as
			// NotSpecified. "product" and "look" both map to Item.
			s = s.ToLower().Trim();
			UnlockTypeEnum unlockTypeEnum = UnlockTypeEnum.NotSpecified;

			switch (s)
			{
				case "furniture":
					unlockTypeEnum = UnlockTypeEnum.Furniture;
					break;
				case "product":
				case "look":
					unlockTypeEnum = UnlockTypeEnum.Item;
					break;
				case "wallpaper":
					unlockTypeEnum = UnlockTypeEnum.Wallpaper;
					break;
				case "floortile":
					unlockTypeEnum = UnlockTypeEnum.FloorTile;
					break;
				case "pose":
					unlockTypeEnum = UnlockTypeEnum.Pose;
					break;
				case "expression":
					unlockTypeEnum = UnlockTypeEnum.Expression;
					break;
			}

			return UserUnlockItem.GetUnlockType(unlockTypeEnum);
		}
	}
}
