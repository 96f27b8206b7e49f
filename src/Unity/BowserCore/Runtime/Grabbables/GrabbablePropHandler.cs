/*
 * Registers each GrabbableData listed in the data component with the GrabbableHandler, all at
 * construction, and keeps nothing afterwards.
 */
namespace Bowser
{
    using Core;

    public class GrabbablePropHandler
    {
        public GrabbablePropHandler(GrabbablePropHandlerData data, GrabbableHandler grabbableHandler)
        {
            for (int i = 0; i < data.grabbables.Length; ++i)
            {
                GrabbableData grabbable = data.grabbables[i];
                grabbableHandler.RegisterGrabbableInstance(grabbable);
            }
        }
    }
}
