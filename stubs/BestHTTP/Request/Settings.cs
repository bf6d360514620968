// Stands in for Best HTTP v3's per-request settings (namespace Best.HTTP.Request.Settings).
using System;
using System.IO;

namespace Best.HTTP.Request.Settings
{
    public sealed class UploadSettings
    {
        /// The request body: a JSonDataStream, a MultipartFormDataStream, or any stream sent as is from its
        /// position. It is disposed once its bytes are read for sending.
        public Stream UploadStream { get; set; }
    }

    public sealed class DownloadSettings
    {
        /// Kept as a value: the replacement keeps no response cache.
        public bool DisableCache { get; set; }
    }

    public sealed class TimeoutSettings
    {
        /// The whole request, connect to last byte; past it the request ends as TimedOut.
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);

        /// Opening the connection; past it the request ends as ConnectionTimedOut.
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
    }
}
