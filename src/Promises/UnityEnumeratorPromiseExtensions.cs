using System.Collections;
using UnityEngine;

namespace Promises
{
    /// <summary>
    /// Lets a coroutine wait for a promise: yield return promise.WaitFor(); resumes in the first
    /// frame after the promise has settled, resolved or rejected. Engine-side part of the Promises
    /// library, as it needs the engine's yield instructions.
    /// </summary>
    public static class UnityEnumeratorPromiseExtensions
    {
        /// <summary>
        /// Yield instruction that keeps waiting while the promise is pending. A null promise does
        /// not wait.
        /// </summary>
        public class WaitForPromise : CustomYieldInstruction
        {
            private readonly Promise promise;

            public WaitForPromise(Promise promise)
            {
                this.promise = promise;
            }

            public override bool keepWaiting
            {
                get { return promise != null && !promise.IsFulfilled; }
            }
        }

        public static CustomYieldInstruction WaitFor(this Promise promise)
        {
            return new WaitForPromise(promise);
        }

        /// <summary>
        /// The same wait as a plain enumerator, for StartCoroutine or nesting in another coroutine.
        /// </summary>
        public static IEnumerator CoWaitFor(this Promise promise)
        {
            while (promise != null && !promise.IsFulfilled)
            {
                yield return null;
            }
        }
    }
}
