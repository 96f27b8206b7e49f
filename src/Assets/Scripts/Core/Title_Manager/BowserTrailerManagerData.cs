/*
 * Inspector settings for a trailer camera: a camera prefab, which tracked devices to smooth and
 * over what time, and keys and speeds for a free-moving camera whose field of view and base speed
 * can be adjusted.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bowser
{
    public class BowserTrailerManagerData : MonoBehaviour
    {
        public Camera trailerCameraPrefab;
        public List<RGXR_Device> devicesToSmooth;
        public bool trailerMode;

        public float smoothTime;

        public bool freeModeCamera;
        public KeyCode freeMode = KeyCode.G;
        public KeyCode increaseFov = KeyCode.K;
        public KeyCode decreaseFov = KeyCode.Comma;
        public float tweakSpeedFov = 1f;
        public KeyCode increaseBaseSpeed = KeyCode.N;
        public KeyCode decreaseBaseSpeed = KeyCode.M;
        public float tweakBaseSpeed = 1f;
        public float mouseSpeed;
        public float controllerRotationSpeed;
        public float movementSpeed;
        public float movementSpeedMultiplier;
        public float movementSpeedLowerMultiplier;
    } 
}
