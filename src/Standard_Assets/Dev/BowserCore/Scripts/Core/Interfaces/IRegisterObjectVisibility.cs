/*
 * Registers object visibility data with whatever implements it.
 */
namespace Bowser
{
    public interface IRegisterObjectVisibility
    {
        void Register(ObjectVisibilityData objectVisibilityData);
    }
}
