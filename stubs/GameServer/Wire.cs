// Stand-in for the game's REST server: how requests are read and answers written. Bodies come as
// JSON, multipart or url-encoded forms, or (garage calls) as AES text the way the game's AESCrypto
// writes it; answers are JSON with a response_code, the garage ones encrypted back.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>One request as a handler sees it.</summary>
    public sealed class Call
    {
        public HttpContext Http;
        public State S;
        public JObject Body = new JObject();
        public IFormFile File;

        public string Str(string key)
        {
            JToken t = Body[key];
            return t == null || t.Type == JTokenType.Null ? null : t.ToString();
        }

        public bool Bool(string key)
        {
            JToken t = Body[key];
            if (t == null || t.Type == JTokenType.Null) return false;
            if (t.Type == JTokenType.Boolean) return (bool)t;
            string s = t.ToString().Trim().ToLowerInvariant();
            return s == "true" || s == "1" || s == "yes";
        }

        public int Int(string key, int fallback = 0)
        {
            JToken t = Body[key];
            if (t == null || t.Type == JTokenType.Null) return fallback;
            return double.TryParse(t.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (int)d : fallback;
        }

        public double Num(JToken t, double fallback = 0)
        {
            if (t == null || t.Type == JTokenType.Null) return fallback;
            return double.TryParse(t.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : fallback;
        }

        public string Route(string key) => Http.Request.RouteValues.TryGetValue(key, out object v) ? v?.ToString() : null;
        public string Query(string key) => Http.Request.Query.TryGetValue(key, out var v) ? v.ToString() : null;

        /// <summary>scheme://host of this request, used to make the seed's relative /files/ URLs absolute.</summary>
        public string BaseUrl => Http.Request.Scheme + "://" + Http.Request.Host.Value;
    }

    /// <summary>What a handler answers: a status and a JSON object, optionally AES-encrypted.</summary>
    public sealed class Reply
    {
        public int Status = 200;
        public JObject Json;
        public bool Encrypted;

        /// <summary>{ response_code: SUCCESS, message, data }.</summary>
        public static Reply Ok(object data = null, string message = "Success")
        {
            var o = new JObject { ["response_code"] = "SUCCESS", ["message"] = message };
            if (data != null) o["data"] = Wire.ToJson(data);
            return new Reply { Json = o };
        }

        /// <summary>SUCCESS with the given fields at the top level (paging, counts, etc.).</summary>
        public static Reply Top(object fields, string code = "SUCCESS")
        {
            JObject o = (JObject)Wire.ToJson(fields);
            var result = new JObject { ["response_code"] = code, ["message"] = code == "SUCCESS" ? "Success" : code };
            foreach (var p in o.Properties()) result[p.Name] = p.Value;
            return new Reply { Json = result };
        }

        public static Reply Fail(string code, string message, int status = 200) =>
            new Reply { Status = status, Json = new JObject { ["response_code"] = code, ["message"] = message } };

        public static Reply UserNotFound() => Fail("USER_NOT_FOUND", "User not found");
        public static Reply NoData(string message = "No data found") => Fail("NO_DATA", message);
        public static Reply NotFound(string message = "Not found") => Fail("NOT_FOUND", message);
    }

    public static class Wire
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Include,
            Culture = CultureInfo.InvariantCulture
        });

        public static JToken ToJson(object value) => value is JToken t ? t : JToken.FromObject(value, Serializer);

        /// <summary>Parses JSON keeping date-like strings as the text that was sent.</summary>
        public static JToken Parse(string text)
        {
            using var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
            return JToken.ReadFrom(reader);
        }

        // ------------------------------------------------------------------ routes

        public delegate Reply Handler(Call call);

        public static void Map(WebApplication app, State state, string method, string path, Handler handler, bool aes = false)
        {
            app.MapMethods("/api/" + path, new[] { method }, async (HttpContext http) =>
            {
                var call = new Call { Http = http, S = state };
                Reply reply;
                try
                {
                    await ReadBody(call, aes);
                    lock (state.Gate) reply = handler(call);
                }
                catch (Exception ex)
                {
                    state.Log($"[GameServer] {method} {path} failed: {ex.Message}");
                    reply = Reply.Fail("INTERNAL_SERVER_ERROR", ex.Message, 500);
                }
                if (aes) reply.Encrypted = true;
                await Write(http, call, reply);
            });
        }

        private static async Task ReadBody(Call call, bool aes)
        {
            HttpRequest req = call.Http.Request;
            foreach (var q in req.Query) call.Body[q.Key] = q.Value.ToString();

            if (!aes && req.HasFormContentType)
            {
                IFormCollection form = await req.ReadFormAsync();
                foreach (var f in form) call.Body[f.Key] = f.Value.ToString();
                call.File = form.Files.FirstOrDefault();
                return;
            }

            string text;
            using (var reader = new StreamReader(req.Body, Encoding.UTF8)) text = await reader.ReadToEndAsync();
            text = text.Trim();
            if (text.Length == 0) return;

            if (aes && !text.StartsWith("{")) text = Decrypt(text);
            if (text.StartsWith("{"))
                foreach (var p in ((JObject)Parse(text)).Properties()) call.Body[p.Name] = p.Value;
        }

        private static async Task Write(HttpContext http, Call call, Reply reply)
        {
            JToken json = Absolutize(reply.Json, call.BaseUrl);
            string text = json.ToString(Formatting.None);
            http.Response.StatusCode = reply.Status;
            http.Response.Headers["Cache-Control"] = "no-store";
            if (reply.Encrypted)
            {
                http.Response.ContentType = "text/plain";
                await http.Response.WriteAsync(Encrypt(text));
            }
            else
            {
                http.Response.ContentType = "application/json";
                await http.Response.WriteAsync(text);
            }
        }

        /// <summary>Every string in the answer that starts with /files/ (comma lists too) gets this server's
        /// scheme and host in front, so the seed can name files without knowing the port.</summary>
        public static JToken Absolutize(JToken token, string baseUrl)
        {
            if (token is JValue v && v.Type == JTokenType.String)
            {
                string s = (string)v.Value;
                if (s != null && s.StartsWith("/files/"))
                    v.Value = string.Join(",", s.Split(',').Select(part => part.StartsWith("/files/") ? baseUrl + part : part));
                return token;
            }
            foreach (JToken child in token.Children().ToList()) Absolutize(child, baseUrl);
            return token;
        }

        // ------------------------------------------------------------------ AES, as the game's AESCrypto

        private static readonly byte[] AesKey = Encoding.UTF8.GetBytes("0123456789abcdef0123456789abcdef");

        /// <summary>AES-256-CBC, PKCS7, random IV written before the cipher text, all base64.</summary>
        public static string Encrypt(string plain)
        {
            using Aes aes = Aes.Create();
            aes.Key = AesKey;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.GenerateIV();
            byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(Encoding.UTF8.GetBytes(plain), 0, Encoding.UTF8.GetByteCount(plain));
            return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
        }

        public static string Decrypt(string base64)
        {
            byte[] all = Convert.FromBase64String(base64);
            using Aes aes = Aes.Create();
            aes.Key = AesKey;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.IV = all.Take(16).ToArray();
            byte[] plain = aes.CreateDecryptor().TransformFinalBlock(all, 16, all.Length - 16);
            return Encoding.UTF8.GetString(plain);
        }

        // ------------------------------------------------------------------ images

        /// <summary>A real 2x2 PNG whose colour comes from the name, for every image URL the server hands out.</summary>
        public static byte[] Png(string name)
        {
            int hash = 17;
            foreach (char ch in name ?? "") hash = hash * 31 + ch;
            byte r = (byte)(hash & 0xFF), g = (byte)((hash >> 8) & 0xFF), b = (byte)((hash >> 16) & 0xFF);

            var raw = new MemoryStream();
            for (int y = 0; y < 2; y++)
            {
                raw.WriteByte(0); // filter: none
                for (int x = 0; x < 2; x++) { raw.WriteByte(r); raw.WriteByte(g); raw.WriteByte(b); }
            }

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            WriteChunk(png, "IHDR", new byte[] { 0, 0, 0, 2, 0, 0, 0, 2, 8, 2, 0, 0, 0 });
            WriteChunk(png, "IDAT", Zlib(raw.ToArray()));
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static byte[] Zlib(byte[] data)
        {
            var output = new MemoryStream();
            using (var z = new ZLibStream(output, CompressionLevel.Optimal, true)) z.Write(data);
            return output.ToArray();
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] len = BitConverter.GetBytes(data.Length);
            if (BitConverter.IsLittleEndian) Array.Reverse(len);
            s.Write(len);
            byte[] typeAndData = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(typeAndData);
            byte[] crc = BitConverter.GetBytes(Crc32(typeAndData));
            if (BitConverter.IsLittleEndian) Array.Reverse(crc);
            s.Write(crc);
        }

        private static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte by in bytes)
            {
                crc ^= by;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return ~crc;
        }
    }
}
