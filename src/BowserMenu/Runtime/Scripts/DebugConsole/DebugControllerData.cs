using Bowser;

namespace Bowser
{
	using UnityEngine;

	/// <summary>
	/// Enables debugging by simultaneously pressing left and right joystick for XR or Left Control + D key on desktop
	/// </summary>
	public class DebugControllerData : MonoBehaviour
	{
		/// <summary>
		/// Pressed while Left Control is held; Left Control itself is fixed in
		/// DebugController.Tick.
		/// </summary>
		[Header("Desktop Activation (+ Left control)")] public UnityEngine.InputSystem.Key keyboardActivationButton = UnityEngine.InputSystem.Key.D;

		[Header("XR Activation")]
		[Tooltip("Both these buttons must be pressed to enable/disable ")]
		public string primaryActivationButton = "Rift_Right_ThumbPress"; //Physically the left button

		public string secondaryActivationButton = "Rift_Left_ThumbPress"; //Physically the right button

		/// <summary>
		/// Passed to both RaycastPointer and the input module setup, so both share one pointer.
		/// </summary>
		[Header("References")] public RaycastPointerData pointerData;
		public WorldRaycastInputModule inputModule;
		public DebugMenuData debugMenuData;
	}
}
