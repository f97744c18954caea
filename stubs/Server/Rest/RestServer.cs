// Stand-in for the game's REST services (account, e-mail, cluster, character creation, server
// list, leaderboard, challenges, products, translations, feedback), not a rebuild of them: one
// System.Net.HttpListener on a loopback prefix that answers each route the TalGame.Common.Api
// clients call from the request's values and the in-memory RestState.
using System;
using System.Net;
using System.Threading;
using log4net;

namespace Server
{
    public class RestServer : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RestServer));

        private readonly HttpListener listener = new HttpListener();
        private readonly Thread thread;

        /// <summary>
        /// The accounts, characters, products ... this stand-in answers from; tests set what a
        /// real service would know (registration keys, ownership, challenge definitions).
        /// </summary>
        public readonly RestState State;

        /// <summary>
        /// The prefix the listener answers on, e.g. "http://127.0.0.1:5080/".
        /// </summary>
        public readonly string Prefix;

        private RestServer(string prefix, string gameServerAddress)
        {
            Prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            State = new RestState(gameServerAddress);
            listener.Prefixes.Add(Prefix);
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true, Name = "RestServer" };
            thread.Start();
        }

        /// <summary>
        /// Starts listening on prefix; the server list points at the game server stand-in at
        /// gameServerAddress.
        /// </summary>
        public static RestServer Start(string prefix, string gameServerAddress = "127.0.0.1:5055")
        {
            return new RestServer(prefix, gameServerAddress);
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                RestRoutes.Answer(State, context, Prefix);
            }
            catch (Exception e)
            {
                log.Error("request " + context.Request.Url + " failed", e);
                try
                {
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
