using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Data;
using Assets.Scripts.Data.Cards;
using Assets.Scripts.Objects.LeveledCards;
using Assets.Scripts.Objects.LeveledCards.Presets;
using UnityEngine;

namespace Assets.Scripts.Graphic.LeveledCards
{
    /// <summary>
    /// An album or team card. A click on its View selects it (ends its "new" state and opens the
    /// card's upgrade window); LockedOverlay shows while the card is not owned, UpgradeMarker while
    /// it can be upgraded. An album card (InAlbumCollection) works out its flags itself and hides
    /// while it is in the team.
    /// </summary>
    public class CardController : HeroCardController
    {
        public CardView View;
        public GameObject LockedOverlay;
        public GameObject UpgradeMarker;

        public bool InAlbumCollection = true;
        public bool InTeam;
        public bool MaxLevel;
        public bool ReadyToUpgrade;

        private void Awake()
        {
            if (View != null)
            {
                View.OnClickEvent = SelectCard;
            }
        }

        public override void LinkCard(CardID id)
        {
            base.LinkCard(id);
            CardData data = CardData.GetCachedCardData(id);
            bool owned = data.Owned;

            if (InAlbumCollection)
            {
                MultiplayerGlobalDataModel team = GlobalData.MultiplayerGlobalData;
                InTeam = id == team.Slot1ID || id == team.Slot2ID || id == team.Slot3ID || id == team.Slot4ID;
                int need = CardUpgradeConstants.GetCardsToUpgrade(data.Level);
                MaxLevel = owned && need == 0;
                ReadyToUpgrade = owned && !MaxLevel && data.NumOfCardsOwned >= need;
                gameObject.SetActive(!InTeam);
            }

            if (LockedOverlay != null)
            {
                LockedOverlay.SetActive(!owned);
            }
            if (UpgradeMarker != null)
            {
                UpgradeMarker.SetActive(ReadyToUpgrade && !MaxLevel);
            }
        }

        public void LinkSelf()
        {
            LinkCard(LinkedCardID);
        }

        public void AttachClickEvent()
        {
            View.OnClickEvent -= SelectCard;
            View.OnClickEvent += SelectCard;
        }

        public void DeattachClickEvent()
        {
            View.OnClickEvent -= SelectCard;
        }

        public void SelectCard()
        {
            CardData.GetCachedCardData(LinkedCardID).CancelNewState();
            WindowManager.Instance.OpenWindow(WindowID.PlayerUpgradeWindow, null, LinkedCardID);
        }
    }
}
