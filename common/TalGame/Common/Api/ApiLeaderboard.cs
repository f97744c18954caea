using System.Collections.Generic;
using System.Net.Http;
using Promises;

namespace TalGame.Common.Api
{
    /// <summary>
    /// Client of the leaderboard service: numbered pages (respect, elegance, ...) per cluster,
    /// each a list of players or clans by their number.
    /// </summary>
    public class ApiLeaderboard : ApiClient
    {
        public class Entry
        {
            /// <summary>
            /// Place on the page, counted from 0.
            /// </summary>
            public int Position;

            /// <summary>
            /// Id of the player or clan the entry is about.
            /// </summary>
            public long Uniq;

            public string Name;
            public double Number;
        }

        public ApiLeaderboard(string url) : base(url, null)
        {
        }

        /// <summary>
        /// count entries of the page from offset on, highest number first.
        /// </summary>
        public Deferred<List<Entry>> GetListDesc(string clusterId, int page, int offset, int count)
        {
            return Request<List<Entry>>(HttpMethod.Get, Page(clusterId, page) + Query("offset", offset, "count", count), null, null);
        }

        /// <summary>
        /// The entry of uniq on the page; rejected when it has none.
        /// </summary>
        public Deferred<Entry> GetOne(string clusterId, int page, long uniq)
        {
            return Request<Entry>(HttpMethod.Get, Page(clusterId, page) + "/" + uniq, null, null);
        }

        private static string Page(string clusterId, int page)
        {
            return "/clusters/" + Escape(clusterId) + "/pages/" + page;
        }
    }
}
