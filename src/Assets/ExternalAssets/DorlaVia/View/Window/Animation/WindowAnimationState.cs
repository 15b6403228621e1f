/*
 * Enumerates the four states a window animation can be in.
 */
namespace Assets.ExternalAssets.DorlaVia.View.Window.Animation
{
    public enum WindowAnimationState
    {
        Closed,
        Opening,
        Opened,
        Closing
    }
}
