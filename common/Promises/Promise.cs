using System;
using System.Collections.Generic;

namespace Promises
{
    /// <summary>
    /// Read side of a result that arrives later, without a value. Callbacks are registered with
    /// Done (success), Fail (failure) and Always (either); each call returns the promise again so
    /// registrations can be chained, e.g. p.Done(...).Fail(...).
    ///
    /// A promise settles once, as resolved or rejected. Callbacks registered before that run when it
    /// settles, in the order they were registered; callbacks registered afterwards run at once on
    /// the caller's thread, if they match the outcome. The side that settles a promise is a
    /// <see cref="Deferred"/>.
    /// </summary>
    public interface Promise
    {
        Promise Done(Action callback);

        Promise Fail(Action callback);

        Promise Always(Action callback);

        /// <summary>
        /// True once the promise was rejected.
        /// </summary>
        bool IsRejected { get; }

        /// <summary>
        /// True once the promise was resolved.
        /// </summary>
        bool IsResolved { get; }

        /// <summary>
        /// True once the promise has settled either way, resolved or rejected; false while it is
        /// pending.
        /// </summary>
        bool IsFulfilled { get; }
    }

    /// <summary>
    /// A promise with a value of type T. Done callbacks receive the resolved value; Fail callbacks
    /// receive the value passed to the rejection (the type's default when none was given); Always
    /// callbacks receive whichever of the two applies.
    ///
    /// The callbacks without an argument of <see cref="Promise"/> can be registered as well, e.g.
    /// p.Done(v => ...).Fail(() => ...). An anonymous method without a parameter list
    /// (delegate { ... }) binds to the typed overload and simply does not look at the value.
    /// </summary>
    public interface Promise<T> : Promise
    {
        Promise<T> Done(Action<T> callback);

        Promise<T> Fail(Action<T> callback);

        Promise<T> Always(Action<T> callback);

        /// <summary>
        /// Registers each callback of the sequence in order, as if Done were called for each.
        /// </summary>
        Promise<T> Done(IEnumerable<Action<T>> callbacks);

        Promise<T> Fail(IEnumerable<Action<T>> callbacks);

        Promise<T> Always(IEnumerable<Action<T>> callbacks);
    }
}
