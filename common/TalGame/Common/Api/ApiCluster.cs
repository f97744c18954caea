/*
 * Builds the requests for the cluster service: each method picks an HTTP method and a path under
 * /clusters, passes a session id and a body to the inherited Request, and hands back its Deferred
 * without waiting for the reply. Cluster and character ids go through Escape before they are
 * joined into the path. Of these calls, only the cluster list is asked for with no session.
 */
using System.Collections.Generic;
using System.Net.Http;
using Promises;

namespace TalGame.Common.Api
{
    /// <summary>
    /// Client of the cluster service: the clusters (seasons), and an account's characters in a
    /// cluster (list, create, delete, notification when their server opens).
    /// </summary>
    public class ApiCluster : ApiClient
    {
        public ApiCluster(string url, string apiKey = null) : base(url, apiKey)
        {
        }

        public Deferred<List<ApiClusterSync.Cluster>> GetClusters()
        {
            // Passes null for both the session and the body, so the list is fetched without an
            // account's session.
            return Request<List<ApiClusterSync.Cluster>>(HttpMethod.Get, "/clusters", null, null);
        }

        public Deferred<List<ApiClusterSync.Character>> GetCharacters(string sessionId, string clusterId)
        {
            return Request<List<ApiClusterSync.Character>>(HttpMethod.Get, "/clusters/" + Escape(clusterId) + "/characters", sessionId, null);
        }

        /// <summary>
        /// Resolves with the new character's id.
        /// </summary>
        public Deferred<string> CreateCharacter(string sessionId, string clusterId, ApiClusterSync.CharacterCreation creation)
        {
            return Request<string>(HttpMethod.Post, "/clusters/" + Escape(clusterId) + "/characters", sessionId, creation);
        }

        public Deferred DeleteCharacter(string sessionId, string clusterId, string characterId)
        {
            return Request(HttpMethod.Delete, "/clusters/" + Escape(clusterId) + "/characters/" + Escape(characterId), sessionId, null);
        }

        public Deferred SetNotificationOnServerOpenForCharacter(string sessionId, string clusterId, string characterId, bool isOn)
        {
            // The flag is sent as the body of a PUT, wrapped in an ApiClusterSync.Notification
            // with IsNotificationOnOpen set to isOn.
            return Request(HttpMethod.Put, "/clusters/" + Escape(clusterId) + "/characters/" + Escape(characterId) + "/notification", sessionId,
                new ApiClusterSync.Notification { IsNotificationOnOpen = isOn });
        }
    }
}
