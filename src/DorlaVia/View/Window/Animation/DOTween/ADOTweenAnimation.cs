/*
 * Defines the asset type a window segment uses to move one GameObject between its open and closed
 * look, either tweened with a completion callback or set at once.
 */
using UnityEngine;
using DG.Tweening;

namespace DorlaVia.View.Window.Animation.DOTween
{
    /// <summary>
    /// Base for all DOTween based animations.
    /// </summary>
    public abstract class ADOTweenAnimation : ScriptableObject
    {
        public abstract Tweener AnimateOpen(GameObject target, TweenCallback onComplete);

        public abstract Tweener AnimateClose(GameObject target, TweenCallback onComplete);

        public abstract void SetToOpenState (GameObject target);

        public abstract void SetToClosedState(GameObject target);
    }
}
