// Stand-in for the Photon client SDK's (ExitGames.Client.Photon) listener interface, message
// classes and status enums: the members the client calls.
using System.Collections.Generic;
using System.Text;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Receives what the peer hands on in <see cref="PhotonPeer.Service"/>, on the thread that
    /// calls it.
    /// </summary>
    public interface IPhotonPeerListener
    {
        void DebugReturn(DebugLevel level, string message);

        void OnOperationResponse(OperationResponse operationResponse);

        void OnStatusChanged(StatusCode statusCode);

        void OnEvent(EventData eventData);
    }

    public enum DebugLevel : byte
    {
        OFF = 0,
        ERROR = 1,
        WARNING = 2,
        INFO = 3,
        ALL = 5,
    }

    public enum PeerStateValue : byte
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 3,
        Disconnecting = 4,
    }

    public enum StatusCode
    {
        /// <summary>The connection to the server could not be opened.</summary>
        ExceptionOnConnect = 1023,
        Connect = 1024,
        Disconnect = 1025,
        /// <summary>The connection broke while in use.</summary>
        Exception = 1026,
        /// <summary>Nothing came from the server for DisconnectTimeout milliseconds.</summary>
        TimeoutDisconnect = 1040,
        DisconnectByServer = 1041,
        DisconnectByServerUserLimit = 1042,
        DisconnectByServerLogic = 1043,
    }

    /// <summary>
    /// The server's answer to an operation.
    /// </summary>
    public class OperationResponse
    {
        public byte OperationCode;
        /// <summary>0 for success; anything else is an error the server names in DebugMessage.</summary>
        public short ReturnCode;
        public string DebugMessage;
        public Dictionary<byte, object> Parameters;

        public object this[byte parameterCode]
        {
            get
            {
                object value;
                return Parameters != null && Parameters.TryGetValue(parameterCode, out value) ? value : null;
            }
            set
            {
                if (Parameters == null)
                {
                    Parameters = new Dictionary<byte, object>();
                }
                Parameters[parameterCode] = value;
            }
        }

        public override string ToString()
        {
            return string.Format("OperationResponse {0}: ReturnCode: {1} ({2}).", OperationCode, ReturnCode, DebugMessage);
        }
    }

    /// <summary>
    /// A message the server sends on its own.
    /// </summary>
    public class EventData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        public object this[byte key]
        {
            get
            {
                object value;
                return Parameters != null && Parameters.TryGetValue(key, out value) ? value : null;
            }
            set { Parameters[key] = value; }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Event {0}:", Code);
            foreach (var p in Parameters)
            {
                sb.AppendFormat(" {0}={1}", p.Key, p.Value);
            }
            return sb.ToString();
        }
    }
}
