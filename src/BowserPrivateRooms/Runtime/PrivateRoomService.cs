/*
 * Turns room requests into JSON calls on the backend: CreateRoom posts the floor and optional
 * custom id, GetPrivateRoom fetches by the escaped code, and both parse the reply into a
 * PrivateRoom.
 */
namespace Bowser.PrivateRooms
{
    using System;
    using System.Text.Json;
    using System.Threading.Tasks;
    using Fidelity.Authentication;

    /// <summary>
    /// Creates and looks up private rooms over the backend's HTTP API.
    /// A failed call raises <see cref="RequestException"/> with the HTTP status.
    /// </summary>
    public class PrivateRoomService : IPrivateRoomService
    {
        /// <summary>
        /// IncludeFields is needed because PrivateRoom has public fields, which System.Text.Json
        /// skips by default.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };
        private readonly HttpClient httpClient;
        private readonly string baseUrl;

        public PrivateRoomService(HttpClient httpClient, string baseUrl)
        {
            this.httpClient = httpClient;
            // Trimming trailing slashes leaves a single slash when paths are appended; a null
            // baseUrl stays null.
            this.baseUrl = baseUrl?.TrimEnd('/');
        }

        public async Task<PrivateRoom> CreateRoom(int targetFloor, string customId = null)
        {
            string body = JsonSerializer.Serialize(new { floor = targetFloor, customId });
            return JsonSerializer.Deserialize<PrivateRoom>(await httpClient.DoPost($"{baseUrl}/private-rooms", body, null), jsonOptions);
        }

        public async Task<PrivateRoom> GetPrivateRoom(string code)
        {
            string url = $"{baseUrl}/private-rooms/{Uri.EscapeDataString(code)}";
            return JsonSerializer.Deserialize<PrivateRoom>(await httpClient.DoGet(url, null), jsonOptions);
        }
    }
}
