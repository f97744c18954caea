// Stand-in for Best HTTP (namespace BestHTTP), the members the client calls: an HTTPRequest is
// sent with System.Net.Http in the background, and its callback, progress and final state are
// handed to the engine's main thread, where HTTPManager raises them at the start of the next
// frame (the engine's PlayerLoop.BeforeFrame), as the library does from its update delegator.
// Nothing is cached.
using System;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine;

namespace BestHTTP
{
    public static class HTTPManager
    {
        /// <summary>
        /// Not used: the stand-in caches nothing.
        /// </summary>
        public static bool IsCachingDisabled { get; set; }

        public static TimeSpan ConnectTimeout { get; set; }

        public static TimeSpan RequestTimeout { get; set; }

        public static TimeSpan MaxConnectionIdleTime { get; set; }

        private static readonly Queue<Action> mainThread = new Queue<Action>();
        private static HttpClient client;

        static HTTPManager()
        {
            ConnectTimeout = TimeSpan.FromSeconds(20);
            RequestTimeout = TimeSpan.FromSeconds(60);
            MaxConnectionIdleTime = TimeSpan.FromSeconds(20);
            PlayerLoop.BeforeFrame += OnUpdate;
        }

        /// <summary>
        /// Hooks the manager into the frame loop (done on first use anyway).
        /// </summary>
        public static void Setup()
        {
        }

        /// <summary>
        /// The client, made with the timeouts set at the time of the first request.
        /// </summary>
        internal static HttpClient Client
        {
            get
            {
                lock (mainThread)
                {
                    if (client == null)
                    {
                        var handler = new SocketsHttpHandler
                        {
                            ConnectTimeout = ConnectTimeout,
                            PooledConnectionIdleTimeout = MaxConnectionIdleTime,
                        };
                        client = new HttpClient(handler) { Timeout = RequestTimeout };
                    }
                    return client;
                }
            }
        }

        /// <summary>
        /// Runs action on the main thread at the start of the next frame.
        /// </summary>
        internal static void OnMainThread(Action action)
        {
            lock (mainThread)
            {
                mainThread.Enqueue(action);
            }
        }

        private static void OnUpdate()
        {
            Action[] actions;
            lock (mainThread)
            {
                if (mainThread.Count == 0)
                {
                    return;
                }
                actions = mainThread.ToArray();
                mainThread.Clear();
            }
            foreach (var action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
