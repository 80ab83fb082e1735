// Stand-in for UnityEngine.WWW and the transport under it: real HTTP through HttpClient, never to a
// host outside this machine. The setting UNITY_WWW_HOSTS (read at each request) maps the hosts the game
// names to local addresses: comma-separated `host=127.0.0.1:port`, the host as the game's URL writes it
// (with its port if it has one). A request for a listed host goes there over plain HTTP, path and query
// kept, with the Host header of the original host; any other host fails at once, as an unreachable host
// does. Network time is folded into one frame: a request is done at the end of the frame that sent it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly List<WWW> pending = new List<WWW>();
        readonly Task<WebReply> request;
        bool done;

        static WWW()
        {
            Engine.Hook(Engine.Phase.Render, () => { foreach (WWW w in pending.ToArray()) w.Finish(); });
            Engine.Hook(Engine.Phase.Reset, pending.Clear);
        }

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            request = WebTransport.Send(url, postData, headers, out string refused);
            if (request == null) { error = refused; done = true; }
            else pending.Add(this);
        }

        public bool isDone { get { return done; } }
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string text { get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); } }
        public override bool keepWaiting { get { return !done; } }

        /// <summary>The body as an image (PNG or JPEG; no pixels are kept); null when it is not one.</summary>
        public Texture2D texture
        {
            get
            {
                Vector2? size = error == null ? WebTransport.ImageSize(bytes) : null;
                return size == null ? null : new Texture2D((int)size.Value.x, (int)size.Value.y);
            }
        }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }

        public void Dispose() { pending.Remove(this); }

        void Finish()
        {
            pending.Remove(this);
            try
            {
                WebReply r = request.GetAwaiter().GetResult();
                bytes = r.body;
                responseHeaders = r.headers;
                error = r.error;
            }
            catch (Exception e) { error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host"; }
            done = true;
        }
    }
}

namespace UnityEngine.Networking
{
    sealed class WebReply
    {
        public string error;
        public byte[] body;
        public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    static class WebTransport
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false, AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>Starts the request; null, with the error, when the URL is bad or its host is not mapped.</summary>
        internal static Task<WebReply> Send(string url, byte[] postData, Dictionary<string, string> headers, out string error)
        {
            error = null;
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                error = "Malformed URL";
                return null;
            }
            string address = (Environment.GetEnvironmentVariable("UNITY_WWW_HOSTS") ?? "").Split(',')
                .Select(e => e.Split(new[] { '=' }, 2)).Where(p => p.Length == 2 && string.Equals(p[0].Trim(), uri.Authority, StringComparison.OrdinalIgnoreCase))
                .Select(p => p[1].Trim()).FirstOrDefault();
            if (address == null)
            {
                error = "Cannot resolve destination host";
                return null;
            }
            var message = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, "http://" + address + uri.PathAndQuery);
            message.Headers.Host = uri.Authority;
            if (postData != null)
            {
                message.Content = new ByteArrayContent(postData);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            foreach (var h in headers ?? new Dictionary<string, string>())
                if (!h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                else if (message.Content != null) { message.Content.Headers.Remove(h.Key); message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
            return Run(message);
        }

        static async Task<WebReply> Run(HttpRequestMessage message)
        {
            using (HttpResponseMessage m = await client.SendAsync(message).ConfigureAwait(false))
            {
                string status = (int)m.StatusCode + " " + m.ReasonPhrase;
                var r = new WebReply { error = (int)m.StatusCode >= 400 ? status : null, body = await m.Content.ReadAsByteArrayAsync().ConfigureAwait(false) };
                r.headers["STATUS"] = "HTTP/" + m.Version + " " + status;
                foreach (var h in m.Headers.Concat(m.Content.Headers)) r.headers[h.Key] = string.Join(", ", h.Value);
                return r;
            }
        }

        /// <summary>Width and height read from a PNG or JPEG header.</summary>
        internal static Vector2? ImageSize(byte[] b)
        {
            int Big(int at) { return (b[at] << 8) | b[at + 1]; }
            if (b.Length >= 24 && b[0] == 137 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                return new Vector2((Big(16) << 16) | Big(18), (Big(20) << 16) | Big(22));
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8) return null;
            for (int i = 2; i + 9 < b.Length && b[i] == 0xFF; i += 2 + Big(i + 2))
                if (b[i + 1] >= 0xC0 && b[i + 1] <= 0xC3) return new Vector2(Big(i + 7), Big(i + 5));
            return null;
        }
    }
}
