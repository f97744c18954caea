using System.Net.Http;
using Promises;

namespace TalGame.Common.Api
{
    /// <summary>
    /// Client of the character creation service.
    /// </summary>
    public class ApiCharCreation : ApiClient
    {
        public ApiCharCreation(string url) : base(url, null)
        {
        }

        /// <summary>
        /// How many characters the account may have (on the server app appId).
        /// </summary>
        public Deferred<int> Limit(string sessionId, string appId)
        {
            return Request<int>(HttpMethod.Get, "/limit" + Query("app", appId), sessionId, null);
        }
    }
}
