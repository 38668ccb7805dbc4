/// <summary>
/// One product of the store: the game's id, the product's name in each store, and the price shown,
/// which the store's localised price replaces once it has answered.
/// </summary>
public class IAPItem
{
    public readonly string ID;
    public readonly string ProductNameApple;
    public readonly string ProductNameGoogle;
    public string Price;

    public IAPItem(string id, string productNameApple, string productNameGoogle, string price)
    {
        ID = id;
        ProductNameApple = productNameApple;
        ProductNameGoogle = productNameGoogle;
        Price = price;
    }
}
