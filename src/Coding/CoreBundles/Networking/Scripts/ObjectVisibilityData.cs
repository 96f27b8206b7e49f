using InspectorToolkit;
using System;
using UnityEngine;

namespace Bowser
{
    // This class does not contain any logic. Its sole purpose is to act as a holder for all properties used by all
    // targeting components. - See GrabController.cs
    public class ObjectVisibilityData : MonoBehaviour
    {
        private void Reset()
        {
        }

        public Renderer targetRenderer;
        public Transform targetTransform;

        [Header("Settings")]
        public bool requireRendererVisible = false;
        public bool requireUnderDistance = false;
        /// <summary>
        /// The handler compares squared distances, so the default of 5 is tested as a squared
        /// offset under 25.
        /// </summary>
        public float underDistanceThreshold = 5f;
        public bool enableDistanceTimeInterval = false;
        [ConditionalField(nameof(enableDistanceTimeInterval), false)]
        public float distanceTimeInterval = 1f; // Used to determine how often distance required objects should be updated.
        public bool forceUpdateIfInFocus = false; // If the user is pointing directly at the object, the object will still be checked last frame.

        [Header("Debug")]
        public bool forceFail = false;
        public bool forceSuccess = false;
        [NonSerialized]
        public bool isInFocus = false; // Simply forwarding a boolean based on whether the user is focussing on an object, for simplicity. - See GrabbableObject.cs.
        /// <summary>
        /// The handler's Tick rewrites these flags. They are not serialized, so they start false
        /// after load.
        /// </summary>
        [NonSerialized]
        public bool passVisibilityCheck = false;
        [NonSerialized]
        public bool passDistanceCheck = false;
        [NonSerialized]
        public bool passAllChecks = false;
    }
}
