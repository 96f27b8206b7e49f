/*
 * Describes what the slot ownership logic needs from its networking layer: network owner status, a
 * Photon observable proxy, RPC callbacks and senders for claiming and leaving slots, an owner
 * change hook, a request cooldown, a slot hopping switch, and shutdown.
 */
using System;
using Photon.Pun;

namespace Bowser.SeatSystem
{
    public interface ISlotOwnershipManagerData
    {
        /// <summary>
        /// Has a default body that returns false; while it returns true, OnClaimSlotRequest ignores
        /// every claim.
        /// </summary>
        public bool DebugDenyAllRequests => false;
        public bool LocalClientIsNetworkOwner { get; }
        public PhotonObservableProxy ObservableProxy { get; }
        public Action<int, int, int> OnSlotRequestRPC { get; set; }
        public Action<int, int, int> OnLeaveSlotRPC { get; set; }

        public float RequestCooldownTime { get; }

        public bool EnableSlotsHopping { get; }

        void RegisterNetworkObservable(IPunObservable punObservable);
        void RegisterOwnerChangeListener(Action<int> onNewOwner);
        void RemoveOwnerChangeListener();

        void SendRequestSlotRPC(int groupIndex, int slotIndex);
        void SendLeaveSlotRPC(int groupIndex, int slotIndex);
        void Stop();
    }
}
