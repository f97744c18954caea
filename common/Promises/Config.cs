using System.Threading;

namespace Promises
{
    /// <summary>
    /// Process-wide bookkeeping of the promise library, read by debugging tools.
    /// </summary>
    public static class Config
    {
        private static int countFulfilledPromises;

        /// <summary>
        /// Number of Deferreds created and not settled yet, i.e. promises still waiting to be
        /// fulfilled. A count that stays above zero for a long time points at a Deferred that is
        /// never resolved or rejected.
        /// </summary>
        public static int CountFulfilledPromises
        {
            get { return Volatile.Read(ref countFulfilledPromises); }
        }

        internal static void OnCreated()
        {
            Interlocked.Increment(ref countFulfilledPromises);
        }

        internal static void OnSettled()
        {
            Interlocked.Decrement(ref countFulfilledPromises);
        }
    }
}
