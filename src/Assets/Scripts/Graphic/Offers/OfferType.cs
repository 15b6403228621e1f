/*
 * The kinds of special offer, each shown with its own tab icon.
 */
namespace Assets.Scripts.Graphic.Offers
{
    public enum OfferType
    {
        CoinsDiamonds,
        Cards,
        Chest
    }
}
