/*
 * Contract for a view behaviour exposing a settable ManualChildViewBehaviours list and
 * bool-returning methods that link or unlink child behaviours.
 */
using System.Collections.Generic;

namespace DorlaVia.View.Behaviour
{
    public interface IParentViewBehaviour
    {
        List<ABaseViewBehaviour> ManualChildViewBehaviours { get; set; }

        bool LinkViewBehavior(ABaseViewBehaviour viewBehaviour);
        bool UnlinkViewBehavior(ABaseViewBehaviour viewBehaviour);
    }
}
