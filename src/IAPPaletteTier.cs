/// <summary>
/// A non-consumable palette tier; PaletteID is the tier SaveLoadManager unlocks (1 to 3).
/// </summary>
public class IAPPaletteTier : IAPItem
{
    public readonly int PaletteID;

    public IAPPaletteTier(string id, string productNameApple, string productNameGoogle, string price, int paletteID)
        : base(id, productNameApple, productNameGoogle, price)
    {
        PaletteID = paletteID;
    }
}
