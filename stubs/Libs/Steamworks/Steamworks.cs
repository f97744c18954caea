// Stand-in for Steamworks.NET (namespace Steamworks) and the Steam client, a sign-in host that is
// not rebuilt: the members the client calls. Steam runs only when the environment variable
// STEAM_USER names a Steam user; then SteamAPI.Init succeeds and that user is signed in: its
// Steam ID is derived from the name, its persona name is the name, and an auth session ticket is
// the stand-in's own bytes, which the REST stand-in (stubs/Server) reads back: the Steam ID (8
// bytes, little-endian), then the user name (UTF-8). Otherwise, as in the library before
// SteamAPI.Init succeeded, the user and friends calls throw InvalidOperationException. A
// registered callback is never called.
using System;
using System.Buffers.Binary;
using System.Text;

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

    public static class SteamAPI
    {
        /// <summary>
        /// The signed-in Steam user, null while Steam does not run.
        /// </summary>
        internal static string User;

        /// <summary>
        /// Starts Steam for the user that STEAM_USER names; false without one.
        /// </summary>
        public static bool Init()
        {
            User = Environment.GetEnvironmentVariable("STEAM_USER");
            if (string.IsNullOrEmpty(User))
            {
                User = null;
            }
            return User != null;
        }

        public static void Shutdown()
        {
            User = null;
        }

        internal static string RunningUser()
        {
            if (User == null)
            {
                throw new InvalidOperationException("Steamworks is not initialized.");
            }
            return User;
        }
    }

    public static class SteamUser
    {
        private static uint lastTicket;

        /// <summary>
        /// An individual account of the public universe whose account number is the FNV-1a hash
        /// of the user name in lower case.
        /// </summary>
        public static CSteamID GetSteamID()
        {
            uint account = 2166136261;
            foreach (var b in Encoding.UTF8.GetBytes(SteamAPI.RunningUser().ToLowerInvariant()))
            {
                account = (account ^ b) * 16777619;
            }
            return new CSteamID(0x0110000100000000UL | account);
        }

        /// <summary>
        /// Writes the user's ticket into pTicket; Invalid when it does not fit in cbMaxTicket bytes.
        /// </summary>
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            var name = Encoding.UTF8.GetBytes(SteamAPI.RunningUser());
            pcbTicket = 0;
            if (8 + name.Length > Math.Min(cbMaxTicket, pTicket.Length))
            {
                return HAuthTicket.Invalid;
            }
            BinaryPrimitives.WriteUInt64LittleEndian(pTicket, GetSteamID().m_SteamID);
            name.CopyTo(pTicket, 8);
            pcbTicket = (uint)(8 + name.Length);
            return new HAuthTicket(++lastTicket);
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return SteamAPI.RunningUser();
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
