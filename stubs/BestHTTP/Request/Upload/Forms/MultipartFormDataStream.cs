// Stands in for Best HTTP v3's MultipartFormDataStream (namespace Best.HTTP.Request.Upload.Forms): a
// multipart/form-data body built from the text fields and stream fields added to it, in order.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Best.HTTP.Request.Upload.Forms
{
    public sealed class MultipartFormDataStream : UploadStreamBase
    {
        private readonly string boundary = "BestHTTPStandIn_" + System.Guid.NewGuid().ToString("N");
        private readonly List<(string name, string text, Stream data, string fileName, string mimeType)> fields =
            new List<(string, string, Stream, string, string)>();

        public MultipartFormDataStream AddField(string fieldName, string value)
        {
            fields.Add((fieldName, value ?? string.Empty, null, null, null));
            return this;
        }

        public MultipartFormDataStream AddStreamField(string fieldName, Stream data, string fileName = null, string mimeType = null)
        {
            fields.Add((fieldName, null, data, fileName, mimeType));
            return this;
        }

        internal override string ContentType => "multipart/form-data; boundary=" + boundary;

        /// <summary>
        /// This builds the whole body in memory at once, copying each stream field and then
        /// disposing it, where Best HTTP's class produces the body part by part as the upload reads
        /// it.
        /// </summary>
        protected override byte[] BuildContent()
        {
            using (var body = new MemoryStream())
            {
                foreach (var field in fields)
                {
                    var head = new StringBuilder();
                    head.Append("--").Append(boundary).Append("\r\n");
                    head.Append("Content-Disposition: form-data; name=\"").Append(field.name).Append('"');
                    if (field.fileName != null)
                        head.Append("; filename=\"").Append(field.fileName).Append('"');
                    head.Append("\r\n");
                    if (field.data != null)
                        head.Append("Content-Type: ").Append(field.mimeType ?? "application/octet-stream").Append("\r\n");
                    head.Append("\r\n");
                    Append(body, head.ToString());
                    if (field.data != null)
                    {
                        field.data.CopyTo(body);
                        field.data.Dispose();
                    }
                    else
                    {
                        Append(body, field.text);
                    }
                    Append(body, "\r\n");
                }
                Append(body, "--" + boundary + "--\r\n");
                return body.ToArray();
            }
        }

        private static void Append(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
