using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Promises;

namespace TalGame.Common.Api
{
    /// <summary>
    /// What the REST clients of this library share: each call sends one HTTP request to the
    /// client's base URL plus a path, with the session id in the X-Session-Id header (and the api
    /// key, when the client has one, in X-Api-Key), and a JSON body where there is one.
    ///
    /// The answer settles the returned Deferred: a 2xx answer resolves it with the decoded JSON
    /// body; any other answer rejects it with the HTTP status as ErrorCode and the "message" of
    /// the JSON error body (or the status text) as ErrorMessage; a request that gets no answer is
    /// rejected with ErrorCode 0 and the reason. The request runs in the background, so the
    /// Deferred never settles during the call. It settles on the synchronization context that was
    /// current when the call was made (the engine's main thread, when called from there), or on a
    /// worker thread when there was none.
    /// </summary>
    public abstract class ApiClient
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ApiClient));

        /// <summary>
        /// The JSON form of the request and answer types: their public fields by name.
        /// </summary>
        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };

        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        protected readonly string Url;
        protected readonly string ApiKey;

        protected ApiClient(string url, string apiKey)
        {
            Url = url != null ? url.TrimEnd('/') : "";
            ApiKey = apiKey;
        }

        /// <summary>
        /// Sends the request and resolves with the answer's body decoded as T.
        /// </summary>
        protected Deferred<T> Request<T>(HttpMethod method, string path, string sessionId, object body)
        {
            var d = new Deferred<T>();
            Send(method, path, sessionId, body, (code, text) =>
            {
                T value;
                try
                {
                    value = JsonSerializer.Deserialize<T>(text, Json);
                }
                catch (Exception e)
                {
                    log.ErrorFormat("unreadable answer to {0} {1}: {2}", method, path, e.Message);
                    return () => { d.SetError(code, "unreadable answer: " + e.Message); d.Reject(); };
                }
                return () => d.Resolve(value);
            }, d);
            return d;
        }

        /// <summary>
        /// Sends the request and resolves without a value once it is answered with success.
        /// </summary>
        protected Deferred Request(HttpMethod method, string path, string sessionId, object body)
        {
            var d = new Deferred();
            Send(method, path, sessionId, body, (code, text) => d.Resolve, d);
            return d;
        }

        /// <summary>
        /// "?name=value&amp;..." with the values escaped.
        /// </summary>
        protected static string Query(params object[] namesAndValues)
        {
            var sb = new StringBuilder();
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
            {
                sb.Append(i == 0 ? '?' : '&');
                sb.Append(namesAndValues[i]).Append('=');
                sb.Append(Uri.EscapeDataString(Convert.ToString(namesAndValues[i + 1], System.Globalization.CultureInfo.InvariantCulture) ?? ""));
            }
            return sb.ToString();
        }

        protected static string Escape(string pathPart)
        {
            return Uri.EscapeDataString(pathPart ?? "");
        }

        /// <summary>
        /// onSuccess runs on the worker thread with the status and body of a 2xx answer and returns
        /// what settles d; failures reject d with their details.
        /// </summary>
        private void Send(HttpMethod method, string path, string sessionId, object body, Func<int, string, Action> onSuccess, Deferred d)
        {
            var context = SynchronizationContext.Current;
            var url = Url + path;
            string json = body != null ? JsonSerializer.Serialize(body, body.GetType(), Json) : null;
            ApiStats.OnStarted();
            Task.Run(async () =>
            {
                Action settle;
                try
                {
                    using (var request = new HttpRequestMessage(method, url))
                    {
                        if (sessionId != null)
                        {
                            request.Headers.TryAddWithoutValidation("X-Session-Id", sessionId);
                        }
                        if (ApiKey != null)
                        {
                            request.Headers.TryAddWithoutValidation("X-Api-Key", ApiKey);
                        }
                        if (json != null)
                        {
                            request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                        }
                        using (var response = await http.SendAsync(request).ConfigureAwait(false))
                        {
                            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            var code = (int)response.StatusCode;
                            if (response.IsSuccessStatusCode)
                            {
                                settle = onSuccess(code, text);
                            }
                            else
                            {
                                var message = MessageOf(text, response.ReasonPhrase);
                                if (log.IsDebugEnabled) log.DebugFormat("{0} {1} answered {2}: {3}", method, url, code, message);
                                settle = () => { d.SetError(code, message); d.Reject(); };
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    var message = e.InnerException != null ? e.InnerException.Message : e.Message;
                    log.WarnFormat("{0} {1} failed: {2}", method, url, message);
                    settle = () => { d.SetError(0, message); d.Reject(); };
                }
                ApiStats.OnFinished();
                if (context != null)
                {
                    context.Post(_ => settle(), null);
                }
                else
                {
                    settle();
                }
            });
        }

        /// <summary>
        /// The "message" of a JSON error body, else the body itself, else the status text.
        /// </summary>
        private static string MessageOf(string text, string reason)
        {
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    using (var doc = JsonDocument.Parse(text))
                    {
                        JsonElement message;
                        if (doc.RootElement.ValueKind == JsonValueKind.Object && doc.RootElement.TryGetProperty("message", out message))
                        {
                            return message.GetString();
                        }
                    }
                }
                catch (JsonException)
                {
                }
                return text;
            }
            return reason;
        }
    }
}
