/*
 * Single callback invoked on unload.
 */
namespace Bowser
{
    public interface IUnloadListener
    {
        void OnUnload();
    }
}
