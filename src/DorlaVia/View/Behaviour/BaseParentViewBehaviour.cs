using System.Collections.Generic;
using System.Linq;
using DorlaVia.View.Window.Behaviour;

namespace DorlaVia.View.Behaviour
{
    /// <summary>
    /// A view whose child views are every AWindowBehaviour under it plus the views linked by hand.
    /// </summary>
    public class BaseParentViewBehaviour : ABaseViewBehaviour, IParentViewBehaviour
    {
        public List<ABaseViewBehaviour> ManualChildViewBehaviours { get; set; } = new List<ABaseViewBehaviour>();

        public bool LinkViewBehavior(ABaseViewBehaviour viewBehaviour)
        {
            if (viewBehaviour == null || ManualChildViewBehaviours.Contains(viewBehaviour))
                return false;
            ManualChildViewBehaviours.Add(viewBehaviour);
            return true;
        }

        public bool UnlinkViewBehavior(ABaseViewBehaviour viewBehaviour)
        {
            return ManualChildViewBehaviours.Remove(viewBehaviour);
        }

        protected void ShowChildViews()
        {
            foreach (var child in ChildViews())
                child.OnShowView(this);
        }

        protected void HideChildViews()
        {
            foreach (var child in ChildViews())
                child.OnHideView(this);
        }

        // Inactive children count too, so every show is paired with a hide. Destroyed links are skipped.
        List<ABaseViewBehaviour> ChildViews()
        {
            return GetComponentsInChildren<AWindowBehaviour>(true).Concat(ManualChildViewBehaviours).Where(child => child != null).ToList();
        }
    }
}
