/*
 * Asks the server list service for its servers: GetServers sends a GET to /servers through the
 * inherited Request, with no session and no body, and returns its Deferred.
 */
using System.Collections.Generic;
using System.Net.Http;
using Promises;

namespace TalGame.Common.Api
{
    /// <summary>
    /// Client of the server list service.
    /// </summary>
    public class ApiServers : ApiClient
    {
        public ApiServers(string url, string apiKey = null) : base(url, apiKey)
        {
        }

        public Deferred<List<ApiServersSync.Server>> GetServers()
        {
            return Request<List<ApiServersSync.Server>>(HttpMethod.Get, "/servers", null, null);
        }
    }
}
