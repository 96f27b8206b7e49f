/*
 * Two performance tiers; Level0 is the default zero value.
 */
namespace Bowser.Core
{
    public enum PerformanceLevel
    {
        Level0,
        Level1
    }
}
