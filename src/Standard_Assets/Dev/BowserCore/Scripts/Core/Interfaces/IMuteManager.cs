/*
 * Mute manager contract adding mute events and setters to the muted query; button-press changes
 * raise their own event, chosen by an optional flag that defaults to false.
 */
namespace Bowser.Core
{
    public interface IMuteManager : IPlayerMuted
    {
        public delegate void OnMuteStateChanged(bool muteState);
        public delegate void OnMuteStateChangedFromButtonPress(bool muteState);

        event OnMuteStateChanged onMuteStateChanged;
        event OnMuteStateChangedFromButtonPress onMuteStateChangedFromButtonPress;
        void SetPlayerMuted(int actorNumber, bool isMuted, string muteReason, bool muteStateChangeFromButtonPress = false);
        void SetMuteStateFromPushToTalkSetting(bool muteState, string muteReason);
    }
}
