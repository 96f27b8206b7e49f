/*
 * GripOnly is zero, the default for unset fields.
 */
namespace Bowser.Core
{
    public enum GrabInputType
    {
        GripOnly,
        GripAndTrigger
    }
}
