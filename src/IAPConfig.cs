/// <summary>
/// The store's products: hint packs, palette tiers and the full game unlock. Prices are shown as
/// given here until the store reports its localised prices.
/// </summary>
public static class IAPConfig
{
    /// <summary>
    /// Credits a watched reward video gives.
    /// </summary>
    public const int TIER_1_CREDITS = 1;

    public static readonly IAPHintsTier THREE_HINTS = new IAPHintsTier("hints_3", "hints3", "hints_3", "$0.99", 3);
    public static readonly IAPHintsTier TEN_HINTS = new IAPHintsTier("hints_10", "hints10", "hints_10", "$2.99", 10);
    public static readonly IAPHintsTier THIRTY_HINTS = new IAPHintsTier("hints_30", "hints30", "hints_30", "$5.99", 30);
    public static readonly IAPHintsTier SEVENTY_FIVE_HINTS = new IAPHintsTier("hints_75", "hints75", "hints_75", "$9.99", 75);

    public static readonly IAPHintsTier[] HINT_TIERS = { THREE_HINTS, TEN_HINTS, THIRTY_HINTS, SEVENTY_FIVE_HINTS };

    public static readonly IAPPaletteTier[] PALETTE_TIERS =
    {
        new IAPPaletteTier("palettes_1", "palettes1", "palettes_1", "$1.99", 1),
        new IAPPaletteTier("palettes_2", "palettes2", "palettes_2", "$1.99", 2),
        new IAPPaletteTier("palettes_3", "palettes3", "palettes_3", "$1.99", 3)
    };

    public static readonly IAPItem UNLOCK_FULL_GAME = new IAPItem("full_game", "fullgame", "full_game", "$4.99");

    /// <summary>
    /// Takes the store's localised price; an empty answer keeps the price shown.
    /// </summary>
    public static void SetLocalisedCurrency(IAPItem item, string localisedPrice)
    {
        if (item != null && !string.IsNullOrEmpty(localisedPrice))
        {
            item.Price = localisedPrice;
        }
    }
}
