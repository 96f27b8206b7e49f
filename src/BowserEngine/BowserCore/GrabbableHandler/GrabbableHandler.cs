/*
 * Keeps track of grabbable objects and decides who holds each one, keeping local and Photon
 * network state in step. A local Grab acts at once: AssumeGetOwnership attaches the object, turns
 * off physics and sync, and stores the denial callback. ConfirmHaveOwnership or DeniedOwnership
 * later settles the grab, triggered by ownership transfer, a denial RPC or an immediate path.
 * ownershipRequestInFlight, dropBeforeGrabConfirmed and pendingOnGrabDenied on each grabbable
 * carry this pending state between Grab, Drop and the Photon callbacks. Each serialize tick the
 * owner writes the holder, device and kinematic flag, and receivers compare them to raise remote
 * grab begin and end. LateTick snaps held objects to the holder's hand, and Tick drives the
 * destroy-if-dropped and respawn helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Bowser.Core
{
    public class GrabbableHandler : IBowserPunObservable, IPunOwnershipCallbacks, IGrabbableHandler, IRegisterGrabbable
    {
        /// <summary>
        /// Raised once per grabbable at the end of RegisterGrabbableInstance and once per grabbable
        /// during Stop.
        /// </summary>
        public event OnGrabbableReadyHandler OnGrabbableRegistered;
        public event OnGrabbableRemovedHandler OnGrabbableRemoved;

        public event Action<GrabbableData> OnLocalPlayerGrabbed;
        public event Action<GrabbableData, LocalPlayer, RGXR_Device> OnLocalPlayerGrabEnd;

        public event Action<GrabbableData> OnLocalPlayerTwoHandGrabBegin;
        public event Action<GrabbableData> OnLocalPlayerTwoHandGrabEnd;

        /// <summary>
        /// Sentinel for remoteHeldBy and for the holder value written to the stream; any other
        /// value is a Photon actor number.
        /// </summary>
        public const int NO_HOLDER = -1;
        /// <summary>
        /// Sentinel for ownershipRequestInFlight; otherwise the field holds the owner actor number
        /// read when the request was made.
        /// </summary>
        public const int NO_REQUEST_IN_FLIGHT = -1;

        AvatarHandler avatarHandler;
        HighlightHandler highlightHandler;
        DestroyIfDroppedHandler destroyIfDroppedHandler;
        RespawnGrabbableHandler respawnGrabbableHandler;
        NetworkHeartbeatManager networkHeartbeatManager;
        IGrabbableTracking tracking;

        /// <summary>
        /// Every registered grabbable in registration order; Stop walks this list to raise removal
        /// and tear each one down.
        /// </summary>
        readonly List<GrabbableData> allGrabbableInstances = new List<GrabbableData>();
        /// <summary>
        /// Lets OnOwnershipTransfered, which Photon calls for every view, find the grabbable for a
        /// view. Dictionary.Add throws on a duplicate view, after the list above already holds the
        /// entry.
        /// </summary>
        readonly Dictionary<PhotonView, GrabbableData> viewToInstance = new Dictionary<PhotonView, GrabbableData>();
        /// <summary>
        /// Only enabled grabbables, kept by the enable and disable callbacks; Tick and LateTick
        /// iterate just these.
        /// </summary>
        readonly List<GrabbableData> activeGrabbables = new List<GrabbableData>();
        readonly HashSet<GrabTriggerData> allGrabTriggerInstances = new HashSet<GrabTriggerData>();
        readonly LayerMask grabbingLayerMask;
        readonly IGrabbableTriggerHandler triggerHandler;

        /// <summary>
        /// With networked false the handler never registers for Photon ownership callbacks, so
        /// OnOwnershipTransfered is not delivered to it; Stop still calls RemoveCallbackTarget
        /// either way.
        /// </summary>
        public GrabbableHandler(AvatarHandler avatarHandler, HighlightHandler highlightHandler, BowserParticlePool particlePool, IGrabbableTracking tracking, NetworkHeartbeatManager networkHeartbeatManager, IGrabbableTriggerHandler triggerHandler, LayerMask grabbingLayerMask, bool networked = true)
        {
            this.avatarHandler = avatarHandler;
            this.highlightHandler = highlightHandler;
            this.destroyIfDroppedHandler = new DestroyIfDroppedHandler();
            this.respawnGrabbableHandler = new RespawnGrabbableHandler(particlePool);
            this.networkHeartbeatManager = networkHeartbeatManager;
            this.tracking = tracking;
            this.grabbingLayerMask = grabbingLayerMask;
            this.triggerHandler = triggerHandler;
            if (networked)
            {
                PhotonNetwork.AddCallbackTarget(this);
            }
        }

        public void RegisterGrabbableInstance(GrabbableData grabbable)
        {
            // The list and the map are filled first so lookups work before any callback wired
            // below can fire.
            allGrabbableInstances.Add(grabbable);
            viewToInstance.Add(grabbable.photonView, grabbable);

            // The observable proxy routes serialization back to OnPhotonSerializeView, passing
            // this grabbable as the instance.
            grabbable.observableProxy.AddHandlerTarget(this, grabbable);
            // Connects the grabbable's enable, disable, RPC, collision and controller-change hooks
            // to this handler's private methods.
            grabbable.SetCallbacks(OnGrabbableEnabled, OnGrabbableDisabled, BowserRequestOwnershipOfGrabbable, BowserRequestOwnershipOfGrabbableDenied, OnCollisionEnter, OnControllerChanged);
            grabbable.photonView.AddCallbackTarget(grabbable);
            // Remote holders use remoteGrabOffsets; they start as a copy of the local offsets
            // until a stream with synced offsets arrives.
            grabbable.remoteGrabOffsets = grabbable.grabOffsets;

            grabbable.hider = new HideRequestsManager(grabbable);
            grabbable.dropSoundCooldownTimer = new TimeIntervalLimit(grabbable.dropSoundTriggerCooldown);

            if (grabbable.highlightData != null)
            {
                highlightHandler.RegisterHighlightable(grabbable.highlightData);
            }
            if (grabbable.destroyIfDropped != null)
            {
                destroyIfDroppedHandler.RegisterInstance(grabbable);
            }
            if (grabbable.respawnGrabbable != null)
            {
                respawnGrabbableHandler.RegisterInstance(grabbable);
            }
            if (grabbable.resetGrabStateOnPoolEntry)
            {
                // Clears every holder and device field when the object returns to the pool, so a
                // reused instance does not start out looking held.
                grabbable.onPoolDestroy = (data) =>
                {
                    data.locallyGrabbedBy = null;
                    data.localInputDevice = RGXR_Device.Unassigned;
                    data.localInputSecondHandDevice = RGXR_Device.Unassigned;
                    data.remoteHeldBy = NO_HOLDER;
                    data.remoteInputDevice = RGXR_Device.Unassigned;
                    data.shouldTriggerDropSound = false;
                };
            }

            // Objects already active at registration are added here; later changes come through
            // OnGrabbableEnabled and OnGrabbableDisabled.
            if (grabbable.gameObject.activeInHierarchy)
            {
                activeGrabbables.Add(grabbable);
            }

            // Raised last so listeners receive a fully wired grabbable.
            OnGrabbableRegistered?.Invoke(grabbable);
        }

        public void RegisterGrabTrigger(GrabTriggerData grabTrigger)
        {
            if (grabTrigger.HighlightData != null)
            {
                highlightHandler.RegisterHighlightable(grabTrigger.HighlightData);
            }
            allGrabTriggerInstances.Add(grabTrigger);
        }

        /// <summary>
        /// Detaches from Photon first so no ownership callback arrives while instances are being
        /// torn down. Each instance gets OnGrabbableRemoved before its Stop. Only the four listed
        /// events are cleared.
        /// </summary>
        public void Stop()
        {
            PhotonNetwork.RemoveCallbackTarget(this);

            for (int i = 0; i < allGrabbableInstances.Count; i++)
            {
                var instance = allGrabbableInstances[i];
                OnGrabbableRemoved?.Invoke(instance);
                instance.photonView.RemoveCallbackTarget(instance);
                instance.Stop();
            }
            allGrabbableInstances.Clear();

            foreach (var grabTrigger in allGrabTriggerInstances)
            {
                grabTrigger.Stop();
            }
            allGrabTriggerInstances.Clear();

            viewToInstance.Clear();
            activeGrabbables.Clear();

            OnLocalPlayerGrabbed = null;
            OnLocalPlayerGrabEnd = null;
            OnGrabbableRegistered = null;
            OnGrabbableRemoved = null;

            avatarHandler = null;
            networkHeartbeatManager = null;
        }

        public void SetOnResetCallback(GrabbableData grabbable, Action onResetCallback)
        {
            this.respawnGrabbableHandler.SetOnResetCallback(grabbable, onResetCallback);
        }

        public void Respawn(GrabbableData grabbable)
        {
            // Hands the grabbable to the respawn helper as a one-time reset.
            this.respawnGrabbableHandler.ScheduleOneTimeReset(grabbable, -1f, false);
        }

        public void AvoidOngoingReset(GrabbableData grabbable)
        {
            this.respawnGrabbableHandler.AvoidOngoingReset(grabbable);
        }

        public void AddHighlightRenderer(GrabbableData grabbable, Renderer renderer)
        {
            highlightHandler.AddHighlightRenderer(grabbable, renderer);
        }

        public void RemoveHighlightRenderer(GrabbableData grabbable, Renderer renderer)
        {
            highlightHandler.RemoveHighlightRenderer(grabbable, renderer);
        }

        void OnGrabbableEnabled(GrabbableData grabbable)
        {
            activeGrabbables.Add(grabbable);
        }

        void OnGrabbableDisabled(GrabbableData grabbable)
        {
            activeGrabbables.Remove(grabbable);
        }

        /// <summary>
        /// Only grabbables that have the matching component are ticked by the destroy-if-dropped
        /// and respawn helpers.
        /// </summary>
        public void Tick()
        {
            for (int i = 0; i < activeGrabbables.Count; i++)
            {
                var grabbable = activeGrabbables[i];
                if (grabbable.destroyIfDropped != null)
                {
                    destroyIfDroppedHandler.TickActiveGrabbable(grabbable);
                }
                if (grabbable.respawnGrabbable != null)
                {
                    respawnGrabbableHandler.TickActiveGrabbable(grabbable);
                }
            }
        }

        /// <summary>
        /// A local hold takes priority over a remote one. If the remote avatar lookup returns null,
        /// or followHandWhenGrabbed is off, the pose is left alone.
        /// </summary>
        public void LateTick()
        {
            for (int i = 0; i < activeGrabbables.Count; i++)
            {
                var grabbable = activeGrabbables[i];
                // Set when a grab begins, so on that frame the object keeps its current pose
                // before offsets apply. The flag lasts exactly one LateTick.
                if (grabbable.skipApplyingGrabPositionThisFrame)
                {
                    grabbable.skipApplyingGrabPositionThisFrame = false;
                    continue;
                }

                Transform followTransform = null;
                PlayerData holdingPlayerData = null;
                Handedness heldInHand = default;
                bool forRemoteHolder = false;
                if (grabbable.locallyGrabbedBy != null)
                {
                    holdingPlayerData = grabbable.locallyGrabbedBy.PlayerData;
                    heldInHand = HandednessUtil.FromDevice(grabbable.localInputDevice);
                }
                else if (grabbable.remoteHeldBy != GrabbableHandler.NO_HOLDER)
                {
                    holdingPlayerData = avatarHandler.TryGettingAvatar(grabbable.remoteHeldBy);
                    heldInHand = HandednessUtil.FromDevice(grabbable.remoteInputDevice);
                    forRemoteHolder = true;
                }
                if (holdingPlayerData != null)
                {
                    followTransform = holdingPlayerData.GetHandReferences(heldInHand).grabber.attachPoint;
                }
                if (followTransform != null && grabbable.followHandWhenGrabbed)
                {
                    // With offsets disabled the object takes the attach point's exact position and
                    // rotation.
                    if (grabbable.grabOffsetSetting == GrabbableData.GrabOffsetMode.Disabled)
                    {
                        grabbable.transform.SetPositionAndRotation(followTransform.position, followTransform.rotation);
                    }
                    else
                    {
                        // A remote holder's pose uses the offsets received from the stream; a
                        // local holder uses its own.
                        GrabbableData.GrabOffsets grabOffsets = forRemoteHolder ? grabbable.remoteGrabOffsets : grabbable.grabOffsets;
                        ApplyGrabOffsets(grabbable, followTransform, heldInHand, grabOffsets);
                    }
                }
            }
        }

        /// <summary>
        /// Position is the hand offset taken in the attach point's local space: offset (0,0,0.1)
        /// puts the object 0.1 units along the attach point's forward. Rotation applies the Euler
        /// offset inside the hand's frame by transforming forward and up and rebuilding with
        /// LookRotation.
        /// </summary>
        void ApplyGrabOffsets(GrabbableData grabbable, Transform ownerTransform, Handedness heldInHand, GrabbableData.GrabOffsets grabOffsets)
        {
            Transform grabbableTransform = grabbable.transform;
            grabbableTransform.position = ownerTransform.TransformPoint(grabOffsets.GetGrabOffset(heldInHand));

            Quaternion localRotation = Quaternion.Euler(grabOffsets.GetGrabRotationOffset(heldInHand));
            Vector3 rotatedForward = ownerTransform.TransformDirection(localRotation * Vector3.forward);
            Vector3 rotatedUp = ownerTransform.TransformDirection(localRotation * Vector3.up);
            grabbableTransform.rotation = Quaternion.LookRotation(rotatedForward, rotatedUp);
        }

        /// <summary>
        /// Returns false and invokes onGrabDenied when the object is held locally and this is not a
        /// valid second-hand grab, or when it is held remotely. Returns true even while the network
        /// ownership request is still pending; a later denial calls onGrabDenied through
        /// pendingOnGrabDenied.
        /// </summary>
        public bool Grab(GrabbableData grabbable, LocalPlayer localPlayer, Transform followTransform, RGXR_Device playerInputDevice, Action onGrabDenied)
        {
            // Cleared on every grab so a drop during an earlier pending request does not suppress
            // this grab's begin events.
            grabbable.dropBeforeGrabConfirmed = false;
            // A second-hand grab needs the object already held locally, two-hand grabbing allowed,
            // and a different device from the first hand.
            bool isSecondHandLocalGrab = grabbable.IsLocallyGrabbed && grabbable.allowTwoHandGrab && grabbable.localInputDevice != playerInputDevice;
            if (grabbable.IsLocallyGrabbed)
            {
                if (!isSecondHandLocalGrab)
                {
                    if (grabbable.debugLogic)
                    {
                        Debug.Log($"[GrabbableHandler.Grab] {grabbable.photonView.ViewID} Stopping Grab request due to object already being locally grabbed!");
                    }

                    onGrabDenied?.Invoke();
                    return false;
                }
            }
            else if (grabbable.IsRemoteGrabbed)
            {
                if (grabbable.debugLogic)
                {
                    Debug.Log($"[GrabbableHandler.Grab] {grabbable.photonView.ViewID} Stopping Grab request due to object already being remotely grabbed!");
                }

                onGrabDenied?.Invoke();
                return false;
            }

            // The first hand starts the ownership flow. A second hand only records its device and
            // raises the two-hand events, with no network traffic.
            if (!isSecondHandLocalGrab)
            {
                PerformOwnershipRequest(grabbable, localPlayer, followTransform, playerInputDevice, onGrabDenied);
                grabbable.shouldTriggerDropSound = false;
                // The offsets are taken after AssumeGetOwnership has set the skip flag, so
                // LateTick has not moved the object yet. They record the pose relative to the
                // hand, keeping the object where it was grabbed. Example: an unrotated hand with
                // the object 0.05 above it stores (0,0,0) rotation and (0,0.05,0) offset.
                if (grabbable.grabOffsetSetting == GrabbableData.GrabOffsetMode.CalculateOffsetOnGrab)
                {
                    Handedness heldInHand = HandednessUtil.FromDevice(playerInputDevice);
                    Transform grabbableTransform = grabbable.transform;
                    // The relative rotation inverse(hand) * object is what ApplyGrabOffsets later
                    // recombines with the hand rotation.
                    Quaternion colliderRotation = Quaternion.Inverse(followTransform.transform.rotation) * grabbable.transform.rotation;
                    Vector3 localGrabOffset = followTransform.InverseTransformPoint(grabbableTransform.position);
                    grabbable.grabOffsets.SetGrabOffset(heldInHand, localGrabOffset);
                    grabbable.grabOffsets.SetGrabRotationOffset(heldInHand, colliderRotation.eulerAngles);
                }
            }
            else if (isSecondHandLocalGrab)
            {
                grabbable.localInputSecondHandDevice = playerInputDevice;
                grabbable.TriggerOnTwoHandGrabBegin();
                OnLocalPlayerTwoHandGrabBegin?.Invoke(grabbable);
            }
            // Haptics play for both first-hand and second-hand grabs.
            if (grabbable.grabHaptics != GrabbableData.GrabHaptics.None)
            {
                GrabbableData.HapticSettings hapticSettings = grabbable.GetGrabHapticSettings(grabbable.grabHaptics);
                BowserXR.PlayHaptics(playerInputDevice, hapticSettings.amplitude, hapticSettings.duration);
            }

            return true;
        }

        /// <summary>
        /// Clears the local holder before ToggleSyncing and UpdatePhysicsSettings so both are
        /// recomputed from the released state.
        /// </summary>
        public void Drop(GrabbableData grabbable)
        {
            LocalPlayer locallyGrabbedBy = grabbable.locallyGrabbedBy;
            RGXR_Device localInputDevice = grabbable.localInputDevice;

            grabbable.locallyGrabbedBy = null;
            grabbable.localInputDevice = RGXR_Device.Unassigned;
            grabbable.localInputSecondHandDevice = RGXR_Device.Unassigned;
            ToggleSyncing(grabbable, null);
            UpdatePhysicsSettings(grabbable);

            // If ownership is still pending, no throw or grab-end events happen; the flag stops
            // ConfirmHaveOwnership from raising grab-begin. The in-flight marker is reset at the
            // end, so a later transfer for this view only refreshes physics.
            if (grabbable.ownershipRequestInFlight != NO_REQUEST_IN_FLIGHT && !grabbable.localOnlyGrabbable)
            {
                grabbable.dropBeforeGrabConfirmed = true;
            }
            else
            {
                Vector3 controllerVelocity = Vector3.zero;
                Vector3 controllerAngularVelocity = Vector3.zero;
                Vector3 throwForce = Vector3.zero;
                if (locallyGrabbedBy != null)
                {
                    Rigidbody grabbableRigidbody = grabbable.rigidBody;
                    if (grabbableRigidbody != null)
                    {
                        locallyGrabbedBy.CalculateThrowForce(ref controllerVelocity, ref controllerAngularVelocity, localInputDevice);

                        // Impulse equals controller velocity times mass times multiplier. Example:
                        // velocity (0,0,2), mass 1.5 and multiplier 1 give an impulse of (0,0,3).
                        // Physics has just been re-enabled above, so the body can take the force.
                        throwForce = controllerVelocity * grabbableRigidbody.mass * grabbable.throwForceMultiplier;
                        grabbableRigidbody.AddForce(throwForce, ForceMode.Impulse);
                        grabbableRigidbody.AddTorque(controllerAngularVelocity * grabbable.angularVelocityConstant, ForceMode.Impulse);
                    }
                }

                grabbable.TriggerOnGrabEnd(throwForce);
                // Arms the collision drop sound; a later grab clears it again.
                grabbable.shouldTriggerDropSound = true;

                OnLocalPlayerGrabEnd?.Invoke(grabbable, locallyGrabbedBy, localInputDevice);

                if (grabbable.trackOnGrabEvent)
                {
                    tracking.OnGrabEnd(grabbable.gameObject.name, localInputDevice.ToString(), throwForce, controllerAngularVelocity, grabbable.trackingParameters);
                }
            }

            grabbable.ownershipRequestInFlight = NO_REQUEST_IN_FLIGHT;
            grabbable.pendingOnGrabDenied = null;
        }

        /// <summary>
        /// Events fire before the second device is cleared, so listeners can still read
        /// localInputSecondHandDevice.
        /// </summary>
        public void ReleaseTwoHandGrab(GrabbableData grabbable)
        {
            grabbable.TriggerOnTwoHandGrabEnd();
            OnLocalPlayerTwoHandGrabEnd?.Invoke(grabbable);
            grabbable.localInputSecondHandDevice = RGXR_Device.Unassigned;
        }

        internal void ForceDestroy(GrabbableData grabbable, float delay)
        {
            this.destroyIfDroppedHandler.ForceDestroy(grabbable, delay);
        }

        /// <summary>
        /// A drop sound plays only after a release, only on a non-kinematic rigidbody, and at most
        /// once per cooldown interval; the body's current speed is passed along with the hit
        /// collider.
        /// </summary>
        void OnCollisionEnter(GrabbableData grabbable, Collision collision)
        {
            if (!grabbable.shouldTriggerDropSound || grabbable.rigidBody == null || grabbable.rigidBody.isKinematic)
            {
                return;
            }

            if (grabbable.dropSoundCooldownTimer.CanRun(Time.time))
            {
                var velocityMagnitude = grabbable.rigidBody.velocity.magnitude;
                triggerHandler.OnDroppedGrabbableHitObject(grabbable.transform, grabbable.droppedHitSurfaceIdentifer, collision.collider, velocityMagnitude);
            }
        }

        /// <summary>
        /// Every branch calls AssumeGetOwnership first so the grab takes effect locally at once.
        /// Branches differ only in how ownership is later confirmed.
        /// </summary>
        void PerformOwnershipRequest(GrabbableData grabbable, LocalPlayer localPlayer, Transform followTransform, RGXR_Device playerInputDevice, Action onGrabDenied)
        {
            if (grabbable.debugLogic)
            {
                Debug.Log($"[GrabbableHandler.PerformOwnershipRequest] {grabbable.photonView.ViewID} PerformOwnershipRequest for owner {localPlayer.PhotonView.ControllerActorNr} using controller {playerInputDevice}");
            }

            var photonView = grabbable.photonView;
            // Offline, ownership is taken locally and confirmed at once.
            if (PhotonNetwork.OfflineMode)
            {
                if (grabbable.debugLogic)
                {
                    Debug.Log($"[GrabbableHandler.PerformOwnershipRequest] Offline mode");
                }

                grabbable.ownershipRequestInFlight = NO_REQUEST_IN_FLIGHT;
                AssumeGetOwnership(grabbable, localPlayer, followTransform, playerInputDevice, onGrabDenied);
                if (!photonView.IsMine)
                {
                    photonView.TransferOwnership(PhotonNetwork.LocalPlayer);
                }
                ConfirmHaveOwnership(grabbable);
            }
            else if (photonView.Owner == null && !grabbable.localOnlyGrabbable)
            {
                if (grabbable.debugLogic)
                {
                    Debug.Log($"[GrabbableHandler.PerformOwnershipRequest] No owner (owned by room)");
                }

                AssumeGetOwnership(grabbable, localPlayer, followTransform, playerInputDevice, onGrabDenied);
                grabbable.ownershipRequestInFlight = photonView.OwnerActorNr;
                photonView.RequestOwnership();
            }
            else if (photonView.IsMine || grabbable.localOnlyGrabbable)
            {
                if (grabbable.debugLogic)
                {
                    Debug.Log($"[GrabbableHandler.PerformOwnershipRequest] I already own this object, or it is locally grabbable only");
                }

                grabbable.ownershipRequestInFlight = NO_REQUEST_IN_FLIGHT;
                AssumeGetOwnership(grabbable, localPlayer, followTransform, playerInputDevice, onGrabDenied);
                ConfirmHaveOwnership(grabbable);
            }
            else
            {
                if (grabbable.debugLogic)
                {
                    BowserLog.Log("Trying to take ownership of " + grabbable.gameObject.name, this);
                }

                AssumeGetOwnership(grabbable, localPlayer, followTransform, playerInputDevice, onGrabDenied);
                int ownerActorNr = photonView.OwnerActorNr;
                grabbable.ownershipRequestInFlight = ownerActorNr;
                if (!this.networkHeartbeatManager.IsPlayerInactive(ownerActorNr))
                {
                    photonView.RPC(nameof(BowserRequestOwnershipOfGrabbable), photonView.Owner);
                }
                else
                {
                    BowserLog.LogWarning($"Owner {ownerActorNr} of grabbable {grabbable.gameObject.name} is inactive, transfering ownership without consent!", this);
                    photonView.TransferOwnership(PhotonNetwork.LocalPlayer);
                }
            }
        }

        /// <summary>
        /// Sets the local holding state before ownership is known. It disables sync and physics and
        /// keeps onGrabDenied so DeniedOwnership can roll back.
        /// </summary>
        void AssumeGetOwnership(GrabbableData grabbable, LocalPlayer localPlayer, Transform followTransform, RGXR_Device playerInputDevice, Action onGrabDenied)
        {
            if (grabbable.debugLogic)
            {
                Debug.Log($"[GrabbableHandler.AssumeGetOwnership] {grabbable.photonView.ViewID} AssumeGetOwnership for actor number {localPlayer.PhotonView.ControllerActorNr} using controller {playerInputDevice}");
            }

            triggerHandler.OnGrab(followTransform, grabbable.grabSoundIdentifier);
            grabbable.locallyGrabbedBy = localPlayer;
            grabbable.localInputDevice = playerInputDevice;
            grabbable.localInputSecondHandDevice = RGXR_Device.Unassigned;
            // Keeps the first LateTick from snapping the object before Grab has computed offsets.
            grabbable.skipApplyingGrabPositionThisFrame = true;
            ToggleSyncing(grabbable);
            UpdatePhysicsSettings(grabbable);

            grabbable.pendingOnGrabDenied = onGrabDenied;
        }

        /// <summary>
        /// Grab-begin events and tracking fire only if the player has not dropped the object while
        /// the request was pending.
        /// </summary>
        void ConfirmHaveOwnership(GrabbableData grabbable)
        {
            if (grabbable.debugLogic)
            {
                Debug.Log($"[GrabbableHandler.ConfirmHaveOwnership] {grabbable.photonView.ViewID} ConfirmHaveOwnership for actor number {PhotonNetwork.LocalPlayer.ActorNumber} on {grabbable.gameObject.name}");
            }

            grabbable.ownershipRequestInFlight = NO_REQUEST_IN_FLIGHT;
            if (!grabbable.dropBeforeGrabConfirmed)
            {
                grabbable.TriggerOnGrabBegin();
                OnLocalPlayerGrabbed?.Invoke(grabbable);
                if (grabbable.trackOnGrabEvent)
                {
                    tracking.OnGrab(grabbable.gameObject.name, grabbable.localInputDevice.ToString(), grabbable.trackingParameters);
                }
            }
            grabbable.pendingOnGrabDenied = null;
        }

        /// <summary>
        /// Invokes the stored denial callback before clearing the holder, then restores syncing and
        /// physics for the released state.
        /// </summary>
        void DeniedOwnership(GrabbableData grabbable)
        {
            if (grabbable.debugLogic)
            {
                Debug.Log($"[GrabbableHandler.DeniedOwnership] {grabbable.photonView.ViewID} DeniedOwnership for actor number {PhotonNetwork.LocalPlayer.ActorNumber} on {grabbable.gameObject.name}");
            }

            grabbable.ownershipRequestInFlight = NO_REQUEST_IN_FLIGHT;
            grabbable.pendingOnGrabDenied?.Invoke();

            grabbable.locallyGrabbedBy = null;
            grabbable.localInputDevice = RGXR_Device.Unassigned;
            grabbable.localInputSecondHandDevice = RGXR_Device.Unassigned;
            grabbable.pendingOnGrabDenied = null;
            ToggleSyncing(grabbable);
            UpdatePhysicsSettings(grabbable);
        }

        /// <summary>
        /// Views not registered here are ignored. While a request is pending, the transfer's result
        /// decides the outcome: becoming owner confirms the grab, and any other new owner counts as
        /// a denial.
        /// </summary>
        public void OnOwnershipTransfered(PhotonView targetView, Player previousOwner)
        {
            viewToInstance.TryGetValue(targetView, out var grabbable);
            if (grabbable != null)
            {
                if (grabbable.debugLogic)
                {
                    Debug.Log($"[GrabbableHandler.OnOwnershipTransfered] {grabbable.photonView.ViewID} OnOwnershipTransfered targetView={targetView.ViewID}, previousOwner={previousOwner?.ActorNumber} isMine={targetView.IsMine}, pending={grabbable.ownershipRequestInFlight != GrabbableHandler.NO_REQUEST_IN_FLIGHT}");
                }

                if (grabbable.ownershipRequestInFlight != NO_REQUEST_IN_FLIGHT)
                {
                    if (targetView.IsMine)
                    {
                        ConfirmHaveOwnership(grabbable);
                    }
                    else
                    {
                        DeniedOwnership(grabbable);
                    }
                }
                else
                {
                    // With no pending request, a transfer only refreshes rigidbody settings.
                    UpdatePhysicsSettings(grabbable);
                }
            }
        }

        /// <summary>
        /// Transform and rigidbody sync components are turned off while the object is held and
        /// follows the hand, because each client then positions it from the holder's hand in
        /// LateTick. Each matched component is cast to Behaviour to toggle it.
        /// </summary>
        public void ToggleSyncing(GrabbableData grabbable, Transform attachPoint = null)
        {
            bool syncingEnabled = !grabbable.IsGrabbed || !grabbable.followHandWhenGrabbed;

            var components = grabbable.photonView.ObservedComponents
                .Where(component => component is PhotonRigidbodyView || component is PhotonTransformView || component is BowserPhotonTransformView || component is BowserPhotonRigidbodyView);
            foreach (Component component in components)
            {
                Behaviour behaviour = (Behaviour)component;
                behaviour.enabled = syncingEnabled;
            }
        }

        /// <summary>
        /// When the local player becomes controller, any remote hold it knew of is ended locally,
        /// since the stream that reported the holder now comes from this client.
        /// </summary>
        public void OnControllerChanged(GrabbableData grabbable, Player newController, Player previousController)
        {
            var photonView = grabbable.photonView;
            if (grabbable.debugLogic)
            {
                Debug.Log($"[GrabbableHandler.OnControllerChanged] target view {photonView?.ViewID}, previousController={previousController?.ActorNumber}, newController {newController?.ActorNumber}");
            }

            if (newController == PhotonNetwork.LocalPlayer)
            {
                int prevGrabber = grabbable.remoteHeldBy;
                grabbable.remoteHeldBy = GrabbableHandler.NO_HOLDER;
                grabbable.remoteInputDevice = RGXR_Device.Unassigned;

                if (prevGrabber != GrabbableHandler.NO_HOLDER)
                {
                    grabbable.TriggerOnRemoteGrabEnd();
                    grabbable.shouldTriggerDropSound = true;
                    ToggleSyncing(grabbable);
                }

                UpdatePhysicsSettings(grabbable);
            }
        }

        /// <summary>
        /// Runs on the owner when another player asks for the object. Ownership is handed over only
        /// if this client owns the view and is not holding it; otherwise a denial RPC goes back to
        /// the sender.
        /// </summary>
        void BowserRequestOwnershipOfGrabbable(GrabbableData grabbable, PhotonMessageInfo info)
        {
            PhotonView photonView = grabbable.photonView;
            if (grabbable.debugLogic)
            {
                Debug.Log($"[GrabbableHandler.BowserRequestOwnershipOfGrabbable] {photonView.ViewID} BowserRequestOwnershipOfGrabbable isMine={photonView.IsMine}, isLocallyGrabbed={grabbable.locallyGrabbedBy != null} newOwner={info.Sender.ActorNumber} ");
            }

            if (photonView.IsMine && grabbable.locallyGrabbedBy == null)
            {
                photonView.TransferOwnership(info.Sender);
            }
            else
            {
                photonView.RPC(nameof(BowserRequestOwnershipOfGrabbableDenied), info.Sender);
            }
        }

        /// <summary>
        /// A denial that arrives after the request was already settled or dropped is ignored.
        /// </summary>
        void BowserRequestOwnershipOfGrabbableDenied(GrabbableData grabbable, PhotonMessageInfo info)
        {
            if (grabbable.ownershipRequestInFlight != NO_REQUEST_IN_FLIGHT)
            {
                DeniedOwnership(grabbable);
            }
        }

        /// <summary>
        /// The body is made kinematic without gravity while held by anyone or while forceKinematic
        /// is set, and gets physics back otherwise.
        /// </summary>
        void UpdatePhysicsSettings(GrabbableData grabbable)
        {
            if (grabbable.debugLogic)
            {
                Debug.Log($"[GrabbableHandler.UpdatePhysicsSettings] isLocallyGrabbed {grabbable.IsLocallyGrabbed}, isRemoteGrabbed {grabbable.IsRemoteGrabbed}, force kinematic {grabbable.forceKinematic}");
            }

            if (grabbable.IsLocallyGrabbed || grabbable.IsRemoteGrabbed || grabbable.forceKinematic)
            {
                SetPhysicsEnabled(grabbable, false);
            }
            else
            {
                SetPhysicsEnabled(grabbable, true);
            }
        }

        /// <summary>
        /// Only applies to grabbables with togglePhysics and a rigidbody. ContinuousDynamic is
        /// switched to ContinuousSpeculative before going kinematic, because Unity does not support
        /// ContinuousDynamic on kinematic bodies; the mode is not restored when physics returns.
        /// </summary>
        void SetPhysicsEnabled(GrabbableData grabbable, bool physicsEnabled)
        {
            if (grabbable.togglePhysics && grabbable.rigidBody != null)
            {
                Rigidbody rigidbody = grabbable.rigidBody;

                rigidbody.useGravity = physicsEnabled;
                if (!physicsEnabled && rigidbody.collisionDetectionMode == CollisionDetectionMode.ContinuousDynamic)
                {
                    rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
                }

                rigidbody.isKinematic = !physicsEnabled;
            }
        }

        /// <summary>
        /// Write and read order must match: holder actor, device, forceKinematic, then four offset
        /// vectors only when syncGrabOffset is set. Both sides must agree on syncGrabOffset, or the
        /// stream misaligns.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info, UnityEngine.Object instance)
        {
            GrabbableData grabbable = (GrabbableData)instance;
            if (stream.IsWriting)
            {
                if (grabbable.localOnlyGrabbable)
                {
                    // Grabs of local-only objects are never sent, so other clients see no holder.
                    stream.SendNext(NO_HOLDER);
                }
                else
                {
                    int grabbingActor = NO_HOLDER;
                    if (grabbable.locallyGrabbedBy != null)
                    {
                        // The holder is sent as the view's controller actor number.
                        grabbingActor = grabbable.photonView.ControllerActorNr;
                    }
                    stream.SendNext(grabbingActor);
                }
                stream.SendNext((int)grabbable.localInputDevice);
                stream.SendNext(grabbable.forceKinematic);
                if (grabbable.syncGrabOffset)
                {
                    var grabOffset = grabbable.grabOffsets;
                    stream.SendNext(grabOffset.grabOffsetLeft);
                    stream.SendNext(grabOffset.grabRotationOffsetLeft);
                    stream.SendNext(grabOffset.grabOffsetRight);
                    stream.SendNext(grabOffset.grabRotationOffsetRight);
                }
                // A writer that still records a remote holder while not holding the object itself
                // ends that hold locally.
                if (!grabbable.IsLocallyGrabbed && grabbable.remoteHeldBy != GrabbableHandler.NO_HOLDER)
                {
                    grabbable.remoteHeldBy = GrabbableHandler.NO_HOLDER;
                    grabbable.remoteInputDevice = RGXR_Device.Unassigned;
                    UpdatePhysicsSettings(grabbable);
                    grabbable.TriggerOnRemoteGrabEnd();
                    ToggleSyncing(grabbable);
                }
            }
            else
            {
                // Previous values are kept so only changes trigger work. Example: a holder change
                // from actor 3 to actor 5 refreshes physics, ends the grab for 3, then begins it
                // for 5 with the skip flag set for one frame.
                int prevHeldActor = grabbable.remoteHeldBy;
                bool prevForceKinematic = grabbable.forceKinematic;
                grabbable.remoteHeldBy = (int)stream.ReceiveNext();
                grabbable.remoteInputDevice = (RGXR_Device)stream.ReceiveNext();
                grabbable.forceKinematic = (bool)stream.ReceiveNext();
                if (grabbable.syncGrabOffset)
                {
                    var grabOffsets = default(GrabbableData.GrabOffsets);
                    grabOffsets.grabOffsetLeft = (Vector3)stream.ReceiveNext();
                    grabOffsets.grabRotationOffsetLeft = (Vector3)stream.ReceiveNext();
                    grabOffsets.grabOffsetRight = (Vector3)stream.ReceiveNext();
                    grabOffsets.grabRotationOffsetRight = (Vector3)stream.ReceiveNext();
                    grabbable.remoteGrabOffsets = grabOffsets;
                }
                if (prevHeldActor != grabbable.remoteHeldBy)
                {
                    UpdatePhysicsSettings(grabbable);
                    if (prevHeldActor != GrabbableHandler.NO_HOLDER)
                    {
                        grabbable.TriggerOnRemoteGrabEnd();
                        grabbable.shouldTriggerDropSound = true;
                        ToggleSyncing(grabbable);
                    }
                    if (grabbable.IsRemoteGrabbed)
                    {
                        var playerData = avatarHandler.GetAvatar(grabbable.remoteHeldBy);
                        grabbable.TriggerOnRemoteGrabBegin(playerData, grabbable.remoteInputDevice);
                        grabbable.shouldTriggerDropSound = false;
                        grabbable.skipApplyingGrabPositionThisFrame = true;
                        ToggleSyncing(grabbable);
                    }
                }
                else if (prevForceKinematic != grabbable.forceKinematic)
                {
                    UpdatePhysicsSettings(grabbable);
                }
            }
        }

        /// <summary>
        /// Present because IPunOwnershipCallbacks requires it; no action is taken here, and grants
        /// go through the custom RPC path above.
        /// </summary>
        public void OnOwnershipRequest(PhotonView targetView, Player requestingPlayer)
        {
        }

        public void OnOwnershipTransferFailed(PhotonView targetView, Player senderOfFailedRequest)
        {
        }

        public delegate void OnGrabbableReadyHandler(GrabbableData grabbable);
        public delegate void OnGrabbableRemovedHandler(GrabbableData grabbable);

        /// <summary>
        /// Each requestSource sets its own hide request through the grabbable's hider.
        /// </summary>
        public void HideLocally(GrabbableData grabbable, string requestSource)
        {
            grabbable.hider.SetHideRequest(true, requestSource);
        }

        public void ShowLocally(GrabbableData grabbable, string requestSource)
        {
            grabbable.hider.SetHideRequest(false, requestSource);
        }

    }
}
