using System.Collections.Generic;
using Assets.Scripts.Objects.Chests;
using Assets.Scripts.Playfab.ServerSpecialOfferManager;
using Assets.Scripts.WindowsV2;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Graphic.Offers
{
    /// <summary>
    /// Shows a chest offer: the icon of the offered chest, looked up in Chests.
    /// </summary>
    public class ChestOfferDisplay : MonoBehaviour
    {
        public Image ChestImage;
        public List<Chest> Chests;

        public void SetOffer(ServerSpecialOffer offer, SpecialOfferWindowController window, int index)
        {
            Chest chest = Chests.Find(c => c.ChestID == offer.ChestContent);
            if (chest != null)
            {
                ChestImage.sprite = chest.ChestClosedIcon;
            }
        }
    }
}
