// Stand-in of Unity's web requests (not Unity itself): a real HTTP request through HttpClient. A
// failed request sets a failing result; it does not throw.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        /// <summary>
        /// The fixed 30-second timeout applies to every request in this stub, while Unity's
        /// UnityWebRequest.timeout defaults to 0, meaning no timeout.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string url;
        private readonly string method;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;

        public AsyncOperation SendWebRequest()
        {
            var operation = new AsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    using HttpResponseMessage response = await client.SendAsync(new HttpRequestMessage(new HttpMethod(method), url));
                    byte[] body = await response.Content.ReadAsByteArrayAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        downloadHandler?.Receive(body);
                        result = Result.Success;
                    }
                    else
                    {
                        // The body of a failed HTTP response is dropped here, while Unity still
                        // fills the download handler on a protocol error.
                        result = Result.ProtocolError;
                    }
                }
                catch (Exception)
                {
                    result = Result.ConnectionError;
                }
                operation.Complete();
            });
            return operation;
        }

        /// <summary>
        /// Dispose does nothing here, while Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class DownloadHandler
    {
        public string text { get; protected set; }
        internal abstract void Receive(byte[] data);
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        internal override void Receive(byte[] data) => text = Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;

        public DownloadHandlerFile(string path)
        {
            this.path = path;
        }

        internal override void Receive(byte[] data) => File.WriteAllBytes(path, data);
    }
}
