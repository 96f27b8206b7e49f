using UnityEngine;
using Photon.Pun;
using TMPro;

namespace Bowser.Core {
    
	/// <summary>
	/// Avatar prefabs should override this class 
	/// </summary>
	public abstract class BowserAvatarVisualsData : MonoBehaviour
	{
		[Header("References")]
		public PhotonView photonView;
		[Header("Name Tag")]
		public GameObject namePlateParent; // avatar name tag parent that gets activated remotely 
		public TextMeshPro nameTag; // the display name of the player 
		public TextMeshPro titleTag; // specifies titles that the player might have 
		public TextMeshPro rankTag; // the player level or a number that the player can show other players to make it easier to group up 
		
		/// <summary>
		/// Not serialized, so these are never saved with the prefab and must be filled in at
		/// runtime.
		/// </summary>
		[System.NonSerialized] public Renderer[] avatarRenderers;
		[System.NonSerialized] public Collider[] avatarColliders;
	}
}
