// Stand-in for the Input System's keyboard (UnityEngine.InputSystem): no keyboard is connected here, so
// Keyboard.current is null unless the host part sets one, whose keys it presses.
namespace UnityEngine.InputSystem
{
    public class KeyControl
    {
        /// <summary>Host part: whether the key is held.</summary>
        public bool isPressed { get; set; }
    }

    public class Keyboard
    {
        public static Keyboard current { get; set; }

        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl ctrlKey { get; } = new KeyControl();
        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
    }
}
