/*
 * Callbacks for pooled object instantiate, destroy and unload events.
 */
namespace Bowser.Core
{
    public interface IBowserPhotonPrefabPoolListener
    {
        void OnPoolInstantiate();
        void OnPoolDestroy();
        void OnPoolUnload();
    }
}
