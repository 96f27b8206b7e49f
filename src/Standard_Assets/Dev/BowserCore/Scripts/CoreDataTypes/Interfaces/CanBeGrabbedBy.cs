namespace Bowser.Core
{
    public enum CanBeGrabbedBy
    {
        BothHands,
        LeftHandOnly,
        RightHandOnly
    }
}
