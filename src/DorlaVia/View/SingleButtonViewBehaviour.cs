using UnityEngine.UI;
using UnityEngine;

namespace DorlaVia.View
{
    /// <summary>
    /// Represents a view that has a single button (like PopupView) and forwards the button click
    /// to an event when clicked.
    /// Useful when one doesn`t want to pollute mediators with click listening functionality.
    /// </summary>
    public class SingleButtonViewBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The button.
        /// </summary>
        public Button Button;

        /// <summary>
        /// Adds the button listner and begins event forwading.
        /// </summary>
        void OnEnable()
        {
            // With no button assigned, nothing is forwarded and no error is raised.
            if (Button != null)
            {
                // Each add is paired with the remove in OnDisable, so repeated enable and disable
                // cycles keep a single listener.
                Button.onClick.AddListener(DispatchClickEvent);
            }
        }

        /// <summary>
        /// Removes the button listner and stop event forwading.
        /// </summary>
        void OnDisable()
        {
            if (Button != null)
            {
                Button.onClick.RemoveListener(DispatchClickEvent);
            }
        }

        /// <summary>
        /// Gets or sets the on click event.
        /// </summary>
        /// <value>The on click event.</value>
        public System.Action OnClickEvent { get; set; }

        /// <summary>
        /// Dispatchs the click event.
        /// </summary>
        public void DispatchClickEvent()
        {
            // The subclass hook runs before outside subscribers are notified.
            OnButtonClicked();
            // A plain property rather than an event, so assigning it replaces any earlier
            // subscriber. A null value means nobody is notified.
            if (OnClickEvent != null)
                OnClickEvent();
        }

        /// <summary>
        /// Called whenever the button is clicked.
        /// Virtual method, allowing to add planned behaviox without implementing
        /// the whole class.
        /// </summary>
        protected virtual void OnButtonClicked()
        {
        }
    }
}
