/*
 * Holds the settings and runtime grab state for one grabbable object, and passes its Unity, Photon
 * and pool events on to whatever code registers through SetCallbacks. Unity messages (enable,
 * disable, collision), the two Photon RPCs and the controller-change and pool-destroy
 * notifications each forward to a callback stored on the instance, and each does nothing while
 * that callback is null. The Trigger methods raise public C# events so listeners can react to
 * local, remote and two-hand grabs. The runtime fields that are not serialized record who holds
 * the object and with which device, and the Is* and HeldByHand properties are derived from them.
 * Stop, which also runs on pool unload, clears every callback and event.
 */
using InspectorToolkit;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bowser.Core
{
    /// <summary>
    /// The component implements local grab events, Photon controller-change notifications,
    /// prefab-pool lifecycle notifications and hiding, and routes each of them through the same
    /// stored callbacks.
    /// </summary>
    public class GrabbableData : MonoBehaviour, ILocalGrabEvents, IOnPhotonViewControllerChange, IBowserPhotonPrefabPoolListener, IHideable
    {
        public enum GrabOffsetMode
        {
            Disabled,
            ManualOffset,
            CalculateOffsetOnGrab
        }

        public enum HoldMode
        {
            ButtonHeld,
            Toggle
        }

        public struct HapticSettings
        {
            public float amplitude;
            public float duration;

            public HapticSettings(float amplitude, float duration)
            {
                this.amplitude = amplitude;
                this.duration = duration;
            }
        }

        public enum GrabHaptics
        {
            None,
            SmallPulse,
            MediumPulse
        }

        /// <summary>
        /// Per-hand position and rotation offsets, kept as Vector3 values. Because it is a struct,
        /// a copy taken from a field does not change the stored offsets when it is edited.
        /// </summary>
        [Serializable]
        public struct GrabOffsets
        {
            public Vector3 grabOffsetLeft;
            public Vector3 grabRotationOffsetLeft;

            public Vector3 grabOffsetRight;
            public Vector3 grabRotationOffsetRight;

            /// <summary>
            /// The bool overloads cover positions only; rotation offsets can be read or written
            /// only through the Handedness overloads.
            /// </summary>
            public Vector3 GetGrabOffset(bool isLeftHand)
            {
                return isLeftHand ? grabOffsetLeft : grabOffsetRight;
            }
            public void SetGrabOffset(bool isLeftHand, Vector3 grabOffset)
            {
                if(isLeftHand)
                {
                    grabOffsetLeft = grabOffset;
                }
                else
                {
                    grabOffsetRight = grabOffset;
                }
            }

            /// <summary>
            /// Only Left and Right are valid. Any other value, such as the Handedness.Invalid that
            /// HeldByHand returns when nothing holds the object, throws NotSupportedException.
            /// </summary>
            public Vector3 GetGrabOffset(Handedness handedness)
            {
                switch (handedness)
                {
                    case Handedness.Left:
                        return grabOffsetLeft;
                    case Handedness.Right:
                        return grabOffsetRight;
                    default:
                        throw new NotSupportedException();
                }
            }

            public Vector3 GetGrabRotationOffset(Handedness handedness)
            {
                switch (handedness)
                {
                    case Handedness.Left:
                        return grabRotationOffsetLeft;
                    case Handedness.Right:
                        return grabRotationOffsetRight;
                    default:
                        throw new NotSupportedException();
                }
            }

            public void SetGrabOffset(Handedness handedness, Vector3 grabOffset)
            {
                switch (handedness)
                {
                    case Handedness.Left:
                        grabOffsetLeft = grabOffset;
                        break;
                    case Handedness.Right:
                        grabOffsetRight = grabOffset;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }

            public void SetGrabRotationOffset(Handedness handedness, Vector3 grabRotationOffset)
            {
                switch (handedness)
                {
                    case Handedness.Left:
                        grabRotationOffsetLeft = grabRotationOffset;
                        break;
                    case Handedness.Right:
                        grabRotationOffsetRight = grabRotationOffset;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Only SmallPulse and MediumPulse have entries. Both last 0.15 s, and MediumPulse has
        /// twice the amplitude (0.6 against 0.3).
        /// </summary>
        Dictionary<GrabHaptics, HapticSettings> hapticLookup = new Dictionary<GrabHaptics, HapticSettings>()
        {
            { GrabHaptics.SmallPulse, new HapticSettings(0.3f, 0.15f) },
            { GrabHaptics.MediumPulse, new HapticSettings(0.6f, 0.15f) },
        };

        /// <summary>
        /// Reads the dictionary with its indexer, so a type with no entry, GrabHaptics.None
        /// included, throws KeyNotFoundException instead of returning defaults.
        /// </summary>
        public HapticSettings GetGrabHapticSettings(GrabHaptics hapticsType)
        {
            return hapticLookup[hapticsType];
        }

        [Header("Settings")]
        public bool togglePhysics = true;
        public bool distanceGrabEnabled = true;
        public bool localOnlyGrabbable = false;
        public bool creatorOnlyGrabbable = false;
        public CanBeGrabbedBy canBeGrabbedBy;
        public HoldMode holdMode = HoldMode.ButtonHeld;
        public GrabInputType grabInput = GrabInputType.GripAndTrigger;
        public GrabInputType dropInput = GrabInputType.GripAndTrigger;
        public bool localGrabbingEnabled = true;
        public bool allowTwoHandGrab = false;
        public bool debugLogic = false;
        /// <summary>
        /// Unity's Min attribute clamps the value entered in the inspector to at least 0.001, which
        /// keeps the bias positive.
        /// </summary>
        [Min(0.001f)]
        [Tooltip("Adjusts likelihood grabbable is selected. Lower values = less likely")]
        public float grabTargetScalarBias = 1f;

        public float dropSoundTriggerCooldown = 0.4f;
        [ConditionalField(nameof(distanceGrabEnabled), false)]
        public float maxDistanceGrab = 1.5f;
        [Header("Physics")]
        public bool forceKinematic = false;
        public float angularVelocityConstant = 35f;
        public float throwForceMultiplier = 1f;
        [Header("Feedback")]
        public bool controlHandPositionWhileGrabbed = false;
        public bool followHandWhenGrabbed = true;
        public HandPoseDefinition handPose;
        public string grabSoundIdentifier = string.Empty;
        public string droppedHitSurfaceIdentifer = string.Empty;
        public GrabHaptics grabHaptics;

        [Header("References")]
        public PhotonView photonView;
        public Rigidbody rigidBody;
        public PhotonObservableProxy observableProxy;
        public HighlightData highlightData;
        public GameObject visualRepresentation;

        [Header("Optional")]
        [FormerlySerializedAs("resetIfDropped")] public RespawnGrabbableData respawnGrabbable;
        public DestroyIfDroppedData destroyIfDropped;
        public BowserPhotonPrefabPoolEntry prefabPoolEntry;
        public bool resetGrabStateOnPoolEntry;

        public Transform customGrabCenter;
        [Header("Custom Grab Offset")]
        public GrabOffsetMode grabOffsetSetting;
        [ConditionalField(nameof(grabOffsetSetting), true,
            GrabOffsetMode.Disabled)]
        public bool syncGrabOffset;
        [ConditionalField(nameof(grabOffsetSetting), true,
            GrabOffsetMode.Disabled,
            GrabOffsetMode.CalculateOffsetOnGrab)]
        public GrabOffsets grabOffsets;

        [Header("Tracking")]
        public bool trackOnGrabEvent;
        public TrackingParameter[] trackingParameters;

        /// <summary>
        /// The NonSerialized fields from here on are runtime state that Unity does not save with
        /// the scene or prefab, so each instance starts from the initializers written here.
        /// </summary>
        [System.NonSerialized]
        public HideRequestsManager hider;

        /// <summary>
        /// Starts at GrabbableHandler.NO_REQUEST_IN_FLIGHT, the value that marks no pending
        /// ownership request.
        /// </summary>
        [System.NonSerialized]
        public int ownershipRequestInFlight = GrabbableHandler.NO_REQUEST_IN_FLIGHT;
        [System.NonSerialized]
        public Action pendingOnGrabDenied;

        /// <summary>
        /// Tracks whether a drop is confirmed and waiting to be sent along with the grab,
        /// when a remote player sent the grab request.
        /// </summary>
        [System.NonSerialized]
        public bool dropBeforeGrabConfirmed = false;

        [NonSerialized]
        public LocalPlayer locallyGrabbedBy;
        [NonSerialized]
        public RGXR_Device localInputDevice = RGXR_Device.Invalid;
        [NonSerialized]
        public RGXR_Device localInputSecondHandDevice = RGXR_Device.Invalid;
        /// <summary>
        /// Starts at GrabbableHandler.NO_HOLDER, and IsRemoteGrabbed compares against that same
        /// constant, so an object that has just been created or reset counts as not held remotely.
        /// </summary>
        [NonSerialized]
        public int remoteHeldBy = GrabbableHandler.NO_HOLDER;

        [NonSerialized]
        public RGXR_Device remoteInputDevice = RGXR_Device.Invalid;

        [NonSerialized]
        public bool shouldTriggerDropSound;

        public event ILocalGrabEvents.OnGrabBeginHandler OnGrabBegin;
        public event ILocalGrabEvents.OnGrabEndHandler OnGrabEnd;
        public event OnRemoteGrabBeginHandler OnRemoteGrabBegin;
        public event OnRemoteGrabEndHandler OnRemoteGrabEnd;
        public event OnTwoHandGrabBeginHandler OnTwoHandGrabBegin;
        public event OnTwoHandGrabEndHandler OnTwoHandGrabEnd;

        public bool IsLocallyGrabbed => locallyGrabbedBy != null;
        public bool IsRemoteGrabbed => remoteHeldBy != GrabbableHandler.NO_HOLDER;
        public bool IsGrabbed => IsLocallyGrabbed || IsRemoteGrabbed;

        /// <summary>
        /// A local grab takes precedence: when locallyGrabbedBy is set, only localInputDevice is
        /// checked, even if remote fields are also set. When nothing holds the object, the result
        /// is false.
        /// </summary>
        public bool IsHeldInLeft
        {
            get
            {
                if (IsLocallyGrabbed)
                    return localInputDevice == RGXR_Device.Left;
                else if (IsRemoteGrabbed)
                    return remoteInputDevice == RGXR_Device.Left;
                else
                    return false;
            }
        }

        /// <summary>
        /// Uses the same local-then-remote precedence as IsHeldInLeft, converts the device through
        /// HandednessUtil, and falls back to Handedness.Invalid when nothing holds the object.
        /// </summary>
        public Handedness HeldByHand
        {
            get
            {
                if (IsLocallyGrabbed)
                    return HandednessUtil.FromDevice(localInputDevice);
                else if (IsRemoteGrabbed)
                    return HandednessUtil.FromDevice(remoteInputDevice);
                else
                    return Handedness.Invalid;
            }
        }

        /// <summary>
        /// Checks only the two local device fields, not locallyGrabbedBy. The result is true only
        /// while both fields differ from RGXR_Device.Invalid.
        /// </summary>
        public bool IsLocalGrabbedWithTwoHands => localInputDevice != RGXR_Device.Invalid && localInputSecondHandDevice != RGXR_Device.Invalid;

        [NonSerialized]
        public System.Action<GrabbableData> onPoolDestroy;

        [NonSerialized]
        public GrabbableData.GrabOffsets remoteGrabOffsets;

        /// <summary>
        /// These callbacks are private and can be set only through SetCallbacks, or cleared through
        /// Stop.
        /// </summary>
        Action<GrabbableData, PhotonMessageInfo> OnBowserRequestOwnershipOfGrabbable;
        Action<GrabbableData, PhotonMessageInfo> OnBowserRequestOwnershipOfGrabbableDenied;
        [NonSerialized]
        public bool skipApplyingGrabPositionThisFrame = false;

        Action<GrabbableData> OnEnabled;
        Action<GrabbableData> OnDisabled;
        Action<GrabbableData, Collision> onCollisionEnter;
        Action<GrabbableData, Player, Player> onControllerChanged;

        [NonSerialized]
        public TimeIntervalLimit dropSoundCooldownTimer;

        /// <summary>
        /// Each Unity message and RPC below forwards this instance, plus any event data, to its
        /// stored callback. Until SetCallbacks has run, or after Stop, these calls do nothing.
        /// </summary>
        void OnEnable()
        {
            OnEnabled?.Invoke(this);
        }

        void OnDisable()
        {
            OnDisabled?.Invoke(this);
        }

        public void OnCollisionEnter(Collision collision)
        {
            onCollisionEnter?.Invoke(this, collision);
        }

        /// <summary>
        /// Replaces all six callbacks at once, so passing null for one of them disables that
        /// forwarding. The C# events are left as they are.
        /// </summary>
        public void SetCallbacks(Action<GrabbableData> OnEnabled,
            Action<GrabbableData> OnDisabled,
            Action<GrabbableData, PhotonMessageInfo> OnRequestOwnership,
            Action<GrabbableData, PhotonMessageInfo> OnRequestDenied,
            Action<GrabbableData, Collision> onCollisionEnter,
            Action<GrabbableData, Player, Player> onControllerChanged)
        {
            OnBowserRequestOwnershipOfGrabbable = OnRequestOwnership;
            OnBowserRequestOwnershipOfGrabbableDenied = OnRequestDenied;
            this.OnEnabled = OnEnabled;
            this.OnDisabled = OnDisabled;
            this.onCollisionEnter = onCollisionEnter;
            this.onControllerChanged = onControllerChanged;
        }

        public delegate void OnRemoteGrabBeginHandler(PlayerData remotePlayer, RGXR_Device playerInputDevice);
        public delegate void OnRemoteGrabEndHandler();
        public delegate void OnTwoHandGrabBeginHandler();
        public delegate void OnTwoHandGrabEndHandler();

        /// <summary>
        /// Sends the current locallyGrabbedBy and localInputDevice, so these fields must be set
        /// before calling this if listeners are to see the new holder.
        /// </summary>
        public void TriggerOnGrabBegin()
        {
            OnGrabBegin?.Invoke(locallyGrabbedBy, localInputDevice);
        }

        public void TriggerOnGrabEnd(Vector3 throwForce)
        {
            OnGrabEnd?.Invoke(throwForce);
        }

        public void TriggerOnTwoHandGrabBegin()
        {
            OnTwoHandGrabBegin?.Invoke();
        }

        public void TriggerOnTwoHandGrabEnd()
        {
            OnTwoHandGrabEnd?.Invoke();
        }

        public void TriggerOnRemoteGrabBegin(PlayerData remotePlayer, RGXR_Device inputDevice)
        {
            OnRemoteGrabBegin?.Invoke(remotePlayer, inputDevice);
        }

        public void TriggerOnRemoteGrabEnd()
        {
            OnRemoteGrabEnd?.Invoke();
        }

        /// <summary>
        /// Called through Photon by method name. The PhotonMessageInfo carries the sending player,
        /// and the stored callback decides what to do with the request.
        /// </summary>
        [PunRPC]
        void BowserRequestOwnershipOfGrabbable(PhotonMessageInfo info)
        {
            OnBowserRequestOwnershipOfGrabbable?.Invoke(this, info);
        }

        [PunRPC]
        void BowserRequestOwnershipOfGrabbableDenied(PhotonMessageInfo info)
        {
            OnBowserRequestOwnershipOfGrabbableDenied?.Invoke(this, info);
        }

        /// <summary>
        /// Called when the PhotonView's controller changes. It forwards both the new and the
        /// previous controller to the stored callback.
        /// </summary>
        public void OnControllerChange(Player newController, Player previousController)
        {
            onControllerChanged?.Invoke(this, newController, previousController);
        }

        public void OnPoolInstantiate()
        {
        }

        /// <summary>
        /// Hands this instance to onPoolDestroy. That field is public and is not cleared by Stop,
        /// so it stays set across pool reuse.
        /// </summary>
        public void OnPoolDestroy()
        {
            onPoolDestroy?.Invoke(this);
        }

        /// <summary>
        /// Removes each subscriber one at a time. GetInvocationList returns a separate array, so
        /// the event can be changed inside the loop. Only the four single-hand events are handled
        /// here; the two-hand events are cleared in Stop.
        /// </summary>
        public void RemoveAllDelegates()
        {
            if (OnGrabBegin != null)
                foreach (Delegate d in OnGrabBegin.GetInvocationList())
                    OnGrabBegin -= (ILocalGrabEvents.OnGrabBeginHandler)d;

            if (OnGrabEnd != null)
                foreach (Delegate d in OnGrabEnd.GetInvocationList())
                    OnGrabEnd -= (ILocalGrabEvents.OnGrabEndHandler)d;

            if (OnRemoteGrabBegin != null)
                foreach (Delegate d in OnRemoteGrabBegin.GetInvocationList())
                    OnRemoteGrabBegin -= (OnRemoteGrabBeginHandler)d;

            if (OnRemoteGrabEnd != null)
                foreach (Delegate d in OnRemoteGrabEnd.GetInvocationList())
                    OnRemoteGrabEnd -= (OnRemoteGrabEndHandler)d;
        }

        /// <summary>
        /// Order: event subscribers are removed first, then the respawn and destroy-if-dropped
        /// helpers are stopped (when they are assigned), then every stored callback and event is
        /// nulled. After this, Unity messages and RPCs forward nothing until SetCallbacks runs
        /// again.
        /// </summary>
        public void Stop()
        {
            RemoveAllDelegates();
            respawnGrabbable?.Stop();
            destroyIfDropped?.Stop();

            OnEnabled = null;
            OnDisabled = null;
            OnBowserRequestOwnershipOfGrabbable = null;
            OnBowserRequestOwnershipOfGrabbableDenied = null;
            onCollisionEnter = null;
            onControllerChanged = null;

            OnGrabBegin = null;
            OnGrabEnd = null;
            OnRemoteGrabBegin = null;
            OnRemoteGrabEnd = null;
            OnTwoHandGrabBegin = null;
            OnTwoHandGrabEnd = null;
        }

        /// <summary>
        /// An explicit interface implementation, so it can be reached only through an
        /// IBowserPhotonPrefabPoolListener reference. Unloading from the pool runs the same
        /// teardown as Stop.
        /// </summary>
        void IBowserPhotonPrefabPoolListener.OnPoolUnload()
        {
            Stop();
        }

        /// <summary>
        /// Inverts the flag, so Hide(true) deactivates visualRepresentation and Hide(false)
        /// activates it. Nothing happens when no representation is assigned.
        /// </summary>
        public void Hide(bool hide)
        {
            visualRepresentation?.SetActive(!hide);
        }
    }
}
