// Stands in for the product's backend (catalogue, covers, book zips, timestamp, account);
// a plain stand-in on 127.0.0.1 only. Accounts are kept in a JSON file when one is given.
using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace Backend
{
    public class BackendServer
    {
        const string StorePath = "/61-hy4pRX/";

        public string Url;
        // Receipts are refused (unpaid) unless a test sets this.
        public bool AcceptReceipts;

        readonly string contentDir, accountsFile;
        HttpListener listener;
        Thread loop;

        class User
        {
            public JsonObject events = new JsonObject();
            public JsonObject preferences = new JsonObject();
            public Dictionary<string, bool> favorites = new Dictionary<string, bool>();
            public List<string> purchases = new List<string>();
        }

        class Accounts
        {
            public Dictionary<string, User> users = new Dictionary<string, User>();
            public Dictionary<string, string> deviceUsers = new Dictionary<string, string>();
            public int receiptCount;
        }

        static readonly JsonSerializerOptions fileOptions = new JsonSerializerOptions { IncludeFields = true };
        readonly object sync = new object();
        readonly Accounts accounts = new Accounts();
        readonly Dictionary<string, byte[]> zips = new Dictionary<string, byte[]>();

        public BackendServer(string contentDir = null, string accountsFile = null)
        {
            this.contentDir = Path.GetFullPath(contentDir ?? Path.Combine(AppContext.BaseDirectory, "content"));
            this.accountsFile = accountsFile;
            if (accountsFile != null && File.Exists(accountsFile))
            {
                accounts = JsonSerializer.Deserialize<Accounts>(File.ReadAllText(accountsFile), fileOptions);
            }
        }

        public void Start(int port = 0)
        {
            for (int tries = 0; ; tries++)
            {
                int p = port;
                if (p == 0)
                {
                    var probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    p = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                }
                var l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try
                {
                    l.Start();
                }
                catch (HttpListenerException)
                {
                    l.Close();
                    if (port != 0 || tries >= 4) throw;
                    continue;
                }
                listener = l;
                Url = "http://127.0.0.1:" + p;
                break;
            }
            loop = new Thread(Loop) { IsBackground = true, Name = "BackendServer" };
            loop.Start();
        }

        public void Stop()
        {
            if (listener == null) return;
            listener.Stop();
            listener.Close();
            loop.Join();
            listener = null;
        }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string path = request.Url.AbsolutePath;
                if (path.StartsWith("/api/") && request.HttpMethod == "POST")
                {
                    string body;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    Account(response, path.Substring(5), JsonNode.Parse(body).AsObject());
                }
                else if (path == "/timestamp")
                {
                    Send(response, 200, "text/plain", Encoding.UTF8.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()));
                }
                else if (path.StartsWith(StorePath))
                {
                    Asset(request, response, Uri.UnescapeDataString(path.Substring(StorePath.Length)));
                }
                else
                {
                    SendJson(response, 404, new JsonObject { ["error"] = "not found: " + path });
                }
            }
            catch (Exception e)
            {
                try
                {
                    SendJson(response, 400, new JsonObject { ["error"] = e.Message });
                }
                catch (Exception)
                {
                }
            }
        }

        void Account(HttpListenerResponse response, string action, JsonObject body)
        {
            JsonObject answer;
            lock (sync)
            {
                if (action == "register")
                {
                    string device = (string)body["device_id"] ?? "";
                    string id;
                    if (!accounts.deviceUsers.TryGetValue(device, out id))
                    {
                        id = Guid.NewGuid().ToString("N");
                        accounts.deviceUsers[device] = id;
                        accounts.users[id] = new User();
                        Save();
                    }
                    answer = new JsonObject { ["user_id"] = id, ["server_time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
                    SendJson(response, 200, answer);
                    return;
                }
                User user;
                string userId = body["user_id"] == null ? "" : body["user_id"].ToString();
                if (!accounts.users.TryGetValue(userId, out user))
                {
                    SendJson(response, 404, new JsonObject { ["error"] = "unknown user_id: " + userId });
                    return;
                }
                switch (action)
                {
                    case "events":
                        var synced = new JsonArray();
                        var events = body["events"] as JsonObject;
                        if (events != null)
                        {
                            foreach (var pair in events)
                            {
                                user.events[pair.Key] = pair.Value == null ? null : pair.Value.DeepClone();
                                synced.Add(pair.Key);
                            }
                        }
                        answer = new JsonObject { ["synced"] = synced };
                        break;
                    case "data":
                        var purchases = new JsonArray();
                        foreach (var id in user.purchases) purchases.Add(id);
                        var books = new JsonArray();
                        foreach (var pair in user.favorites) books.Add(new JsonObject { ["key"] = pair.Key, ["favorite"] = pair.Value });
                        answer = new JsonObject { ["purchases"] = purchases, ["preferences"] = user.preferences.DeepClone(), ["books"] = books };
                        break;
                    case "preferences":
                        var preferences = body["preferences"] as JsonObject;
                        if (preferences != null)
                        {
                            foreach (var pair in preferences) user.preferences[pair.Key] = pair.Value == null ? null : pair.Value.DeepClone();
                        }
                        answer = new JsonObject { ["ok"] = true };
                        break;
                    case "favorite":
                        user.favorites[(string)body["book"]] = (bool)body["favorite"];
                        answer = new JsonObject { ["ok"] = true };
                        break;
                    case "receipt":
                        string product = (string)body["product_id"];
                        if (AcceptReceipts && product != null && !user.purchases.Contains(product)) user.purchases.Add(product);
                        answer = new JsonObject { ["accepted"] = AcceptReceipts, ["checked"] = true, ["receipt_id"] = ++accounts.receiptCount };
                        break;
                    default:
                        answer = null;
                        break;
                }
                Save();
            }
            if (answer == null) SendJson(response, 404, new JsonObject { ["error"] = "unknown request: " + action });
            else SendJson(response, 200, answer);
        }

        void Save()
        {
            if (accountsFile != null) File.WriteAllText(accountsFile, JsonSerializer.Serialize(accounts, fileOptions));
        }

        void Asset(HttpListenerRequest request, HttpListenerResponse response, string file)
        {
            byte[] data = null;
            string type = "application/octet-stream";
            var zip = Regex.Match(file, @"^books/(.+)-([A-Za-z]+)-(English|Russian)(-lowres)?\.zip$");
            if (file == "data.bor")
            {
                var writer = new CborWriter();
                WriteCbor(writer, JsonNode.Parse(File.ReadAllText(Path.Combine(contentDir, "catalogue.json"))));
                data = writer.Encode();
                type = "application/cbor";
            }
            else if (zip.Success)
            {
                data = Zip(zip.Groups[1].Value);
                type = "application/zip";
            }
            else
            {
                string path = Path.GetFullPath(Path.Combine(contentDir, file));
                if (path.StartsWith(contentDir + Path.DirectorySeparatorChar) && File.Exists(path))
                {
                    data = File.ReadAllBytes(path);
                    type = path.EndsWith(".jpg") ? "image/jpeg" : path.EndsWith(".time") ? "text/plain" : type;
                }
            }
            if (data == null)
            {
                SendJson(response, 404, new JsonObject { ["error"] = "not found: " + file });
                return;
            }
            response.AddHeader("Accept-Ranges", "bytes");
            var range = Regex.Match(request.Headers["Range"] ?? "", @"^bytes=(\d+)-(\d*)$");
            if (!range.Success)
            {
                Send(response, 200, type, data);
                return;
            }
            long total = data.Length;
            long from = long.Parse(range.Groups[1].Value);
            long to = range.Groups[2].Value.Length == 0 ? total - 1 : Math.Min(long.Parse(range.Groups[2].Value), total - 1);
            if (from >= total || to < from)
            {
                response.AddHeader("Content-Range", "bytes */" + total);
                Send(response, 416, type, new byte[0]);
                return;
            }
            response.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + total);
            var part = new byte[to - from + 1];
            Array.Copy(data, from, part, 0, part.Length);
            Send(response, 206, type, part);
        }

        // The zip of content/books/<key>/, built once; null when there is no such book.
        byte[] Zip(string key)
        {
            lock (zips)
            {
                byte[] data;
                if (zips.TryGetValue(key, out data)) return data;
                string dir = Path.GetFullPath(Path.Combine(contentDir, "books", key));
                if (!dir.StartsWith(contentDir + Path.DirectorySeparatorChar) || !Directory.Exists(dir)) return null;
                using (var stream = new MemoryStream())
                {
                    using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
                    {
                        foreach (var path in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                        {
                            archive.CreateEntryFromFile(path, Path.GetRelativePath(dir, path).Replace('\\', '/'));
                        }
                    }
                    data = stream.ToArray();
                }
                zips[key] = data;
                return data;
            }
        }

        static void WriteCbor(CborWriter writer, JsonNode node)
        {
            if (node == null)
            {
                writer.WriteNull();
            }
            else if (node is JsonObject)
            {
                var map = (JsonObject)node;
                writer.WriteStartMap(map.Count);
                foreach (var pair in map)
                {
                    writer.WriteTextString(pair.Key);
                    WriteCbor(writer, pair.Value);
                }
                writer.WriteEndMap();
            }
            else if (node is JsonArray)
            {
                var array = (JsonArray)node;
                writer.WriteStartArray(array.Count);
                foreach (var item in array) WriteCbor(writer, item);
                writer.WriteEndArray();
            }
            else
            {
                var value = node.AsValue();
                long number;
                switch (value.GetValueKind())
                {
                    case JsonValueKind.String: writer.WriteTextString(value.GetValue<string>()); break;
                    case JsonValueKind.True: writer.WriteBoolean(true); break;
                    case JsonValueKind.False: writer.WriteBoolean(false); break;
                    case JsonValueKind.Number:
                        if (value.TryGetValue(out number)) writer.WriteInt64(number);
                        else writer.WriteDouble(value.GetValue<double>());
                        break;
                    default: writer.WriteNull(); break;
                }
            }
        }

        static void SendJson(HttpListenerResponse response, int status, JsonNode body)
        {
            Send(response, status, "application/json", Encoding.UTF8.GetBytes(body.ToJsonString()));
        }

        static void Send(HttpListenerResponse response, int status, string type, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = type;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
