// Stand-in for Best HTTP's HTTPRequest, HTTPRequestStates and the callback delegates (see
// HTTPManager.cs).
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);

    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut,
    }

    /// <summary>
    /// A GET request. Send starts it; the state, Response, Exception and the callback change only
    /// on the main thread: Finished with a Response (of any status) when the server answered,
    /// Error with the Exception or TimedOut when it did not, and then the callback runs.
    /// </summary>
    public class HTTPRequest
    {
        public Uri Uri { get; private set; }

        public HTTPRequestStates State { get; private set; }

        public HTTPResponse Response { get; private set; }

        public Exception Exception { get; private set; }

        public OnRequestFinishedDelegate Callback;

        /// <summary>
        /// Raised on the main thread as the answer's body comes in; the length is 0 when the
        /// server sends none.
        /// </summary>
        public OnDownloadProgressDelegate OnProgress;

        public HTTPRequest(Uri uri) : this(uri, null)
        {
        }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            Callback = callback;
            State = HTTPRequestStates.Initial;
        }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Queued;
            var client = HTTPManager.Client;
            Task.Run(() => Run(client));
            return this;
        }

        private async Task Run(HttpClient client)
        {
            HTTPManager.OnMainThread(() => State = HTTPRequestStates.Processing);
            try
            {
                using (var response = await client.GetAsync(Uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                using (var data = new MemoryStream())
                {
                    long length = response.Content.Headers.ContentLength ?? 0;
                    var buffer = new byte[64 * 1024];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                    {
                        data.Write(buffer, 0, read);
                        long downloaded = data.Length;
                        HTTPManager.OnMainThread(() =>
                        {
                            if (OnProgress != null)
                            {
                                OnProgress(this, downloaded, length);
                            }
                        });
                    }
                    var answer = new HTTPResponse((int)response.StatusCode, response.ReasonPhrase, data.ToArray());
                    Finish(HTTPRequestStates.Finished, answer, null);
                }
            }
            catch (TaskCanceledException e)
            {
                Finish(HTTPRequestStates.TimedOut, null, e);
            }
            catch (Exception e)
            {
                Finish(HTTPRequestStates.Error, null, e.InnerException ?? e);
            }
        }

        private void Finish(HTTPRequestStates state, HTTPResponse response, Exception exception)
        {
            HTTPManager.OnMainThread(() =>
            {
                Response = response;
                Exception = exception;
                State = state;
                if (Callback != null)
                {
                    Callback(this, response);
                }
            });
        }
    }
}
