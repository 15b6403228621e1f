using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Data;
using Assets.Scripts.Data.Cards;
using Assets.Scripts.Objects.LeveledCards.Presets;

namespace Assets.Scripts.Graphic.LeveledCards
{
    /// <summary>
    /// An album or team card. A click on its View selects it (ends its "new" state and opens the
    /// card's upgrade window). An album card (InAlbumCollection) hides while it is in the team.
    /// </summary>
    public class CardController : HeroCardController
    {
        public CardView View;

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

            if (InAlbumCollection)
            {
                MultiplayerGlobalDataModel team = GlobalData.MultiplayerGlobalData;
                InTeam = id == team.Slot1ID || id == team.Slot2ID || id == team.Slot3ID || id == team.Slot4ID;
                gameObject.SetActive(!InTeam);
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
