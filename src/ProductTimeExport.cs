using System.Collections.Generic;
using System.IO;
using System.Text;
using SellaZo.Models.DB;
using SQLite;

/// <summary>
/// Writes the timing of each product (its order time and its sell-out time per customer, in
/// seconds) to a tab-separated text file, one product a line in product id order.
/// </summary>
public class ProductTimeExport
{
	private readonly ISQLiteConnection _connection;
	private readonly string _fileName;
	private readonly IDictionary<int, Product> _products;

	public ProductTimeExport(ISQLiteConnection connection, string fileName, IDictionary<int, Product> products)
	{
		_connection = connection;
		_fileName = fileName;
		_products = products;
	}

	public void Export()
	{
		var text = new StringBuilder("ProductId\tName\tOrderTime\tUnitSellOutTimeInSeconds\n");
		var ids = new List<int>(_products.Keys);
		ids.Sort();
		foreach (int id in ids)
		{
			Product product = _products[id];
			text.AppendFormat("{0}\t{1}\t{2}\t{3}\n", product.ProductId, product.Name, product.OrderTime, product.UnitSellOutTimeInSeconds);
		}
		File.WriteAllText(_fileName, text.ToString());
	}
}
