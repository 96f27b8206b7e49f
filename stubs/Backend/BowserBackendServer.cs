// Stand-in for the Bowser backend: a small HTTP server on 127.0.0.1 that keeps its state in memory.
//   POST /private-rooms          {"floor":1,"customId":null} -> {"accessCode":"12345","photonRoomId":"..."}
//                                (a custom id that already has a room answers that room)
//   GET  /private-rooms/{code}   -> the room with that access code, 404 when unknown
using System;
using System.Collections.Generic;
using System.IO;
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

        public string BaseUrl { get; }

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
            if (path.Length == 1 && path[0] == "private-rooms" && method == "POST")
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
            listener.Stop();
            listener.Close();
        }
    }
}
