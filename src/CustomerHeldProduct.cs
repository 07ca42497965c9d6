using SellaZo.Models.DB;

/// <summary>
/// A product a customer carries, with the furniture it was taken from (whose stock goes down
/// when the customer pays).
/// </summary>
public class CustomerHeldProduct
{
    public CustomerHeldProduct(Product product, UserFurniture takenFrom)
    {
        Product = product;
        TakenFrom = takenFrom;
    }

    public Product Product { get; private set; }
    public UserFurniture TakenFrom { get; private set; }
}
