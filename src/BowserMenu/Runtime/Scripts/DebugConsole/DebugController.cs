/*
 * Toggles an in-world debug menu from a controller or keyboard shortcut. The constructor sets up
 * the camera, the raycast pointer and the input module for VR or mouse, builds the menu with a
 * close callback that turns debugging off, and starts hidden. Tick polls the toggle input and
 * drives the pointer and menu only while the menu is shown.
 */
using Bowser;

namespace Bowser
{
	using UnityEngine;
	using static WorldRaycastInputModule;

	/// <summary>
	/// Enables debugging by simultaneously pressing left and right joystick for XR or Left Control + D key on desktop 
	/// </summary>
	public class DebugController
	{
		public DebugMenu DebugMenu { get; private set; }

		private bool debuggingAllowed;
		private bool debuggingEnabled;
		private bool bothJoysticksPressed;
		private bool prevJoystickPressed;
		private DebugControllerData data;
		private RaycastPointer raycastPointer;
		private Camera camera;
		private bool vrEnabled;

		public DebugController(DebugControllerData data, Transform xrRig)
		{
			debuggingAllowed = true;
			debuggingAllowed = false;
			this.data = data;
			camera = Camera.main;
			vrEnabled = BowserApplication.VREnabled;

			// Outside VR the camera renders to the flat screen with an 80 degree field of view.
			if (!vrEnabled)
			{
				camera.stereoTargetEye = StereoTargetEyeMask.None;
				camera.fieldOfView = 80;
			}

			// If the debug Host Updater exists, it is destroyed
			var updater = GameObject.Find("[Debug Updater]");
			if (updater != null)
			{
				GameObject.Destroy(updater);
			}

			raycastPointer = new RaycastPointer(vrEnabled, data.pointerData, camera);

			DebugMenu = new DebugMenu(data.debugMenuData, xrRig, camera, () => SetDebuggingEnabled(false), vrEnabled);

			if (vrEnabled)
			{
				data.inputModule.Setup(InputType.XR, data.pointerData);
			}
			else
			{
				data.inputModule.Setup(InputType.Mouse, data.pointerData);
			}

			SetDebuggingEnabled(false);
		}

		public void Tick()
		{
			if (!debuggingAllowed)
			{
				return;
			}

			var keyboard = UnityEngine.InputSystem.Keyboard.current;

			// Toggles on the frame both joysticks become pressed, not while they stay held, or
			// when the activation key goes down this frame with Left Control held.
			if ((bothJoysticksPressed && bothJoysticksPressed != prevJoystickPressed) ||
			    ((keyboard != null) && keyboard[data.keyboardActivationButton].wasPressedThisFrame && (keyboard[UnityEngine.InputSystem.Key.LeftCtrl].isPressed)))
			{
				SetDebuggingEnabled(!debuggingEnabled);
			}

			prevJoystickPressed = bothJoysticksPressed;

			if (debuggingEnabled)
			{
				raycastPointer.Tick();
				DebugMenu.Tick();
			}
		}

		/// <summary>
		/// Shows or hides the whole debug object; showing also moves the menu in front of the
		/// player, so DebugMenu must already exist.
		/// </summary>
		public void SetDebuggingEnabled(bool enabled)
		{
			debuggingEnabled = enabled;
			data.gameObject.SetActive(debuggingEnabled);

			if (debuggingEnabled)
			{
				DebugMenu.PlaceInFrontOfPlayer();
			}
		}
	}
}
