// Stands in for Unity's UnityEngine.Networking: UnityWebRequest over System.Net.Http, real network calls,
// the completion handed back to the main loop through Host.Post.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override float progress => webRequest == null ? base.progress : (isDone ? 1f : Mathf.Max(0f, webRequest.downloadProgress));
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        /// <summary>
        /// One shared client serves every request, follows up to 32 redirects and keeps its own
        /// cookies. A request's redirectLimit, useHttpContinue, chunkedTransfer and
        /// certificateHandler are stored but never read, while Unity applies each of them to the
        /// request.
        /// </summary>
        static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 32,
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
        }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_ResponseHeaders;
        string m_Url;
        volatile bool m_Done;
        bool m_Sent, m_Aborted, m_Disposed;
        Result m_Result = Result.InProgress;
        string m_Error;
        long m_ResponseCode;
        long m_Received, m_Total = -1, m_Uploaded;
        CancellationTokenSource m_Cts;
        UnityWebRequestAsyncOperation m_Op;

        public UnityWebRequest() { method = kHttpVerbGET; }
        public UnityWebRequest(string url) : this() { this.url = url; }
        public UnityWebRequest(Uri uri) : this() { url = uri?.AbsoluteUri; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) { url = uri?.AbsoluteUri; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }
        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(uri?.AbsoluteUri, method, downloadHandler, uploadHandler) { }

        public string url { get => m_Url; set { CheckModifiable(); m_Url = value; } }
        public Uri uri { get => Uri.TryCreate(m_Url, UriKind.Absolute, out var u) ? u : null; set => url = value?.AbsoluteUri; }
        public string method { get; set; }
        public int timeout { get; set; }
        public int redirectLimit { get; set; } = 32;
        public bool useHttpContinue { get; set; } = true;
        public bool chunkedTransfer { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public CertificateHandler certificateHandler { get; set; }

        public bool isDone => m_Done;
        public bool isModifiable => !m_Sent;
        public Result result => m_Result;
        public string error => m_Error;
        public long responseCode => m_ResponseCode;
        [Obsolete] public bool isNetworkError => m_Result == Result.ConnectionError || m_Result == Result.DataProcessingError;
        [Obsolete] public bool isHttpError => m_Result == Result.ProtocolError;
        public ulong downloadedBytes => (ulong)Math.Max(0, Interlocked.Read(ref m_Received));
        public ulong uploadedBytes => (ulong)Math.Max(0, Interlocked.Read(ref m_Uploaded));
        public float downloadProgress
        {
            get
            {
                if (!m_Sent) return -1f;
                if (m_Done) return 1f;
                long total = Interlocked.Read(ref m_Total);
                return total > 0 ? Mathf.Clamp01((float)Interlocked.Read(ref m_Received) / total) : 0f;
            }
        }
        /// <summary>
        /// Upload progress here jumps from 0 to 1 once the response headers arrive, instead of
        /// following the bytes sent as Unity does.
        /// </summary>
        public float uploadProgress => !m_Sent ? -1f : m_Done || uploadHandler == null ? 1f : (Interlocked.Read(ref m_Uploaded) > 0 ? 1f : 0f);

        void CheckModifiable()
        {
            if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent and its properties cannot be changed");
        }

        public void SetRequestHeader(string name, string value)
        {
            CheckModifiable();
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            m_RequestHeaders[name] = value ?? "";
        }
        public string GetRequestHeader(string name) => m_RequestHeaders.TryGetValue(name, out var v) ? v : null;
        public string GetResponseHeader(string name) => m_ResponseHeaders != null && m_ResponseHeaders.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => m_ResponseHeaders == null ? null : new Dictionary<string, string>(m_ResponseHeaders);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent; each request can only be sent once.");
            if (m_Disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            m_Sent = true;
            m_Op = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Cts = new CancellationTokenSource();
            if (string.IsNullOrEmpty(m_Url))
            {
                Engine.PostInternal(() => Finish(Result.ConnectionError, "Cannot connect to destination host", 0));
                return m_Op;
            }
            Host.WorkStarted();
            var token = m_Cts.Token;
            Task.Run(() => RunAsync(token));
            return m_Op;
        }
        [Obsolete] public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        async Task RunAsync(CancellationToken abortToken)
        {
            Result res = Result.Success;
            string err = null;
            long code = 0;
            try
            {
                if (IsLocal(m_Url, out string path))
                {
                    if (!File.Exists(path)) { res = Result.ConnectionError; err = "Cannot connect to destination host"; }
                    else
                    {
                        byte[] bytes = await File.ReadAllBytesAsync(path, abortToken);
                        Interlocked.Exchange(ref m_Total, bytes.Length);
                        downloadHandler?.Begin(bytes.Length);
                        downloadHandler?.Receive(bytes, bytes.Length);
                        Interlocked.Exchange(ref m_Received, bytes.Length);
                        code = 200;
                    }
                }
                else
                {
                    using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(abortToken);
                    if (timeout > 0) timeoutCts.CancelAfter(TimeSpan.FromSeconds(timeout));
                    using var req = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? kHttpVerbGET : method), m_Url);
                    byte[] body = uploadHandler?.data;
                    if (body != null)
                    {
                        req.Content = new ByteArrayContent(body);
                        string ct = uploadHandler.contentType;
                        if (m_RequestHeaders.TryGetValue("Content-Type", out var hct)) ct = hct;
                        if (!string.IsNullOrEmpty(ct)) req.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
                    }
                    foreach (var kv in m_RequestHeaders)
                    {
                        if (kv.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                        if (!req.Headers.TryAddWithoutValidation(kv.Key, kv.Value)) req.Content?.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                    }
                    try
                    {
                        using var resp = await s_Client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, timeoutCts.Token);
                        Interlocked.Exchange(ref m_Uploaded, body?.Length ?? 0);
                        code = (long)resp.StatusCode;
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var h in resp.Headers) headers[h.Key] = string.Join(", ", h.Value);
                        foreach (var h in resp.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                        m_ResponseHeaders = headers;
                        long total = resp.Content.Headers.ContentLength ?? -1;
                        Interlocked.Exchange(ref m_Total, total);
                        if (!string.Equals(method, kHttpVerbHEAD, StringComparison.OrdinalIgnoreCase))
                        {
                            using var stream = await resp.Content.ReadAsStreamAsync(timeoutCts.Token);
                            downloadHandler?.Begin(total);
                            var buf = new byte[81920];
                            int n;
                            while ((n = await stream.ReadAsync(buf, 0, buf.Length, timeoutCts.Token)) > 0)
                            {
                                downloadHandler?.Receive(buf, n);
                                Interlocked.Add(ref m_Received, n);
                            }
                        }
                        if (code >= 400) { res = Result.ProtocolError; err = "HTTP/1.1 " + code + " " + resp.ReasonPhrase; }
                    }
                    catch (OperationCanceledException) when (!abortToken.IsCancellationRequested)
                    {
                        res = Result.ConnectionError; err = "Request timeout";
                    }
                }
            }
            catch (OperationCanceledException) { res = Result.ConnectionError; err = "Request aborted"; }
            catch (HttpRequestException e)
            {
                res = Result.ConnectionError;
                err = e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound
                    ? "Cannot resolve destination host" : "Cannot connect to destination host";
            }
            catch (Exception e) { res = Result.ConnectionError; err = e.Message; }
            finally
            {
                downloadHandler?.EndOfData();
                var r = res; var m = err; var c = code;
                Host.Post(() => Finish(r, m, c));
                Host.WorkFinished();
            }
        }

        static bool IsLocal(string url, out string path)
        {
            path = null;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = Uri.TryCreate(url, UriKind.Absolute, out var u) ? u.LocalPath : url.Substring(7);
                return true;
            }
            if (url.StartsWith("jar:file://", StringComparison.OrdinalIgnoreCase)) { path = url.Substring(11); return true; }
            if (!url.Contains("://")) { path = url; return true; }
            return false;
        }

        // on the main loop: the handler finishes its content, the request becomes done
        void Finish(Result res, string err, long code)
        {
            if (m_Done) return;
            m_ResponseCode = code;
            if (!m_Aborted && downloadHandler != null)
            {
                string dpErr = downloadHandler.CompleteContent(res == Result.Success);
                if (dpErr != null && res == Result.Success) { res = Result.DataProcessingError; err = dpErr; }
            }
            m_Result = res;
            m_Error = err;
            m_Done = true;
            m_Op?.Complete();
        }

        public void Abort()
        {
            if (!m_Sent || m_Done) return;
            m_Aborted = true;
            try { m_Cts?.Cancel(); } catch (ObjectDisposedException) { }
            downloadHandler?.Aborted();
            m_Result = Result.ConnectionError;
            m_Error = "Request aborted";
            m_Done = true;
            m_Op?.Complete();
        }

        public void Dispose()
        {
            if (m_Disposed) return;
            if (m_Sent && !m_Done) Abort();
            m_Disposed = true;
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            if (disposeCertificateHandlerOnDispose) certificateHandler?.Dispose();
        }

        // ---- factories ----
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => Get(uri?.AbsoluteUri);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Head(Uri uri) => Head(uri?.AbsoluteUri);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Delete(Uri uri) => Delete(uri?.AbsoluteUri);
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static UnityWebRequest Post(string uri, string postData) => Post(uri, postData, "application/x-www-form-urlencoded");
        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var up = new UploadHandlerRaw(string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(postData)) { contentType = contentType };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var up = new UploadHandlerRaw(formData?.data) { contentType = formData?.ContentType ?? "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            if (formFields != null) foreach (var kv in formFields) form.AddField(kv.Key, kv.Value);
            return Post(uri, form);
        }
        public static UnityWebRequest PostWwwForm(string uri, string form) => Post(uri, form, "application/x-www-form-urlencoded");

        public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
        /// <summary>
        /// The encoding argument is ignored in both directions: text is always escaped and
        /// unescaped as UTF-8 through Uri, with spaces as "+", whereas Unity uses the encoding
        /// passed in.
        /// </summary>
        public static string EscapeURL(string s, Encoding e) => s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+");
        public static string UnEscapeURL(string s) => UnEscapeURL(s, Encoding.UTF8);
        public static string UnEscapeURL(string s, Encoding e) => s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' '));
        public static byte[] SerializeSimpleForm(Dictionary<string, string> formFields)
            => Encoding.UTF8.GetBytes(string.Join("&", (formFields ?? new Dictionary<string, string>()).Select(kv => EscapeURL(kv.Key) + "=" + EscapeURL(kv.Value))));
        /// <summary>
        /// Both overloads clear nothing, so cookies kept by the shared client persist, unlike
        /// Unity, which empties its cookie cache.
        /// </summary>
        public static void ClearCookieCache() { }
        public static void ClearCookieCache(Uri uri) { }
    }

    public class DownloadHandler : IDisposable
    {
        public bool isDone { get; internal set; }
        public string error { get; internal set; }
        public byte[] data => GetData();
        public string text => GetText();

        protected virtual byte[] GetData() => null;
        protected virtual string GetText()
        {
            var d = GetData();
            if (d == null) return null;
            string s = Encoding.UTF8.GetString(d);
            return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
        }
        protected virtual float GetProgress() => 0f;
        protected virtual bool ReceiveData(byte[] data, int dataLength) => true;
        protected virtual void ReceiveContentLengthHeader(ulong contentLength) { }
        protected virtual void CompleteContent() { }

        // called from the request's worker thread, then CompleteContent on the main loop
        internal virtual void Begin(long contentLength) { if (contentLength >= 0) ReceiveContentLengthHeader((ulong)contentLength); }
        internal virtual void Receive(byte[] buffer, int count) => ReceiveData(buffer, count);
        internal virtual void EndOfData() { }
        internal virtual string CompleteContent(bool success) { CompleteContent(); isDone = true; return null; }
        internal virtual void Aborted() { }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream m_Stream = new MemoryStream();
        internal override void Receive(byte[] buffer, int count) { lock (m_Stream) m_Stream.Write(buffer, 0, count); }
        protected override byte[] GetData() { lock (m_Stream) return m_Stream.ToArray(); }
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_Path;
        readonly bool m_Append;
        readonly object m_Lock = new object();
        FileStream m_File;
        bool m_Aborted;

        public DownloadHandlerFile(string path) : this(path, false) { }
        public DownloadHandlerFile(string path, bool append)
        {
            m_Path = path;
            m_Append = append;
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        }

        public bool removeFileOnAbort { get; set; }

        internal override void Begin(long contentLength)
        {
            lock (m_Lock)
                if (m_File == null && !m_Aborted) m_File = new FileStream(m_Path, m_Append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);
        }
        internal override void Receive(byte[] buffer, int count)
        {
            lock (m_Lock)
            {
                if (m_Aborted) return;
                if (m_File == null) Begin(-1);
                m_File.Write(buffer, 0, count);
            }
        }
        internal override void EndOfData()
        {
            lock (m_Lock)
            {
                m_File?.Dispose();
                m_File = null;
                if (m_Aborted && removeFileOnAbort) TryDelete();
            }
        }
        internal override void Aborted()
        {
            lock (m_Lock)
            {
                m_Aborted = true;
                m_File?.Dispose();
                m_File = null;
                if (removeFileOnAbort) TryDelete();
            }
        }
        void TryDelete() { try { if (File.Exists(m_Path)) File.Delete(m_Path); } catch (Exception) { } }
        protected override byte[] GetData() => throw new NotSupportedException("Raw data access is not supported");
        protected override string GetText() => throw new NotSupportedException("String access is not supported");
        public override void Dispose() => EndOfData();
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly MemoryStream m_Stream = new MemoryStream();
        readonly bool m_Readable;
        Texture2D m_Texture;

        public DownloadHandlerTexture() : this(true) { }
        public DownloadHandlerTexture(bool readable) { m_Readable = readable; }

        internal override void Receive(byte[] buffer, int count) { lock (m_Stream) m_Stream.Write(buffer, 0, count); }
        protected override byte[] GetData() { lock (m_Stream) return m_Stream.ToArray(); }
        internal override string CompleteContent(bool success)
        {
            isDone = true;
            if (!success) return null;
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(GetData(), !m_Readable)) { error = "Failed to decode texture"; return error; }
            m_Texture = tex;
            return null;
        }
        public Texture2D texture => m_Texture;
        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (!(www.downloadHandler is DownloadHandlerTexture h)) throw new InvalidOperationException("Can't get texture from a request without a DownloadHandlerTexture");
            return h.m_Texture;
        }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly MemoryStream m_Stream = new MemoryStream();
        readonly string m_Url;
        AssetBundle m_Bundle;

        /// <summary>
        /// The crc, version, hash and cache arguments are dropped, and autoLoadAssetBundle is never
        /// read, so this stub neither checks a CRC nor caches bundles, whereas Unity verifies the
        /// CRC and uses the cache these arguments select.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc) { m_Url = url; }
        public DownloadHandlerAssetBundle(string url, uint version, uint crc) { m_Url = url; }
        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc) { m_Url = url; }
        public DownloadHandlerAssetBundle(string url, string name, Hash128 hash, uint crc) { m_Url = url; }
        public DownloadHandlerAssetBundle(string url, CachedAssetBundle cachedBundle, uint crc) { m_Url = url; }

        public bool autoLoadAssetBundle { get; set; } = true;
        public bool isDownloadComplete => isDone;

        internal override void Receive(byte[] buffer, int count) { lock (m_Stream) m_Stream.Write(buffer, 0, count); }
        protected override byte[] GetData() => throw new NotSupportedException("Raw data access is not supported for asset bundles");
        protected override string GetText() => throw new NotSupportedException("String access is not supported for asset bundles");
        internal override string CompleteContent(bool success)
        {
            isDone = true;
            if (!success) return null;
            byte[] bytes;
            lock (m_Stream) bytes = m_Stream.ToArray();
            m_Bundle = AssetBundle.Parse(bytes, m_Url);
            if (m_Bundle == null) { error = "Unable to open archive file: " + m_Url; return error; }
            return null;
        }
        public AssetBundle assetBundle => m_Bundle;
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            if (!(www.downloadHandler is DownloadHandlerAssetBundle h)) throw new InvalidOperationException("Can't get asset bundle from a request without a DownloadHandlerAssetBundle");
            return h.m_Bundle;
        }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly MemoryStream m_Stream = new MemoryStream();
        AudioClip m_Clip;
        /// <summary>
        /// url and audioType are ignored. On success, CompleteContent makes a zero-sample clip
        /// named "clip" instead of decoding the downloaded bytes as Unity does, and streamAudio and
        /// compressed have no effect.
        /// </summary>
        public DownloadHandlerAudioClip(string url, AudioType audioType) { }
        public DownloadHandlerAudioClip(Uri uri, AudioType audioType) { }
        public bool streamAudio { get; set; }
        public bool compressed { get; set; }
        internal override void Receive(byte[] buffer, int count) { lock (m_Stream) m_Stream.Write(buffer, 0, count); }
        protected override byte[] GetData() { lock (m_Stream) return m_Stream.ToArray(); }
        internal override string CompleteContent(bool success) { isDone = true; if (success) m_Clip = AudioClip.Create("clip", 0, 1, 44100, false); return null; }
        public AudioClip audioClip => m_Clip;
        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.m_Clip;
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string contentType { get; set; }
        /// <summary>
        /// Fixed at 0 in this stub, whereas Unity reports how much of the body has been sent.
        /// </summary>
        public float progress => 0f;
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; contentType = "application/octet-stream"; }
    }

    public sealed class UploadHandlerFile : UploadHandler
    {
        /// <summary>
        /// The whole file is read into memory when the handler is built, whereas Unity streams it
        /// from disk during the upload.
        /// </summary>
        public UploadHandlerFile(string filePath) { m_Data = File.Exists(filePath) ? File.ReadAllBytes(filePath) : Array.Empty<byte>(); contentType = "application/octet-stream"; }
    }

    public abstract class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
        public static UnityWebRequest GetTexture(Uri uri) => GetTexture(uri?.AbsoluteUri, false);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        public static UnityWebRequest GetTexture(Uri uri, bool nonReadable) => GetTexture(uri?.AbsoluteUri, nonReadable);
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => GetAssetBundle(uri, 0u);
        public static UnityWebRequest GetAssetBundle(Uri uri) => GetAssetBundle(uri?.AbsoluteUri, 0u);
        public static UnityWebRequest GetAssetBundle(string uri, uint crc) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
        public static UnityWebRequest GetAssetBundle(Uri uri, uint crc) => GetAssetBundle(uri?.AbsoluteUri, crc);
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, version, crc), null);
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc = 0) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, hash, crc), null);
        public static UnityWebRequest GetAssetBundle(string uri, CachedAssetBundle cachedAssetBundle, uint crc = 0) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, cachedAssetBundle, crc), null);
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
        public static UnityWebRequest GetAudioClip(Uri uri, AudioType audioType) => GetAudioClip(uri?.AbsoluteUri, audioType);
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<(string name, byte[] data, string fileName, string mime)> m_Fields = new List<(string, byte[], string, string)>();
        readonly string m_Boundary = "----StandInBoundary" + Guid.NewGuid().ToString("N");
        bool m_Multipart;

        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);
        public void AddField(string fieldName, string value, Encoding e) => m_Fields.Add((fieldName, e.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_Multipart = true;
            m_Fields.Add((fieldName, contents ?? Array.Empty<byte>(), fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        internal string ContentType => m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded";
        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = ContentType };

        public byte[] data
        {
            get
            {
                if (!m_Multipart)
                    return Encoding.UTF8.GetBytes(string.Join("&", m_Fields.Select(f => Networking.UnityWebRequest.EscapeURL(f.name) + "=" + Networking.UnityWebRequest.EscapeURL(Encoding.UTF8.GetString(f.data)))));
                using var ms = new MemoryStream();
                void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var f in m_Fields)
                {
                    W("--" + m_Boundary + "\r\n");
                    if (f.fileName == null) W("Content-Disposition: form-data; name=\"" + f.name + "\"\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n");
                    else W("Content-Disposition: form-data; name=\"" + f.name + "\"; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mime + "\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    W("\r\n");
                }
                W("--" + m_Boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}
