// Part of the REST stand-in (see RestServer): the routes. Each service sits under its own path of
// the prefix, which is the URL the client's setting points at: account/ (ACCOUNT_URL), email/
// (EMAIL_URL), cluster/ (CLUSTER_URL), char_creation/ (CHAR_CREATION_URL), servers/
// (SERVER_LIST_URL), leaderboard/ (LEADERBOARD_URL), challenges/ (CHALLENGES_URL), products/
// (PRODUCTS_URL), translations/ (TRANSLATIONS_URL, .../translations/_BRANCH_/lang__LANG_.json)
// and feedback/ (FEEDBACK_URL). Requests and answers are the JSON forms of the TalGame.Common.Api
// types; the session comes in the X-Session-Id header; a refusal answers its status with
// {"message": ...}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using log4net;
using TalGame.Common.Api;

namespace Server
{
    public static class RestRoutes
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RestRoutes));

        private class ErrorBody
        {
            public string message;
        }

        /// <summary>
        /// A body that is JSON already (a stored translation file).
        /// </summary>
        private class Raw
        {
            public string Json;
        }

        private static readonly object NoContent = new object();

        public static void Answer(RestState state, HttpListenerContext context, string prefix)
        {
            var request = context.Request;
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath.Substring(new Uri(prefix).AbsolutePath.Length)).Trim('/');
            var segments = path.Split('/');
            int status = 200;
            object answer;
            try
            {
                answer = Route(state, request, request.HttpMethod, segments, prefix);
                if (answer == null)
                {
                    status = 404;
                    answer = new ErrorBody { message = "no route " + request.HttpMethod + " /" + path };
                }
            }
            catch (RestState.RestError e)
            {
                status = e.Status;
                answer = new ErrorBody { message = e.Message };
            }
            catch (JsonException e)
            {
                status = 400;
                answer = new ErrorBody { message = "request not readable: " + e.Message };
            }
            if (log.IsDebugEnabled) log.DebugFormat("{0} /{1} -> {2}", request.HttpMethod, path, status);

            var response = context.Response;
            response.StatusCode = answer == NoContent ? 204 : status;
            if (answer != NoContent)
            {
                var raw = answer as Raw;
                var bytes = Encoding.UTF8.GetBytes(raw != null ? raw.Json : JsonSerializer.Serialize(answer, answer.GetType(), ApiClient.Json));
                response.ContentType = "application/json; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }

        /// <summary>
        /// The answer of a route (NoContent for one without a value), null for an unknown route.
        /// </summary>
        private static object Route(RestState state, HttpListenerRequest request, string method, string[] s, string prefix)
        {
            var session = request.Headers["X-Session-Id"];
            var args = new List<string>();
            Func<string, bool> is_ = pattern => Match(method + " " + string.Join(" ", s), pattern, args);

            // account service
            if (is_("POST account signup"))
            {
                var body = Body<ApiAccount.Credentials>(request);
                return state.Signup(body.Username, body.Password, body.Key);
            }
            if (is_("POST account login"))
            {
                var body = Body<ApiAccount.Credentials>(request);
                return state.Login(body.Username, body.Password);
            }
            if (is_("POST account steam login")) return state.LoginViaSteam(Body<ApiAccount.SteamTicket>(request).Ticket);
            if (is_("GET account owns_game")) return state.Read(session, a => a.OwnsGame);
            if (is_("GET account vip")) return state.Read(session, a => a.IsVip);
            if (is_("GET account free_until")) return state.Read(session, a => a.FreeUntilTs);
            if (is_("GET account playtime")) return state.Read(session, a => a.PlaytimeSec);
            if (is_("POST account reset_password")) return state.ResetPassword(Body<ApiAccount.Credentials>(request).Username);
            if (is_("GET account reserved_names")) return state.GetReservedNames(session);
            if (is_("PUT account reserved_names"))
            {
                var body = Body<ApiAccount.ReservedNames>(request);
                state.SetReservedNames(session, body.CharNames, body.ClanNames);
                return NoContent;
            }

            // e-mail service
            if (is_("PUT email email"))
            {
                state.SetEmail(session, Body<ApiEmail.EmailSetting>(request).Email, prefix + "email/verify?token=");
                return NoContent;
            }
            if (is_("PUT email newsletter"))
            {
                state.SetNewsletter(session, Body<ApiEmail.NewsletterSetting>(request).Setting);
                return NoContent;
            }
            if (is_("GET email has_email")) return state.Read(session, a => a.VerifiedEmail != null);
            if (is_("GET email verify"))
            {
                state.VerifyEmail(request.QueryString["token"]);
                return "e-mail address verified";
            }

            // cluster and character creation services
            if (is_("GET cluster clusters")) return state.GetClusters();
            if (is_("GET cluster clusters * characters")) return state.GetCharacters(session, args[0]);
            if (is_("POST cluster clusters * characters")) return state.CreateCharacter(session, args[0], Body<ApiClusterSync.CharacterCreation>(request));
            if (is_("DELETE cluster clusters * characters *"))
            {
                state.DeleteCharacter(session, args[0], args[1]);
                return NoContent;
            }
            if (is_("PUT cluster clusters * characters * notification"))
            {
                state.SetNotification(session, args[0], args[1], Body<ApiClusterSync.Notification>(request).IsNotificationOnOpen);
                return NoContent;
            }
            if (is_("GET char_creation limit")) return state.GetCharacterLimit(session);

            // server list
            if (is_("GET servers servers")) return state.GetServers();

            // leaderboard
            if (is_("GET leaderboard clusters * pages *"))
            {
                return state.GetLeaderboard(args[0], Int(args[1]), Int(request.QueryString["offset"]), Int(request.QueryString["count"]));
            }
            if (is_("GET leaderboard clusters * pages * *")) return state.GetLeaderboardEntry(args[0], Int(args[1]), Long(args[2]));

            // challenges
            if (is_("GET challenges active")) return state.Read(session, a => state.IsChallengesActive());
            if (is_("GET challenges challenges")) return state.ListActiveChallenges(session);
            if (is_("POST challenges challenges fillup"))
            {
                state.Fillup(session);
                return NoContent;
            }
            if (is_("POST challenges challenges * redraw")) return state.Redraw(session, args[0]);
            if (is_("POST challenges rewards claim")) return state.ClaimRewards(session);
            if (is_("GET challenges levels")) return state.Read(session, a => state.GetLevels());
            if (is_("GET challenges rewards")) return state.Read(session, a => state.ListRewards(Int(request.QueryString["begin"]), Int(request.QueryString["end"])));
            if (is_("GET challenges status")) return state.GetStatus(session);
            if (is_("PUT challenges status")) return state.SetStatus(session, Body<ApiChallenges.StatusChange>(request).ActiveEntryIds);
            if (is_("GET challenges customize")) return state.GetCustomizeInfo(session);

            // products
            if (is_("GET products products")) return state.GetProducts(session);
            if (is_("POST products products * toggle"))
            {
                state.ToggleProduct(session, args[0]);
                return NoContent;
            }
            if (is_("GET products features")) return state.GetFeatures(session);
            if (is_("GET products token")) return state.Read(session, a => a.MarketplaceToken);
            if (is_("DELETE products token"))
            {
                state.Read(session, a => a.MarketplaceToken = "");
                return NoContent;
            }
            if (is_("GET products connected")) return state.Read(session, a => a.IsMarketplaceConnected);

            // translations and feedback
            if (method == "GET" && s.Length >= 2 && s[0] == "translations")
            {
                return new Raw { Json = state.GetTranslation(string.Join("/", s.Skip(1))) };
            }
            if (is_("POST feedback")) return FeedbackRoutes.Feedback(state, request, session);
            if (is_("GET feedback")) return FeedbackRoutes.ListFeedback(state);
            if (is_("GET tracking piwik.php")) return FeedbackRoutes.Tracking(state, request);
            if (is_("GET tracking")) return FeedbackRoutes.ListTracking(state);
            return null;
        }

        /// <summary>
        /// Whether "METHOD seg seg ..." fits the pattern, where * stands for any one segment; the
        /// segments at the stars go to args.
        /// </summary>
        private static bool Match(string actual, string pattern, List<string> args)
        {
            var a = actual.Split(' ');
            var p = pattern.Split(' ');
            if (a.Length != p.Length)
            {
                return false;
            }
            var found = new List<string>();
            for (int i = 0; i < p.Length; i++)
            {
                if (p[i] == "*")
                {
                    found.Add(a[i]);
                }
                else if (p[i] != a[i])
                {
                    return false;
                }
            }
            args.Clear();
            args.AddRange(found);
            return true;
        }

        private static T Body<T>(HttpListenerRequest request) where T : class
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                var body = JsonSerializer.Deserialize<T>(reader.ReadToEnd(), ApiClient.Json);
                if (body == null)
                {
                    throw new RestState.RestError(400, "request body missing");
                }
                return body;
            }
        }

        private static int Int(string text)
        {
            int value;
            if (!int.TryParse(text, out value))
            {
                throw new RestState.RestError(400, "not a number: " + text);
            }
            return value;
        }

        private static long Long(string text)
        {
            long value;
            if (!long.TryParse(text, out value))
            {
                throw new RestState.RestError(400, "not a number: " + text);
            }
            return value;
        }
    }
}
