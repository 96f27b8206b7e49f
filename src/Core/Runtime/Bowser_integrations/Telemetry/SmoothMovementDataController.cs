/*
 * Applies user-facing movement options to a shared SmoothMovementData component, which
 * SmoothMovement picks up on its next tick. Speed presets first look for a matching entry in the
 * optional SmoothMovementSettings asset and fall back to built-in values; the other setters copy
 * their argument into the data as given.
 */
namespace Bowser
{
    public class SmoothMovementDataController
    {
        private SmoothMovementData data;

        public SmoothMovementDataController(SmoothMovementData data)
        {
            this.data = data;
        }

        /// <summary>
        /// The first entry whose setting matches wins and later duplicates are ignored. Example:
        /// Medium with no matching entry gives 1.5 forward and 1.2 back.
        /// </summary>
        public void SetMovementSpeed(SmoothMovementData.SpeedSetting speedSetting)
        {
            // Override with game settings
            if (data.gameIntegrationSettings != null)
            {
                foreach (SmoothMovementSettings.SpeedSetting gameSpeedSetting in data.gameIntegrationSettings.speedSettings)
                {
                    if (gameSpeedSetting.setting == speedSetting)
                    {
                        data.moveForwardSpeed = gameSpeedSetting.forwardSpeed;
                        data.moveBackSpeed = gameSpeedSetting.backwardSpeed;
                        return;
                    }
                }
            }

            // Apply your presets
            switch (speedSetting)
            {
                case SmoothMovementData.SpeedSetting.Slow:
                // Values outside the enum take the Slow speeds.
                default: // Default value moves you at a reasonable default
                    data.moveForwardSpeed = 0.9f;
                    data.moveBackSpeed = 0.6f;
                    break;
                case SmoothMovementData.SpeedSetting.Medium:
                    data.moveForwardSpeed = 1.5f;
                    data.moveBackSpeed = 1.2f;
                    break;
                case SmoothMovementData.SpeedSetting.Fast:
                    data.moveForwardSpeed = 2.5f;
                    data.moveBackSpeed = 2f;
                    break;
                case SmoothMovementData.SpeedSetting.VeryFast:
                    data.moveForwardSpeed = 5f;
                    data.moveBackSpeed = 4f;
                    break;
            }
        }

        /// <summary>
        /// One angle serves both turn modes: degrees per snap and degrees per second.
        /// </summary>
        public void SetTurnSpeed(SmoothMovementData.TurnSpeedSetting speedSetting) 
        {
            int turnAngle = SmoothMovementData.GetTurnAngle(speedSetting);
            data.turnFreeAngle = turnAngle;
            data.turnSnapAngle = turnAngle;
        }

        /// <summary>
        /// Stores any TurnType as given; Off makes SmoothMovement skip turning.
        /// </summary>
        public void SetSnapTurnEnabled(SmoothMovementData.TurnType turnType)
        {
            data.turnType = turnType;
        }

        public void SetControllerMode(SmoothMovementData.FixedInputControllerMode fixedInputControllerMode)
        {
            data.fixedInputControllerMode = fixedInputControllerMode;
        }

        public void SetSmoothMovementType(SmoothMovementData.MoveType moveType)
        {
            data.moveType = moveType;
        }
    }
}
