using System.Collections.Generic;
using Assets.Scripts.Core;
using Assets.Scripts.Core.View.Screen;
using UnityEngine;

namespace Assets.Scripts.Screens.AlbumScreen
{
    /// <summary>
    /// The album screen's controller: registers itself as the Album screen and holds its card stacks.
    /// </summary>
    public class AlbumScreenController : MonoBehaviour
    {
        public List<AlbumCardsStack> CardStacks;

        private void Awake()
        {
            Game.ScreenMgr.RegisterScreen(ScreenUtils.ToStringID(ScreenID.Album), this);
        }
    }
}
