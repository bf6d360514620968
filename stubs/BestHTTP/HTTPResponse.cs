// Stands in for Best HTTP v3's HTTPResponse (namespace Best.HTTP): status line and the whole body of a reply.
using System.Text;

namespace Best.HTTP
{
    public sealed class HTTPResponse
    {
        private string dataAsText;

        internal HTTPResponse(int statusCode, string message, byte[] data)
        {
            StatusCode = statusCode;
            Message = message ?? string.Empty;
            Data = data;
        }

        public int StatusCode { get; }

        /// The reason phrase of the status line.
        public string Message { get; }

        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;

        public byte[] Data { get; }

        public string DataAsText => dataAsText ??= Data == null ? null : Encoding.UTF8.GetString(Data);
    }
}
