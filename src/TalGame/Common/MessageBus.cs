using System;
using System.Collections.Generic;
using log4net;
using UnityEngine;

namespace TalGame.Common
{
    /// <summary>
    /// Hands the messages of the game server (events and operation responses) to the components
    /// that asked for their code. A listener names the code (an EventCode or another code enum, or a
    /// byte) and the message type it takes, and is called for each broadcast of that code whose
    /// message is of that type, so an event and a response that share a code number reach different
    /// listeners.
    ///
    /// Every listener is registered with an owner GameObject and lives as long as it: once the owner
    /// is destroyed the listener is no longer called and is dropped. A listener with a null owner
    /// stays. Listeners run in the order they were added, on the broadcasting thread; one that
    /// throws is logged and does not stop the others.
    /// </summary>
    public class MessageBus
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MessageBus));

        private class Listener
        {
            public GameObject Owner;
            public bool HasOwner;
            public Delegate Callback;

            /// <summary>
            /// False once the owner is destroyed; Unity's == reports a destroyed object as null.
            /// </summary>
            public bool IsAlive
            {
                get { return !HasOwner || Owner != null; }
            }
        }

        private readonly object sync = new object();
        private readonly Dictionary<int, List<Listener>> listeners = new Dictionary<int, List<Listener>>();

        public void AddListener<TCode, T>(TCode code, GameObject owner, Action<T> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }
            bool hasOwner = !ReferenceEquals(owner, null);
            if (hasOwner && owner == null)
            {
                if (log.IsWarnEnabled)
                {
                    log.WarnFormat("listener for {0} not added, its owner is already destroyed", code);
                }
                return;
            }

            var key = Key(code);
            lock (sync)
            {
                List<Listener> list;
                if (!listeners.TryGetValue(key, out list))
                {
                    list = new List<Listener>();
                    listeners[key] = list;
                }
                list.RemoveAll(it => !it.IsAlive);
                list.Add(new Listener { Owner = owner, HasOwner = hasOwner, Callback = callback });
            }
        }

        /// <summary>
        /// Calls the live listeners of code that take a message of type T.
        /// </summary>
        public void Broadcast<T>(byte code, T message)
        {
            Listener[] snapshot;
            lock (sync)
            {
                List<Listener> list;
                if (!listeners.TryGetValue(code, out list))
                {
                    return;
                }
                list.RemoveAll(it => !it.IsAlive);
                snapshot = list.ToArray();
            }

            foreach (var listener in snapshot)
            {
                var callback = listener.Callback as Action<T>;
                if (callback == null || !listener.IsAlive)
                {
                    continue;
                }
                try
                {
                    callback(message);
                }
                catch (Exception e)
                {
                    log.Error(string.Format("listener of message {0} failed", code), e);
                }
            }
        }

        private static int Key<TCode>(TCode code)
        {
            return Convert.ToInt32(code);
        }
    }
}
