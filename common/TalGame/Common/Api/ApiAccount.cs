using System.Net.Http;
using Promises;

namespace TalGame.Common.Api
{
    /// <summary>
    /// Client of the account service: sign-up, sign-in (by name and password, or by a Steam
    /// ticket), password reset, and what the account holds (ownership, VIP, free period, playtime,
    /// reserved names). A sign-in answers the session id that the other services take.
    /// </summary>
    public class ApiAccount : ApiClient
    {
        /// <summary>
        /// The character and clan names an account holds for itself, and how many of each it may
        /// hold.
        /// </summary>
        public class ReservedNames
        {
            public string[] CharNames;
            public string[] ClanNames;
            public int CharMax;
            public int ClanMax;
        }

        /// <summary>
        /// Body of the sign-up and sign-in requests.
        /// </summary>
        public class Credentials
        {
            public string Username;
            public string Password;
            public string Key;
        }

        /// <summary>
        /// Body of a Steam sign-in: the auth session ticket, hex-encoded.
        /// </summary>
        public class SteamTicket
        {
            public string Ticket;
        }

        public ApiAccount(string url) : base(url, null)
        {
        }

        /// <summary>
        /// Creates the account, with the registration key, and resolves with its first session id.
        /// </summary>
        public Deferred<string> Signup(string username, string password, string key)
        {
            return Request<string>(HttpMethod.Post, "/signup", null, new Credentials { Username = username, Password = password, Key = key });
        }

        public Deferred<string> Login(string username, string password)
        {
            return Request<string>(HttpMethod.Post, "/login", null, new Credentials { Username = username, Password = password });
        }

        public Deferred<string> LoginViaSteam(string hexEncodedSteamTicket)
        {
            return Request<string>(HttpMethod.Post, "/steam/login", null, new SteamTicket { Ticket = hexEncodedSteamTicket });
        }

        public Deferred<bool> OwnsGame(string sessionId)
        {
            return Request<bool>(HttpMethod.Get, "/owns_game", sessionId, null);
        }

        /// <summary>
        /// Unix time the account's free period ends, 0 when it has none.
        /// </summary>
        public Deferred<int> GetFreeUntilTs(string sessionId)
        {
            return Request<int>(HttpMethod.Get, "/free_until", sessionId, null);
        }

        public Deferred<bool> IsVip(string sessionId)
        {
            return Request<bool>(HttpMethod.Get, "/vip", sessionId, null);
        }

        public Deferred<int> GetPlaytimeInSec(string sessionId)
        {
            return Request<int>(HttpMethod.Get, "/playtime", sessionId, null);
        }

        /// <summary>
        /// Asks for a password reset mail; resolves with false when the service knows no such
        /// account.
        /// </summary>
        public Deferred<bool> ResetPassword(string username)
        {
            return Request<bool>(HttpMethod.Post, "/reset_password", null, new Credentials { Username = username });
        }

        public Deferred<ReservedNames> GetReservedNames(string sessionId)
        {
            return Request<ReservedNames>(HttpMethod.Get, "/reserved_names", sessionId, null);
        }

        public Deferred SetReservedNames(string sessionId, string[] charNames, string[] clanNames)
        {
            return Request(HttpMethod.Put, "/reserved_names", sessionId, new ReservedNames { CharNames = charNames, ClanNames = clanNames });
        }
    }
}
