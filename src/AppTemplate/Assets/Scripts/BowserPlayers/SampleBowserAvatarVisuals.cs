using Photon.Pun;
using UnityEngine;
using TMPro;

namespace Bowser.Core
{
	/// <summary>
	/// Script example for custom avatar visual logic 
	/// </summary>
	public class SampleBowserAvatarVisuals : IBowserAvatarVisuals, ITalkingPlayerIconDisplay, IHideable
	{
		private readonly SampleBowserAvatarVisualsData data;
		private readonly PlayerManager playerManager;
		
		public SampleBowserAvatarVisuals(SampleBowserAvatarVisualsData visualsData, PlayerManager playerManager) {
			data 		= visualsData;
			this.playerManager = playerManager;
		}

		/// <summary>
		/// called when instantiated via the avatar prefab pool 
		/// </summary>
		public void OnAvatarInstantiated()
		{
			//set local data to the photon owner data 
			int ownerActorID = data.photonView.OwnerActorNr;
			// Name and rank come from the PhotonView owner, so every copy of this avatar shows its
			// owner's data, not the local player's.
			data.nameTag.text  = playerManager.GetPlayerName(ownerActorID);
			data.rankTag.text  = playerManager.GetPlayerRank(ownerActorID).ToString();
			bool isLocal       = IsLocalPlayer();
			// The local player's own name plate stays hidden.
			data.namePlateParent.SetActive(!isLocal);
		}

		private bool IsLocalPlayer()
		{
			// With no room, or in offline mode, every avatar counts as local, so all name plates
			// stay hidden.
			return PhotonNetwork.CurrentRoom == null ||
			       PhotonNetwork.OfflineMode ||
			       data.photonView.IsMine;
		}
		
		/// <summary>
		/// Show that the player has muted someone
		/// </summary>
		/// <param name="muted"></param>
		public void SetMutedIconActive(bool muted) {
		}

		/// <summary>
		/// show that the player is wearing a title
		/// </summary>
		/// <param name="title"></param>
		/// <param name="active"></param>
		public void SetTitle(string title, bool active) {
			// Text is set even when the tag is hidden, so it is ready when the title is activated
			// again.
			data.titleTag.gameObject.SetActive(active);
			data.titleTag.text = title;
		}

		//hand poses
		public void SetBlendHandPose(bool isLeft, HandPoseDefinition handPose, float value) {
		}
		
		public void EnableHeadRenderingOnLocalCamera() {
		}

		public FaceLocalPlayer GetNameTagToRotate() {
			// Always null; this sample has no name tag to rotate.
			return null;
		}

		public void Tick() {
		}

		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
		}

		void ITalkingPlayerIconDisplay.SetTalkingIconActive(bool isActive) {
			
		}

		public void SetHandPose(bool isLeft, HandPoseDefinition handPose) {

		}

		public void OnAvatarReturnedToPool() {
		}

		public void Stop() {
		}

		void IHideable.Hide(bool hide) {
		}
	}
}
