using DorlaVia.View.Behaviour;

namespace DorlaVia.View.Window.Behaviour
{
    /// <summary>
    /// A view part inside a window: the window controller shows and hides it with the window.
    /// </summary>
    public abstract class AWindowBehaviour : ABaseViewBehaviour
    {
    }
}
