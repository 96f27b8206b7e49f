/*
 * Accepts one grabbable's data for registration with a handler.
 */
namespace Bowser.Core
{
    public interface IRegisterGrabbable
    {
        void RegisterGrabbableInstance(GrabbableData grabbableData);
    }
}
