using DorlaVia.View;
using UnityEngine;

namespace Assets.Scripts.Graphic.LeveledCards
{
    /// <summary>
    /// A card's clickable view: its Button raises OnClickEvent; Selector marks it as selectable.
    /// </summary>
    public class CardView : SingleButtonViewBehaviour
    {
        public GameObject Selector;
    }
}
