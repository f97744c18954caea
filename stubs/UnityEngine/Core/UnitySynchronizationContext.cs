// Part of the engine stand-in: the engine's main-thread SynchronizationContext. While a frame runs
// it is the current context of the thread that steps the frame loop, so work posted to it from
// anywhere (e.g. the continuation of a request started during the frame) runs on that thread
// during a later frame, after Update, as the engine runs its delayed tasks.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        internal static readonly UnitySynchronizationContext Instance = new UnitySynchronizationContext();

        private readonly Queue<KeyValuePair<SendOrPostCallback, object>> queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
            {
                queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }
        }

        /// <summary>
        /// Runs the work at once on the main thread, else posts it and waits until a frame ran it.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Current == this)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim(false))
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>
        /// Runs the work posted so far; work posted while it runs waits for the next frame.
        /// </summary>
        internal void ExecuteTasks()
        {
            KeyValuePair<SendOrPostCallback, object>[] tasks;
            lock (queue)
            {
                if (queue.Count == 0)
                {
                    return;
                }
                tasks = queue.ToArray();
                queue.Clear();
            }
            foreach (var task in tasks)
            {
                try
                {
                    task.Key(task.Value);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal void Clear()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }
    }
}
