/*
 * Plain holder for a brand's id, display name and classification, filled by BrandImporter.getList.
 */
using UnityEngine;

namespace SellaZo.CSVImporters
{
	public class ContestBrand
	{
		public int brand_id;
		public string displayName;
		public string classification;

		public ContestBrand (int id , string name , string classi)
		{
			brand_id = id;
			displayName = name;
			classification = classi;
		}
	}
}
