using UnityEngine;

namespace Bowser.Core
{
	/// <summary>
	/// Determines the uses of various layer masks in Bowser, this should be located in every project
	/// </summary>
	[CreateAssetMenu(menuName = "Bowser/Layer Settings")]
	public class LayerSettings : ScriptableObject
	{
		[System.Serializable]
		public struct LayerUsage
		{
			public bool isUsed;

			[TextArea]
			public string description;
		}

		/// <summary>
		/// One entry per Unity layer, 32 in total, where the index is the layer number.
		/// </summary>
		[HideInInspector]
		public LayerUsage[] layerUsages = new LayerUsage[32];

		[Tooltip("Used to determine which layers can be grabbed by the player")]
		public LayerMask grabbablesLayerMask;

		[Tooltip("Layers that the teleport beam hits. Good to ignore grabbable and internal player layers so it doesn't get stuck.")]
		public LayerMask teleportBeamLayerMask;
	}
}
