using Photon.Pun;
using UnityEngine;

namespace Bowser.Core
{
	/// <summary>
	/// Component based on Photon's own PhotonTransformView, with lag adjustment, optional teleporting when too far away
	/// and optional synchronization of run time changes to which values get sent
	/// </summary>
	[HelpURL("https://doc.photonengine.com/en-us/pun/v2/gameplay/synchronization-and-state")]
	public class BowserPhotonTransformView : MonoBehaviour, IPunObservable
	{
		/// <summary>
		/// The gap to the target, measured when the last packet arrived. Update moves a fixed share
		/// of it each frame.
		/// </summary>
		private float distance;
		private float angle;

		[SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("m_PhotonView")]
		private PhotonView photonView;

		// these are exposed so we can override things if needed, for example grabbables
		[UnityEngine.Serialization.FormerlySerializedAs("m_SynchronizePosition")]
		public bool synchronizePosition = true;
		[UnityEngine.Serialization.FormerlySerializedAs("m_SynchronizeRotation")]
		public bool synchronizeRotation = true;
		/// <summary>
		/// Scale is never part of the runtime flags, so both ends must agree on this value.
		/// </summary>
		[UnityEngine.Serialization.FormerlySerializedAs("m_SynchronizeScale")]
		public bool synchronizeScale;

		[Tooltip("Should run time changes of sending/receiving synchronized positions and rotations be allowed?")]
		public bool allowRunTimeSyncChanges;

		// how fast we're going to move the remote directly towards the remote target
		public float serializationPositionFactor = 1f;
		public float serializationRotationFactor = 1f;

		[Header("Lag Adjustment")]
		// whether to adjust the network rigidbody's position based on the calculated lag
		public bool enablePositionLagAdjustment = true;
		// at some greater distance ( in meters ) we just teleport as its going to get wonky no matter what
		public float teleportIfDistanceGreaterThan = 3f;

		[Header("Teleport")]
		public bool teleportEnabled;

		[Header("Debug")]
		public bool debugSerialization;

		private Vector3 direction;
		private Vector3 networkPositionLagAdjusted;
		private Vector3 networkPosition;
		private Vector3 storedPosition;
		private Quaternion networkRotation;
		private bool firstTake;

		public void Awake()
		{
			// Seeds the first direction sent as the movement since Awake.
			this.storedPosition = transform.position;
			this.networkPositionLagAdjusted = Vector3.zero;
			this.networkRotation = Quaternion.identity;
		}

		private void OnEnable()
		{
			this.firstTake = true;
		}

		public void Update()
		{
			// Non-owners wait for the first packet, which also snaps the pose.
			if (photonView.IsMine == false && !firstTake)
			{
				var myTransform = this.transform;

				// our current updated position
				Vector3 iterativePosition = myTransform.position;

				// if teleport is enabled and remote player is too far away, teleport the object
				if(	teleportEnabled &&
					(Vector3.SqrMagnitude(myTransform.position - this.networkPosition) > (teleportIfDistanceGreaterThan * teleportIfDistanceGreaterThan) ))
				{
					myTransform.SetPositionAndRotation(this.networkPosition, this.networkRotation);
					// Zeroing the steps stops further interpolation until the next packet arrives.
					this.distance = 0f;
					this.angle = 0f;
				}
				else
				{
					// move towards these values linearly
					float fractionPos = serializationPositionFactor / PhotonNetwork.SerializationRate;
					// With factor 1 and SerializationRate 10, each frame moves a tenth of the
					// measured gap, so the target is reached after 10 frames.
					iterativePosition = Vector3.MoveTowards(iterativePosition, enablePositionLagAdjustment  ? this.networkPositionLagAdjusted : this.networkPosition, this.distance * fractionPos);
					float fractionAng = serializationRotationFactor / PhotonNetwork.SerializationRate;
					Quaternion iterativeRotation = Quaternion.RotateTowards(myTransform.rotation, this.networkRotation, this.angle * fractionAng);
					myTransform.SetPositionAndRotation(iterativePosition, iterativeRotation);
				}

			}
		}

		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			if(debugSerialization)
			{
				Debug.Log($"[BowserPhotonTransformView {photonView.ViewID}] OnPhotonSerializeView, isWriting {stream.IsWriting}, isMine {photonView.IsMine}");
			}

			var myTransform = this.transform;

			if (stream.IsWriting)
			{
				// Write
				if(allowRunTimeSyncChanges)
				{
					// update stream with state
					stream.SendNext(synchronizePosition);
					stream.SendNext(synchronizeRotation);
				}

				// Every read below must mirror this write order: optional flags, position and
				// direction, rotation, then scale.
				if (synchronizePosition)
				{
					Vector3 pos = myTransform.position;
					// direction is the displacement since the previous send, not a per-second
					// velocity.
					direction = pos - storedPosition;
					storedPosition = pos;

					stream.SendNext(pos);
					stream.SendNext(direction);
				}

				if (synchronizeRotation)
				{
					stream.SendNext(myTransform.rotation);
				}

				if (synchronizeScale)
				{
					stream.SendNext(myTransform.localScale);
				}
			}
			else
			{
				// Read
				// receive runtime changes to the sync state!
				if (allowRunTimeSyncChanges)
				{
					// update the settings on the receiving player and myself with these synchronized values
					synchronizePosition = (bool)stream.ReceiveNext();
					// The received flags apply to the rest of this same packet.
					// allowRunTimeSyncChanges must match on both ends, or every later read takes
					// the wrong value.
					synchronizeRotation = (bool)stream.ReceiveNext();
				}

				if (synchronizePosition)
				{
					this.networkPosition = (Vector3)stream.ReceiveNext();
					this.direction = (Vector3)stream.ReceiveNext();

					if(debugSerialization)
						Debug.Log($"[BowserPhotonTransformView {photonView.ViewID}] received position {this.networkPosition} for game object {gameObject.name}, is first take {firstTake}");

					if (firstTake)
					{
						// if its our first take, just snap up to the most recent position
						networkPositionLagAdjusted = networkPosition;
						// Snapping with distance 0 means no interpolation runs toward a target
						// from before the first packet.
						myTransform.position = this.networkPositionLagAdjusted;
						this.distance = 0;
					}
					else
					{
						// the network rigidbodies position is shifted by the velocity times the time its been since last updated
						float timePassedFromPacketSent = Mathf.Abs((float)(PhotonNetwork.Time - info.SentServerTime));

						// Mathf.Abs keeps the elapsed time non-negative. For example, direction
						// (0.1, 0, 0) with 0.2 s elapsed shifts the target 0.02 m along x.
						networkPositionLagAdjusted = networkPosition + (direction * timePassedFromPacketSent);

						// get the distance between current position and networkPos
						this.distance = Vector3.Distance(myTransform.position, networkPositionLagAdjusted);
					}
				}

				if (synchronizeRotation)
				{
					networkRotation = (Quaternion)stream.ReceiveNext();

					if (firstTake)
					{
						this.angle = 0f;
						myTransform.rotation = networkRotation;
					}
					else
					{
						// get the difference in rotation between current userRotation and networkRotation
						this.angle = Quaternion.Angle(myTransform.rotation, networkRotation);
					}
				}

				if (synchronizeScale)
				{
					myTransform.localScale = (Vector3)stream.ReceiveNext();
				}

				// Cleared only after every block, so position and rotation both see the same
				// first-take state within one packet.
				if (firstTake)
				{
					firstTake = false;
				}
			}
		}
	}
}
