// Part of the game-server stand-in (not the game's server): the console commands a player in the
// world sends (the ConsoleCommand operation, the command line under ParameterKey.JSON). Each
// command comes back first as a line of output ("> command"), then what it did, as CommandOutput
// events to that player. The stand-in knows the commands the client's own buttons and keys send:
// teleport x y, teleport_to entityId, cmd spec_on / cmd spec_off (spectator mode), admin_speed n
// (the body's run speed) and debug collision / pathfinding / path_ai (turns that debug view of the
// player on or off; the stand-in has no debug drawing to send). Another command, or an empty one,
// is refused.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using log4net;
using TalGame.Common;
using TalGame.EventManagement;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;

namespace Server
{
    public static class ConsoleCommands
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ConsoleCommands));

        /// <summary>
        /// Runs the command for the peer's body: null when done, else why it is refused (the
        /// refusal is a line of output too). A peer's operations come one after another on its own
        /// connection, so its body is not moved by anything else meanwhile.
        /// </summary>
        public static string Run(GameServer server, GamePeer peer, Dictionary<byte, object> request)
        {
            object text;
            request.TryGetValue((byte)ParameterKey.JSON, out text);
            string line = (text as string ?? "").Trim();
            Output(peer, "> " + line);
            string refusal = peer.IsInGame ? Execute(server, peer, line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) : "not in the world";
            if (refusal != null)
            {
                log.InfoFormat("console command '{0}' refused: {1}", line, refusal);
                Output(peer, refusal);
            }
            return refusal;
        }

        /// <summary>
        /// The server's debug views a player may turn on and off.
        /// </summary>
        private static readonly string[] KnownDebugViews = { "collision", "pathfinding", "path_ai" };

        private static string Execute(GameServer server, GamePeer peer, string[] words)
        {
            var world = server.World;
            var body = peer.Body;
            float x, y, speed;
            int id;
            switch (words.Length == 0 ? "" : words[0])
            {
                case "":
                    return "empty command";
                case "teleport":
                    if (words.Length != 3 || !Float(words[1], out x) || !Float(words[2], out y))
                    {
                        return "usage: teleport x y";
                    }
                    return Teleport(server, body, new Vec2(x, y));
                case "teleport_to":
                    var target = words.Length == 2 && int.TryParse(words[1], out id) ? world.Bodies().FirstOrDefault(it => it.Id == id) : null;
                    if (target == null)
                    {
                        return "no such entity";
                    }
                    return Teleport(server, body, target.Position);
                case "cmd":
                    if (words.Length == 2 && (words[1] == "spec_on" || words[1] == "spec_off"))
                    {
                        body.IsSpectator = words[1] == "spec_on";
                        SendBody(server, body);
                        Output(server, body, "spectator " + (body.IsSpectator ? "on" : "off"));
                        return null;
                    }
                    return "unknown cmd " + string.Join(" ", words.Skip(1));
                case "admin_speed":
                    if (words.Length != 2 || !Float(words[1], out speed) || speed <= 0f)
                    {
                        return "usage: admin_speed n";
                    }
                    body.CurrentMaxSpeed = speed;
                    SendCore(server, body);
                    Output(server, body, "speed " + speed.ToString(CultureInfo.InvariantCulture));
                    return null;
                case "debug":
                    if (words.Length != 2 || !KnownDebugViews.Contains(words[1]))
                    {
                        return "usage: debug " + string.Join("|", KnownDebugViews);
                    }
                    // each command turns the view over
                    bool on = !peer.DebugViews.Remove(words[1]);
                    if (on)
                    {
                        peer.DebugViews.Add(words[1]);
                    }
                    Output(peer, "debug " + words[1] + (on ? " on" : " off"));
                    return null;
                default:
                    return "unknown command " + words[0];
            }
        }

        /// <summary>
        /// Puts the body at position (kept inside the map) as a teleport, which the clients take
        /// without smoothing.
        /// </summary>
        private static string Teleport(GameServer server, Body body, Vec2 position)
        {
            var bounds = server.World.Map.Bounds;
            body.Position = new Vec2(
                Math.Max(bounds.Min.X, Math.Min(bounds.Max.X, position.X)),
                Math.Max(bounds.Min.Y, Math.Min(bounds.Max.Y, position.Y)));
            body.Velocity = Vec2.Zero;
            body.PositionChangeCounter++;
            body.LastRelativeTeleportTickMod = (short)(server.World.RelativeTicks % short.MaxValue);
            SendCore(server, body);
            Output(server, body, string.Format(CultureInfo.InvariantCulture, "teleported to {0} {1}", body.Position.X, body.Position.Y));
            return null;
        }

        private static bool Float(string text, out float value)
        {
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private static void Output(GamePeer peer, string line)
        {
            peer.SendEvent(EventCode.CommandOutput, new Dictionary<byte, object> { { (byte)ParameterCode.CommandOutput, line } });
        }

        private static void Output(GameServer server, Body body, string line)
        {
            foreach (var peer in server.PeersInGame().Where(it => it.Body == body))
            {
                Output(peer, line);
            }
        }

        private static void SendCore(GameServer server, Body body)
        {
            byte[] encoded = server.World.CoreOf(body, Vec2.Zero).Encode();
            foreach (var peer in server.PeersInGame())
            {
                peer.SendEvent(EventCode.UpdateCore, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, encoded } });
            }
        }

        internal static void SendBody(GameServer server, Body body)
        {
            byte[] encoded = Data.Serialize(body);
            foreach (var peer in server.PeersInGame())
            {
                peer.SendEvent(EventCode.UpdateBody, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, encoded } });
            }
        }
    }
}
