/*
 * Both is an alias sharing BothHands' value of zero.
 */
namespace Bowser.Core
{
    public enum CanBeGrabbedBy
    {
        BothHands,
        Both = BothHands,
        LeftHandOnly,
        RightHandOnly
    }
}
