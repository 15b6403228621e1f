using System.Collections.Generic;
using Assets.Scripts.Core.Dough.Rewarding;
using Assets.Scripts.Playfab.ServerSpecialOfferManager;

namespace Assets.Scripts.Data.Offers
{
    /// <summary>
    /// The offers one special-offer window shows: the local bundle (may be null) and the server offers.
    /// </summary>
    public class OfferWrapper
    {
        public RewardPack SpecialOffer;
        public List<ServerSpecialOffer> ServerSpecialOffers;

        public OfferWrapper(RewardPack specialOffer, List<ServerSpecialOffer> serverSpecialOffers)
        {
            SpecialOffer = specialOffer;
            ServerSpecialOffers = serverSpecialOffers;
        }
    }
}
