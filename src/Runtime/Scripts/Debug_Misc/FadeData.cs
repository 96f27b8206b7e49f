using UnityEngine;

/// <summary>
/// The fade's scene settings: the plane put before the main camera and where it sits.
/// </summary>
public class FadeData : MonoBehaviour
{
	public GameObject FadePlanePrefab;
	public Vector3 localPosition;
	public Vector3 localRotation;
}
