/*
 * Single toggle to hide or show an object.
 */
namespace Bowser.Core
{
    public interface IHideable
    {
        void Hide(bool hide);
    }

}
