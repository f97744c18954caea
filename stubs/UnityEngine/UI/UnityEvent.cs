// Part of the engine stand-in: UnityEngine.Events.UnityEvent and UnityEvent<T0>, the events of the
// UI widgets. Only runtime listeners exist (AddListener); Invoke calls them in the order they were
// added, and a listener's exception reaches the caller of Invoke. Stand-in control: a test "clicks"
// or "changes" a widget by calling its event's Invoke (e.g. button.onClick.Invoke()).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public abstract class UnityEventBase
    {
        readonly List<Delegate> listeners = new List<Delegate>();

        /// <summary>The component whose field holds the event; a clone made by Instantiate gets its own event, as the engine copies no runtime listener.</summary>
        internal Component Holder;

        internal void Add(Delegate listener)
        {
            if (listener != null) {
                listeners.Add(listener);
            }
        }

        internal void Remove(Delegate listener)
        {
            listeners.RemoveAll(l => l.Equals(listener));
        }

        /// <summary>The listeners as they were when Invoke started: adding or removing during a call affects the next one.</summary>
        internal Delegate[] Snapshot()
        {
            return listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        /// <summary>The event held by <paramref name="holder"/>'s field; replaced by a new one when the field still points at another component's event.</summary>
        internal static T Own<T>(ref T field, Component holder) where T : UnityEventBase, new()
        {
            if (field == null || !ReferenceEquals(field.Holder, holder)) {
                field = new T();
                field.Holder = holder;
            }
            return field;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            Remove(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in Snapshot()) {
                call();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Snapshot()) {
                call(arg0);
            }
        }
    }
}
