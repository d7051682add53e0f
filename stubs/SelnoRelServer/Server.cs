// Stand-in for the game's server: HTTP on 127.0.0.1, the package's endpoints, the request
// obfuscation and the maintenance notice. What each request gets back is in Replies.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using EvneDor;

namespace SelnoRelServer
{
    public partial class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>The data the replies are computed from; a test may change it while running.</summary>
        public JsonObject Data { get; private set; }

        /// <summary>Each request received on /api, with the headers it came with.</summary>
        public List<KeyValuePair<JsonObject, Dictionary<string, string>>> Received = new List<KeyValuePair<JsonObject, Dictionary<string, string>>>();

        public string Address { get; private set; }

        public Server(JsonObject data) { Data = data; }

        public static Server FromFile(string path) { return new Server(JsonNode.Parse(File.ReadAllText(path)).AsObject()); }

        public void Start(int port)
        {
            Address = "127.0.0.1:" + port;
            listener.Prefixes.Add("http://" + Address + "/");
            listener.Start();
            Task.Run(Listen);
        }

        public void Dispose() { listener.Close(); }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                byte[] reply = Route(context.Request, response);
                response.OutputStream.Write(reply, 0, reply.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("SelnoRel stand-in server: " + e);
                response.StatusCode = 500;
            }
            response.Close();
        }

        private byte[] Route(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            lock (Data)
            {
                long? maintenance = (long?)Data["maintenanceStartTime"];
                if (maintenance.HasValue) response.AddHeader("maintenancepending", maintenance.Value.ToString());
                if (path == "/api" && request.HttpMethod == "POST") return AnswerApi(request, response);
                if (path == "/servertime")
                    return Text((DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ((long?)Data["clockOffsetMillis"] ?? 0)).ToString());
                if (path.StartsWith("/required-client-version/"))
                {
                    JsonNode version = Data["requiredClientVersion"]?[path.Substring("/required-client-version/".Length)];
                    if (version != null) return Text((string)version);
                }
                if (path == "/web/StaticDataAPI" && request.QueryString["action"] == "retrieveData")
                {
                    JsonObject document = Document(request.QueryString["sector"], request.QueryString["variation"]);
                    if (document != null)
                    {
                        JsonObject blob = document["StaticData"].DeepClone().AsObject();
                        blob["$timestamp"] = document["TimeStamp"].DeepClone();
                        return Text(blob.ToJsonString());
                    }
                }
            }
            response.StatusCode = 404;
            return Text("not found");
        }

        private byte[] AnswerApi(HttpListenerRequest request, HttpListenerResponse response)
        {
            byte[] body;
            using (MemoryStream input = new MemoryStream())
            {
                request.InputStream.CopyTo(input);
                body = input.ToArray();
            }
            string key = request.Headers["obfusc"];
            if (key != null) body = Obfuscate(body, key, false);

            Dictionary<string, string> headers = request.Headers.AllKeys.ToDictionary(name => name.ToLowerInvariant(), name => request.Headers[name]);
            long? maintenance = (long?)Data["maintenanceStartTime"];
            JsonArray replies = new JsonArray();
            foreach (JsonNode item in JsonNode.Parse(body)["r"].AsArray())
            {
                string classname = (string)item["$classname"];
                Console.WriteLine("request " + classname);
                Received.Add(new KeyValuePair<JsonObject, Dictionary<string, string>>(item.AsObject(), headers));
                replies.Add(maintenance.HasValue && maintenance.Value <= DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                    ? Reply("EvneDor.MaintenanceModeActiveError", "message", "Server is under maintenance", "localisedMessage", "Server is under maintenance")
                    : ReplyTo(classname, item.AsObject(), headers));
            }

            byte[] reply = Encoding.UTF8.GetBytes(new JsonObject { ["r"] = replies }.ToJsonString());
            if (key == null) return reply;

            string replyKey = "Z" + Guid.NewGuid().ToString("N");
            response.AddHeader("OBFUSC", replyKey);
            return Obfuscate(reply, replyKey, true);
        }

        /// <summary>
        /// The client's scheme: a key starting with "Z" means gzip as well; the XOR stream comes
        /// from the package's own generator seeded with the rest of the key.
        /// </summary>
        private static byte[] Obfuscate(byte[] bytes, string key, bool compress)
        {
            bool zipped = key.StartsWith("Z");
            SelnoRelRandom random = new SelnoRelRandom();
            random.ReSeed(zipped ? key.Substring(1) : key);

            if (zipped && compress) bytes = Gzip(bytes, CompressionMode.Compress);
            byte[] next = null;
            for (int i = 0; i < bytes.Length; i++)
            {
                if (i % 4 == 0) next = random.NextAsBytes();
                bytes[i] ^= next[i % 4];
            }
            return zipped && !compress ? Gzip(bytes, CompressionMode.Decompress) : bytes;
        }

        private static byte[] Gzip(byte[] bytes, CompressionMode mode)
        {
            using (MemoryStream output = new MemoryStream())
            {
                if (mode == CompressionMode.Compress)
                    using (GZipStream gzip = new GZipStream(output, mode)) gzip.Write(bytes, 0, bytes.Length);
                else
                    using (GZipStream gzip = new GZipStream(new MemoryStream(bytes), mode)) gzip.CopyTo(output);
                return output.ToArray();
            }
        }

        private static byte[] Text(string text) { return Encoding.UTF8.GetBytes(text); }

        /// <summary>A reply of the given class with the given name and value pairs.</summary>
        private static JsonObject Reply(string classname, params object[] fields)
        {
            JsonObject reply = new JsonObject { ["$classname"] = classname };
            for (int i = 0; i < fields.Length; i += 2)
                reply[(string)fields[i]] = fields[i + 1] is JsonNode node ? node.DeepClone() : JsonValue.Create(fields[i + 1]);
            return reply;
        }
    }
}
