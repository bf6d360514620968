// Stands in for Best HTTP v3's JSonDataStream<T> (namespace Best.HTTP.Request.Upload): the payload as JSON
// (Newtonsoft.Json), sent as application/json unless the request sets another Content-Type.
using System.Text;
using Newtonsoft.Json;

namespace Best.HTTP.Request.Upload
{
    public sealed class JSonDataStream<T> : UploadStreamBase
    {
        private readonly T payload;

        public JSonDataStream(T obj)
        {
            payload = obj;
        }

        internal override string ContentType => "application/json; charset=utf-8";

        protected override byte[] BuildContent() => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload));
    }
}
