using UnityEngine;

namespace DorlaVia.View.Behaviour
{
    /// <summary>
    /// A part of a view that its parent view tells when the view is shown and hidden.
    /// </summary>
    public abstract class ABaseViewBehaviour : MonoBehaviour
    {
        protected internal virtual void OnShowView(BaseParentViewBehaviour parentView)
        {
        }

        protected internal virtual void OnHideView(BaseParentViewBehaviour parentView)
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }
}
