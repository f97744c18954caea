using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace Promises
{
    /// <summary>
    /// The settling side of a <see cref="Promise"/>: whoever starts a piece of work creates a
    /// Deferred, hands it out as the promise, and later calls Resolve or Reject once.
    ///
    /// Settling runs the matching callbacks synchronously on the thread that calls Resolve or
    /// Reject, in the order they were registered (Done and Always on resolve, Fail and Always on
    /// reject). Only the first Resolve or Reject counts; later calls are ignored, so a deferred
    /// that was rejected early may safely be resolved by a late answer. A callback that throws is
    /// logged and does not stop the callbacks after it, nor does the exception reach the caller of
    /// Resolve or Reject.
    ///
    /// A failure can carry an error code and message (e.g. the HTTP status and text of a failed
    /// request); SetError copies them from another deferred before it is rejected, so Fail
    /// callbacks can read them.
    /// </summary>
    public class Deferred : Promise
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Deferred));

        private enum State
        {
            Pending,
            Resolved,
            Rejected,
        }

        private enum Kind
        {
            Done,
            Fail,
            Always,
        }

        private struct Handler
        {
            public Kind Kind;
            public Delegate Callback;
        }

        private readonly object sync = new object();
        private State state = State.Pending;
        private List<Handler> handlers = new List<Handler>();

        public Deferred()
        {
            Config.OnCreated();
        }

        /// <summary>
        /// Error code of a failure, 0 when none was set.
        /// </summary>
        public int ErrorCode { get; private set; }

        /// <summary>
        /// Error text of a failure, null when none was set.
        /// </summary>
        public string ErrorMessage { get; private set; }

        public bool IsRejected
        {
            get { lock (sync) { return state == State.Rejected; } }
        }

        public bool IsResolved
        {
            get { lock (sync) { return state == State.Resolved; } }
        }

        public bool IsFulfilled
        {
            get { lock (sync) { return state != State.Pending; } }
        }

        public Promise Done(Action callback)
        {
            AddHandler(Kind.Done, callback);
            return this;
        }

        public Promise Fail(Action callback)
        {
            AddHandler(Kind.Fail, callback);
            return this;
        }

        public Promise Always(Action callback)
        {
            AddHandler(Kind.Always, callback);
            return this;
        }

        public void Resolve()
        {
            Settle(true, null);
        }

        public void Reject()
        {
            Settle(false, null);
        }

        /// <summary>
        /// Sets the error details that Fail callbacks can read; call it before Reject.
        /// </summary>
        public void SetError(int errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Copies the error details of another promise, when it is a Deferred; other promises carry
        /// none and leave the details unchanged.
        /// </summary>
        public void SetError(Promise other)
        {
            var deferred = other as Deferred;
            if (deferred != null)
            {
                SetError(deferred.ErrorCode, deferred.ErrorMessage);
            }
        }

        /// <summary>
        /// Settles once all given promises have settled: resolved when all were resolved (also when
        /// there are none), rejected when at least one was rejected, with the error details of the
        /// first rejected one in list order.
        /// </summary>
        public static Promise When(IList<Promise> promises)
        {
            return WhenAll(promises);
        }

        /// <summary>
        /// <see cref="When"/> for any sequence of promises; the sequence is read once.
        /// </summary>
        public static Promise WhenE(IEnumerable<Promise> promises)
        {
            return WhenAll(promises);
        }

        /// <summary>
        /// Starts request for each distinct key and collects the values by key. The result resolves
        /// once every request has resolved, and is rejected once all have settled and at least one
        /// of them was rejected (or request threw). No keys give an empty dictionary.
        /// </summary>
        public static Promise<Dictionary<K, V>> Map<K, V>(IEnumerable<K> keys, Func<K, Promise<V>> request)
        {
            var result = new Deferred<Dictionary<K, V>>();
            var values = new Dictionary<K, V>();
            var promises = new List<Promise>();
            var seen = new HashSet<K>();
            try
            {
                foreach (var key in keys)
                {
                    if (!seen.Add(key))
                    {
                        continue;
                    }
                    var boundKey = key;
                    var promise = request(boundKey);
                    if (promise == null)
                    {
                        throw new InvalidOperationException("no promise for key " + boundKey);
                    }
                    promise.Done(value =>
                    {
                        lock (values)
                        {
                            values[boundKey] = value;
                        }
                    });
                    promises.Add(promise);
                }
            }
            catch (Exception e)
            {
                log.Error("failed to start a request of Map", e);
                result.Reject();
                return result;
            }

            WhenAll(promises)
                .Done(() => result.Resolve(values))
                .Fail(() => result.Reject());
            return result;
        }

        private static Promise WhenAll(IEnumerable<Promise> promises)
        {
            var result = new Deferred();
            var list = promises != null ? promises.Where(it => it != null).ToList() : new List<Promise>();
            if (list.Count == 0)
            {
                result.Resolve();
                return result;
            }

            var pending = list.Count;
            foreach (var promise in list)
            {
                promise.Always(() =>
                {
                    bool last;
                    lock (list)
                    {
                        pending--;
                        last = pending == 0;
                    }
                    if (!last)
                    {
                        return;
                    }
                    var rejected = list.FirstOrDefault(it => it.IsRejected);
                    if (rejected != null)
                    {
                        result.SetError(rejected);
                        result.Reject();
                    }
                    else
                    {
                        result.Resolve();
                    }
                });
            }
            return result;
        }

        /// <summary>
        /// Moves the deferred out of pending and runs the matching callbacks. beforeCallbacks runs
        /// under the lock before any callback, so a value is in place when they read it.
        /// </summary>
        protected void Settle(bool resolve, Action beforeCallbacks)
        {
            List<Handler> toRun;
            lock (sync)
            {
                if (state != State.Pending)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("{0} of an already {1} deferred ignored", resolve ? "resolve" : "reject", state);
                    }
                    return;
                }
                state = resolve ? State.Resolved : State.Rejected;
                if (beforeCallbacks != null)
                {
                    beforeCallbacks();
                }
                toRun = handlers;
                handlers = null;
            }
            Config.OnSettled();

            foreach (var handler in toRun)
            {
                if (Matches(handler.Kind, resolve))
                {
                    Run(handler.Callback);
                }
            }
        }

        /// <summary>
        /// Registers callback, or runs it at once when the deferred has already settled with a
        /// matching outcome.
        /// </summary>
        protected void AddHandler(Delegate callback, bool onDone, bool onFail)
        {
            AddHandler(onDone && onFail ? Kind.Always : (onDone ? Kind.Done : Kind.Fail), callback);
        }

        private void AddHandler(Kind kind, Delegate callback)
        {
            if (callback == null)
            {
                return;
            }
            bool resolved;
            lock (sync)
            {
                if (state == State.Pending)
                {
                    handlers.Add(new Handler { Kind = kind, Callback = callback });
                    return;
                }
                resolved = state == State.Resolved;
            }
            if (Matches(kind, resolved))
            {
                Run(callback);
            }
        }

        private static bool Matches(Kind kind, bool resolved)
        {
            return kind == Kind.Always || (kind == Kind.Done) == resolved;
        }

        private void Run(Delegate callback)
        {
            try
            {
                Invoke(callback);
            }
            catch (Exception e)
            {
                log.Error("exception in promise callback", e);
            }
        }

        /// <summary>
        /// Calls a registered callback; a typed deferred overrides it to pass its value.
        /// </summary>
        protected virtual void Invoke(Delegate callback)
        {
            var action = callback as Action;
            if (action != null)
            {
                action();
            }
        }
    }

    /// <summary>
    /// A <see cref="Deferred"/> whose outcome carries a value of type T: Resolve(value) hands it to
    /// the Done and Always callbacks, Reject(value) to the Fail and Always callbacks. Resolve() and
    /// Reject() without a value pass the type's default. Callbacks without an argument can be
    /// registered as on any promise.
    /// </summary>
    public class Deferred<T> : Deferred, Promise<T>
    {
        private T value;

        public Promise<T> Done(Action<T> callback)
        {
            AddHandler(callback, true, false);
            return this;
        }

        public Promise<T> Fail(Action<T> callback)
        {
            AddHandler(callback, false, true);
            return this;
        }

        public Promise<T> Always(Action<T> callback)
        {
            AddHandler(callback, true, true);
            return this;
        }

        public Promise<T> Done(IEnumerable<Action<T>> callbacks)
        {
            foreach (var callback in callbacks)
            {
                Done(callback);
            }
            return this;
        }

        public Promise<T> Fail(IEnumerable<Action<T>> callbacks)
        {
            foreach (var callback in callbacks)
            {
                Fail(callback);
            }
            return this;
        }

        public Promise<T> Always(IEnumerable<Action<T>> callbacks)
        {
            foreach (var callback in callbacks)
            {
                Always(callback);
            }
            return this;
        }

        public void Resolve(T value)
        {
            Settle(true, () => this.value = value);
        }

        public void Reject(T value)
        {
            Settle(false, () => this.value = value);
        }

        protected override void Invoke(Delegate callback)
        {
            var typed = callback as Action<T>;
            if (typed != null)
            {
                typed(value);
                return;
            }
            base.Invoke(callback);
        }
    }
}
