namespace TalGame.Common.Api
{
    /// <summary>
    /// What the cluster service and its clients exchange: the clusters (seasons) and an account's
    /// characters in one of them.
    /// </summary>
    public static class ApiClusterSync
    {
        public class Cluster
        {
            public string Id;
            public string Name;

            /// <summary>
            /// Clients show the clusters of their configured group only.
            /// </summary>
            public string Group;

            public int UnixTimestampStart;
            public int UnixTimestampEnd;
        }

        public class Character
        {
            public string Id;
            public string Name;

            /// <summary>
            /// App id of the server the character is bound to, empty while it is bound to none.
            /// </summary>
            public string CurrentServerId;

            public bool HasPlayedTutorial;

            /// <summary>
            /// Whether the account is notified when the character's server opens.
            /// </summary>
            public bool IsNotificationOnOpen;
        }

        /// <summary>
        /// What a new character is created with.
        /// </summary>
        public class CharacterCreation
        {
            public string Name;
            public bool IsFriendly;
            public bool IsLookingForClan;
        }

        /// <summary>
        /// Body of a notification setting.
        /// </summary>
        public class Notification
        {
            public bool IsNotificationOnOpen;
        }
    }
}
