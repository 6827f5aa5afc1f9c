// Stand-in for the Unity engine: WWW and UnityWebRequest, fetching through HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class HttpFetch
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task task;
        public byte[] bytes;
        public string error;
        public long status;
        public bool aborted;

        public HttpFetch(string url, byte[] body, Dictionary<string, string> headers)
        {
            var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (body != null) request.Content = new ByteArrayContent(body);
            if (headers != null)
                foreach (var h in headers)
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            task = Run(request);
        }

        async Task Run(HttpRequestMessage request)
        {
            try
            {
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    status = (long)response.StatusCode;
                    bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + status + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.InnerException?.Message ?? e.Message;
                bytes = new byte[0];
            }
        }

        public bool done { get { return aborted || task.IsCompleted; } }
    }

    public class DownloadHandler
    {
        internal HttpFetch fetch;
        public byte[] data { get { return fetch != null && fetch.done ? fetch.bytes : null; } }
        public string text { get { var d = data; return d == null ? null : Encoding.UTF8.GetString(d); } }
        public bool isDone { get { return fetch != null && fetch.done; } }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        HttpFetch fetch;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public bool isDone { get { return fetch != null && fetch.done; } }
        public string error { get { return isDone ? fetch.error : null; } }
        public long responseCode { get { return isDone ? fetch.status : 0; } }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET"); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            fetch = new HttpFetch(url, null, null);
            downloadHandler.fetch = fetch;
            return new UnityWebRequestAsyncOperation { webRequest = this, doneCheck = () => isDone };
        }
        public void Dispose() { }
    }
}

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Networking.HttpFetch fetch;

        public WWW(string url) { this.url = url; fetch = new Networking.HttpFetch(url, null, null); }
        public WWW(string url, byte[] postData) { this.url = url; fetch = new Networking.HttpFetch(url, postData ?? new byte[0], null); }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) { this.url = url; fetch = new Networking.HttpFetch(url, postData, headers); }

        public string url { get; }
        public bool isDone { get { return fetch.done; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get { return isDone ? fetch.error : null; } }
        public byte[] bytes { get { return isDone ? fetch.bytes : new byte[0]; } }
        public string text { get { return isDone ? Encoding.UTF8.GetString(fetch.bytes) : ""; } }
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        public override bool keepWaiting { get { return !isDone; } }
        public void Dispose() { if (!isDone) { fetch.aborted = true; fetch.error = "WWW was disposed"; } }
    }
}
