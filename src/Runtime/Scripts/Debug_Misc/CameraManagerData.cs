/*
 * Inspector-set camera references plus seated and standing camera heights.
 */
namespace Bowser
{
	using UnityEngine;

	public class CameraManagerData: MonoBehaviour
	{
		public Camera mainCamera;
		public float seatedOffset = 0.27f;
		public float standingOffset;
		public GameObject gameCameraOffset;
	}
}
