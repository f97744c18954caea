// Part of the engine stand-in: UnityEngine.WWW and WWWForm. WWW sends a real HTTP request with
// System.Net.Http in the background (GET, or POST when there is data) and is a
// CustomYieldInstruction that keeps a coroutine waiting until the answer is in. WWWForm builds
// url-encoded or multipart/form-data bodies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

        readonly object gate = new object();
        volatile bool done;
        string errorText;
        byte[] body = new byte[0];
        Dictionary<string, string> headersIn = new Dictionary<string, string>();

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            HttpRequestMessage request;
            try {
                request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            } catch (Exception e) {
                Finish(e.Message, null, null);
                return;
            }
            if (postData != null) {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            if (headers != null) {
                foreach (var pair in headers) {
                    if (pair.Value == null) {
                        continue;
                    }
                    if (request.Content != null && pair.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) {
                        request.Content.Headers.Remove(pair.Key);
                        request.Content.Headers.TryAddWithoutValidation(pair.Key, pair.Value);
                    } else {
                        request.Headers.TryAddWithoutValidation(pair.Key, pair.Value);
                    }
                }
            }
            Task.Run(() => Send(request));
        }

        async Task Send(HttpRequestMessage request)
        {
            try {
                using (request)
                using (var response = await client.SendAsync(request).ConfigureAwait(false)) {
                    byte[] data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    var heads = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    heads["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (var h in response.Headers.Concat(response.Content.Headers)) {
                        heads[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    }
                    string failure = response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase;
                    Finish(failure, data, heads);
                }
            } catch (Exception e) {
                Finish(e.InnerException != null ? e.InnerException.Message : e.Message, null, null);
            }
        }

        void Finish(string failure, byte[] data, Dictionary<string, string> heads)
        {
            lock (gate) {
                errorText = failure;
                body = data ?? new byte[0];
                headersIn = heads ?? new Dictionary<string, string>();
            }
            done = true;
        }

        public bool isDone {
            get { return done; }
        }

        public override bool keepWaiting {
            get { return !done; }
        }

        /// <summary>Null when the request succeeded, else the failure ("404 Not Found", a socket error, ...).</summary>
        public string error {
            get {
                lock (gate) {
                    return done ? errorText : null;
                }
            }
        }

        public byte[] bytes {
            get {
                lock (gate) {
                    return body;
                }
            }
        }

        public string text {
            get {
                byte[] data = bytes;
                if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF) {
                    return Encoding.UTF8.GetString(data, 3, data.Length - 3);
                }
                return Encoding.UTF8.GetString(data);
            }
        }

        /// <summary>The answer's headers, names in upper case; "STATUS" holds the status line.</summary>
        public Dictionary<string, string> responseHeaders {
            get {
                lock (gate) {
                    return new Dictionary<string, string>(headersIn);
                }
            }
        }

        /// <summary>The downloaded image (PNG is decoded; other data gives a blank 8x8 texture).</summary>
        public Texture2D texture {
            get {
                var tex = new Texture2D(8, 8);
                tex.LoadImage(bytes);
                return tex;
            }
        }

        public static string EscapeURL(string s)
        {
            return System.Web.HttpUtility.UrlEncode(s ?? "", Encoding.UTF8);
        }
    }

    public class WWWForm
    {
        readonly List<string> fieldNames = new List<string>();
        readonly List<string> fileNames = new List<string>();
        readonly List<string> types = new List<string>();
        readonly List<byte[]> formData = new List<byte[]>();
        readonly string boundary = "----UnityStandInBoundary" + Guid.NewGuid().ToString("N");
        bool containsFiles;

        public void AddField(string fieldName, string value)
        {
            fieldNames.Add(fieldName);
            fileNames.Add(null);
            formData.Add(Encoding.UTF8.GetBytes(value ?? ""));
            types.Add("text/plain; charset=\"utf-8\"");
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            containsFiles = true;
            fieldNames.Add(fieldName);
            fileNames.Add(fileName ?? fieldName + ".dat");
            formData.Add(contents ?? new byte[0]);
            types.Add(mimeType ?? "application/octet-stream");
        }

        public Dictionary<string, string> headers {
            get {
                var result = new Dictionary<string, string>();
                result["Content-Type"] = containsFiles
                    ? "multipart/form-data; boundary=\"" + boundary + "\""
                    : "application/x-www-form-urlencoded";
                return result;
            }
        }

        public byte[] data {
            get {
                var stream = new MemoryStream();
                if (!containsFiles) {
                    for (int i = 0; i < fieldNames.Count; ++i) {
                        string part = (i > 0 ? "&" : "") + WWW.EscapeURL(fieldNames[i]) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(formData[i]));
                        byte[] b = Encoding.UTF8.GetBytes(part);
                        stream.Write(b, 0, b.Length);
                    }
                    return stream.ToArray();
                }
                for (int i = 0; i < fieldNames.Count; ++i) {
                    var head = new StringBuilder();
                    head.Append("--").Append(boundary).Append("\r\n");
                    head.Append("Content-Type: ").Append(types[i]).Append("\r\n");
                    head.Append("Content-disposition: form-data; name=\"").Append(fieldNames[i]).Append('"');
                    if (fileNames[i] != null) {
                        head.Append("; filename=\"").Append(fileNames[i]).Append('"');
                    }
                    head.Append("\r\n\r\n");
                    byte[] h = Encoding.UTF8.GetBytes(head.ToString());
                    stream.Write(h, 0, h.Length);
                    stream.Write(formData[i], 0, formData[i].Length);
                    stream.Write(new byte[] { 13, 10 }, 0, 2);
                }
                byte[] end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
                stream.Write(end, 0, end.Length);
                return stream.ToArray();
            }
        }
    }
}
