// Part of the stand-in servers: the in-memory registry both halves share. The REST half opens a
// session at login and keeps the account's cluster characters here; the game half accepts the
// session id in SessionLogin and the character id in SelectCharacter.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public static class Sessions
    {
        public class Session
        {
            public string Id;
            public string AccountId;
            public string AccountName;
        }

        public class Character
        {
            public string Id;
            public string AccountId;
            public string Name;

            // set by the REST half (cluster service); the game half may bind the character to its
            // server (CurrentServerId, the app id) and mark the tutorial as played
            public string ClusterId;
            public string CurrentServerId = "";
            public bool HasPlayedTutorial;
            public bool IsNotificationOnOpen;
            public bool IsFriendly;
            public bool IsLookingForClan;
        }

        private static readonly object sync = new object();
        private static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private static readonly List<Character> characters = new List<Character>();

        /// <summary>
        /// A new session of the account, under a fresh random id.
        /// </summary>
        public static Session Open(string accountId, string accountName)
        {
            var session = new Session { Id = Guid.NewGuid().ToString("N"), AccountId = accountId, AccountName = accountName };
            lock (sync)
            {
                sessions[session.Id] = session;
            }
            return session;
        }

        /// <summary>
        /// The open session with that id, or null.
        /// </summary>
        public static Session Find(string sessionId)
        {
            if (sessionId == null)
            {
                return null;
            }
            lock (sync)
            {
                Session session;
                return sessions.TryGetValue(sessionId, out session) ? session : null;
            }
        }

        public static void Close(string sessionId)
        {
            lock (sync)
            {
                sessions.Remove(sessionId);
            }
        }

        public static Character AddCharacter(string accountId, string name)
        {
            var character = new Character { Id = Guid.NewGuid().ToString("N"), AccountId = accountId, Name = name };
            lock (sync)
            {
                characters.Add(character);
            }
            return character;
        }

        public static void RemoveCharacter(string characterId)
        {
            lock (sync)
            {
                characters.RemoveAll(it => it.Id == characterId);
            }
        }

        public static List<Character> CharactersOf(string accountId)
        {
            lock (sync)
            {
                return characters.Where(it => it.AccountId == accountId).ToList();
            }
        }

        /// <summary>
        /// The account's character with that id, or null (also for another account's character).
        /// </summary>
        public static Character FindCharacter(string accountId, string characterId)
        {
            lock (sync)
            {
                return characters.FirstOrDefault(it => it.Id == characterId && it.AccountId == accountId);
            }
        }
    }
}
