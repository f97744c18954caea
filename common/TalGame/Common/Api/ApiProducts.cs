using System.Collections.Generic;
using System.Net.Http;
using Promises;

namespace TalGame.Common.Api
{
    /// <summary>
    /// Client of the products service: the items an account owns (skins, pets, supporter packs,
    /// ...), which of them are active, the features the active ones give, and the link of the
    /// account to the item marketplace (a token the player enters there, and whether the link is
    /// made).
    /// </summary>
    public class ApiProducts : ApiClient
    {
        public class Product
        {
            public string Id;
            public string Name;
            public string Description;
            public string Type;
            public string Sprite;
            public float Amount;

            /// <summary>
            /// The customisation group the product fills (Skins, Pets, ...), null for others.
            /// </summary>
            public string CustomizeGroup;

            public bool IsActive;
            public bool IsPossibleToActive;
            public bool IsInTrade;
            public bool IsPossibleToTrade;
        }

        public ApiProducts(string url) : base(url, null)
        {
        }

        public Deferred<List<Product>> GetProducts(string sessionId)
        {
            return Request<List<Product>>(HttpMethod.Get, "/products", sessionId, null);
        }

        /// <summary>
        /// Switches an owned product on or off.
        /// </summary>
        public Deferred ToggleActive(string sessionId, string itemId)
        {
            return Request(HttpMethod.Post, "/products/" + Escape(itemId) + "/toggle", sessionId, null);
        }

        /// <summary>
        /// The features the account's active products give.
        /// </summary>
        public Deferred<List<string>> GetFeatures(string sessionId)
        {
            return Request<List<string>>(HttpMethod.Get, "/features", sessionId, null);
        }

        /// <summary>
        /// The pending marketplace link token, empty when there is none.
        /// </summary>
        public Deferred<string> GetToken(string sessionId)
        {
            return Request<string>(HttpMethod.Get, "/token", sessionId, null);
        }

        /// <summary>
        /// Revokes the pending marketplace link token.
        /// </summary>
        public Deferred UnToken(string sessionId)
        {
            return Request(HttpMethod.Delete, "/token", sessionId, null);
        }

        /// <summary>
        /// Whether the account is linked to the marketplace.
        /// </summary>
        public Deferred<bool> IsAccountConnected(string sessionId)
        {
            return Request<bool>(HttpMethod.Get, "/connected", sessionId, null);
        }
    }
}
