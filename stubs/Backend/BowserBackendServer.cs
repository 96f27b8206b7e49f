// Stand-in for the Bowser backend: a small HTTP server on 127.0.0.1 that keeps its state in memory.
//   POST /private-rooms          {"floor":1,"customId":null} -> {"accessCode":"12345","photonRoomId":"..."}
//                                (a custom id that already has a room answers that room)
//   GET  /private-rooms/{code}   -> the room with that access code, 404 when unknown
//   POST   /userBlocks/secure    {"sourceUserId":"a","targetUserId":"b","type":"block"} stores that block once
//   DELETE /userBlocks/secure    (same body) removes it
//   GET    /userBlocks/secure?source_user_id=a -> {"blockedUsers":["b",...]}, the targets of a's "block" entries
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Bowser.Backend
{
    public class BowserBackendServer : IDisposable
    {
        private class PrivateRoomRecord
        {
            public string accessCode { get; set; }
            public string photonRoomId { get; set; }
            public int floor { get; set; }
            public string customId { get; set; }
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, PrivateRoomRecord> roomsByCode = new Dictionary<string, PrivateRoomRecord>();
        private readonly Random random = new Random();
        private readonly List<(string source, string target, string type)> blocks = new List<(string, string, string)>();

        public string BaseUrl { get; }

        /// <summary>The Authorization header of the last request, null when it had none.</summary>
        public string LastAuthorization { get; private set; }

        /// <summary>The targets that user sourceUserId has blocked (entries of type "block"), in the order stored.</summary>
        public List<string> BlocksOf(string sourceUserId)
        {
            lock (blocks) return blocks.Where(b => b.source == sourceUserId && b.type == "block").Select(b => b.target).ToList();
        }

        public BowserBackendServer(int port = 0)
        {
            if (port == 0) port = FreePort();
            BaseUrl = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(Serve);
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Reply(context, 500, JsonSerializer.Serialize(new { error = e.Message }));
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            string method = context.Request.HttpMethod;
            LastAuthorization = context.Request.Headers["Authorization"];
            if (path.Length == 2 && path[0] == "userBlocks" && path[1] == "secure")
            {
                HandleBlocks(context, method);
            }
            else if (path.Length == 1 && path[0] == "private-rooms" && method == "POST")
            {
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                PrivateRoomRecord request = JsonSerializer.Deserialize<PrivateRoomRecord>(body);
                Reply(context, 200, JsonSerializer.Serialize(CreateRoom(request.floor, request.customId)));
            }
            else if (path.Length == 2 && path[0] == "private-rooms" && method == "GET")
            {
                PrivateRoomRecord room;
                lock (roomsByCode) roomsByCode.TryGetValue(path[1], out room);
                if (room == null) Reply(context, 404, JsonSerializer.Serialize(new { error = $"no private room with code {path[1]}" }));
                else Reply(context, 200, JsonSerializer.Serialize(room));
            }
            else
            {
                Reply(context, 404, JsonSerializer.Serialize(new { error = "not found" }));
            }
        }

        private void HandleBlocks(HttpListenerContext context, string method)
        {
            if (method == "GET")
            {
                string source = context.Request.QueryString["source_user_id"];
                Reply(context, 200, JsonSerializer.Serialize(new { blockedUsers = BlocksOf(source) }));
                return;
            }
            if (method != "POST" && method != "DELETE")
            {
                Reply(context, 405, JsonSerializer.Serialize(new { error = $"{method} not allowed" }));
                return;
            }
            JsonElement body = JsonDocument.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()).RootElement;
            (string, string, string) block = (Text(body, "sourceUserId"), Text(body, "targetUserId"), Text(body, "type"));
            if (string.IsNullOrEmpty(block.Item1) || string.IsNullOrEmpty(block.Item2))
            {
                Reply(context, 400, JsonSerializer.Serialize(new { error = "sourceUserId and targetUserId are needed" }));
                return;
            }
            lock (blocks)
            {
                if (method == "DELETE") blocks.Remove(block);
                else if (!blocks.Contains(block)) blocks.Add(block);
            }
            Reply(context, 200, "{}");
        }

        private static string Text(JsonElement body, string name) =>
            body.ValueKind == JsonValueKind.Object && body.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

        private PrivateRoomRecord CreateRoom(int floor, string customId)
        {
            lock (roomsByCode)
            {
                if (!string.IsNullOrEmpty(customId))
                {
                    foreach (PrivateRoomRecord existing in roomsByCode.Values)
                    {
                        if (existing.customId == customId) return existing;
                    }
                }
                string code;
                do
                {
                    code = random.Next(0, 100000).ToString("D5");
                } while (roomsByCode.ContainsKey(code));
                PrivateRoomRecord room = new PrivateRoomRecord
                {
                    accessCode = code,
                    photonRoomId = $"private_{floor}_{Guid.NewGuid():N}",
                    floor = floor,
                    customId = customId
                };
                roomsByCode[code] = room;
                return room;
            }
        }

        private static void Reply(HttpListenerContext context, int status, string json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            if (listener.IsListening) listener.Stop();
            listener.Close();
        }
    }
}
