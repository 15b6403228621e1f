// Stand-in for Unity UI (UnityEngine.UI): graphics, selectables, scroll rect, layout groups and canvas helpers hold their values; nothing is drawn.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public partial class Graphic : MonoBehaviour
    {
        Color _color = Color.white;
        bool _raycastTarget = true;
        public virtual Color color { get => _color; set => _color = value; }
        public virtual bool raycastTarget { get => _raycastTarget; set => _raycastTarget = value; }
    }

    public partial class Image : Graphic
    {
        public Sprite sprite { get; set; }
        /// <summary>
        /// Stored unclamped here, while Unity's setter clamps fillAmount to 0..1.
        /// </summary>
        public float fillAmount { get; set; } = 1f;
    }

    public partial class Text : Graphic
    {
        string _text = "";
        public virtual string text { get => _text; set => _text = value; }
    }

    public partial class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
    }

    public partial class Button : Selectable
    {
        [Serializable]
        public partial class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public partial class ScrollRect : MonoBehaviour
    {
        float _vertical = 1f;
        public float verticalNormalizedPosition { get => _vertical; set => _vertical = Mathf.Clamp01(value); }
    }

    public partial class RectMask2D : MonoBehaviour
    {
        /// <summary>Clipping is not drawn; nothing to update.</summary>
        public virtual void PerformClipping() { }
    }

    public partial class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ScaleWithScreenSize }
        public enum ScreenMatchMode { Expand }

        public ScaleMode uiScaleMode { get; set; }
        public ScreenMatchMode screenMatchMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }
}
