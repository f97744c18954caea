// Stand-in for Steamworks.NET (namespace Steamworks) on a machine where the Steam client is not
// running: the members the client calls. As in the library before SteamAPI.Init succeeded, the
// user and friends calls throw InvalidOperationException, and a registered callback is never
// called.
using System;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong steamId)
        {
            m_SteamID = steamId;
        }

        public bool Equals(CSteamID other)
        {
            return m_SteamID == other.m_SteamID;
        }

        public override bool Equals(object other)
        {
            return other is CSteamID && Equals((CSteamID)other);
        }

        public override int GetHashCode()
        {
            return m_SteamID.GetHashCode();
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    public struct HAuthTicket : IEquatable<HAuthTicket>
    {
        public static readonly HAuthTicket Invalid = new HAuthTicket(0);

        public uint m_HAuthTicket;

        public HAuthTicket(uint value)
        {
            m_HAuthTicket = value;
        }

        public bool Equals(HAuthTicket other)
        {
            return m_HAuthTicket == other.m_HAuthTicket;
        }

        public override bool Equals(object other)
        {
            return other is HAuthTicket && Equals((HAuthTicket)other);
        }

        public override int GetHashCode()
        {
            return m_HAuthTicket.GetHashCode();
        }

        public override string ToString()
        {
            return m_HAuthTicket.ToString();
        }
    }

    /// <summary>
    /// Raised when the Steam overlay opens or closes.
    /// </summary>
    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            throw NotRunning();
        }

        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            throw NotRunning();
        }

        internal static InvalidOperationException NotRunning()
        {
            return new InvalidOperationException("Steamworks is not initialized.");
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            throw SteamUser.NotRunning();
        }
    }

    /// <summary>
    /// A registration for Steam's callbacks of type T.
    /// </summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate func;

        private Callback(DispatchDelegate func)
        {
            this.func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }
    }
}
