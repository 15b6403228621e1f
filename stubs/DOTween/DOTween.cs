// Stand-in for DOTween: value tweens that advance on Host.FrameTick, with eases, OnComplete and Kill.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Unset, Linear, InQuad, OutQuad }

    public abstract class Tween
    {
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        private readonly UnityEngine.Object _target;
        private readonly float _duration;
        private float _elapsed;
        private bool _active = true;

        protected Tween(UnityEngine.Object target, float duration)
        {
            _target = target;
            _duration = duration;
            Host.FrameTick += Tick;
        }

        public bool IsActive() => _active;

        /// <summary>Applies the eased progress 0..1; the start value is read on the first call.</summary>
        protected abstract void Apply(float t);

        private void Tick(float dt)
        {
            if (!_active)
                return;
            if (_target == null)
            {
                Stop(); // like DOTween's safe mode: a tween whose target was destroyed dies silently
                return;
            }
            _elapsed += dt;
            if (_elapsed >= _duration)
                Complete();
            else
                Apply(Evaluate(ease, _elapsed / _duration));
        }

        internal void Complete()
        {
            Apply(1f);
            Stop();
            // An exception thrown by the OnComplete callback escapes Tick and Kill in this stub,
            // whereas DOTween in safe mode catches a failing tween callback and logs it as a
            // warning.
            onComplete?.Invoke();
        }

        internal void Stop()
        {
            _active = false;
            Host.FrameTick -= Tick;
        }

        private static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        protected Tweener(UnityEngine.Object target, float duration) : base(target, duration)
        {
        }
    }

    /// <summary>Tweens a value of type T from its value at the first frame to the end value.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Func<T> _get;
        private readonly Action<T> _set;
        private readonly Func<T, T, float, T> _lerp;
        private readonly T _end;
        private T _start;
        private bool _started;

        public ValueTweener(UnityEngine.Object target, Func<T> get, Action<T> set, Func<T, T, float, T> lerp, T end, float duration)
            : base(target, duration)
        {
            _get = get;
            _set = set;
            _lerp = lerp;
            _end = end;
        }

        protected override void Apply(float t)
        {
            if (!_started)
            {
                _started = true;
                _start = _get();
            }
            _set(_lerp(_start, _end, t));
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween; with complete it first jumps to the end and runs OnComplete.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (!t.IsActive())
                return;
            if (complete)
                t.Complete();
            else
                t.Stop();
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(target, () => target.localScale, v => target.localScale = v,
                (a, b, t) => a + (b - a) * t, endValue, duration);
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new ValueTweener<float>(target, () => target.alpha, v => target.alpha = v, Lerp, endValue, duration);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return new ValueTweener<float>(target, () => target.color.a, v =>
            {
                var color = target.color;
                color.a = v;
                target.color = color;
            }, Lerp, endValue, duration);
        }

        private static float Lerp(float a, float b, float t) => a + (b - a) * t;
    }
}
