/*
 * Plain data holder for an asset id and its per-piece sell price.
 */
using SellaZo.Models.DB;

public class ShoppingAsset {
	public ShoppingAsset() {

	}

	public int AssetId {
		get; set;
	}

	public int SellPricePerPiece {
		get; set;
	}
}
