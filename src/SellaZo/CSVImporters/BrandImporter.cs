/*
 * Reads brand rows from the CSV and keeps only rows whose Import column is Y, in any case. Import
 * turns each kept row into a Brand entity and calls Create on it. getList instead returns
 * lightweight ContestBrand values and creates nothing. Each method reads the file again on its
 * own, so neither depends on the other having run.
 */
using System.Collections.Generic;
using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	public class BrandImporter : CsvImporter
	{
		public BrandImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<BrandRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
				   continue;

				// CanDressup becomes true only for the exact string "1"; values such as "Y" or
				// "true" give false.
				var brand = new Brand
				{
					BrandId = ParseInt(record.BrandId),
					DisplayName = record.DisplayName,
					SpriteName = record.SpriteName,
					Order = ParseInt(record.Order),
					UnlockLevel = ParseInt(record.UnlockLevel),
					CanDressup = "1".Equals(record.CanDressup) ? true : false
				};
				brand.Create();
			}
		}

		public List<ContestBrand> getList()
		{
			List<ContestBrand> brandList = new List<ContestBrand>();

			var records = csvContext.Read<BrandRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var contestBrand = new ContestBrand(ParseInt(record.BrandId),
													record.DisplayName,
													record.Classification);
				brandList.Add(contestBrand);
			}

			return brandList;
		}
	}
}
