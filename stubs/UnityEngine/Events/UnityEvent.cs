// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Runtime listeners; RemoveListener removes every equal delegate; Invoke runs over a snapshot.</summary>
    [Serializable]
    public abstract partial class UnityEventBase<TAction> where TAction : Delegate
    {
        [NonSerialized] protected List<TAction> calls = new List<TAction>();
        public void AddListener(TAction call) => calls.Add(call);
        public void RemoveListener(TAction call) => calls.RemoveAll(c => c.Equals(call));
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke()
        {
            foreach (var c in calls.ToArray()) c();
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1> : UnityEventBase<UnityAction<T0, T1>>
    {
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var c in calls.ToArray()) c(arg0, arg1);
        }
    }
}
