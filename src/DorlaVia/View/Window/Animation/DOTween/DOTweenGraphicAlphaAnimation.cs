/*
 * Fades only the alpha of a UI Graphic on the target between two configurable values, leaving its
 * RGB channels as they are, either tweened or set at once.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace DorlaVia.View.Window.Animation.DOTween
{
    [CreateAssetMenu(fileName = "DOTweenGraphicAlphaAnimation", menuName = "DorlaVia/Window/DOTweenAnimation/GraphicAlpha")]
    public class DOTweenGraphicAlphaAnimation : ADOTweenAnimation
    {
        /// <summary>
        /// Alpha is in the 0 to 1 range of the Graphic's color.
        /// </summary>
        public float ClosedAlpha = 0;
        public float OpenedAlpha = 1.0f;

        public Ease OpenEase = Ease.Linear;
        public Ease CloseEase = Ease.Linear;

        public float OpenAnimDuration = 1.0f;
        public float CloseAnimDuration = 1.0f;

        public override Tweener AnimateOpen(GameObject target, TweenCallback onCompleteCallback)
        {
            // The target must carry a Graphic component. DOFade on a Graphic tweens only the alpha
            // of its color, from the current value to OpenedAlpha.
            var tweener = target.GetComponent<Graphic>().DOFade(OpenedAlpha, OpenAnimDuration).SetEase(OpenEase);
            if (onCompleteCallback != null)
            {
                tweener.OnComplete(onCompleteCallback);
            }
            return tweener;
        }

        public override Tweener AnimateClose(GameObject target, TweenCallback onCompleteCallback)
        {
            // Mirrors AnimateOpen, fading toward ClosedAlpha with the close ease and duration.
            var tweener = target.GetComponent<Graphic>().DOFade(ClosedAlpha, CloseAnimDuration).SetEase(CloseEase);
            if (onCompleteCallback != null)
            {
                tweener.OnComplete(onCompleteCallback);
            }
            return tweener;
        }

        public override void SetToOpenState(GameObject target)
        {
            // Color is a struct, so the alpha is changed on a copy and the copy is assigned back;
            // writing graphic.color.a directly would not compile.
            var graphic = target.GetComponent<Graphic>();
            var color = graphic.color;
            color.a = OpenedAlpha;
            target.GetComponent<Graphic>().color = color;
        }

        public override void SetToClosedState(GameObject target)
        {
            var graphic = target.GetComponent<Graphic>();
            var color = graphic.color;
            color.a = ClosedAlpha;
            target.GetComponent<Graphic>().color = color;
        }
    }
}
