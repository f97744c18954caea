// Stand-in for the Photon client SDK's PhotonPeer: the members the client calls, over the small
// TCP protocol in Protocol.cs. Connect opens the connection on a background thread; operations are
// queued by OpCustom and written by SendOutgoingCommands or Service; Service hands incoming
// responses, events and status changes to the listener on the calling thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon
{
    public class PhotonPeer
    {
        /// <summary>
        /// One connection attempt. What its reader thread receives is dropped once the peer has
        /// moved on to another one.
        /// </summary>
        private class Connection
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public bool Closed;
            public readonly object WriteLock = new object();
        }

        /// <summary>
        /// Something received (or a status) waiting for Service.
        /// </summary>
        private class Incoming
        {
            public Connection Connection;
            public MessageType Type;
            public byte Code;
            public short ReturnCode;
            public string DebugMessage;
            public Dictionary<byte, object> Parameters;
            public int ClientTime;
            public int ServerTime;
            /// <summary>Set for the end of the connection: the status to report.</summary>
            public StatusCode? Status;
        }

        private readonly IPhotonPeerListener listener;
        private readonly object sync = new object();
        private readonly Queue<Incoming> incoming = new Queue<Incoming>();
        private readonly List<byte[]> outgoing = new List<byte[]>();
        private Connection connection;
        private int connectStartedAt;
        private int lastReceiveAt;
        private int lastPingAt;
        private bool isServerTimeKnown;
        private int serverTimeOffset;
        private long bytesIn;
        private long bytesOut;

        /// <summary>
        /// Milliseconds without anything from the server (or without a connection being
        /// established) after which the peer gives up with TimeoutDisconnect.
        /// </summary>
        public int DisconnectTimeout = 10000;

        /// <summary>
        /// Milliseconds between the pings Service sends to measure RoundTripTime and the server
        /// time; they also keep the server from timing the client out.
        /// </summary>
        public int TimePingInterval = 1000;

        public PhotonPeer(IPhotonPeerListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }
            this.listener = listener;
        }

        public PeerStateValue PeerState { get; private set; }

        public string ServerAddress { get; private set; }

        /// <summary>
        /// Smoothed round trip time of the pings in milliseconds.
        /// </summary>
        public int RoundTripTime { get; private set; }

        /// <summary>
        /// The server's clock in milliseconds, estimated from the last ping; 0 until one came back.
        /// </summary>
        public int ServerTimeInMilliSeconds
        {
            get { return isServerTimeKnown ? unchecked(Environment.TickCount + serverTimeOffset) : 0; }
        }

        public long BytesIn
        {
            get { return Interlocked.Read(ref bytesIn); }
        }

        public long BytesOut
        {
            get { return Interlocked.Read(ref bytesOut); }
        }

        public bool TrafficStatsEnabled { get; set; }

        /// <summary>
        /// The peer keeps no traffic statistics beyond the running totals BytesIn and BytesOut,
        /// which are not reset.
        /// </summary>
        public void TrafficStatsReset()
        {
        }

        /// <summary>
        /// Starts connecting to serverAddress ("host:port") for the application applicationName.
        /// False (and nothing starts) unless the peer is Disconnected. The result arrives as
        /// StatusCode.Connect, or ExceptionOnConnect/TimeoutDisconnect followed by Disconnect.
        /// </summary>
        public bool Connect(string serverAddress, string applicationName)
        {
            if (PeerState != PeerStateValue.Disconnected)
            {
                listener.DebugReturn(DebugLevel.WARNING, "Connect() can't be called while the peer is " + PeerState);
                return false;
            }
            string host;
            int port;
            if (!TryParseAddress(serverAddress, out host, out port))
            {
                listener.DebugReturn(DebugLevel.ERROR, "invalid server address " + serverAddress);
                return false;
            }

            var conn = new Connection();
            lock (sync)
            {
                connection = conn;
                incoming.Clear();
                outgoing.Clear();
            }
            ServerAddress = serverAddress;
            PeerState = PeerStateValue.Connecting;
            isServerTimeKnown = false;
            RoundTripTime = 0;
            connectStartedAt = Environment.TickCount;
            lastReceiveAt = connectStartedAt;
            var thread = new Thread(() => Run(conn, host, port, applicationName));
            thread.IsBackground = true;
            thread.Name = "PhotonPeer " + serverAddress;
            thread.Start();
            return true;
        }

        /// <summary>
        /// Closes the connection; Service then reports StatusCode.Disconnect. Does nothing while
        /// the peer is already Disconnected or Disconnecting.
        /// </summary>
        public void Disconnect()
        {
            if (PeerState == PeerStateValue.Disconnected || PeerState == PeerStateValue.Disconnecting)
            {
                return;
            }
            Connection conn;
            lock (sync)
            {
                conn = connection;
                outgoing.Clear();
                incoming.Enqueue(new Incoming { Connection = conn, Status = StatusCode.Disconnect });
            }
            PeerState = PeerStateValue.Disconnecting;
            Send(conn, Protocol.Frame(MessageType.Disconnect, w => w.Write((byte)DisconnectReason.ClientDisconnect)));
            Close(conn);
        }

        /// <summary>
        /// Queues an operation for the next SendOutgoingCommands or Service. False if the peer is
        /// not connected.
        /// </summary>
        public bool OpCustom(byte customOpCode, Dictionary<byte, object> customOpParameters, bool sendReliable, byte channelId)
        {
            if (PeerState != PeerStateValue.Connected)
            {
                listener.DebugReturn(DebugLevel.ERROR, "Cannot send op: " + customOpCode + "! Not connected. PeerState: " + PeerState);
                return false;
            }
            byte[] frame = Protocol.Frame(MessageType.Operation, w =>
            {
                w.Write(customOpCode);
                Protocol.WriteParameters(w, customOpParameters);
            });
            lock (sync)
            {
                outgoing.Add(frame);
            }
            return true;
        }

        /// <summary>
        /// Writes the queued operations. Always false: nothing is left queued afterwards.
        /// </summary>
        public bool SendOutgoingCommands()
        {
            Connection conn;
            byte[][] frames;
            lock (sync)
            {
                conn = connection;
                if (conn == null || outgoing.Count == 0)
                {
                    return false;
                }
                frames = outgoing.ToArray();
                outgoing.Clear();
            }
            foreach (var frame in frames)
            {
                Send(conn, frame);
            }
            return false;
        }

        /// <summary>
        /// Asks the server for its time now instead of at the next regular ping.
        /// </summary>
        public void FetchServerTimestamp()
        {
            if (PeerState == PeerStateValue.Connected)
            {
                SendPing();
            }
        }

        /// <summary>
        /// Hands everything received to the listener (on this thread), then sends what is queued,
        /// pings the server when due and checks the timeout.
        /// </summary>
        public void Service()
        {
            while (true)
            {
                Incoming item;
                lock (sync)
                {
                    if (incoming.Count == 0)
                    {
                        break;
                    }
                    item = incoming.Dequeue();
                    if (item.Connection != connection)
                    {
                        continue;
                    }
                }
                Dispatch(item);
            }

            SendOutgoingCommands();

            int now = Environment.TickCount;
            if (PeerState == PeerStateValue.Connected)
            {
                if (now - lastPingAt >= TimePingInterval)
                {
                    SendPing();
                }
                if (now - lastReceiveAt > DisconnectTimeout)
                {
                    End(StatusCode.TimeoutDisconnect);
                }
            }
            else if (PeerState == PeerStateValue.Connecting && now - connectStartedAt > DisconnectTimeout)
            {
                End(StatusCode.TimeoutDisconnect);
            }
        }

        private void Dispatch(Incoming item)
        {
            if (item.Status.HasValue)
            {
                End(item.Status.Value);
                return;
            }
            lastReceiveAt = Environment.TickCount;
            switch (item.Type)
            {
                case MessageType.InitResponse:
                    PeerState = PeerStateValue.Connected;
                    SendPing();
                    listener.OnStatusChanged(StatusCode.Connect);
                    break;
                case MessageType.OperationResponse:
                    listener.OnOperationResponse(new OperationResponse
                    {
                        OperationCode = item.Code,
                        ReturnCode = item.ReturnCode,
                        DebugMessage = item.DebugMessage,
                        Parameters = item.Parameters
                    });
                    break;
                case MessageType.Event:
                    listener.OnEvent(new EventData
                    {
                        Code = item.Code,
                        Parameters = item.Parameters ?? new Dictionary<byte, object>()
                    });
                    break;
                case MessageType.Pong:
                {
                    int now = Environment.TickCount;
                    int sample = Math.Max(0, now - item.ClientTime);
                    RoundTripTime = RoundTripTime == 0 ? sample : (RoundTripTime * 3 + sample) / 4;
                    serverTimeOffset = unchecked(item.ServerTime + sample / 2 - now);
                    isServerTimeKnown = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Ends the current connection and reports status; a failed connect or a broken
        /// connection is followed by Disconnect.
        /// </summary>
        private void End(StatusCode status)
        {
            Connection conn;
            lock (sync)
            {
                conn = connection;
                connection = null;
                outgoing.Clear();
                incoming.Clear();
            }
            Close(conn);
            PeerState = PeerStateValue.Disconnected;
            listener.OnStatusChanged(status);
            if (status == StatusCode.ExceptionOnConnect || status == StatusCode.Exception || status == StatusCode.TimeoutDisconnect)
            {
                listener.OnStatusChanged(StatusCode.Disconnect);
            }
        }

        private void SendPing()
        {
            Connection conn;
            lock (sync)
            {
                conn = connection;
            }
            lastPingAt = Environment.TickCount;
            int clientTime = lastPingAt;
            Send(conn, Protocol.Frame(MessageType.Ping, w => w.Write(clientTime)));
        }

        private void Send(Connection conn, byte[] frame)
        {
            if (conn == null)
            {
                return;
            }
            lock (conn.WriteLock)
            {
                if (conn.Stream == null || conn.Closed)
                {
                    return;
                }
                try
                {
                    conn.Stream.Write(frame, 0, frame.Length);
                    Interlocked.Add(ref bytesOut, frame.Length);
                }
                catch (Exception e)
                {
                    Enqueue(new Incoming { Connection = conn, Status = StatusCode.Exception });
                    listener.DebugReturn(DebugLevel.ERROR, "send failed: " + e.Message);
                }
            }
        }

        private void Close(Connection conn)
        {
            if (conn == null)
            {
                return;
            }
            lock (conn.WriteLock)
            {
                conn.Closed = true;
                if (conn.Client != null)
                {
                    conn.Client.Close();
                }
            }
        }

        private void Enqueue(Incoming item)
        {
            lock (sync)
            {
                incoming.Enqueue(item);
            }
        }

        /// <summary>
        /// The connection's reader thread: connects, sends Init and queues what arrives.
        /// </summary>
        private void Run(Connection conn, string host, int port, string applicationName)
        {
            var client = new TcpClient();
            try
            {
                client.NoDelay = true;
                client.Connect(host, port);
            }
            catch (Exception)
            {
                client.Close();
                Enqueue(new Incoming { Connection = conn, Status = StatusCode.ExceptionOnConnect });
                return;
            }
            lock (conn.WriteLock)
            {
                if (conn.Closed)
                {
                    client.Close();
                    return;
                }
                conn.Client = client;
                conn.Stream = client.GetStream();
            }
            Send(conn, Protocol.Frame(MessageType.Init, w => Protocol.WriteString(w, applicationName)));

            StatusCode end = StatusCode.DisconnectByServer;
            try
            {
                MessageType type;
                BinaryReader body;
                while (Protocol.ReadFrame(conn.Stream, out type, out body))
                {
                    Interlocked.Add(ref bytesIn, body.BaseStream.Length + 5);
                    var item = new Incoming { Connection = conn, Type = type };
                    switch (type)
                    {
                        case MessageType.OperationResponse:
                            item.Code = body.ReadByte();
                            item.ReturnCode = body.ReadInt16();
                            item.DebugMessage = Protocol.ReadString(body);
                            item.Parameters = Protocol.ReadParameters(body);
                            break;
                        case MessageType.Event:
                            item.Code = body.ReadByte();
                            item.Parameters = Protocol.ReadParameters(body);
                            break;
                        case MessageType.Pong:
                            item.ClientTime = body.ReadInt32();
                            item.ServerTime = body.ReadInt32();
                            break;
                        case MessageType.Disconnect:
                            var reason = (DisconnectReason)body.ReadByte();
                            item.Status = reason == DisconnectReason.ServerUserLimit ? StatusCode.DisconnectByServerUserLimit
                                : reason == DisconnectReason.ServerLogic ? StatusCode.DisconnectByServerLogic
                                : StatusCode.DisconnectByServer;
                            Enqueue(item);
                            return;
                    }
                    Enqueue(item);
                }
            }
            catch (Exception)
            {
                // a connection closed by this side ends here too; that item is dropped as stale
                end = StatusCode.Exception;
            }
            Enqueue(new Incoming { Connection = conn, Status = end });
        }

        private static bool TryParseAddress(string address, out string host, out int port)
        {
            host = null;
            port = 0;
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }
            int colon = address.LastIndexOf(':');
            if (colon <= 0 || !int.TryParse(address.Substring(colon + 1), out port))
            {
                return false;
            }
            host = address.Substring(0, colon);
            return true;
        }
    }
}
