namespace Bowser
{
    /// <summary>
    /// Settings holds all of the variables needed to control integration settings such as volumes
    /// This interface allows for user-made additions.
    ///
    /// Note that the interface also has an empty wrapper around SaveUserSettings as authors may make their own
    /// implementations of IBowserIntegrationSettings with a varied enough use of custom parameters/data that SaveUserSettings
    /// loses its meaning for specific implementations. For example, an author may use a custom database or server
    /// to handle saving user-settings.
    /// </summary>
    public interface IBowserIntegrationSettings
    {
        public float VoiceChatVolume { get; set; } // Voice chat volume
        
        public float SFXVolume{ get; set; }// Sound Effects volume control
        
        public float MusicVolume{ get; set; }// Music volume control
        
        public float MaxChatVolume { get; } // The maximum chat volume amplification for the voice chat interface
        
        public float MaxMusicDBValue { get; } // Max volume controlled with hot swappable audio data
        
        public float MaxSoundDBValue { get; } // Max volume controlled with hot swappable audio data
        
        /// <summary>
        /// Default body for implementers that don't provide one. It is only reached through an
        /// IBowserIntegrationSettings reference, never through a class-typed variable.
        /// </summary>
        public void SaveUserSettings()
        {
            BowserLog.LogWarning("SaveUserSettings has not been implemented by this IBowserIntegrationSettings implementer");
        }
    }

    /// <summary>
    /// MockSettings are useful if the editor is playing without a specific integration being set (e.g. MockConnector in a Unity scene)
    /// Then any demo or tool usage can use defaults for full volume, but only when running in editor
    /// </summary>
    public class MockIntegrationSettings: IBowserIntegrationSettings
    {
        /// <summary>
        /// Every value is 1; get-only auto-properties can only be assigned here in the constructor.
        /// </summary>
        public MockIntegrationSettings()
        {
            VoiceChatVolume = 1;
            SFXVolume = 1;
            MusicVolume = 1;
            MaxChatVolume = 1;
            MaxMusicDBValue = 1;
            MaxSoundDBValue = 1;
        }

        public float VoiceChatVolume { get; set; }
        public float SFXVolume { get; set; }
        public float MusicVolume { get; set; }
        /// <summary>
        /// Get-only, so these values are fixed for the object's lifetime.
        /// </summary>
        public float MaxChatVolume { get; }
        public float MaxMusicDBValue { get; }
        /// <summary>
        /// SaveUserSettings isn't defined here, so calling it on this type logs the not-implemented
        /// warning.
        /// </summary>
        public float MaxSoundDBValue { get; }
    }
}
