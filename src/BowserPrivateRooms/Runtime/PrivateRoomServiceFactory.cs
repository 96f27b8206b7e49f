namespace Bowser.PrivateRooms
{
    using System.Threading;
    using Fidelity.Authentication;
    using UnityEngine;

    /// <summary>
    /// Builds the private room service for a backend base URL; its requests are cancelled with <see cref="cancellationTokenSource"/>
    /// </summary>
    public class PrivateRoomServiceFactory
    {
        public CancellationTokenSource cancellationTokenSource;

        public IPrivateRoomService CreatePrivateRoomService(string baseUrl)
        {
            return new PrivateRoomService(new HttpClient(Debug.unityLogger, cancellationTokenSource), baseUrl);
        }
    }
}
