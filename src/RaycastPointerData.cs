using System;
using UnityEngine;

/// <summary>
/// The debug pointer's scene parts and settings: the pointer, its reticle and line, and the hand inputs that switch
/// hands. - See RaycastPointer.cs
/// </summary>
public class RaycastPointerData : MonoBehaviour
{
    public Transform pointer;
    public Transform reticle;
    public LineRenderer lineRenderer;
    public float rayCastDistance = 10f;
    /// <summary>
    /// Changed at runtime by RaycastPointer when the other hand's input is used.
    /// </summary>
    public bool isLeftHand;

    [Header("Inputs")]
    public string leftHandInput;
    public string rightHandInput;
    public string leftHandTrigger;
    public string rightHandTrigger;

    /// <summary>
    /// Written on every cast by RaycastPointer and not saved with the scene.
    /// </summary>
    [NonSerialized] public Vector2 lastHitScreenPosition;
}
