// Stand-in for the game's servers, not a rebuild of them: one console program on 127.0.0.1 that
// answers the client's REST calls (Rest/) and its game operations (Game/) from the request's
// values and an in-memory state; the REST state starts with the data of RestData.json.
using System;
using System.IO;
using System.Threading;

namespace Server
{
    public static class Program
    {
        /// <summary>usage: Server [--rest http://127.0.0.1:5080/] [--game 5055] [--map file.map]</summary>
        public static int Main(string[] args)
        {
            string restPrefix = "http://127.0.0.1:5080/";
            int gamePort = 5055;
            TalGameCommon.Data.Map.Map map = null;
            for (int i = 0; i + 1 < args.Length; i += 2) {
                if (args[i] == "--rest") {
                    restPrefix = args[i + 1];
                } else if (args[i] == "--game") {
                    gamePort = int.Parse(args[i + 1]);
                } else if (args[i] == "--map") {
                    map = TalGameCommon.Data.Data.Deserialize<TalGameCommon.Data.Map.Map>(System.IO.File.ReadAllBytes(args[i + 1]));
                }
            }
            using (var rest = StartRest(restPrefix, "127.0.0.1:" + gamePort))
            using (var game = GameServer.Start(gamePort, map)) {
                Console.WriteLine("REST on " + restPrefix + ", game server on 127.0.0.1:" + gamePort + "; Ctrl+C stops");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }

        /// <summary>
        /// The REST stand-in with the data it ships (RestData.json beside the program).
        /// </summary>
        public static RestServer StartRest(string prefix, string gameServerAddress)
        {
            var rest = RestServer.Start(prefix, gameServerAddress);
            rest.State.Load(Path.Combine(AppContext.BaseDirectory, "RestData.json"));
            return rest;
        }
    }
}
