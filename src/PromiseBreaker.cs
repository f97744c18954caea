/*
 * Wraps promises so their callbacks run only while a given GameObject still exists. IfNull returns
 * a wrapper that passes each Done, Fail and Always registration to the inner promise through a
 * guard. The guard checks the GameObject at call time with Unity's null comparison, under which a
 * destroyed object reads as null. State queries go straight through, and each registration returns
 * the wrapper, so chained registrations are guarded too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Promises;
using UnityEngine;

public static class PromiseBreaker
{
  private class WrappedPromise : Promise
  {
    private GameObject lifecycleObject;
    private Promise promise;

    public WrappedPromise(Promise promise, GameObject lifecycleObject)
    {
      this.lifecycleObject = lifecycleObject;
      this.promise = promise;
    }

    /// <summary>
    /// The check runs when the promise settles, not when the callback is registered; a callback
    /// whose object was destroyed in between is skipped.
    /// </summary>
    Action Guard(Action callback)
    {
      return () =>
        {
          if (lifecycleObject != null)
          {
            callback();
          }
        };
    }

    public Promise Done(Action callback)
    {
      promise.Done(Guard(callback));
      return this;
    }

    public Promise Fail(Action callback)
    {
      promise.Fail(Guard(callback));
      return this;
    }

    public Promise Always(Action callback)
    {
      promise.Always(Guard(callback));
      return this;
    }

    /// <summary>
    /// Reports the inner promise's state; the guard affects only callbacks.
    /// </summary>
    public bool IsRejected
    {
      get { return promise.IsRejected; }
    }

    public bool IsResolved
    {
      get { return promise.IsResolved; }
    }

    public bool IsFulfilled
    {
      get { return promise.IsFulfilled; }
    }
  }

  /// <summary>
  /// Implements both the typed and untyped promise interfaces so it can be used wherever either is
  /// expected, with a guard for each callback shape.
  /// </summary>
  private class WrappedPromise<T> : Promise<T>, Promise
  {
    private GameObject lifecycleObject;
    private Promise<T> promise;

    public WrappedPromise(Promise<T> promise, GameObject lifecycleObject)
    {
      this.lifecycleObject = lifecycleObject;
      this.promise = promise;
    }

    Action<T> Guard(Action<T> callback)
    {
      return (t) =>
        {
          if (lifecycleObject != null)
          {
            callback(t);
          }
        };
    }

    public Promise<T> Done(Action<T> callback)
    {
      promise.Done(Guard(callback));
      return this;
    }

    public Promise<T> Fail(Action<T> callback)
    {
      promise.Fail(Guard(callback));
      return this;
    }

    public Promise<T> Always(Action<T> callback)
    {
      promise.Always(Guard(callback));
      return this;
    }

    public bool IsRejected
    {
      get { return promise.IsRejected; }
    }

    public bool IsResolved
    {
      get { return promise.IsResolved; }
    }

    public bool IsFulfilled
    {
      get { return promise.IsFulfilled; }
    }

    /// <summary>
    /// Each callback in the sequence is registered through the guarded single-callback overload, in
    /// enumeration order.
    /// </summary>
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

    Action Guard(Action callback)
    {
      return () =>
        {
          if (lifecycleObject != null)
          {
            callback();
          }
        };
    }

    public Promise Done(Action callback)
    {
      promise.Done(Guard(callback));
      return this;
    }

    public Promise Fail(Action callback)
    {
      promise.Fail(Guard(callback));
      return this;
    }

    public Promise Always(Action callback)
    {
      promise.Always(Guard(callback));
      return this;
    }
  }

  /// <summary>
  /// lifecycleObject is captured once; passing null means every callback is skipped.
  /// </summary>
  public static Promise<T> IfNull<T>(Promise<T> self, GameObject lifecycleObject)
  {
    return new WrappedPromise<T>(self, lifecycleObject);
  }

  public static Promise IfNull(Promise self, GameObject lifecycleObject)
  {
    return new WrappedPromise(self, lifecycleObject);
  }
}
