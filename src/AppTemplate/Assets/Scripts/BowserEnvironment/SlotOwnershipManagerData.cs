/*
 * Relays seat-slot requests and leave notices over a Photon view and reports ownership changes of
 * that view. Each send method broadcasts an RPC to every client, the sender included. Each
 * client's matching handler then passes the group, the slot and the sender's actor number to
 * whatever callback is assigned. RegisterOwnerChangeListener keeps a single callback and
 * subscribes this component to the view, so OnOwnerChange can forward the new owner's actor
 * number. Stop removes that subscription, stops the observable proxy and clears all three
 * callbacks.
 */
using System;
using Photon.Pun;
using UnityEngine;

namespace Bowser.SeatSystem {
	public class SlotOwnershipManagerData : MonoBehaviour, ISlotOwnershipManagerData, IOnPhotonViewOwnerChange, IPhotonViewCallback {
	
		[Header("References")]
		public PhotonView photonView;
		public PhotonObservableProxy observableProxy;

		[Header("Settings")]
		public float requestCooldownTime = 2f;
		public bool enableSlotsHopping;
		
		[Header("Debug")]
		public bool debugDenyAllRequests;
		
		private Action<int> onNewOwner;
		
		
		public bool LocalClientIsNetworkOwner => photonView.IsMine;
		public PhotonObservableProxy ObservableProxy => observableProxy;
		public Action<int, int, int> OnSlotRequestRPC { get; set; }
		public Action<int, int, int> OnLeaveSlotRPC { get; set; }
		public float RequestCooldownTime => requestCooldownTime;
		public bool EnableSlotsHopping => enableSlotsHopping;
		public bool DebugDenyAllRequests => debugDenyAllRequests;

		public void SendRequestSlotRPC(int groupIndex, int seatIndex) {
			// The RPC name string must match the handler method name below, because Photon looks
			// the handler up by name; RpcTarget.All makes the caller run the handler as well.
			photonView.RPC("BowserRequestSlotRPC", RpcTarget.All,
				groupIndex,
				seatIndex
			);
		}

		public void RegisterNetworkObservable(IPunObservable punObservable) {
			observableProxy.AddTarget(punObservable);
		}

		public void RegisterOwnerChangeListener(Action<int> onNewOwner) {
			// Replaces any earlier callback rather than adding to it.
			this.onNewOwner = onNewOwner;
			photonView.AddCallbackTarget(this);
		}
		
		public void RemoveOwnerChangeListener() {
			photonView.RemoveCallbackTarget(this);
		}
		
		#region RPC
		
		[PunRPC]
		public void BowserRequestSlotRPC(int groupIndex, int slotIndex, PhotonMessageInfo info) {
			if (info.Sender != null) {
				OnSlotRequestRPC?.Invoke(groupIndex, slotIndex, info.Sender.ActorNumber);
			}
		}

		public void SendLeaveSlotRPC(int groupIndex, int slotIndex) {
			photonView.RPC("BowserLeaveSlotRPC", RpcTarget.All,
				groupIndex,
				slotIndex
			);
		}
		
		[PunRPC]
		public void BowserLeaveSlotRPC(int groupIndex, int slotIndex, PhotonMessageInfo info) {
			if (info.Sender != null) {
				OnLeaveSlotRPC?.Invoke(groupIndex, slotIndex, info.Sender.ActorNumber);
			}
		}

		public void OnOwnerChange(Photon.Realtime.Player newOwner, Photon.Realtime.Player previousOwner) {
			onNewOwner?.Invoke(newOwner.ActorNumber);
		}
		
		#endregion

		public void Stop() {
			RemoveOwnerChangeListener();
			observableProxy.Stop();
			
			OnSlotRequestRPC = null;
			OnLeaveSlotRPC = null;
			onNewOwner = null;
		}
	}
}
