// Stand-in for UnityEngine's WWW: a real HTTP request (file:// reads the file) with a real-time timeout.
// The frame loop waits for it (EngineHost.TrackRequest), so simulated time stands still meanwhile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Starts the request on a worker task in the constructor. That task fills the data, headers
    /// and error, then sets done last. Every accessor returns empty values until done is set.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        // Real seconds a request may take; read when a request starts.
        public static float defaultTimeoutSeconds = 30f;

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly CancellationTokenSource abort = new CancellationTokenSource();
        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        byte[] data = new byte[0];
        string err;
        volatile bool done;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            TimeSpan timeout = TimeSpan.FromSeconds(defaultTimeoutSeconds);
            var sent = headers != null ? new Dictionary<string, string>(headers) : null;
            Task task = Task.Run(() => Fetch(postData, sent, timeout));
            EngineHost.TrackRequest(task);
        }

        public string url { get; }
        public bool isDone => done;
        /// <summary>
        /// This stub only jumps from 0 to 1 when the request ends. Unity's WWW reports partial
        /// progress and byte counts while downloading.
        /// </summary>
        public float progress => done ? 1f : 0f;
        public int bytesDownloaded => done ? data.Length : 0;
        public override bool keepWaiting => !done;

        // null on success; "404 Not Found" and the like for an error status; "timeout"; else what failed.
        public string error => done ? err : null;
        public byte[] bytes => done ? data : new byte[0];
        public string text => done ? BlankAssets.DecodeText(data) : "";
        public Dictionary<string, string> responseHeaders => done ? headers : new Dictionary<string, string>();

        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(BlankAssets.TextureSize, BlankAssets.TextureSize);
                tex.LoadImage(bytes);
                return tex;
            }
        }

        // Aborts a request still in flight.
        public void Dispose() => abort.Cancel();

        async Task Fetch(byte[] postData, Dictionary<string, string> sent, TimeSpan timeout)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(abort.Token);
            cts.CancelAfter(timeout);
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    data = await File.ReadAllBytesAsync(uri.LocalPath, cts.Token);
                    return;
                }
                using var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                if (sent != null)
                    foreach (var h in sent)
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                using HttpResponseMessage response = await client.SendAsync(request, cts.Token);
                data = await response.Content.ReadAsByteArrayAsync(cts.Token);
                headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                foreach (var h in response.Headers) headers[h.Key] = string.Join(", ", h.Value);
                foreach (var h in response.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                if ((int)response.StatusCode >= 400) err = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (OperationCanceledException)
            {
                err = abort.IsCancellationRequested ? "aborted" : "timeout";
            }
            catch (Exception e)
            {
                err = e.Message;
            }
            finally
            {
                done = true;
            }
        }
    }
}
