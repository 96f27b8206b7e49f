/*
 * A grab target with no GrabbableData of its own: when it is grabbed, the onGrab callback supplies
 * the GrabbableData to hold, and once Stop clears the callback, OnGrab returns null.
 */
using System;
using UnityEngine;
using InspectorToolkit;

namespace Bowser.Core
{
	public class GrabTriggerData : MonoBehaviour
	{
		public Func<LocalPlayer, GrabbableData> onGrab;
		
		public HighlightData HighlightData;

		public GrabbableData OnGrab(LocalPlayer localPlayer)
		{
			return onGrab?.Invoke(localPlayer);
		}

		public void Stop()
		{
			onGrab = null;
		}

		public GrabInputType grabInput = GrabInputType.GripAndTrigger;
		public bool distanceGrabEnabled = true;

		[ConditionalField("distanceGrabEnabled", false)]
		public float maxDistanceGrab = 1.5f;
	}
}
