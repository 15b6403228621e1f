/*
 * Scales the target's transform between an opened and a closed scale, tweened with separate eases
 * and durations, or set at once.
 */
using UnityEngine;
using DG.Tweening;

namespace DorlaVia.View.Window.Animation.DOTween
{
    [CreateAssetMenu(fileName = "DOTweenScaleAnimation", menuName = "DorlaVia/Window/DOTweenAnimation/Scale")]
    public class DOTweenScaleAnimation : ADOTweenAnimation
    {
        public Vector3 OpenedScale = new Vector3(1, 1, 1);
        /// <summary>
        /// The closed default shrinks X and Y to zero while Z stays at 1, so a UI element collapses
        /// toward its pivot.
        /// </summary>
        public Vector3 ClosedScale = new Vector3(0, 0, 1);

        /// <summary>
        /// OutQuad slows the open as it nears full size; InQuad starts the close slowly and speeds
        /// up toward the closed scale.
        /// </summary>
        public Ease OpenEase = Ease.OutQuad;
        public Ease CloseEase = Ease.InQuad;

        public float OpenAnimDuration = 1.0f;
        public float CloseAnimDuration = 1.0f;

        public override Tweener AnimateOpen(GameObject target, TweenCallback onCompleteCallback)
        {
            // DOScale tweens localScale from its current value, so a target first set to
            // ClosedScale grows from there to OpenedScale.
            var tweener = target.transform.DOScale(OpenedScale, OpenAnimDuration).SetEase(OpenEase);
            if (onCompleteCallback != null)
            {
                tweener.OnComplete(onCompleteCallback);
            }
            return tweener;
        }

        public override Tweener AnimateClose(GameObject target, TweenCallback onCompleteCallback)
        {
            var tweener = target.transform.DOScale(ClosedScale, CloseAnimDuration).SetEase(CloseEase);
            if (onCompleteCallback != null)
            {
                tweener.OnComplete(onCompleteCallback);
            }
            return tweener;
        }

        public override void SetToOpenState(GameObject target)
        {
            // Writes localScale, the same property the tweens animate.
            target.transform.localScale = OpenedScale;
        }

        public override void SetToClosedState(GameObject target)
        {
            target.transform.localScale = ClosedScale;
        }
    }
}
