/*
 * Handles the local player's side of seating: registers a grab trigger and an optional exit button
 * with nameplate for each seat, and reports grabs and exit presses through the callbacks set by
 * SetListeners. SeatLocalPlayer locks movement, drops held items and aligns the rig so the camera
 * sits at the seat. UnseatLocalPlayer moves the camera to the seat's exit point and unlocks
 * movement. Each frame, Tick either holds the player in place or fills a hold-to-rise bar in front
 * of the camera, driven by joystick input or by the auto-exit movement check. It stands the player
 * up when the bar fills. Seated listeners are told before and after each sit and stand.
 */
using System;
using System.Collections.Generic;
using Bowser.Core;
using Bowser.Interaction;
using BowserAudio;
using TMPro;
using UnityEngine;

namespace Bowser.SeatSystem
{
    public class SeatingSlotHandler : ISeatingSlotHandler, LocalPlayer.IHandGrabbingBlocker
    {
        /// <summary>
        /// Sentinel for both seated indices; a player counts as seated only when the group and the
        /// slot are both set.
        /// </summary>
        const int NOT_SEATED = -1;
        SeatingGroup[] seatingGroups;
        IMovementManager movementManager;

        List<ILocalSeatedListener> seatLocalSeatedListeners = new List<ILocalSeatedListener>();

        int localPlayerSeatedAtGroup = NOT_SEATED;
        int localPlayerSeatedAtSlot = NOT_SEATED;
        /// <summary>
        /// Seconds that leaving has been held in a row; it resets to zero on any frame without
        /// leave input.
        /// </summary>
        float leaveTimer = 0f;
        HoldToRiseData holdToRise;

        ISeatTracking tracking;
        ISeatingTriggerHandler triggerHandler;
        LocalPlayer localPlayer;
        Transform cameraTransform;

        System.Action<int, int> onSeatGrabbed;
        System.Action<int, int> onAbandonSeatAction;

        /// <summary>
        /// Leave state from the previous frame, used to show or hide the bar only on changes.
        /// </summary>
        bool wasRiseInProgress;
        Vector3 velocity;
        MaterialPropertyBlock materialPropertyBlock;
        int progressShaderProperty;
        /// <summary>
        /// Camera local position when the player sat down; auto-exit measures horizontal drift from
        /// this point.
        /// </summary>
        Vector3 cameraLocalSeatedStartPos;
        Transform localSeatedTransform;
        bool localAutoExitSeatWhenPlayerMoves;
        float localMaxHorisontalPlayerMovement;
        /// <summary>
        /// Set by the auto-exit check at the end of Tick and read at the start of the next Tick, so
        /// the result takes effect one frame later.
        /// </summary>
        bool localAutoExitSeatInProgress;

        /// <summary>
        /// World point holdToRise.cameraDistance units straight ahead of the camera, where the
        /// progress bar is placed.
        /// </summary>
        Vector3 InFrontOfCameraPosition => cameraTransform.TransformPoint(new Vector3(0, 0, holdToRise.cameraDistance));

        List<RGXR_Device> controllers = new List<RGXR_Device>() { RGXR_Device.LEFT_CONTROLLER, RGXR_Device.RIGHT_CONTROLLER };

        public SeatingSlotHandler(SeatingSlotHandlerData data,
                                  IGrabbableHandler grabbableHandler,
                                  IMovementManager movementManager,
                                  CameraManager cameraManager,
                                  ISeatingTriggerHandler triggerHandler,
                                  LocalPlayer localPlayer,
                                  ISeatTracking tracking = null,
                                  ILocalSeatedListener seatLocalSeatedListener = null)
        {
            seatingGroups = data.seatingGroups;
            this.movementManager = movementManager;
            this.holdToRise = data.holdToRiseVisuals;
            this.tracking = tracking;
            this.triggerHandler = triggerHandler;
            this.localPlayer = localPlayer;
            cameraTransform = cameraManager.MainCamera.transform;
            materialPropertyBlock = new MaterialPropertyBlock();
            progressShaderProperty = Shader.PropertyToID("_Progress");
            localPlayer.AddHandGrabbingBlocker(Handedness.Right, this);
            localPlayer.AddHandGrabbingBlocker(Handedness.Left, this);
            localAutoExitSeatWhenPlayerMoves = data.localAutoExitSeatWhenPlayerMoves;
            localMaxHorisontalPlayerMovement = data.localMaxHorisontalPlayerMovement;
            if (seatLocalSeatedListener != null)
            {
                this.AddLocalSeatedListener(seatLocalSeatedListener);
            }

            // Indices are written onto each seat before the closures are made, so every grab
            // trigger reports its own seat.
            for (int i = 0, size = data.seatingGroups.Length; i < size; i++)
            {
                SeatingGroup seatingGroup = data.seatingGroups[i];
                for (int j = 0, innerSize = seatingGroup.seats.Length; j < innerSize; j++)
                {
                    SeatingSlotData seat = seatingGroup.seats[j];
                    GrabTriggerData slotGrabTrigger = seat.slotGrabTrigger;
                    seat.groupIndex = i;
                    seat.slotIndex = j;
                    // The closure captures this iteration's seat and reads its stored indices when
                    // a grab happens; returning null passes nothing back to the grab handler.
                    slotGrabTrigger.onGrab = t =>
                                             {
                                                 onSeatGrabbed?.Invoke(seat.groupIndex, seat.slotIndex);
                                                 return null;
                                             };
                    grabbableHandler.RegisterGrabTrigger(slotGrabTrigger);
                    if (seat.useExitButtonAndNameplate)
                    {
                        // Loop indices copied into locals so that each button's closure keeps its
                        // own seat, not the loop's final values.
                        int seatGroupIndex = i;
                        int seatSlotIndex = j;
                        // Nameplate and exit button start hidden; SlotOwnershipManager shows them
                        // as ownership changes.
                        seat.namePlate.text = string.Empty;
                        seat.namePlateObject.SetActive(false);
                        seat.abandonSeatButton.gameObject.SetActive(false);
                        seat.abandonSeatButton.OnClicked += a =>
                                                            {
                                                                // The button stands the player up from wherever they
                                                                // are seated, then still reports the button's own
                                                                // seat as abandoned.
                                                                if (localPlayerSeatedAtGroup != NOT_SEATED &&
                                                                    localPlayerSeatedAtSlot != NOT_SEATED)
                                                                {
                                                                    UnseatLocalPlayer(localPlayerSeatedAtGroup,
                                                                                      localPlayerSeatedAtSlot);
                                                                }

                                                                onAbandonSeatAction?.Invoke(seatGroupIndex,
                                                                    seatSlotIndex);
                                                            };
                    }
                }
            }

            // The bar stays hidden until Tick first sees leave input.
            holdToRise.visualRoot.SetActive(false);
        }

        public void AddLocalSeatedListener(ILocalSeatedListener seatLocalSeatedListener)
        {
            seatLocalSeatedListeners.Add(seatLocalSeatedListener);
        }

        public int GetSeatingGroupsCount()
        {
            return seatingGroups.Length;
        }

        public int GetSeatsCount(int groupIndex)
        {
            return seatingGroups[groupIndex].seats.Length;
        }

        /// <summary>
        /// Unregisters as a grab blocker and drops both callbacks, so any later seat grab or exit
        /// press reports nothing.
        /// </summary>
        public void Stop()
        {
            if (localPlayer != null)
            {
                localPlayer.RemoveHandGrabbingBlocker(Handedness.Right, this);
                localPlayer.RemoveHandGrabbingBlocker(Handedness.Left, this);
            }
            onSeatGrabbed = null;
            onAbandonSeatAction = null;
        }

        public void SetListeners(System.Action<int, int> onSeatGrabbed, System.Action<int, int> onAbandonSeatPressed)
        {
            this.onSeatGrabbed = onSeatGrabbed;
            onAbandonSeatAction = onAbandonSeatPressed;
        }

        /// <summary>
        /// Runs only while seated. Leave input counts when the auto-exit flag from the last frame
        /// is set or a controller's joystick passes the seat's threshold; holding it for longer
        /// than seat.leaveTime stands the player up. Example: leaveTime 2 at 60 fps adds about
        /// 0.0167 per frame, so after 1 s the bar shows 0.5 and after just over 2 s the player
        /// stands.
        /// </summary>
        public void Tick()
        {
            bool leaveInProgress = localAutoExitSeatInProgress;
            if (localPlayerSeatedAtSlot != NOT_SEATED && localPlayerSeatedAtGroup != NOT_SEATED)
            {
                int localPlayerSlot = localPlayerSeatedAtSlot;
                int localPlayerGroup = localPlayerSeatedAtGroup;
                SeatingSlotData seat = seatingGroups[localPlayerGroup].seats[localPlayerSlot];

                foreach (RGXR_Device controller in controllers)
                {
                    // Uses |= so that input from either controller, or the auto-exit flag, keeps
                    // the timer running.
                    leaveInProgress |= TickController(controller, seat);
                }

                if (leaveInProgress)
                {
                    leaveTimer += Time.deltaTime;
                }
                else
                {
                    leaveTimer = 0f;
                }

                // Clears leaveInProgress so the block below hides the bar on the same frame the
                // player stands.
                if (leaveTimer > seat.leaveTime)
                {
                    leaveInProgress = false;
                    UnseatLocalPlayer(localPlayerGroup, localPlayerSlot);
                    // Re-enables the grab trigger so the player can sit again by grabbing the
                    // seat.
                    SetSeatGrabbableLocally(localPlayerGroup, localPlayerSlot, true);
                }

                if (wasRiseInProgress != leaveInProgress)
                {
                    holdToRise.visualRoot.SetActive(leaveInProgress);
                    // True only on the frame leaving starts: the bar jumps in front of the camera
                    // and is then eased toward it below.
                    if (!wasRiseInProgress & leaveInProgress)
                    {
                        SetProgressBarPosition(holdToRise.transform, InFrontOfCameraPosition);
                    }
                }

                if (leaveInProgress)
                {
                    holdToRise.progressBarRenderer.GetPropertyBlock(materialPropertyBlock);
                    // Progress from 0 to 1 written to the _Progress shader value through a
                    // property block, so the shared material is left as it is.
                    materialPropertyBlock.SetFloat(progressShaderProperty, leaveTimer / seat.leaveTime);
                    holdToRise.progressBarRenderer.SetPropertyBlock(materialPropertyBlock);
                    Transform visuals = holdToRise.transform;
                    // Eases the bar toward the point in front of the camera so it follows head
                    // movement smoothly rather than snapping.
                    Vector3 newPosition = Vector3.SmoothDamp(visuals.position, InFrontOfCameraPosition, ref velocity, holdToRise.maxSpeed);
                    SetProgressBarPosition(visuals, newPosition);
                }
                wasRiseInProgress = leaveInProgress;

                if (localAutoExitSeatWhenPlayerMoves)
                {
                    // Only the x and z drift count, so leaning up or down never starts auto-exit.
                    Vector3 localPosition = cameraTransform.localPosition;
                    Vector3 cameraMovement = new Vector3(localPosition.x - cameraLocalSeatedStartPos.x,
                                                         0,
                                                         localPosition.z - cameraLocalSeatedStartPos.z);
                    float cameraMovementSqr = cameraMovement.sqrMagnitude;
                    localAutoExitSeatInProgress = false;

                    // Squared lengths avoid a square root. Example: a limit of 0.5 gives 0.25; a
                    // drift of (0.3, 0.4) gives 0.09 + 0.16 = 0.25, which is not greater, so no
                    // exit yet.
                    if (cameraMovementSqr > localMaxHorisontalPlayerMovement * localMaxHorisontalPlayerMovement)
                    {
                        localAutoExitSeatInProgress = true;
                    }
                }
            }
        }

        /// <summary>
        /// Places the bar and turns it so it faces the same way as the camera, using the camera's
        /// up vector.
        /// </summary>
        void SetProgressBarPosition(Transform visuals, Vector3 newPosition)
        {
            Quaternion cameraRotation = cameraTransform.rotation;
            visuals.position = newPosition;
            visuals.LookAt(holdToRise.transform.position + cameraRotation * Vector3.forward, cameraRotation * Vector3.up);
        }

        /// <summary>
        /// True when the joystick's vertical value, pushed up or down, passes the seat's
        /// minMagnitudeToLeave.
        /// </summary>
        bool TickController(RGXR_Device controller, SeatingSlotData seat)
        {
            if (Mathf.Abs(controller.GetDeviceVector2(RGXR_Vector2.JOYSTICK).y) > seat.minMagnitudeToLeave)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Public so callers can set the drift origin again, for example after moving the camera
        /// while the player stays seated.
        /// </summary>
        public void ResetCameraLocalSeatedStartPos()
        {
            cameraLocalSeatedStartPos = cameraTransform.localPosition;
        }

        /// <summary>
        /// Rotates then moves the rig so the camera ends up at the seat's seated position facing
        /// its forward direction.
        /// </summary>
        void CenterLocalPlayerInSeat(SeatingSlotData seat)
        {
            localSeatedTransform = seat.seatedPosition;
            ResetCameraLocalSeatedStartPos();

            // Takes away the camera's yaw inside the rig, so that after the rig turns, the head's
            // view direction lines up with the seat's forward.
            Quaternion cameraRotationY = Quaternion.Euler(0f, -cameraTransform.localRotation.eulerAngles.y, 0f);
            Quaternion newSeatRotation = Quaternion.LookRotation(cameraRotationY * localSeatedTransform.forward,
                                                                 Vector3.up);
            movementManager.ForceRotationTo(newSeatRotation);

            Transform xrTransform = movementManager.GetXrRigTransform();

            //Apply the movement manager position to align with the desired position
            Vector3 actualOffsetFromCenter = cameraTransform.position - xrTransform.position;
            Vector3 positionToBeAt = localSeatedTransform.position - actualOffsetFromCenter;
            movementManager.ForcePositionTo(positionToBeAt);
        }

        /// <summary>
        /// Seat listeners hear OnLocallyWillSitDown before any state changes and OnLocallySatDown
        /// after the player is placed. The seat's own grab trigger and exit button are turned off
        /// while the player sits.
        /// </summary>
        public void SeatLocalPlayer(int groupIndex, int slotIndex)
        {
            localAutoExitSeatInProgress = false;
            for (int i = 0, size = seatLocalSeatedListeners.Count; i < size; i++)
            {
                seatLocalSeatedListeners[i].OnLocallyWillSitDown(groupIndex, slotIndex);
            }

            localPlayerSeatedAtSlot = slotIndex;
            localPlayerSeatedAtGroup = groupIndex;
            this.movementManager.ForceMoveAndTurnDisabled(true, true);

            // Held items are dropped before the rig is moved, so nothing stays in the player's
            // hands while they sit.
            this.localPlayer.DropAllGrabbables();
            SeatingSlotData seat = seatingGroups[groupIndex].seats[slotIndex];
            CenterLocalPlayerInSeat(seat);
            leaveTimer = 0f;
            // Resets the rise state so the first Tick in the seat neither shows the bar nor
            // carries over a timer.
            this.wasRiseInProgress = false;
            SetSeatGrabbableLocally(groupIndex, slotIndex, false);
            SetSeatAbandonButtonEnabledIfNeeded(groupIndex, slotIndex, false);

            for (int i = 0, size = seatLocalSeatedListeners.Count; i < size; i++)
            {
                seatLocalSeatedListeners[i].OnLocallySatDown(groupIndex, slotIndex);
            }

            triggerHandler.OnPlayerSatDown(seat.transform, seat.audioIdentifier);
            tracking?.OnPlayerSatDown(seat.trackingParameters);
        }

        /// <summary>
        /// Clears the seated indices before teleporting, so Tick stops running its seated logic.
        /// </summary>
        public void UnseatLocalPlayer(int groupIndex, int slotIndex)
        {
            for (int i = 0, size = seatLocalSeatedListeners.Count; i < size; i++)
            {
                seatLocalSeatedListeners[i].OnLocallyWillStandUp(groupIndex, slotIndex);
            }

            localPlayerSeatedAtSlot = NOT_SEATED;
            localPlayerSeatedAtGroup = NOT_SEATED;
            SeatingSlotData seat = seatingGroups[groupIndex].seats[slotIndex];

            Transform exitPosition = seat.exitPosition;
            movementManager.TeleportCameraTo(exitPosition.position, exitPosition.rotation);
            movementManager.ForceMoveAndTurnDisabled(false, false);

            SetSeatAbandonButtonEnabledIfNeeded(groupIndex, slotIndex, true);

            for (int i = 0, size = seatLocalSeatedListeners.Count; i < size; i++)
            {
                seatLocalSeatedListeners[i].OnLocallyStoodUp(groupIndex, slotIndex);
            }

            triggerHandler.OnPlayerStoodUp(seat.transform, seat.audioIdentifier);
            localSeatedTransform = null;
            // Seats without an exit button release ownership here through the abandon callback;
            // seats with a button release it only when the button is pressed, so standing up from
            // them keeps the slot.
            if (!seat.useExitButtonAndNameplate)
            {
                this.onAbandonSeatAction.Invoke(groupIndex, slotIndex);
            }
            tracking?.OnPlayerStoodUp(seat.trackingParameters);
        }

        /// <summary>
        /// Moves the seated indices to the new seat, hides the old seat's exit button and shows the
        /// new one; it tells listeners only OnWillChangeSeats, and the camera is not moved.
        /// </summary>
        [Obsolete("When making the painting seats work properly in Demeo again this method ended up unused, see RES-87924")]
        public void ChangeLocalPlayerSeat(int fromGroupIndex, int toGroupIndex, int fromSlotIndex, int toSlotIndex)
        {
            for (int i = 0, size = seatLocalSeatedListeners.Count; i < size; i++)
            {
                seatLocalSeatedListeners[i].OnWillChangeSeats(toGroupIndex, toSlotIndex);
            }

            localPlayerSeatedAtSlot = toSlotIndex;
            localPlayerSeatedAtGroup = toGroupIndex;
            
            SetSeatAbandonButtonEnabledIfNeeded(fromGroupIndex, fromSlotIndex, false);
            SetSeatAbandonButtonEnabledIfNeeded(toGroupIndex, toSlotIndex, true);

            SeatingSlotData seat = seatingGroups[toGroupIndex].seats[toSlotIndex];
            triggerHandler.OnPlayerSatDown(seat.transform, seat.audioIdentifier);
        }

        public bool IsLocalPlayerSeatedAt(int groupIndex, int slotIndex)
        {
            return groupIndex == localPlayerSeatedAtGroup && slotIndex == localPlayerSeatedAtSlot;
        }

        public void SetSeatGrabbableLocally(int groupIndex, int slotIndex, bool enabled)
        {
            seatingGroups[groupIndex].seats[slotIndex].slotGrabTrigger.enabled = enabled;
        }

        /// <summary>
        /// Does nothing for seats without a nameplate; an occupied slot shows the given name and a
        /// vacant one hides the plate.
        /// </summary>
        public void UpdateSeatNamePlateIfNeeded(int groupIndex, int slotIndex, string playerName, bool slotVacant)
        {
            if (seatingGroups[groupIndex].seats[slotIndex].useExitButtonAndNameplate)
            {
                seatingGroups[groupIndex].seats[slotIndex].namePlate.text = playerName;
                seatingGroups[groupIndex].seats[slotIndex].namePlateObject.SetActive(!slotVacant);
            }
        }

        public void SetSeatAbandonButtonEnabledIfNeeded(int groupIndex, int slotIndex, bool enabled)
        {
            if (seatingGroups[groupIndex].seats[slotIndex].useExitButtonAndNameplate)
            {
                seatingGroups[groupIndex].seats[slotIndex].abandonSeatButton.gameObject.SetActive(enabled);
            }
        }

        /// <summary>
        /// Returns false for every hand, so being registered as a blocker never stops grabbing.
        /// </summary>
        bool LocalPlayer.IHandGrabbingBlocker.IsGrabbingBlockedForHand(Handedness handedness)
        {
            return false;
        }
    }
}
