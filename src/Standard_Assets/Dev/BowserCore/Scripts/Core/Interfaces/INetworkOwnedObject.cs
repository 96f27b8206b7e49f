/*
 * Reports whether the local client owns this networked object.
 */
namespace Bowser.Core
{
    public interface INetworkOwnedObject
    {
        bool IsMine { get;  }
    }
}
