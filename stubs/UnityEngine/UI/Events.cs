// Stand-in for UnityEngine.Events: UnityEvent with runtime and persistent (scene-wired) listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        List<Delegate> m_PersistentCalls = new List<Delegate>();
        // Runtime listeners are not serialized, so a clone made by Instantiate starts without them (delegate fields are not copied).
        Delegate m_Calls;

        protected void AddCall(Delegate call) => m_Calls = Delegate.Combine(m_Calls, call);
        protected void RemoveCall(Delegate call) => m_Calls = Delegate.Remove(m_Calls, call);
        protected void AddPersistentCall(Delegate call) => m_PersistentCalls.Add(call);
        public void RemoveAllListeners() => m_Calls = null;
        protected Delegate[] GetCalls() => [.. m_PersistentCalls, .. m_Calls?.GetInvocationList() ?? []];
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        /// <summary>
        /// Unity's UnityEvent has no such public method; persistent listeners are added in the
        /// Inspector or through the editor-only UnityEventTools.
        /// </summary>
        public void AddPersistentListener(UnityAction call) => AddPersistentCall(call);
        public void Invoke() { foreach (UnityAction call in GetCalls()) call(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void AddPersistentListener(UnityAction<T0> call) => AddPersistentCall(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in GetCalls()) call(arg0); }
    }
}
