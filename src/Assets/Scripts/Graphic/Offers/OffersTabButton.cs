/*
 * SetUpButton stores the tab's offer kind and click callback, and names the object after its
 * index. A click then hands this tab to the callback until RemoveCallback clears it. The
 * background marks the selected tab, and the icon is chosen by offer kind.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Objects.Chests;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Graphic.Offers
{
    /// <summary>
    /// One tab of the special-offer window: an icon for its offer kind and a background shown while selected.
    /// </summary>
    public class OffersTabButton : MonoBehaviour
    {
        public Button Button;
        public GameObject Bg;
        public Image Icon;
        public Sprite CoinsDiamondsIcon;
        public Sprite CardsIcon;
        public List<Chest> Chests;

        public OfferType Type { get; private set; }

        private Action<OffersTabButton> _onClick;

        public void SetUpButton(OfferType type, int index, Action<OffersTabButton> onClick, ChestID chest)
        {
            Type = type;
            name = "OfferTab" + index;
            _onClick = onClick;
            Button.onClick.AddListener(OnClick);

            if (Icon != null)
            {
                // The chest argument matters only for the Chest kind. With no list or no matching
                // asset, a chest tab keeps its current sprite.
                Chest chestAsset = Chests != null ? Chests.Find(c => c.ChestID == chest) : null;
                // For example, the Cards kind shows CardsIcon whatever chest is passed.
                Icon.sprite = type == OfferType.CoinsDiamonds ? CoinsDiamondsIcon
                    : type == OfferType.Cards ? CardsIcon
                    : chestAsset != null ? chestAsset.ChestClosedIcon : Icon.sprite;
            }
        }

        public void RemoveCallback()
        {
            Button.onClick.RemoveListener(OnClick);
            _onClick = null;
        }

        public void SetBgActive(bool active)
        {
            // Bg is optional; without it, selection shows nothing.
            if (Bg != null)
            {
                Bg.SetActive(active);
            }
        }

        private void OnClick()
        {
            // A click after RemoveCallback finds no callback and does nothing.
            if (_onClick != null)
            {
                _onClick(this);
            }
        }
    }
}
