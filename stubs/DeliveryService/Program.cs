// Stand-in for the delivery web service that RenlerixHttpClientService calls, which can't be
// had here. It serves the pods of its JSON data file on HttpListener: credentials for a
// token, the pod client, fiduciaries, feeds after their offset, and files. Offsets live in memory.
// Usage: mono DeliveryService.exe <port> <data.json>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DrasaNia.DataTransferObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DrasaNia.Stubs.DeliveryService
{
    public class Entry : RenlerixFeedEntry
    {
        public Dictionary<string, string> files;
    }

    public class Pod
    {
        public RenlerixCredentials credentials;
        public RenlerixPodClient pod_client;
        public List<RenlerixFiduciary> fiduciaries;
        // feed client id, then "download" or "redownload", then its entries in order.
        public Dictionary<int, Dictionary<string, List<Entry>>> feeds;
    }

    public class Data
    {
        public string company_key;
        public Dictionary<string, RenlerixCredentials> tokens;
        public List<Pod> pods;
    }

    public class ServiceError : Exception
    {
        public ServiceError(HttpStatusCode status, string detail) : base(detail)
        {
            Status = status;
        }

        public HttpStatusCode Status { get; }
    }

    public class Program
    {
        private readonly Data data;
        private readonly Dictionary<string, string> offsets = new Dictionary<string, string>();

        private Program(string dataPath)
        {
            data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(dataPath));
        }

        static void Main(string[] args)
        {
            var listener = Start($"http://localhost:{args[0]}/", args[1]);
            Console.WriteLine("Listening on " + listener.Prefixes.First());
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Serves the data file at the url (such as http://localhost:8642/) until the listener is
        /// stopped, one request at a time.
        /// </summary>
        public static HttpListener Start(string url, string dataPath)
        {
            var service = new Program(dataPath);
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    service.Handle(context);
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            object result;
            try
            {
                result = Serve(context.Request);
            }
            catch (Exception error)
            {
                response.StatusCode = (int)((error as ServiceError)?.Status ?? HttpStatusCode.BadRequest);
                result = new JObject { ["detail"] = error.Message };
            }
            var bytes = result as byte[];
            response.ContentType = bytes == null ? "application/json" : "application/octet-stream";
            bytes = bytes ?? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private object Serve(HttpListenerRequest request)
        {
            if (request.Headers["X-Software-Company"] != data.company_key)
                throw new ServiceError(HttpStatusCode.Forbidden, "Unknown software company.");
            var path = request.Url.AbsolutePath;
            var match = Regex.Match(path, "^/v2/get-credentials/([^/]+)/$");
            if (match.Success)
                return data.tokens.TryGetValue(match.Groups[1].Value, out var credentials) ? credentials : throw NotFound("Unknown token.");

            var pod = data.pods.FirstOrDefault(p => request.Headers["Authorization"] == "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(p.credentials.username + ":" + p.credentials.password)))
                ?? throw new ServiceError(HttpStatusCode.Unauthorized, "Invalid username/password.");
            if (path == "/v2/delivery/pod-client/") return pod.pod_client;
            if (path == "/v2/fiduciaries/") return pod.fiduciaries;
            match = Regex.Match(path, "^/v2/delivery/(feed|redownload-feed)/([0-9]+)/$");
            if (match.Success)
                return Feed(pod, match.Groups[1].Value == "feed" ? "download" : "redownload", int.Parse(match.Groups[2].Value), request);
            match = Regex.Match(path, "^/v2/delivery/(download|redownload)/([^/]+)/([^/]+)/$");
            if (match.Success)
                return GetFile(pod, match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value);
            throw NotFound("Not found.");
        }

        /// <summary>
        /// GET gives the entries after the feed's offset; PUT {"feed_offset": guid} moves it there.
        /// </summary>
        private object Feed(Pod pod, string type, int id, HttpListenerRequest request)
        {
            if (!pod.feeds.TryGetValue(id, out var feeds)) throw NotFound("Unknown feed.");
            var entries = feeds.TryGetValue(type, out var list) ? list : new List<Entry>();
            var key = $"{pod.credentials.username}/{id}/{type}";
            if (request.HttpMethod == "PUT")
            {
                var offset = (string)JObject.Parse(new StreamReader(request.InputStream).ReadToEnd())["feed_offset"];
                if (!entries.Any(e => e.feed_index.ToString() == offset)) throw NotFound("Unknown feed offset.");
                offsets[key] = offset;
                return new JObject { ["feed_offset"] = offset };
            }
            offsets.TryGetValue(key, out var current);
            return new RenlerixFeed
            {
                id = id,
                type = type,
                feed_entries = entries.Skip(entries.FindIndex(e => e.feed_index.ToString() == current) + 1)
                    .Select(e => new RenlerixFeedEntry { feed_index = e.feed_index, document_model = e.document_model, metadata = e.metadata }).ToList()
            };
        }

        private byte[] GetFile(Pod pod, string type, string feedIndex, string format)
        {
            var entry = pod.feeds.Values.SelectMany(f => f.TryGetValue(type, out var list) ? list : new List<Entry>()).FirstOrDefault(e => e.feed_index.ToString() == feedIndex);
            if (entry?.files == null || !entry.files.TryGetValue(format, out var content)) throw NotFound("Unknown file.");
            return Encoding.UTF8.GetBytes(content);
        }

        private static ServiceError NotFound(string detail) => new ServiceError(HttpStatusCode.NotFound, detail);
    }
}
