using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using UnityEngine;

/// <summary>
/// String-keyed broadcast between components that do not know each other. A message carries zero
/// to three typed arguments; a listener is called when its callback takes exactly the arguments a
/// broadcast carries (or types they convert to by reference), so one key can have listeners of
/// several signatures, e.g. "audio.play_sound_at" with (string, Vec2) and (string, Vec2, int), and
/// each broadcast reaches only the matching ones.
///
/// Every listener is registered with an owner GameObject and lives as long as it: once the owner
/// is destroyed the listener is never called again and is dropped from the table, so callers do
/// not remove their listeners themselves. A listener registered with a null owner stays until it
/// is removed. Listeners are called in the order they were added, on the thread that broadcasts;
/// a listener added or removed during a broadcast takes effect from the next broadcast. An
/// exception thrown by a listener is logged and does not stop the remaining listeners.
/// </summary>
public static class UKMessenger
{
    private static readonly ILog log = LogManager.GetLogger(typeof(UKMessenger));

    /// <summary>
    /// One broadcast: the message key, the argument values and their declared types. The declared
    /// types decide which listeners match, so a null argument still finds its listeners.
    /// </summary>
    public class BroadcastMessage
    {
        public readonly string Message;
        public readonly object[] Arguments;
        public readonly Type[] ArgumentTypes;

        public BroadcastMessage(string message, object[] arguments, Type[] argumentTypes)
        {
            this.Message = message;
            this.Arguments = arguments ?? new object[0];
            this.ArgumentTypes = argumentTypes ?? this.Arguments.Select(it => it != null ? it.GetType() : typeof(object)).ToArray();
        }

        public BroadcastMessage(string message, params object[] arguments)
            : this(message, arguments, null)
        {
        }

        public override string ToString()
        {
            return string.Format("{0}({1})", Message, string.Join(", ", Arguments.Select(it => it != null ? it.ToString() : "null").ToArray()));
        }
    }

    private class Listener
    {
        public GameObject Owner;
        public bool HasOwner;
        public Delegate Callback;
        public Type[] ParameterTypes;

        /// <summary>
        /// False once the owner is destroyed; Unity's == reports a destroyed object as null.
        /// </summary>
        public bool IsAlive
        {
            get { return !HasOwner || Owner != null; }
        }
    }

    private static readonly object sync = new object();
    private static readonly Dictionary<string, List<Listener>> listeners = new Dictionary<string, List<Listener>>();
    private static readonly HashSet<string> warnedSignatures = new HashSet<string>();

    // --- adding -------------------------------------------------------------------------------

    public static void AddListener(string message, GameObject owner, UKCallback callback)
    {
        Add(message, owner, callback);
    }

    public static void AddListener<A>(string message, GameObject owner, UKCallback<A> callback)
    {
        Add(message, owner, callback);
    }

    public static void AddListener<A, B>(string message, GameObject owner, UKCallback<A, B> callback)
    {
        Add(message, owner, callback);
    }

    public static void AddListener<A, B, C>(string message, GameObject owner, UKCallback<A, B, C> callback)
    {
        Add(message, owner, callback);
    }

    /// <summary>
    /// Forwards every broadcast of message to linkedMessage with the same argument, for as long as
    /// owner lives. For example, linking "session.logout.error" to "popup.show" shows each logout
    /// error text in the popup.
    /// </summary>
    public static void Link<A>(string message, GameObject owner, string linkedMessage)
    {
        AddListener<A>(message, owner, a => Broadcast<A>(linkedMessage, a));
    }

    private static void Add(string message, GameObject owner, Delegate callback)
    {
        if (message == null)
        {
            throw new ArgumentNullException("message");
        }
        if (callback == null)
        {
            throw new ArgumentNullException("callback");
        }
        bool hasOwner = !ReferenceEquals(owner, null);
        if (hasOwner && owner == null)
        {
            if (log.IsWarnEnabled)
            {
                log.WarnFormat("listener for {0} not added, its owner is already destroyed", message);
            }
            return;
        }
        var listener = new Listener
        {
            Owner = owner,
            HasOwner = hasOwner,
            Callback = callback,
            ParameterTypes = callback.GetType().GetMethod("Invoke").GetParameters().Select(it => it.ParameterType).ToArray()
        };
        lock (sync)
        {
            List<Listener> list;
            if (!listeners.TryGetValue(message, out list))
            {
                list = new List<Listener>();
                listeners[message] = list;
            }
            // Listeners of destroyed owners are dropped here as well as on broadcast, so a key
            // that is often listened to but rarely sent does not keep growing.
            list.RemoveAll(it => !it.IsAlive);
            list.Add(listener);
        }
    }

    // --- removing -----------------------------------------------------------------------------

    public static void RemoveListener(string message, UKCallback callback)
    {
        Remove(message, callback);
    }

    public static void RemoveListener<A>(string message, UKCallback<A> callback)
    {
        Remove(message, callback);
    }

    public static void RemoveListener<A, B>(string message, UKCallback<A, B> callback)
    {
        Remove(message, callback);
    }

    public static void RemoveListener<A, B, C>(string message, UKCallback<A, B, C> callback)
    {
        Remove(message, callback);
    }

    private static void Remove(string message, Delegate callback)
    {
        lock (sync)
        {
            List<Listener> list;
            if (listeners.TryGetValue(message, out list))
            {
                list.RemoveAll(it => Equals(it.Callback, callback));
            }
        }
    }

    // --- broadcasting -------------------------------------------------------------------------

    public static void Broadcast(string message)
    {
        Dispatch(new BroadcastMessage(message, new object[0], new Type[0]), d =>
        {
            var callback = d as UKCallback;
            if (callback == null)
            {
                return false;
            }
            callback();
            return true;
        });
    }

    public static void Broadcast<A>(string message, A a)
    {
        Dispatch(new BroadcastMessage(message, new object[] { a }, new[] { typeof(A) }), d =>
        {
            var callback = d as UKCallback<A>;
            if (callback == null)
            {
                return false;
            }
            callback(a);
            return true;
        });
    }

    public static void Broadcast<A, B>(string message, A a, B b)
    {
        Dispatch(new BroadcastMessage(message, new object[] { a, b }, new[] { typeof(A), typeof(B) }), d =>
        {
            var callback = d as UKCallback<A, B>;
            if (callback == null)
            {
                return false;
            }
            callback(a, b);
            return true;
        });
    }

    public static void Broadcast<A, B, C>(string message, A a, B b, C c)
    {
        Dispatch(new BroadcastMessage(message, new object[] { a, b, c }, new[] { typeof(A), typeof(B), typeof(C) }), d =>
        {
            var callback = d as UKCallback<A, B, C>;
            if (callback == null)
            {
                return false;
            }
            callback(a, b, c);
            return true;
        });
    }

    /// <summary>
    /// Sends a prepared message, e.g. one recorded earlier, to every live listener whose signature
    /// accepts its arguments.
    /// </summary>
    public static void Broadcast(BroadcastMessage broadcast)
    {
        Dispatch(broadcast, null);
    }

    /// <summary>
    /// Calls the matching listeners of one broadcast. exactInvoke calls a listener directly when its
    /// callback has exactly the broadcast's signature and returns false otherwise; listeners with a
    /// compatible but different signature are called through reflection.
    /// </summary>
    private static void Dispatch(BroadcastMessage broadcast, Func<Delegate, bool> exactInvoke)
    {
        Listener[] snapshot;
        lock (sync)
        {
            List<Listener> list;
            if (!listeners.TryGetValue(broadcast.Message, out list))
            {
                return;
            }
            list.RemoveAll(it => !it.IsAlive);
            if (list.Count == 0)
            {
                listeners.Remove(broadcast.Message);
                return;
            }
            snapshot = list.ToArray();
        }

        int called = 0;
        foreach (var listener in snapshot)
        {
            // An owner destroyed by an earlier listener of this broadcast is skipped too.
            if (!listener.IsAlive || !Accepts(listener, broadcast))
            {
                continue;
            }
            called++;
            try
            {
                if (exactInvoke == null || !exactInvoke(listener.Callback))
                {
                    InvokeByReflection(listener.Callback, broadcast.Arguments);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("listener of {0} failed", broadcast.Message), e);
                Debug.LogException(e);
            }
        }

        if (called == 0)
        {
            WarnNoMatch(broadcast);
        }
    }

    /// <summary>
    /// Warns once per message and argument types when listeners exist but none takes them, which
    /// usually means the sender and the listeners disagree on a type (float against double, ...).
    /// </summary>
    private static void WarnNoMatch(BroadcastMessage broadcast)
    {
        var signature = broadcast.Message + "(" + string.Join(", ", broadcast.ArgumentTypes.Select(it => it.Name).ToArray()) + ")";
        lock (sync)
        {
            if (!warnedSignatures.Add(signature))
            {
                return;
            }
        }
        if (log.IsWarnEnabled)
        {
            log.WarnFormat("broadcast {0} matched no listener signature", signature);
        }
    }

    /// <summary>
    /// True when the listener takes as many arguments as the broadcast carries and each declared
    /// argument type (or the actual value) converts to the parameter type by reference or boxing.
    /// </summary>
    private static bool Accepts(Listener listener, BroadcastMessage broadcast)
    {
        var parameterTypes = listener.ParameterTypes;
        if (parameterTypes.Length != broadcast.Arguments.Length)
        {
            return false;
        }
        for (int i = 0; i < parameterTypes.Length; i++)
        {
            var parameterType = parameterTypes[i];
            if (parameterType.IsAssignableFrom(broadcast.ArgumentTypes[i]))
            {
                continue;
            }
            var value = broadcast.Arguments[i];
            if (value != null && parameterType.IsInstanceOfType(value))
            {
                continue;
            }
            return false;
        }
        return true;
    }

    private static void InvokeByReflection(Delegate callback, object[] arguments)
    {
        try
        {
            callback.DynamicInvoke(arguments);
        }
        catch (System.Reflection.TargetInvocationException e)
        {
            if (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            throw;
        }
    }
}
