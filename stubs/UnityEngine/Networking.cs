// Stand-in for the engine's UnityWebRequest (UnityEngine.Networking): real HTTP over one HttpClient; GAME_HOSTS maps named hosts to local addresses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        /// <summary>
        /// Every request shares this one client with a fixed 10-second timeout. UnityWebRequest has
        /// no timeout unless its timeout property is set, and this stub offers no such property.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private static readonly List<Task> _inFlight = new List<Task>();
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;

        public void SetRequestHeader(string name, string value)
        {
            _headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
            TaskCompletionSource<UnityWebRequest> source = new TaskCompletionSource<UnityWebRequest>();
            op.Task = source.Task;
            SynchronizationContext loop = SynchronizationContext.Current;
            Task run = RunAsync();
            lock (_inFlight)
            {
                _inFlight.Add(run);
            }
            run.ContinueWith(_ =>
            {
                lock (_inFlight)
                {
                    _inFlight.Remove(run);
                }
                void Finish(object state)
                {
                    op.Complete();
                    source.SetResult(this);
                }
                if (loop != null)
                {
                    loop.Post(Finish, null);
                }
                else
                {
                    Finish(null);
                }
            }, TaskContinuationOptions.ExecuteSynchronously);
            return op;
        }

        private async Task RunAsync()
        {
            Uri target = Resolve(url);
            if (target == null)
            {
                result = Result.ConnectionError;
                return;
            }
            try
            {
                using HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), target);
                if (uploadHandler?.data != null)
                {
                    request.Content = new ByteArrayContent(uploadHandler.data);
                }
                foreach (KeyValuePair<string, string> header in _headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        request.Content ??= new ByteArrayContent(Array.Empty<byte>());
                        request.Content.Headers.Remove(header.Key);
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using HttpResponseMessage response = await _client.SendAsync(request).ConfigureAwait(false);
                byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                downloadHandler?.SetData(body);
                if (response.IsSuccessStatusCode)
                {
                    result = Result.Success;
                }
                else
                {
                    result = Result.ProtocolError;
                }
            }
            catch (Exception)
            {
                result = Result.ConnectionError;
            }
        }

        /// <summary>GAME_HOSTS ("host=http://127.0.0.1:port,...") points named hosts here; any other host is offline (null).</summary>
        private static Uri Resolve(string address)
        {
            if (!Uri.TryCreate(address, UriKind.Absolute, out Uri uri))
            {
                return null;
            }
            string hosts = Environment.GetEnvironmentVariable("GAME_HOSTS") ?? "";
            foreach (string entry in hosts.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] parts = entry.Split('=', 2);
                if (parts.Length == 2 && string.Equals(parts[0], uri.Host, StringComparison.OrdinalIgnoreCase)
                    && Uri.TryCreate(parts[1], UriKind.Absolute, out Uri mapped))
                {
                    return new Uri(mapped, uri.PathAndQuery);
                }
            }
            return null;
        }

        /// <summary>Called by the loop once a frame: lets requests in flight finish so runs do not depend on wall-clock timing.</summary>
        internal static void WaitForPending()
        {
            Task[] pending;
            lock (_inFlight)
            {
                pending = _inFlight.ToArray();
            }
            if (pending.Length > 0)
            {
                Task.WaitAll(pending, TimeSpan.FromSeconds(15));
            }
        }

        /// <summary>
        /// Dispose does nothing here, so a request in flight still runs to completion, whereas
        /// Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation()
        {
        }

        internal Task<UnityWebRequest> Task { get; set; }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }

        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; private set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);

        internal void SetData(byte[] bytes) => data = bytes;

        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
