using System.Net.Http;
using Promises;

namespace TalGame.Common.Api
{
    /// <summary>
    /// Client of the e-mail service: an account's address (which counts once it is verified) and
    /// its newsletter choice.
    /// </summary>
    public class ApiEmail : ApiClient
    {
        public class EmailSetting
        {
            public string Email;
        }

        public class NewsletterSetting
        {
            /// <summary>
            /// 0 none, 1 the alpha newsletter, 2 all newsletters.
            /// </summary>
            public int Setting;
        }

        public ApiEmail(string url) : base(url, null)
        {
        }

        /// <summary>
        /// Sets the address; the service sends a verification mail to it.
        /// </summary>
        public Deferred SetEmail(string sessionId, string email)
        {
            return Request(HttpMethod.Put, "/email", sessionId, new EmailSetting { Email = email });
        }

        public Deferred SetNewsletter(string sessionId, int setting)
        {
            return Request(HttpMethod.Put, "/newsletter", sessionId, new NewsletterSetting { Setting = setting });
        }

        /// <summary>
        /// True once the account has a verified address.
        /// </summary>
        public Deferred<bool> HasEmail(string sessionId)
        {
            return Request<bool>(HttpMethod.Get, "/has_email", sessionId, null);
        }
    }
}
