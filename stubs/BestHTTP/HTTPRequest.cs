// Stands in for Best HTTP v3's HTTPRequest (namespace Best.HTTP): the members the game calls, over System.Net.Http.
// A request goes out on a thread-pool task; its State moves Initial -> Queued -> Processing while it runs, and the
// callback runs once on the Unity stand-in's main loop (Host.Post) with the final State set just before it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Best.HTTP.Request.Settings;
using Best.HTTP.Request.Upload;
using Best.HTTP.Shared;
using Best.HTTP.Shared.Logger;
using UnityEngine.StandIn;

namespace Best.HTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest req, HTTPResponse resp);

    /// <summary>
    /// Only Get, Post and Put exist in this stub; the Best HTTP enum also has Head, Delete, Patch
    /// and other methods.
    /// </summary>
    public enum HTTPMethods
    {
        Get,
        Post,
        Put
    }

    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }

    public sealed class HTTPRequest
    {
        // The request's TimeoutSettings.ConnectTimeout, read when a connection is opened for it.
        private static readonly HttpRequestOptionsKey<TimeSpan> ConnectTimeoutKey = new HttpRequestOptionsKey<TimeSpan>("ConnectTimeout");
        private static readonly Lazy<HttpClient> Client = new Lazy<HttpClient>(() =>
            new HttpClient(new SocketsHttpHandler { ConnectCallback = ConnectAsync })
            {
                Timeout = System.Threading.Timeout.InfiniteTimeSpan
            });

        private readonly OnRequestFinishedDelegate callback;
        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        private readonly CancellationTokenSource abortSource = new CancellationTokenSource();
        private volatile HTTPRequestStates state = HTTPRequestStates.Initial;
        private int sent;
        private int completed;

        // Run on the main loop after the callback (GetHTTPResponseAsync uses it).
        internal Action<HTTPResponse> OnCompleted;

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri ?? throw new ArgumentNullException(nameof(uri));
            MethodType = methodType;
            this.callback = callback;
        }

        public static HTTPRequest CreateGet(string url, OnRequestFinishedDelegate callback = null)
            => new HTTPRequest(new Uri(url), HTTPMethods.Get, callback);

        public static HTTPRequest CreatePost(string url, OnRequestFinishedDelegate callback = null)
            => new HTTPRequest(new Uri(url), HTTPMethods.Post, callback);

        public static HTTPRequest CreatePut(string url, OnRequestFinishedDelegate callback = null)
            => new HTTPRequest(new Uri(url), HTTPMethods.Put, callback);

        internal Uri Uri { get; }
        internal HTTPMethods MethodType { get; }
        public HTTPRequestStates State => state;
        public Exception Exception { get; private set; }
        public UploadSettings UploadSettings { get; } = new UploadSettings();
        public DownloadSettings DownloadSettings { get; } = new DownloadSettings();
        public TimeoutSettings TimeoutSettings { get; } = new TimeoutSettings();

        public void SetHeader(string name, string value)
        {
            lock (headers)
            {
                headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
                headers.Add(new KeyValuePair<string, string>(name, value));
            }
        }

        public void AddHeader(string name, string value)
        {
            lock (headers)
                headers.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>
        /// Here Send starts the request on its own task over one shared HttpClient, where Best
        /// HTTP's Send hands the request to HTTPManager's queue and connection pools.
        /// </summary>
        public HTTPRequest Send()
        {
            if (Interlocked.Exchange(ref sent, 1) != 0)
                return this;
            if (abortSource.IsCancellationRequested)
            {
                // Aborted before it was sent: it still ends, once, as Aborted.
                Complete(HTTPRequestStates.Aborted, null, new OperationCanceledException("The request was aborted."));
                return this;
            }
            state = HTTPRequestStates.Queued;

            HttpRequestMessage message;
            try
            {
                // The body is read here, on the caller's thread, so the payload is serialised as it is now.
                message = BuildMessage();
            }
            catch (Exception e)
            {
                Complete(HTTPRequestStates.Error, null, e);
                return this;
            }
            // Counted as work in flight so that the host's loop waits for the reply at the end of input.
            Host.WorkStarted();
            Task.Run(async () =>
            {
                try
                {
                    await RunAsync(message);
                }
                finally
                {
                    Host.WorkFinished();
                }
            });
            return this;
        }

        public void Abort()
        {
            if (Volatile.Read(ref completed) != 0)
                return;
            abortSource.Cancel();
            if (state != HTTPRequestStates.Initial)
                state = HTTPRequestStates.Aborted;
        }

        /// <summary>
        /// The setting BESTHTTP_HOST_MAP ("host=http://127.0.0.1:PORT/prefix,host2=...") sends the requests for an
        /// outside host to this machine instead, the path and query kept after the prefix.
        /// </summary>
        private static Uri HostMap(Uri uri)
        {
            string map = Environment.GetEnvironmentVariable("BESTHTTP_HOST_MAP");
            if (string.IsNullOrWhiteSpace(map)) return uri;
            foreach (string entry in map.Split(','))
            {
                int eq = entry.IndexOf('=');
                if (eq > 0 && string.Equals(entry.Substring(0, eq).Trim(), uri.Host, StringComparison.OrdinalIgnoreCase))
                    return new Uri(entry.Substring(eq + 1).Trim().TrimEnd('/') + uri.PathAndQuery);
            }
            return uri;
        }

        private HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(ToHttpMethod(MethodType), HostMap(Uri));
            message.Options.Set(ConnectTimeoutKey, TimeoutSettings.ConnectTimeout);
            byte[] body = null;
            string bodyType = null;
            Stream upload = UploadSettings.UploadStream;
            if (upload is UploadStreamBase known)
            {
                body = known.GetContent();
                bodyType = known.ContentType;
            }
            else if (upload != null)
            {
                using (var copy = new MemoryStream())
                {
                    upload.CopyTo(copy);
                    body = copy.ToArray();
                }
            }
            if (upload != null)
                upload.Dispose();
            if (body == null && MethodType != HTTPMethods.Get)
                body = Array.Empty<byte>();
            if (body != null)
                message.Content = new ByteArrayContent(body);

            bool typeSet = false;
            lock (headers)
            {
                foreach (var header in headers)
                {
                    if (message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        continue;
                    // A content header (Content-Type...) goes with the body; a bodiless GET drops it.
                    if (message.Content == null)
                        continue;
                    if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        message.Content.Headers.Remove(header.Key);
                        typeSet = true;
                    }
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            if (!typeSet && bodyType != null && message.Content != null)
                message.Content.Headers.TryAddWithoutValidation("Content-Type", bodyType);
            return message;
        }

        private async Task RunAsync(HttpRequestMessage message)
        {
            if (state == HTTPRequestStates.Queued)
                state = HTTPRequestStates.Processing;
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(abortSource.Token))
            {
                timeout.CancelAfter(TimeoutSettings.Timeout);
                try
                {
                    using (message)
                    using (HttpResponseMessage reply = await Client.Value.SendAsync(message, HttpCompletionOption.ResponseContentRead, timeout.Token))
                    {
                        byte[] data = await reply.Content.ReadAsByteArrayAsync(timeout.Token);
                        Complete(HTTPRequestStates.Finished, new HTTPResponse((int)reply.StatusCode, reply.ReasonPhrase, data), null);
                    }
                }
                catch (Exception e)
                {
                    if (abortSource.IsCancellationRequested)
                        Complete(HTTPRequestStates.Aborted, null, new OperationCanceledException("The request was aborted.", e));
                    else if (timeout.IsCancellationRequested)
                        Complete(HTTPRequestStates.TimedOut, null, new TimeoutException($"The request did not finish within {TimeoutSettings.Timeout}.", e));
                    else if (IsConnectTimeout(e))
                        Complete(HTTPRequestStates.ConnectionTimedOut, null, e);
                    else
                        Complete(HTTPRequestStates.Error, null, e);
                }
            }
        }

        // Opens the connection; a connect slower than the request's ConnectTimeout ends as ConnectionTimedOut.
        private static async ValueTask<Stream> ConnectAsync(SocketsHttpConnectionContext context, CancellationToken token)
        {
            context.InitialRequestMessage.Options.TryGetValue(ConnectTimeoutKey, out TimeSpan limit);
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                timeout.CancelAfter(limit);
                try
                {
                    await socket.ConnectAsync(context.DnsEndPoint, timeout.Token);
                    return new NetworkStream(socket, true);
                }
                catch (OperationCanceledException e) when (!token.IsCancellationRequested)
                {
                    socket.Dispose();
                    throw new TimeoutException($"The connection was not opened within {limit}.", e);
                }
                catch
                {
                    socket.Dispose();
                    throw;
                }
            }
        }

        private static bool IsConnectTimeout(Exception e)
        {
            for (Exception inner = e; inner != null; inner = inner.InnerException)
            {
                if (inner is TimeoutException)
                    return true;
                if (inner is SocketException socket && socket.SocketErrorCode == SocketError.TimedOut)
                    return true;
            }
            return false;
        }

        private void Complete(HTTPRequestStates finalState, HTTPResponse response, Exception exception)
        {
            if (Interlocked.Exchange(ref completed, 1) != 0)
                return;
            Host.Post(() =>
            {
                if (finalState == HTTPRequestStates.Error)
                    HTTPManager.Write(Loglevels.Error, $"HTTPRequest {MethodType} {Uri}: {exception?.Message}");
                state = finalState;
                Exception = exception;
                try
                {
                    callback?.Invoke(this, response);
                }
                catch (Exception e)
                {
                    HTTPManager.Write(Loglevels.Exception, $"Exception in the callback of {MethodType} {Uri}: {e}");
                }
                OnCompleted?.Invoke(response);
            });
        }

        private static HttpMethod ToHttpMethod(HTTPMethods method)
        {
            switch (method)
            {
                case HTTPMethods.Post: return HttpMethod.Post;
                case HTTPMethods.Put: return HttpMethod.Put;
                default: return HttpMethod.Get;
            }
        }
    }

    public static class HTTPRequestAsyncExtensions
    {
        /// The response of a finished request (any status code); a failed, timed-out or aborted request
        /// throws, and cancelling the token aborts the request.
        public static Task<HTTPResponse> GetHTTPResponseAsync(this HTTPRequest request, CancellationToken token = default)
        {
            var result = new TaskCompletionSource<HTTPResponse>();
            CancellationTokenRegistration registration = default;
            request.OnCompleted = response =>
            {
                registration.Dispose();
                switch (request.State)
                {
                    case HTTPRequestStates.Finished:
                        result.TrySetResult(response);
                        break;
                    case HTTPRequestStates.Aborted:
                        if (token.IsCancellationRequested)
                            result.TrySetCanceled(token);
                        else
                            result.TrySetException(request.Exception ?? new OperationCanceledException("The request was aborted."));
                        break;
                    // Timeouts throw TimeoutException, and other failures throw the request's own
                    // exception, where Best HTTP's async extension throws its AsyncHTTPException
                    // for these states.
                    case HTTPRequestStates.TimedOut:
                    case HTTPRequestStates.ConnectionTimedOut:
                        result.TrySetException(new TimeoutException($"{request.Uri}: {request.State}", request.Exception));
                        break;
                    default:
                        result.TrySetException(request.Exception ?? new Exception($"{request.Uri}: {request.State}"));
                        break;
                }
            };
            if (token.CanBeCanceled)
                registration = token.Register(request.Abort);
            request.Send();
            return result.Task;
        }
    }
}
