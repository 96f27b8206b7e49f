/*
 * Shows a debug panel of grab targets ranked by total score, one row per child cell, floating in
 * front of the main camera. Setup must run first: it caches the cells, hides the panel and every
 * cell. UpdateData then sorts the targets, shows the panel and fills one cell per target.
 * UpdateCellData also sets the sideways offset that Update uses to place the panel to the left or
 * right of view. OnDrawGizmos draws the last targets once and then drops them.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bowser.Core
{
	/// <summary>
	/// Widget display that shows the scores of each collider that was hit - really helpful at debugging problems with the hand physics component
	/// </summary>
	public class GrabbablesWidget : MonoBehaviour
	{
		[Header("Labels")]
		public TextMeshProUGUI handednessLabel;

		private List<PlayerHandPhysics.GrabTarget> validCollidersHit;
		private GrabbablesWidgetCell[] dataCells;
		private GrabberData grabberData;
		private Transform widgetTransform;
		private Transform cameraTransform;
		//value in meters of how far to offset hand based
		public float defaultOffset = 1.0f;
		/// <summary>
		/// Set only in UpdateCellData, so it stays zero (panel centred) until a target is shown;
		/// with defaultOffset 1.0 a left hand gives -0.5 m.
		/// </summary>
		private float offset;
		private	bool isLeft;

		public void Setup(GrabberData grabberData)
		{
			this.grabberData = grabberData;
			dataCells = GetComponentsInChildren<GrabbablesWidgetCell>();
			widgetTransform = transform;
			// Camera.main may be missing at setup; UpdatePosition retries the lookup every frame
			// until it finds one.
			cameraTransform = Camera.main?.transform;
			gameObject.SetActive(false);

			foreach(var cell in dataCells)
			{
				cell.gameObject.SetActive(false);
			}
		}

		private void Update()
		{
			UpdatePosition();
		}

		/// <summary>
		/// Sorts the caller's list in place by descending totalScore and keeps a reference to it,
		/// e.g. scores 0.4, 0.9, 0.7 become 0.9, 0.7, 0.4, so the first cell holds the best target.
		/// </summary>
		public void UpdateData(List<PlayerHandPhysics.GrabTarget> grabTargets, bool isLeftHand)
		{
			//sort
			grabTargets.Sort((a, b) => b.totalScore.CompareTo(a.totalScore));

			gameObject.SetActive(true);
			validCollidersHit = grabTargets;
			//cache isleft
			isLeft = isLeftHand;

			for(int i = 0; i < dataCells.Length; i++)
			{
				var cell = dataCells[i];
				// Cells past the target count are hidden: 3 targets with 5 cells hide cells 3 and
				// 4; an empty list hides every cell but leaves the panel visible.
				if(i >= validCollidersHit.Count)
				{
					cell.gameObject.SetActive(false);
				}
				else
				{
					cell.gameObject.SetActive(true);
					var target = validCollidersHit[i];
					UpdateCellData(cell, target, isLeft);
				}
			}
		}

		private void UpdatePosition()
		{
			if(cameraTransform == null)
			{
				cameraTransform = Camera.main?.transform;
				if(cameraTransform == null)
				{
					return;
				}
			}

			Vector3 cameraForward = cameraTransform.forward;
			Vector3 rightScaled = cameraTransform.right * offset;

			// One metre along the camera's forward plus the sideways offset, rotated to face along
			// the camera's forward.
			widgetTransform.SetPositionAndRotation(cameraTransform.position + cameraForward + rightScaled, Quaternion.LookRotation(cameraForward));
		}

		void UpdateCellData(GrabbablesWidgetCell cell, PlayerHandPhysics.GrabTarget target, bool isLeft)
		{
			// Runs once per filled cell with the same hand, so the label and offset get the same
			// values each time.
			handednessLabel.text = isLeft ? "Left Hand" : "Right Hand";
			cell.nameLabel.text = target.grabbableData?.gameObject?.name ?? target.grabTrigger?.gameObject?.name;
			cell.totalScoreLabel.text = $"{target.totalScore:F2}";
			cell.directionScoreLabel.text = $"{target.directionScore:F2}";
			cell.distanceScoreLabel.text = $"{target.distance:F2}|{target.proximityScore:F2}";
			cell.biasLabel.text = $"{target.grabTargetBias}";
			// Green marks the score that was used: direction when usingDistance is false, distance
			// when it is true.
			cell.directionScoreLabel.color = target.usingDistance ? Color.white : Color.green;
			cell.distanceScoreLabel.color = target.usingDistance ? Color.green : Color.white;
			//show on left or right of user
			offset = isLeft ? -defaultOffset / 2 : defaultOffset / 2;
		}

		private void OnDrawGizmos()
		{
			if(validCollidersHit == null) return;

			Vector3 origin = grabberData.transform.position;
			Vector3 forward = grabberData.grabRoot.forward;

			foreach(var target in validCollidersHit)
			{
				Debug.DrawRay(origin, forward, Color.cyan);

				Gizmos.DrawSphere(target.targetPosition, 0.01f);
				Debug.DrawRay(origin, target.targetPosition - origin, Color.white);
			}

			Gizmos.DrawWireSphere(grabberData.transform.position, grabberData.grabRadius);
			// Clearing here means gizmos appear only once after each UpdateData call.
			validCollidersHit = null;
		}
	}
}
