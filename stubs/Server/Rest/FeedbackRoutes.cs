// Part of the REST stand-in (see RestServer): the feedback post (FEEDBACK_URL, a form with the
// subject, body and e-mail fields and, with a screenshot, the files "screenshot" and "log") and the
// tracking calls (a Piwik tracking GET of tracking/piwik.php, its values in the query). Both are kept in
// RestState as received, and can be read back with GET feedback and GET tracking.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace Server
{
    public partial class RestState
    {
        /// <summary>
        /// A tracking call: its query values (url, action_name, e_c, ...).
        /// </summary>
        public class TrackingCall
        {
            public Dictionary<string, string> Values;
        }

        public readonly List<TrackingCall> TrackingCalls = new List<TrackingCall>();

        public void AddTrackingCall(TrackingCall call)
        {
            lock (sync) TrackingCalls.Add(call);
        }

        public List<Feedback> ReceivedFeedbacks()
        {
            lock (sync) return Feedbacks.ToList();
        }

        public List<TrackingCall> ReceivedTrackingCalls()
        {
            lock (sync) return TrackingCalls.ToList();
        }
    }

    public static class FeedbackRoutes
    {
        /// <summary>
        /// Keeps the post's fields and files; answers "OK", as the client expects.
        /// </summary>
        public static object Feedback(RestState state, HttpListenerRequest request, string session)
        {
            byte[] data;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                data = memory.ToArray();
            }
            var feedback = new RestState.Feedback
            {
                SessionId = session,
                ContentType = request.ContentType,
                Length = data.Length,
                Fields = new Dictionary<string, string>(),
                Files = new Dictionary<string, byte[]>(),
            };
            string boundary = Boundary(request.ContentType);
            if (boundary != null)
            {
                ReadMultipart(data, boundary, feedback);
            }
            else
            {
                var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(data));
                foreach (string key in form.AllKeys.Where(it => it != null))
                {
                    feedback.Fields[key] = form[key];
                }
            }
            if (!feedback.Fields.ContainsKey("subject") || !feedback.Fields.ContainsKey("body"))
            {
                throw new RestState.RestError(400, "subject and body are required");
            }
            state.AddFeedback(feedback);
            return "OK";
        }

        public static object Tracking(RestState state, HttpListenerRequest request)
        {
            var values = new Dictionary<string, string>();
            foreach (string key in request.QueryString.AllKeys.Where(it => it != null))
            {
                values[key] = request.QueryString[key];
            }
            state.AddTrackingCall(new RestState.TrackingCall { Values = values });
            return "OK";
        }

        /// <summary>
        /// The feedbacks received, each with its fields and its files' names and sizes.
        /// </summary>
        public static object ListFeedback(RestState state)
        {
            return state.ReceivedFeedbacks().Select(it => new Dictionary<string, object>
            {
                { "session", it.SessionId },
                { "fields", it.Fields },
                { "files", it.Files.ToDictionary(f => f.Key, f => f.Value.Length) },
            }).ToList();
        }

        public static object ListTracking(RestState state)
        {
            return state.ReceivedTrackingCalls().Select(it => it.Values).ToList();
        }

        private static string Boundary(string contentType)
        {
            if (contentType == null || !contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            int at = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            return at < 0 ? null : contentType.Substring(at + "boundary=".Length).Trim().Trim('"');
        }

        /// <summary>
        /// Splits a multipart/form-data body at its boundary: a part with a file name is a file,
        /// the others are fields.
        /// </summary>
        private static void ReadMultipart(byte[] data, string boundary, RestState.Feedback feedback)
        {
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int at = IndexOf(data, delimiter, 0);
            while (at >= 0)
            {
                int start = at + delimiter.Length;
                if (start + 2 <= data.Length && data[start] == '-' && data[start + 1] == '-')
                {
                    return;
                }
                start += 2;
                int headEnd = IndexOf(data, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                int next = IndexOf(data, delimiter, start);
                if (headEnd < 0 || next < 0 || headEnd > next)
                {
                    throw new RestState.RestError(400, "multipart body not readable");
                }
                string head = Encoding.UTF8.GetString(data, start, headEnd - start);
                int contentStart = headEnd + 4;
                // the part's content ends with the line break before the next delimiter
                var content = data.Skip(contentStart).Take(Math.Max(0, next - 2 - contentStart)).ToArray();
                string name = HeadValue(head, "name");
                string fileName = HeadValue(head, "filename");
                if (name != null && fileName != null)
                {
                    feedback.Files[name] = content;
                }
                else if (name != null)
                {
                    feedback.Fields[name] = Encoding.UTF8.GetString(content);
                }
                at = next;
            }
        }

        private static string HeadValue(string head, string key)
        {
            foreach (var piece in head.Split(new[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = piece.Trim();
                if (pair.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Substring(key.Length + 1).Trim('"');
                }
            }
            return null;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
