using System.Threading;

namespace TalGame.Common.Api
{
    /// <summary>
    /// Process-wide bookkeeping of the REST clients, read by the client to show that it is waiting
    /// for the network.
    /// </summary>
    public static class ApiStats
    {
        private static int runningRequests;

        /// <summary>
        /// Number of requests of any Api client sent and not answered yet.
        /// </summary>
        public static int RunningRequests
        {
            get { return Volatile.Read(ref runningRequests); }
        }

        internal static void OnStarted()
        {
            Interlocked.Increment(ref runningRequests);
        }

        internal static void OnFinished()
        {
            Interlocked.Decrement(ref runningRequests);
        }
    }
}
