// Stand-in for the Unity engine's UnityWebRequest (not the engine's code): real HTTP through System.Net.Http, hosts remapped by the settings "hosts.<hostname>".
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false });
        static readonly List<Task> pending = new List<Task>();
        readonly string url, method;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        Task task;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool isError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        // Done (yieldable) when the answer is in.
        public AsyncOperation Send()
        {
            // Only the decoded text is kept, and this class has no raw body; Unity's
            // DownloadHandler also exposes the received bytes as data.
            task = Run();
            lock (pending) pending.Add(task);
            return new AsyncOperation(() => task.IsCompleted);
        }

        async Task Run()
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(method), Resolve(url));
                if (uploadHandler != null)
                {
                    request.Content = new ByteArrayContent(uploadHandler.data);
                    if (uploadHandler.contentType != null) request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
                }
                using var response = await client.SendAsync(request, cancel.Token);
                var text = await response.Content.ReadAsStringAsync(cancel.Token);
                responseCode = (long)response.StatusCode;
                if (downloadHandler != null) downloadHandler.text = text;
            }
            catch (Exception e)
            {
                isError = true;
                error = cancel.IsCancellationRequested ? "Request aborted" : e.Message;
            }
        }

        // As a hosts file would: the base "hosts.<hostname>" replaces scheme, host and port.
        static Uri Resolve(string url)
        {
            var uri = new Uri(url);
            var target = HostSettings.Get("hosts." + uri.Host, null);
            if (target == null) return uri;
            var b = new Uri(target);
            return new UriBuilder(uri) { Scheme = b.Scheme, Host = b.Host, Port = b.Port }.Uri;
        }

        public void Abort()
        {
            if (task != null && task.IsCompleted) return;
            cancel.Cancel();
            isError = true;
            error = "Request aborted";
        }

        public void Dispose()
        {
            if (task != null && !task.IsCompleted) cancel.Cancel();
        }

        // Lets the frame loop wait a moment for requests in flight.
        internal static void WaitPending(int milliseconds)
        {
            Task[] inFlight;
            lock (pending)
            {
                pending.RemoveAll(t => t.IsCompleted);
                inFlight = pending.ToArray();
            }
            if (inFlight.Length > 0) Task.WaitAll(inFlight, milliseconds);
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler
    {
        internal byte[] data;
        public string contentType { get; set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
