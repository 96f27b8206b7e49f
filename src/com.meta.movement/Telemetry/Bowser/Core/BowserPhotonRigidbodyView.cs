using Photon.Pun;
using UnityEngine;

namespace Bowser.Core
{
	/// <summary>
	/// Component base rigidbody syncing with Photon, cheaper alternative to using Photon's PhotonRigidbodyView which doesn't use interpolation or predictive forward projection
	/// </summary>
	[HelpURL("https://doc.photonengine.com/en-us/pun/v2/gameplay/synchronization-and-state")]
	public class BowserPhotonRigidbodyView : MonoBehaviour, IPunObservable
	{
		// at some greater distance ( in meters ) we just teleport as its going to get wonky no matter what
		public float teleportIfDistanceGreaterThan = 3f;

		[SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("m_PhotonView")]
		private PhotonView photonView;

		[Header("Teleport")]
		public bool teleportEnabled;

		public bool forceLocalPhysicsOverriden;

		private Rigidbody myRigidbody;

		private Vector3 networkPosition;
		private float distance;

		private Quaternion networkRotation;
		private float angle;
		private bool firstTake;

		private void Awake() {
			this.myRigidbody = GetComponent<Rigidbody>();
			// Starting the network values at the current pose keeps the teleport check from firing
			// before the first packet.
			this.networkPosition = this.myRigidbody.position;
			this.networkRotation = this.myRigidbody.rotation;
		}

		private void OnEnable()
		{
			// Re-enabling makes the next packet count as a first sync again.
			this.firstTake = true;
		}

		private void OnDisable()
		{
			// Disabling leaves the body with the owner-side kinematic setting.
			SetRigidbodyKinematic(forceLocalPhysicsOverriden);
		}

		void FixedUpdate()
		{
			// The owner is kinematic only when forceLocalPhysicsOverriden is set.
			if(photonView.IsMine)
			{
				// clients control this locally
				SetRigidbodyKinematic(forceLocalPhysicsOverriden);
				return;
			}

			// non owner is kinematic, since the data is synched only from the owner
			SetRigidbodyKinematic(true);

			// current position
			Vector3 rbPosition = this.myRigidbody.position;
			Quaternion rbRotation = this.myRigidbody.rotation;

			// if teleport is enabled and remote player is too far away, teleport the object
			if( teleportEnabled &&
				(Vector3.SqrMagnitude(rbPosition - networkPosition) > (teleportIfDistanceGreaterThan * teleportIfDistanceGreaterThan)) )
			{
				// The check compares squares, so the 3 m default means a squared distance above 9.
				rbPosition = networkPosition;
				rbRotation = networkRotation;
			}
			else
			{
				// move towards these values linearly
				float fraction = 1.0f / PhotonNetwork.SerializationRate;
				// distance is measured when a packet arrives, so each fixed step moves a constant
				// 1/SerializationRate of it. At rate 10 the gap closes in 10 fixed steps.
				rbPosition = Vector3.MoveTowards(rbPosition, this.networkPosition, distance * fraction);
				rbRotation = Quaternion.RotateTowards(rbRotation, this.networkRotation, angle * fraction);
			}

			myRigidbody.position = rbPosition;
			myRigidbody.rotation = rbRotation;
		}

		private void SetRigidbodyKinematic(bool isKinematic)
		{
			myRigidbody.isKinematic = isKinematic;
		}

		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			if (stream.IsWriting)
			{
				// We own this player: send the others our data
				this.networkPosition = this.myRigidbody.position;
				this.networkRotation = this.myRigidbody.rotation;

				// The write order, position then rotation, must match the read order below.
				stream.SendNext(this.networkPosition);
				stream.SendNext(this.networkRotation);
			}
			else
			{
				// Network player, receive data
				this.networkPosition = (Vector3)stream.ReceiveNext();
				this.networkRotation = (Quaternion)stream.ReceiveNext();

				// if its the first sync, skip interpolation since it'll be off
				if (this.firstTake)
				{
					// The first packet sets zero step sizes, so the body only starts moving with
					// the second packet unless it teleports.
					distance = 0.0f;
					angle = 0.0f;
					this.firstTake = false;
				}
				else
				{
					// update how far and how many degrees we have to rotate frame to frame to get to the target since it has to interpolate 
					distance = Vector3.Distance(myRigidbody.position, this.networkPosition);
					angle = Quaternion.Angle(myRigidbody.rotation, this.networkRotation);
				}
			}
		}
	}
}
