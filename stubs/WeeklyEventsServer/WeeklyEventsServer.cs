// Stand-in for the weekly-events game server: an HTTP server on 127.0.0.1 speaking the JSON that
// WeeklyEventManager sends, keeping players, attempts, best and total scores, decks and tokens in
// memory. API:
//   WeeklyEvents.WeeklyEventsServer.Start(int port)  - listens on http://127.0.0.1:<port>/
//   WeeklyEvents.WeeklyEventsServer.Stop()
//   WeeklyEvents.WeeklyEventsServer.Reset()          - forgets every player
//   WeeklyEvents.WeeklyEventsServer.FailNext(int code) - the next request answers this status
// POST /test/top, /prod/top: cmd me, top, start, post; POST /test/rewards, /prod/rewards: cmd reward.
// start and reward need a Game Center signature: sig = base64(sha256("<id>:<ts>:<slt>")).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace WeeklyEvents
{
    /// <summary>
    /// Serves the weekly-events requests from memory. Start runs a background loop that passes each
    /// HTTP request to Answer. Answer parses the JSON body and, under the lock on players, either
    /// returns the status queued by FailNext (then clears it) or routes the cmd through Handle. A
    /// signed start creates the player and issues a token for one post. The post adds the score to
    /// Total and raises Best. Ranked orders players that have a nick by Total, then Best, for top,
    /// position and reward.
    /// </summary>
    public static class WeeklyEventsServer
    {
        private const int TopSize = 200;

        private class Player
        {
            public string Id, Nick, Token;
            public int Attempt, Best, Total, TokenSeq;
            public int[] Deck = new int[0];
        }

        private static readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
        private static HttpListener listener;
        private static int failNext;

        public static void Start(int port)
        {
            var l = listener = new HttpListener();
            l.Prefixes.Add("http://127.0.0.1:" + port + "/");
            l.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext ctx;
                    try { ctx = await l.GetContextAsync(); }
                    catch (Exception) { return; } // stopped
                    Answer(ctx);
                }
            });
        }

        public static void Stop()
        {
            listener.Close();
        }

        public static void Reset()
        {
            lock (players)
            {
                players.Clear();
                failNext = 0;
            }
        }

        public static void FailNext(int code)
        {
            lock (players)
                failNext = code;
        }

        private static void Answer(HttpListenerContext ctx)
        {
            var request = JsonNode.Parse(new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd()).AsObject();
            (int, JsonObject) answer;
            lock (players)
            {
                answer = failNext != 0 ? Error(failNext, "failed on request") : Handle(ctx.Request.Url.AbsolutePath, request);
                failNext = 0;
            }
            var bytes = Encoding.UTF8.GetBytes(answer.Item2.ToJsonString());
            ctx.Response.StatusCode = answer.Item1;
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(bytes);
            ctx.Response.Close();
        }

        private static (int, JsonObject) Handle(string path, JsonObject request)
        {
            var cmd = (string)request["cmd"];
            var auth = request["auth"] as JsonObject ?? new JsonObject();
            var data = request["data"] as JsonObject ?? new JsonObject();
            var rewards = path == "/test/rewards" || path == "/prod/rewards";
            if (!rewards && path != "/test/top" && path != "/prod/top" || rewards != (cmd == "reward"))
                return Error(404, "no " + cmd + " at " + path);
            Player player;
            switch (cmd)
            {
                case "me":
                    if (!players.TryGetValue((string)data["id"] ?? string.Empty, out player))
                        return Error(404, "no participant");
                    return (200, new JsonObject { ["me"] = Me(player) });
                case "top":
                    return (200, Board((string)data["id"]));
                case "start":
                    if (!Signed(auth))
                        return Error(401, "bad signature");
                    var id = (string)auth["id"];
                    if (!players.TryGetValue(id, out player))
                        players[id] = player = new Player { Id = id };
                    // A start succeeds only when data.seq equals the player's Attempt, so a new
                    // player sends 0. For example, seq 0 sets TokenSeq to 0 and Attempt to 1, and
                    // the post must then quote seq 0.
                    if ((int?)data["seq"] != player.Attempt)
                        return Error(400, "stale seq");
                    player.TokenSeq = player.Attempt++;
                    player.Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                    return (200, new JsonObject { ["token"] = player.Token });
                case "post":
                    if (!players.TryGetValue((string)auth["id"] ?? string.Empty, out player) || player.Token == null || (string)auth["token"] != player.Token)
                        return Error(401, "bad token");
                    if ((int?)data["seq"] != player.TokenSeq)
                        return Error(400, "stale seq");
                    var score = (int)data["score"];
                    player.Token = null;
                    player.Best = Math.Max(player.Best, score);
                    player.Total += score;
                    player.Nick = (string)data["nick"] ?? string.Empty;
                    player.Deck = data["deck"] is JsonArray deck ? deck.Select(x => (int)x).ToArray() : new int[0];
                    var board = Board(player.Id);
                    board["me"] = Me(player);
                    return (200, board);
                case "reward":
                    if (!Signed(auth))
                        return Error(401, "bad signature");
                    var position = Ranked().FindIndex(x => x.Id == (string)auth["id"]) + 1;
                    if (position == 0)
                        return Error(404, "no result in event " + data["eventId"]);
                    return (200, new JsonObject { ["position"] = position });
            }
            return Error(400, "unknown cmd " + cmd);
        }

        private static bool Signed(JsonObject auth)
        {
            var id = (string)auth["id"];
            var salt = (string)auth["slt"];
            var ts = (ulong?)auth["ts"];
            return id != null && salt != null && ts != null
                && (string)auth["sig"] == Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(id + ":" + ts + ":" + salt)));
        }

        private static List<Player> Ranked()
        {
            return players.Values.Where(x => x.Nick != null).OrderByDescending(x => x.Total).ThenByDescending(x => x.Best).ToList();
        }

        // top, the 1-based position in it (0 when not in it), global kills and the player count.
        private static JsonObject Board(string id)
        {
            var top = Ranked().Take(TopSize).ToList();
            return new JsonObject
            {
                ["top"] = new JsonArray(top.Select(x => (JsonNode)new JsonObject
                {
                    ["score"] = x.Total,
                    ["nick"] = x.Nick,
                    ["best"] = x.Best,
                    ["deck"] = new JsonArray(x.Deck.Select(d => (JsonNode)d).ToArray())
                }).ToArray()),
                ["position"] = top.FindIndex(x => x.Id == id) + 1,
                ["globalKills"] = players.Values.Sum(x => x.Total),
                ["users"] = players.Count
            };
        }

        private static JsonObject Me(Player player)
        {
            return new JsonObject { ["attempt"] = player.Attempt, ["best"] = player.Best, ["total"] = player.Total };
        }

        private static (int, JsonObject) Error(int code, string message)
        {
            return (code, new JsonObject { ["error"] = message });
        }
    }
}
