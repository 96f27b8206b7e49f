/*
 * Standing is zero, so it is the default mode.
 */
namespace Bowser
{
    public enum SitStandingMode
    {
        Standing,
        Sitting
    }
}
