/// <summary>
/// A consumable pack of hint credits.
/// </summary>
public class IAPHintsTier : IAPItem
{
    public readonly int Hints;

    public IAPHintsTier(string id, string productNameApple, string productNameGoogle, string price, int hints)
        : base(id, productNameApple, productNameGoogle, price)
    {
        Hints = hints;
    }
}
