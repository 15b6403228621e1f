/*
 * Fades the alpha of the target's CanvasGroup between two configurable values, tweened with its
 * own ease and duration for open and close, or set at once.
 */
using UnityEngine;
using DG.Tweening;

namespace DorlaVia.View.Window.Animation.DOTween
{
    [CreateAssetMenu(fileName = "DOTweenScaleAnimation", menuName = "DorlaVia/Window/DOTweenAnimation/CanvasGroup")]
    public class DOTweenCanvasGroupAnimation : ADOTweenAnimation
    {
        /// <summary>
        /// These are CanvasGroup.alpha values in the 0 to 1 range, so the defaults fade fully in on
        /// open and fully out on close.
        /// </summary>
        public float ClosedAlpha = 0;
        public float OpenedAlpha = 1.0f;

        public Ease OpenEase = Ease.Linear;
        public Ease CloseEase = Ease.Linear;

        public float OpenAnimDuration = 1.0f;
        public float CloseAnimDuration = 1.0f;

        /// <summary>
        /// The target must carry a CanvasGroup. DOFade starts from the current alpha, so after
        /// SetToClosedState the fade runs from ClosedAlpha up to OpenedAlpha.
        /// </summary>
        public override Tweener AnimateOpen(GameObject target, TweenCallback onCompleteCallback)
        {
            var tweener = target.GetComponent<CanvasGroup>().DOFade(OpenedAlpha, OpenAnimDuration).SetEase(OpenEase);
            // A null callback is simply not attached, and the tween still runs.
            if (onCompleteCallback != null)
            {
                tweener.OnComplete(onCompleteCallback);
            }
            return tweener;
        }

        public override Tweener AnimateClose(GameObject target, TweenCallback onCompleteCallback)
        {
            var tweener = target.GetComponent<CanvasGroup>().DOFade(ClosedAlpha, CloseAnimDuration).SetEase(CloseEase);
            if (onCompleteCallback != null)
            {
                tweener.OnComplete(onCompleteCallback);
            }
            return tweener;
        }

        public override void SetToOpenState(GameObject target)
        {
            target.GetComponent<CanvasGroup>().alpha = OpenedAlpha;
        }

        public override void SetToClosedState(GameObject target)
        {
            target.GetComponent<CanvasGroup>().alpha = ClosedAlpha;
        }
    }
}
