namespace TalGame.Common.Api
{
    /// <summary>
    /// What the server list service and its clients exchange.
    /// </summary>
    public static class ApiServersSync
    {
        /// <summary>
        /// A game server as it last reported itself.
        /// </summary>
        public class Server
        {
            public string Id;
            public string Name;

            /// <summary>
            /// "host:port" of the game server.
            /// </summary>
            public string Address;

            public string AppId;

            /// <summary>
            /// Cluster id the server belongs to.
            /// </summary>
            public string Cluster;

            public string Group;
            public string Branch;
            public int Version;
            public string BuildId;

            /// <summary>
            /// JSON object with the prime time hours: {"start_gmt": 18, "end_gmt": 22}.
            /// </summary>
            public string PrimeTime;

            public int Ccu;
            public int CcuMax;
            public int Queue;
            public int Load;
            public bool IsVip;

            /// <summary>
            /// Unix time of the server's last heartbeat.
            /// </summary>
            public int LastHeartbeat;

            /// <summary>
            /// Seconds since the last heartbeat, when the list was made.
            /// </summary>
            public int SinceLastHeartbeat;
        }
    }
}
