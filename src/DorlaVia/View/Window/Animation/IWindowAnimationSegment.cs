namespace DorlaVia.View.Window.Animation
{
    /// <summary>
    /// A part of a window that WindowAnimationController opens and closes.
    /// </summary>
    public interface IWindowAnimationSegment
    {
    }
}
