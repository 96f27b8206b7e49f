// Stand-in for the Input System's keyboard (UnityEngine.InputSystem): no keyboard is connected here, so
// Keyboard.current is null unless the host part sets one, whose keys it presses.
namespace UnityEngine.InputSystem
{
    public enum Key { None, Space, A, D, LeftCtrl }

    public class KeyControl
    {
        private bool pressed;
        private int pressedInFrame = -1;

        /// <summary>Host part: whether the key is held; pressing it between two frames counts for the next one.</summary>
        public bool isPressed
        {
            get => pressed;
            set
            {
                if (value && !pressed) pressedInFrame = Time.frameCount + 1;
                pressed = value;
            }
        }

        public bool wasPressedThisFrame => pressed && pressedInFrame == Time.frameCount;
    }

    public class Keyboard
    {
        public static Keyboard current { get; set; }

        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl ctrlKey { get; } = new KeyControl();
        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();

        /// <summary>
        /// LeftCtrl gives ctrlKey here; the Input System has a separate leftCtrlKey for it.
        /// </summary>
        public KeyControl this[Key key] => key == Key.Space ? spaceKey : key == Key.A ? aKey : key == Key.D ? dKey : key == Key.LeftCtrl ? ctrlKey : null;
    }
}
