/*
 * Holds the constant key name for the standing-mode setting.
 */
namespace Bowser
{
    public class SitStandingSettings
    {
        public const string SitStandingSettingsKey = "Bowser.StandingMode";
    }
}
