using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the props: display graphics and up to four prop models, each with its bundle name
	/// taken from its resource path. MetaCategory and Brand hold ids.
	/// </summary>
	public class PropsImporter : CsvImporter
	{
		public PropsImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<PropsRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var props = new Props
				{
					PropsId = ParseInt(record.PropsId),
					PropsName = record.PropsName,
					MetaCategoryId = ParseInt(record.MetaCategory),
					CategoryId = ParseInt(record.CategoryId),
					BrandId = ParseInt(record.Brand),
					DisplayGraphicsResourcePath = record.DisplayGraphicsResourcePath,
					DisplayGraphicsBundleName = BundleName(record.DisplayGraphicsResourcePath),
					PropsType1 = record.PropsType1,
					PropsResourcePath1 = record.PropsResourcePath1,
					PropsBundleName1 = BundleName(record.PropsResourcePath1),
					PropsType2 = record.PropsType2,
					PropsResourcePath2 = record.PropsResourcePath2,
					PropsBundleName2 = BundleName(record.PropsResourcePath2),
					PropsType3 = record.PropsType3,
					PropsResourcePath3 = record.PropsResourcePath3,
					PropsBundleName3 = BundleName(record.PropsResourcePath3),
					PropsType4 = record.PropsType4,
					PropsResourcePath4 = record.PropsResourcePath4,
					PropsBundleName4 = BundleName(record.PropsResourcePath4),
					PropsColors = record.PropsColors
				};
				props.Create();
			}
		}

		/// <summary>
		/// An empty resource path has no bundle.
		/// </summary>
		private string BundleName(string resourcePath)
		{
			return string.IsNullOrEmpty(resourcePath) ? null : ParseBundleName(resourcePath);
		}
	}
}
