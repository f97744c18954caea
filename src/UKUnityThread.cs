using System;
using System.Collections.Generic;
using log4net;
using UnityEngine;

/// <summary>
/// Runs actions on the engine's main thread. REST and socket callbacks arrive on worker threads,
/// where engine objects must not be touched; they hand their work to Run, and a hidden component
/// created by Init executes it during the next Update, in the order it was queued.
///
/// Init must be called once from the main thread (the REST wrappers do so in Start) before work
/// is expected to run; Run may be called from any thread, before or after Init. An action that
/// throws is logged and does not stop the ones queued after it.
/// </summary>
public static class UKUnityThread
{
    private static readonly ILog log = LogManager.GetLogger(typeof(UKUnityThread));

    private static readonly Queue<Action> queue = new Queue<Action>();
    private static Dispatcher dispatcher;

    /// <summary>
    /// Creates the dispatcher, a GameObject kept across scene loads, on the first call. Later calls
    /// do nothing while the dispatcher lives.
    /// </summary>
    public static void Init()
    {
        if (dispatcher != null)
        {
            return;
        }
        var go = new GameObject("UKUnityThread");
        UnityEngine.Object.DontDestroyOnLoad(go);
        dispatcher = go.AddComponent<Dispatcher>();
    }

    /// <summary>
    /// Queues action for the main thread. It runs in the next Update, also when Run is called on
    /// the main thread itself, so callers see the same order either way.
    /// </summary>
    public static void Run(Action action)
    {
        if (action == null)
        {
            return;
        }
        lock (queue)
        {
            queue.Enqueue(action);
        }
    }

    /// <summary>
    /// Runs everything queued so far; actions queued while it runs wait for the next call.
    /// </summary>
    private static void ExecuteQueued()
    {
        Action[] actions;
        lock (queue)
        {
            if (queue.Count == 0)
            {
                return;
            }
            actions = queue.ToArray();
            queue.Clear();
        }
        foreach (var action in actions)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                log.Error("main thread action failed", e);
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// The hidden component that drains the queue every frame.
    /// </summary>
    private class Dispatcher : MonoBehaviour
    {
        void Update()
        {
            ExecuteQueued();
        }

        void OnDestroy()
        {
            if (ReferenceEquals(dispatcher, this))
            {
                dispatcher = null;
            }
        }
    }
}
