// Part of the game-server stand-in (not the game's server): listens on 127.0.0.1 for the Photon
// peer stand-in's TCP protocol (Protocol.cs), gives each connection a GamePeer and tells the
// players in the world the time once a second, when the bodies regenerate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using log4net;
using TalGame.Common;
using TalGame.EventManagement;
using TalGameCommon.Data.Core;

namespace Server
{
    public class GameServer : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(GameServer));

        private readonly TcpListener listener;
        private readonly List<GamePeer> peers = new List<GamePeer>();
        private readonly Thread acceptThread;
        private readonly Thread timeThread;
        private volatile bool stopping;

        /// <summary>
        /// The protocol version the server accepts in the ProtocolVersion operation.
        /// </summary>
        public int ProtocolVersion = BuildInfo.VERSION;

        /// <summary>
        /// Chat, parties, clans, respect and judgement.
        /// </summary>
        public readonly Social Social = new Social();

        public readonly World World;

        /// <summary>
        /// The world's happenings the tests trigger (markers, pings, popups, ...).
        /// </summary>
        public readonly WorldEvents Events;

        /// <summary>
        /// The port the server listens on (the one asked for, or the one the system chose for 0).
        /// </summary>
        public int Port { get; private set; }

        private GameServer(int port, TalGameCommon.Data.Map.Map map)
        {
            World = new World(map);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Events = new WorldEvents(this);
            acceptThread = new Thread(Accept) { IsBackground = true, Name = "GameServer accept" };
            timeThread = new Thread(SendTime) { IsBackground = true, Name = "GameServer time" };
        }

        /// <summary>
        /// Listens on 127.0.0.1:port (0 picks a free port, see Port) until disposed; the world is on
        /// the map given, or on the stand-in's own.
        /// </summary>
        public static GameServer Start(int port, TalGameCommon.Data.Map.Map map = null)
        {
            var server = new GameServer(port, map);
            server.acceptThread.Start();
            server.timeThread.Start();
            log.InfoFormat("game server listens on 127.0.0.1:{0}", server.Port);
            return server;
        }

        /// <summary>
        /// Stops listening and closes every connection without a goodbye, as a crashed or
        /// restarted server would.
        /// </summary>
        public void Dispose()
        {
            stopping = true;
            listener.Stop();
            foreach (var peer in Peers())
            {
                peer.Close();
            }
        }

        public List<GamePeer> Peers()
        {
            lock (peers)
            {
                return peers.ToList();
            }
        }

        /// <summary>
        /// The connections whose player is in the world.
        /// </summary>
        public List<GamePeer> PeersInGame()
        {
            return Peers().Where(it => it.IsInGame).ToList();
        }

        /// <summary>
        /// Moves the body as its client's BodyMove does (World.Move) and tells every player in the
        /// world its new core; a test acts so for a body without a connection. Null for an unknown
        /// body.
        /// </summary>
        public CoreUpdate Move(int entityId, BodyMovement movement)
        {
            var core = World.Move(entityId, movement);
            if (core != null)
            {
                SendCore(core);
            }
            return core;
        }

        /// <summary>
        /// Tells every player in the world a body's core.
        /// </summary>
        public void SendCore(CoreUpdate core)
        {
            byte[] encoded = core.Encode();
            foreach (var peer in PeersInGame())
            {
                peer.SendEvent(EventCode.UpdateCore, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, encoded } });
            }
        }

        internal void Remove(GamePeer peer)
        {
            lock (peers)
            {
                peers.Remove(peer);
            }
        }

        private void Accept()
        {
            while (!stopping)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception e)
                {
                    if (!stopping)
                    {
                        log.Error("accept failed", e);
                    }
                    return;
                }
                var peer = new GamePeer(this, client);
                lock (peers)
                {
                    peers.Add(peer);
                }
                peer.Start();
            }
        }

        /// <summary>
        /// Sends the current tick to the players in the world once a second, after the bodies
        /// regenerated for the time passed.
        /// </summary>
        private void SendTime()
        {
            double last = World.GameTime;
            while (!stopping)
            {
                Thread.Sleep(1000);
                double now = World.GameTime;
                SkillCasts.Regenerate(this, now - last);
                last = now;
                int ticks = World.RelativeTicks;
                foreach (var peer in PeersInGame())
                {
                    peer.SendEvent(EventCode.TimeUpdate, new Dictionary<byte, object> { { (byte)ParameterKey.RelativeTicks, ticks } });
                }
            }
        }
    }
}
