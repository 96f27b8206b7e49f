/*
 * Keeps the authoritative map of which network actor owns each seat, in one array per seating
 * group, with VACANT (-1) marking free seats. Claim and leave requests arrive by RPC, but only the
 * network-owning client applies them. It then sends the whole map through Photon serialization,
 * and each receiving client compares the values and raises change events. A change to the local
 * actor seats the local player, and each change recomputes which seats can be grabbed and which
 * exit buttons and nameplates show. A local grab of a free seat first gives up any slot already
 * held, then requests the new one.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Bowser.SeatSystem
{
    public class SlotOwnershipManager : IPunObservable
    {
        public const int VACANT = -1;
        public const int NO_SLOT = -1;
        public const int NO_GROUP = -1;

        private ISlotOwnershipManagerData data;
        private IPlayerManager playerManager;
        private ISeatingSlotHandler seatingSlotHandler;
        private int[][] slotOwners;
        private int localPlayerActorNumber;
        private List<ILocalSlotsOwnershipListener> localSlotsOwnershipListeners = new List<ILocalSlotsOwnershipListener>();
        private List<IRemoteSlotsOwnershipListener> remoteSlotsOwnershipListeners = new List<IRemoteSlotsOwnershipListener>();
        private TimeIntervalLimit requestSlotCooldown;
    
        /// <summary>
        /// Local view of the player's own slot; it is set when ownership reaches this client and
        /// cleared as soon as the player leaves, before the owner applies the leave.
        /// </summary>
        private int localPlayerOwnedSlot = NO_SLOT;
        private int localPlayerGroup = NO_GROUP;

        public SlotOwnershipManager(ISlotOwnershipManagerData data, IPlayerManager playerManager, ISeatingSlotHandler seatingSlotHandler)
        {
            this.data = data;
            localPlayerActorNumber = playerManager.LocalPlayerActorNumber;
            this.playerManager = playerManager;
            this.seatingSlotHandler = seatingSlotHandler;
            // Routes seat grabs and exit presses from the handler into this class.
            seatingSlotHandler.SetListeners(OnSlotGrabbedLocally, OnAbandonSeatButtonPressed);
            requestSlotCooldown = new TimeIntervalLimit(data.RequestCooldownTime);

            int numberOfGroups = seatingSlotHandler.GetSeatingGroupsCount();
            slotOwners = new int[numberOfGroups][];
            for (int groupIndex = 0; groupIndex < numberOfGroups; groupIndex++)
            {
                int numberOfSlots = seatingSlotHandler.GetSeatsCount(groupIndex);
                int[] array = new int[numberOfSlots];
                for (int i = 0; i < numberOfSlots; i++)
                {
                    // Filled with VACANT because the default 0 could be a valid actor number.
                    array[i] = VACANT;
                }
                slotOwners[groupIndex] = array;
            }
            // Registered only after slotOwners is built, since serialization reads it.
            data.RegisterNetworkObservable(this);
            data.OnSlotRequestRPC += OnClaimSlotRequest;
            data.OnLeaveSlotRPC += OnRelinquishSlotRequest;
            data.RegisterOwnerChangeListener(OnNewOwner);
            playerManager.OnRemotePlayerLeftRoom += OnRemotePlayerLeft;
            // Applies the initial all-vacant state to grab triggers, buttons and nameplates.
            RefreshSlotSeats();
        }

        public void AddLocalSlotOwnershipListener(ILocalSlotsOwnershipListener localSlotsOwnershipListener)
        {
            localSlotsOwnershipListeners.Add(localSlotsOwnershipListener);
        }

        public void AddRemoteSlotOwnershipListener(IRemoteSlotsOwnershipListener remoteSlotsOwnershipListener)
        {
            remoteSlotsOwnershipListeners.Add(remoteSlotsOwnershipListener);
        }

        /// <summary>
        /// Only the network owner removes a departed player's slot. Stopping at the first match
        /// relies on the claim rule that an actor holds at most one slot.
        /// </summary>
        private void OnRemotePlayerLeft(int actorNumber)
        {
            if (data.LocalClientIsNetworkOwner)
            {
                for (int groupIndex = 0, max = seatingSlotHandler.GetSeatingGroupsCount(); groupIndex < max; groupIndex++)
                {
                    int index = Array.IndexOf(slotOwners[groupIndex], actorNumber);
                    if (index >= 0)
                    {
                        RemoveSlotOwner(groupIndex, index, actorNumber);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Ignores presses for any seat other than the one the local player owns.
        /// </summary>
        public void OnAbandonSeatButtonPressed(int groupIndex, int slotIndex)
        {
            if (localPlayerGroup == groupIndex && localPlayerOwnedSlot == slotIndex)
            {
                RelinquishLocalSlot(localPlayerGroup, localPlayerOwnedSlot);
            }
        }

        public void RelinquishLocalSlot()
        {
            if (localPlayerGroup != NO_GROUP && localPlayerOwnedSlot != NO_SLOT)
            {
                RelinquishLocalSlot(localPlayerGroup, localPlayerOwnedSlot);
            }
        }

        public int GetOwnerOfSlot(int groupIndex, int slotIndex)
        {
            return slotOwners[groupIndex][slotIndex];
        }

        public int GetLocalPlayerSlot()
        {
            return localPlayerOwnedSlot;
        }

        private bool DoesPlayerOwnSlot(int playerActorNumber)
        {
            for (int groupIndex = 0, max = seatingSlotHandler.GetSeatingGroupsCount(); groupIndex < max; groupIndex++)
            {
                if (Array.Exists(slotOwners[groupIndex], x => x == playerActorNumber))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The network owner grants a claim only when the slot is vacant, the actor is still in the
        /// room, and the actor holds no other slot; otherwise the request is dropped with no reply.
        /// </summary>
        private void OnClaimSlotRequest(int groupIndex, int slotIndex, int playerActorNumber)
        {
            if (data.DebugDenyAllRequests)
            {
                return;
            }

            if (!IsValidSlot(groupIndex, slotIndex))
            {
                return;
            }
            
            bool playerOwnsSlot = DoesPlayerOwnSlot(playerActorNumber);

            // Check if the client is authoritative over claiming room slots and has no slots claimed.
            if (data.LocalClientIsNetworkOwner && slotOwners[groupIndex][slotIndex] == VACANT && playerManager.IsPlayerInRoom(playerActorNumber) && !playerOwnsSlot)
            {
                // The owner applies the change to itself directly, since as the writer it does not
                // read its own serialized map.
                slotOwners[groupIndex][slotIndex] = playerActorNumber;
                OnSlotOwnerChanged(groupIndex, slotIndex, VACANT, playerActorNumber);
            }
        }

        private void OnRelinquishSlotRequest(int groupIndex, int slotIndex, int playerActorNumber)
        {
            if (!IsValidSlot(groupIndex, slotIndex))
            {
                return;
            }

            if (data.LocalClientIsNetworkOwner && slotOwners[groupIndex][slotIndex] == playerActorNumber)
            {
                RemoveSlotOwner(groupIndex, slotIndex, playerActorNumber);
            }
        }

        private bool IsValidSlot(int groupIndex, int slotIndex)
        {
            return groupIndex >= 0 && groupIndex < slotOwners.Length &&
                   slotIndex >= 0 && slotIndex < slotOwners[groupIndex].Length;
        }

        private void RemoveSlotOwner(int groupIndex, int slotIndex, int playerActorNumber)
        {
            slotOwners[groupIndex][slotIndex] = VACANT;
            OnSlotOwnerChanged(groupIndex, slotIndex, playerActorNumber, VACANT);
        }

        /// <summary>
        /// Grabbing a slot you already own sits you back down after standing up. Grabbing any other
        /// slot sends a claim only if that slot is vacant and the cooldown allows it; the cooldown
        /// is checked before vacancy.
        /// </summary>
        private void OnSlotGrabbedLocally(int groupIndex, int slotIndex)
        {
            int slotOwner = slotOwners[groupIndex][slotIndex];
            if (slotOwner == localPlayerActorNumber)
            {
                if (!seatingSlotHandler.IsLocalPlayerSeatedAt(groupIndex, slotIndex))
                {
                    seatingSlotHandler.SeatLocalPlayer(groupIndex, slotIndex);
                }
            }
            else
            {
                bool cooldownCleared = requestSlotCooldown.CanRun(Time.time);
                if (slotOwner == VACANT && cooldownCleared)
                {
                    if (localPlayerOwnedSlot != NO_SLOT && localPlayerGroup != NO_GROUP)
                    {
                        // Gives up the old slot first, since the owner rejects claims from actors
                        // who still hold a slot; the leave RPC is sent before the claim RPC.
                        RelinquishLocalSlot();
                    }
                
                    data.SendRequestSlotRPC(groupIndex, slotIndex);
                }
            }
        }
        
        /// <summary>
        /// Writer and reader walk groups then seats in the same order, so both sides need the same
        /// layout. Example: groups of 2 and 3 seats send 5 ints. The reader raises a change only
        /// for entries that differ.
        /// </summary>
        void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) 
        {
            if (stream.IsWriting)
            {
                for (int i = 0, length = seatingSlotHandler.GetSeatingGroupsCount(); i < length; i++)
                {
                    for (int j = 0, size = slotOwners[i].Length; j < size; j++)
                    {
                        stream.SendNext(slotOwners[i][j]); // Owners array
                    }
                }
            }
            else
            {
                for (int i = 0, length = seatingSlotHandler.GetSeatingGroupsCount(); i < length; i++)
                {
                    for (int j = 0, size = slotOwners[i].Length; j < size; j++)
                    {
                        int oldOwner = slotOwners[i][j];
                        int newOwner = (int)stream.ReceiveNext();
                        slotOwners[i][j] = newOwner;
                        if (oldOwner != newOwner)
                        {
                            OnSlotOwnerChanged(i, j, oldOwner, newOwner);
                        }
                    }
                }
               
            }
        }

        /// <summary>
        /// If the slot went to the local actor, the player is seated. Otherwise remote listeners
        /// hear a removal when the old owner was another player, and a claim when the new owner is
        /// not VACANT. The local player's own loss is reported by RelinquishLocalSlot, not here.
        /// </summary>
        private void OnSlotOwnerChanged(int groupIndex, int slotIndex, int oldOwner, int newOwner)
        {
            if (newOwner == localPlayerActorNumber)
            {
                ClaimLocalSlot(groupIndex, slotIndex);
            }
            else
            {
                if (oldOwner != VACANT && oldOwner != localPlayerActorNumber)
                {
                    for (int i = 0, size = remoteSlotsOwnershipListeners.Count; i < size; i++)
                    {
                        remoteSlotsOwnershipListeners[i].OnSlotRemovedForRemotePlayer(groupIndex, slotIndex, oldOwner);
                    }
                }

                if (newOwner != VACANT)
                {
                    for (int i = 0, size = remoteSlotsOwnershipListeners.Count; i < size; i++)
                    {
                        remoteSlotsOwnershipListeners[i].OnSlotClaimedForRemotePlayer(groupIndex, slotIndex, newOwner);
                    }
                }
            }
            RefreshSlotSeats();
        }

        /// <summary>
        /// Sets every seat to one of three states. A vacant seat is grabbable when the local player
        /// has no slot. Any other seat is grabbable only if it is vacant and slot hopping is on.
        /// The local player's own seat is grabbable, and shows its exit button, only while the
        /// player is standing.
        /// </summary>
        private void RefreshSlotSeats()
        {
            bool localPlayerHasSlot = localPlayerOwnedSlot != NO_SLOT;
            for (int i = 0, length = seatingSlotHandler.GetSeatingGroupsCount(); i < length; i++)
            {
                for (int j = 0, size = slotOwners[i].Length; j < size; j++)
                {
                    int seatOwner = slotOwners[i][j];
                    bool slotVacant = seatOwner == VACANT;
                    if (slotVacant && !localPlayerHasSlot)
                    {
                        seatingSlotHandler.SetSeatGrabbableLocally(i, j, true);
                        seatingSlotHandler.SetSeatAbandonButtonEnabledIfNeeded(i, j, false);
                    }
                    else if (i != localPlayerGroup || j != localPlayerOwnedSlot)
                    {
                        seatingSlotHandler.SetSeatGrabbableLocally(i, j, slotVacant && data.EnableSlotsHopping);
                        seatingSlotHandler.SetSeatAbandonButtonEnabledIfNeeded(i, j, false);
                    }
                    else if (i == localPlayerGroup && j == localPlayerOwnedSlot)
                    {
                        bool isSeated = seatingSlotHandler.IsLocalPlayerSeatedAt(i, j);
                        seatingSlotHandler.SetSeatGrabbableLocally(i, j, !isSeated);
                        seatingSlotHandler.SetSeatAbandonButtonEnabledIfNeeded(i, j, !isSeated);
                    }

                    string playerName = slotVacant ? string.Empty : playerManager.GetPlayerName(seatOwner);
                    seatingSlotHandler.UpdateSeatNamePlateIfNeeded(i, j, playerName, slotVacant);
                }
            }
        }

        /// <summary>
        /// Local indices are set before listeners run and before seating, so they can read the new
        /// slot.
        /// </summary>
        private void ClaimLocalSlot(int groupIndex, int slotIndex)
        {
            localPlayerOwnedSlot = slotIndex;
            localPlayerGroup = groupIndex;
            for (int i = 0, size = localSlotsOwnershipListeners.Count; i < size; i++)
            {
                localSlotsOwnershipListeners[i].OnSlotClaimedForLocalPlayer(groupIndex, slotIndex);
            }
            seatingSlotHandler.SeatLocalPlayer(groupIndex, slotIndex);
        }

        /// <summary>
        /// Local state is cleared at once and the leave RPC is sent; slotOwners keeps the old owner
        /// until the network owner removes it and syncs.
        /// </summary>
        private void RelinquishLocalSlot(int groupIndex, int slotIndex)
        {
            localPlayerOwnedSlot = NO_SLOT;
            localPlayerGroup = NO_GROUP;
            data.SendLeaveSlotRPC(groupIndex, slotIndex);
            for (int i = 0, size = localSlotsOwnershipListeners.Count; i < size; i++)
            {
                localSlotsOwnershipListeners[i].OnSlotRemovedForLocalPlayer(groupIndex, slotIndex);
            }
        }
    
        /// <summary>
        /// When this client becomes network owner, it clears every slot whose owner is no longer in
        /// the room, keeping a count i because foreach gives no index.
        /// </summary>
        public void OnNewOwner(int newOwner)
        {
            if (newOwner == localPlayerActorNumber)
            {
                for (int groupIndex = 0, max = seatingSlotHandler.GetSeatingGroupsCount(); groupIndex < max; groupIndex++)
                {
                    int i = 0;
                    foreach (int owner in slotOwners[groupIndex])
                    {
                        if (!playerManager.IsPlayerInRoom(owner))
                        {
                            RemoveSlotOwner(groupIndex, i, owner);
                        }
                        i++;
                    }
                }
            }
        }
        /// <summary>
        /// Stops the data layer and the player-left subscription; the handler and player manager
        /// references are then dropped.
        /// </summary>
        public void Stop()
        {
            data.Stop();
            playerManager.OnRemotePlayerLeftRoom -= OnRemotePlayerLeft;
            seatingSlotHandler = null;
            playerManager = null;
        }

        /// <summary>
        /// Returns VACANT (-1) when the actor owns no slot in that group.
        /// </summary>
        public int GetSlotForPlayer(int seatingGroup, int targetPlayerActorNumber)
        {
            for (int i = 0; i < slotOwners[seatingGroup].Length; i++)
            {
                if (slotOwners[seatingGroup][i] == targetPlayerActorNumber)
                {
                    return i;
                }
            }
            return VACANT;
        }

        /// <summary>
        /// Calls forEach with (slotIndex, ownerActorNumber) for each slot in the group.
        /// </summary>
        public void ForEachSlot(int seatingGroup, Action<int, int> forEach)
        {
            for (int i = 0; i < slotOwners[seatingGroup].Length; i++)
            {
                forEach(i, slotOwners[seatingGroup][i]);
            }
        }

        public int NumberOfFreeSlots(int seatingGroup)
        {
            int numberOfFreeSlots = 0;
            foreach (int t in slotOwners[seatingGroup])
            {
                if (t == VACANT)
                {
                    numberOfFreeSlots++;
                }
            }
            return numberOfFreeSlots;
        }
    }
}
