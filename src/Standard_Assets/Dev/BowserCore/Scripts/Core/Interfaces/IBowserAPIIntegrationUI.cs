/*
 * UI-facing contract exposing a loading flag and public or private room creation.
 */
using Bowser.Core;

namespace Bowser.GameIntegration
{
    public interface IBowserAPIIntegrationUI
    {
        bool IsLoading { get; }
        void CreatePublicRoom();
        void CreatePrivateRoom();
    }
}
