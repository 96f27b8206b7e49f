using System;
using UnityEngine;

namespace Bowser
{
	/// <summary>
	/// Defines our default settings for standing and sitting perspective
	/// </summary>
	public class CameraManager
	{
		private CameraManagerData data;
		private Fade fade;
		
		public Camera MainCamera => data.mainCamera;

		/// <summary>
		/// To be listened to if the playspace changed its height camera offset (standing/sitting viewpoint)
		/// </summary>
		public event Action onHeightOffsetChanged;

		public CameraManager(CameraManagerData data, Fade fade)
		{
			this.data = data;
			this.fade = fade;
		}
		
		/// <summary>
		/// Changes the position of the camera to it's standing/sitting perspective
		/// </summary>
		/// <param name="standing">if the player is standing, true; if sitting, false</param>
		public void OnStandingChanged(bool standing)
		{
			// A higher-priority fade already running means the height change is applied at once
			// without a fade.
			if (fade.CanFadeWithPriority(Fade.Priority.Teleport))
			{
				// The offset changes while the screen is fully black, then stays black another
				// FADEOUT_DELAY (0.03 s) before fading back.
				fade.FadeInOut(Fade.Priority.Teleport, () => SetStanding(standing), null, 0, Fade.FADEOUT_DELAY);
			}
			else
			{
				SetStanding(standing);
			}
		}

		private void SetStanding(bool isStanding)
		{
			var localPos = data.gameCameraOffset.transform.localPosition;
			localPos.y = isStanding ? data.standingOffset : data.seatedOffset;
			data.gameCameraOffset.transform.localPosition = localPos;
			// Raised after the new position is written so listeners read the updated height.
			onHeightOffsetChanged?.Invoke();
		}
	}
}
