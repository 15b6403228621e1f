// Stand-in for StrangeIoC signals: listener lists without duplicates, one-shot listeners, dispatch over a snapshot.
using System;
using System.Collections.Generic;

namespace strange.extensions.signal.impl
{
    /// <summary>Shared listener bookkeeping; D is the callback delegate type.</summary>
    public abstract class BaseSignal<D> where D : Delegate
    {
        private readonly List<D> _listeners = new List<D>();
        private readonly List<D> _once = new List<D>();

        public void AddListener(D callback)
        {
            if (!_listeners.Contains(callback))
                _listeners.Add(callback);
        }

        public void AddOnce(D callback)
        {
            if (!_once.Contains(callback))
                _once.Add(callback);
        }

        public void RemoveListener(D callback)
        {
            _listeners.Remove(callback);
            _once.Remove(callback);
        }

        /// <summary>
        /// Unlike StrangeIoC's Dispatch, no base listeners taking the signal and an object array
        /// are called, since this stub keeps none.
        /// </summary>
        protected void Send(Action<D> call)
        {
            var snapshot = new List<D>(_listeners);
            var once = new List<D>(_once);
            _once.Clear();
            snapshot.ForEach(call);
            once.ForEach(call);
        }
    }

    public class Signal : BaseSignal<Action>
    {
        public void Dispatch() => Send(l => l());
    }

    public class Signal<T> : BaseSignal<Action<T>>
    {
        public void Dispatch(T type1) => Send(l => l(type1));
    }

    public class Signal<T, U> : BaseSignal<Action<T, U>>
    {
        public void Dispatch(T type1, U type2) => Send(l => l(type1, type2));
    }

    public class Signal<T, U, V> : BaseSignal<Action<T, U, V>>
    {
        public void Dispatch(T type1, U type2, V type3) => Send(l => l(type1, type2, type3));
    }
}
