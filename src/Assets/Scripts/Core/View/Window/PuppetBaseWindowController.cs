using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Core.View.Screen;

namespace Assets.Scripts.Core.View.Window
{
    /// <summary>
    /// The game's window controller: a window of the window system that can talk to the game.
    /// </summary>
    public abstract class PuppetBaseWindowController : ABaseWindowController
    {
        /// <summary>
        /// Hands a game event to the game (Game.OnGameEventSignal); a screen id other than
        /// ScreenIDs.UNDEFINED_SCREEN also changes the screen to it.
        /// </summary>
        protected void SendGameEvent(string eventId, bool enabled, string screen)
        {
            Game.Instance.OnGameEventSignal.Dispatch(eventId, enabled, screen);
            if (screen != ScreenIDs.UNDEFINED_SCREEN)
                Game.ScreenMgr.ChangeScreen(screen);
        }
    }
}
