/*
 * Spawns the local player's avatar and runs its two hands each frame: it turns controller axes
 * into press and release edges, decides when a hand picks up or lets go of a grabbable, and moves
 * the headset and controller transforms to tracked poses. The constructor must run first: it
 * creates the avatar, finds PlayerData, builds one PlayerHandPhysics per hand and hooks controller
 * connect and disconnect callbacks. Tick then reads input, works out per-hand blocking and updates
 * what each hand holds. LateTick follows tracking. The two held-grabbable fields are shared by
 * Tick, the public drop methods, TryGrabbing, the deny callbacks and the disconnect handler.
 */
using System;
using System.Collections.Generic;
using Bowser.Core;
using Photon.Pun;
using UnityEngine;

namespace Bowser {

public partial class LocalPlayer {
    /// <summary>
    /// Per-device memory of whether trigger and grip counted as held on the previous read; it
    /// drives the threshold hysteresis and edge detection.
    /// </summary>
    private struct GrabActiveState {
        public bool trigger;
        public bool grip;
    }

    /// <summary>
    /// One hand's trigger and grip states for the current frame, including whether each changed
    /// this frame.
    /// </summary>
    private struct GrabInputState {
        public GrabState trigger;
        public GrabState grip;
    }

    /// <summary>
    /// The two ...ThisFrame values mark a change against the previous read. The other two mean the
    /// input is unchanged.
    /// </summary>
    private enum GrabState {
        IsNotPressingGrab,
        GrabPressedThisFrame,
        IsPressingGrab,
        GrabReleasedThisFrame
    }

    /// <summary>
    /// Unity mouse button indices in the form MouseGrabStateThisFrame's buttonIndex expects.
    /// </summary>
    private const int MOUSE_LEFT = 0;
    private const int MOUSE_RIGHT = 1;
    /// <summary>
    /// Hysteresis: an axis must rise above 0.6 to become pressed, but once pressed it stays pressed
    /// until it falls to 0.4 or below. For example, a value of 0.5 keeps whatever state the
    /// previous read had, so a trembling finger does not toggle the grab.
    /// </summary>
    private const float RELEASE_THRESHOLD = 0.4f;
    private const float GRAB_THRESHOLD = 0.6f;

    /// <summary>
    /// Only usable after the constructor has assigned PlayerData.
    /// </summary>
    public PhotonView PhotonView => PlayerData.photonView;

    /// <summary>
    /// When null, connection callbacks go through the static BowserXR.SetConnectionCallbacks
    /// instead of this sender's events.
    /// </summary>
    private readonly BowserXRConnectionCallbackSender bowserXRConnectionCallbackSender;
    /// <summary>
    /// The grabbable each hand currently holds, or null when the hand is empty.
    /// </summary>
    private GrabbableData grabbableLeftHand;
    private GrabbableData grabbableRightHand;
    /// <summary>
    /// Each lambda sets its hand's field back to null, so invoking it after a denied grab leaves
    /// the hand empty.
    /// </summary>
    private Action onLeftHandGrabbableDenied;
    private Action onRightHandGrabbableDenied;
    /// <summary>
    /// Keyed by device. A missing entry is read as both inputs released.
    /// </summary>
    private Dictionary<RGXR_Device, GrabActiveState> grabActiveStatesLastFrame;

    private PlayerHandPhysics leftHandPhysics;
    private PlayerHandPhysics rightHandPhysics;
    private GrabbableHandler grabbableHandler;
    private OutOfBoundsHandler outOfBoundsHandler;
    /// <summary>
    /// While set, that hand ignores grabbables, keeps the pose given by the override and does not
    /// follow the tracked controller in LateTick.
    /// </summary>
    private IHandOverrideController leftHandOverrideController;
    private IHandOverrideController rightHandOverrideController;
    /// <summary>
    /// When true, Tick and LateTick return at once, so no input, grabbing or tracking is processed.
    /// </summary>
    private bool fakeAvatar;
    /// <summary>
    /// Cached by Tick from the latest GrabStateThisFrame call and read by IsGrabInputActive.
    /// </summary>
    private GrabInputState grabStateLeftHand;
    private GrabInputState grabStateRightHand;

    public PlayerData PlayerData { get; private set; }
    public GameObject LocalPlayerAvatar { get; private set; }
    public Transform LeftHand => PlayerData.leftHandReferences.transform;
    public Transform RightHand => PlayerData.rightHandReferences.transform;
    public bool IsVoiceRecordingEnabled => PlayerData.recorder.IsRecording();

    /// <summary>
    /// A hand is blocked if any registered blocker returns true for it.
    /// </summary>
    public interface IHandGrabbingBlocker {
        public bool IsGrabbingBlockedForHand(Handedness handedness);
    }

    /// <summary>
    /// Separate blocker lists per hand. Tick and IsGrabbingBlockedForHand both scan them.
    /// </summary>
    private List<IHandGrabbingBlocker> leftHandGrabBlockers = new();
    private List<IHandGrabbingBlocker> rightHandGrabBlockers = new();

    /// <summary>
    /// Spawns the avatar at the spawn point, over the network or locally. Only a non-networked
    /// avatar is registered with avatarHandler and initialised via OnPoolInstantiate here. The hand
    /// physics objects are then built, and connection callbacks are hooked.
    /// </summary>
    public LocalPlayer(GameObject avatarPrefab, GrabbableHandler grabbableHandler, AvatarHandler avatarHandler,
        Alert alert, OutOfBoundsData outOfBounds, LayerMask grabbablesLayerMask, bool networked, Transform spawnPoint,
        bool fakeAvatar = false, BowserXRConnectionCallbackSender bowserXRConnectionCallbackSender = null) {
        this.fakeAvatar = fakeAvatar;
        this.grabbableHandler = grabbableHandler;
        this.bowserXRConnectionCallbackSender = bowserXRConnectionCallbackSender;

        if (networked) {
            // Photon looks up the prefab by its name, not by the object reference passed in.
            LocalPlayerAvatar = PhotonNetwork.Instantiate(avatarPrefab.name, spawnPoint.position, spawnPoint.rotation);
        }
        else {
            LocalPlayerAvatar = UnityEngine.Object.Instantiate(avatarPrefab, spawnPoint.position, spawnPoint.rotation, null);
        }
        PlayerData = Find.ComponentOnGameObject<PlayerData>(this, LocalPlayerAvatar);
        PlayerData.isNetworked = networked;
        if (!networked) {
            avatarHandler.RegisterAvatar(PlayerData);
            PlayerData.OnPoolInstantiate();
        }
        // For a networked avatar not owned locally, outOfBoundsHandler stays null, which is why
        // Stop uses a null-conditional call.
        if (PhotonView.IsMine || !networked) {
            outOfBoundsHandler = new OutOfBoundsHandler(outOfBounds, alert, PlayerData.avatarHeadCollider);
        }
        grabActiveStatesLastFrame = new Dictionary<RGXR_Device, GrabActiveState>();
        var leftHandReferences = PlayerData.leftHandReferences;
        var rightHandReferences = PlayerData.rightHandReferences;
        leftHandPhysics = new PlayerHandPhysics(grabbableHandler, leftHandReferences.throwAnchor,
            leftHandReferences.grabber, this, RGXR_Device.LeftController, grabbablesLayerMask);
        rightHandPhysics = new PlayerHandPhysics(grabbableHandler, rightHandReferences.throwAnchor,
            rightHandReferences.grabber, this, RGXR_Device.RightController, grabbablesLayerMask);
        onLeftHandGrabbableDenied = () => grabbableLeftHand = null;
        onRightHandGrabbableDenied = () => grabbableRightHand = null;

        // Exactly one of the two hook-up paths is used, chosen by whether a sender was supplied.
        if (bowserXRConnectionCallbackSender == null) {
            BowserXR.SetConnectionCallbacks(RGXR_Device.RightController, () => HandConnected(RightHand),
                () => HandDisconnected(RightHand));
            BowserXR.SetConnectionCallbacks(RGXR_Device.LeftController, () => HandConnected(LeftHand),
                () => HandDisconnected(LeftHand));
        }
        else {
            bowserXRConnectionCallbackSender.OnControllerLeftConnected += () => HandConnected(LeftHand);
            bowserXRConnectionCallbackSender.OnControllerLeftDisconnected += () => HandDisconnected(LeftHand);
            bowserXRConnectionCallbackSender.OnControllerRightConnected += () => HandConnected(RightHand);
            bowserXRConnectionCallbackSender.OnControllerRightDisconnected += () => HandDisconnected(RightHand);
        }

    }

    /// <summary>
    /// Hands the prefab's debug widget to both hand physics objects.
    /// </summary>
    public void EnableGrabbingDebug() {
        GrabbablesWidget debugWidget = PlayerData.debugWidgetPrefab;
        leftHandPhysics.EnableGrabbablesDebug(debugWidget);
        rightHandPhysics.EnableGrabbablesDebug(debugWidget);
    }

    /// <summary>
    /// Any handedness other than Left is put in the right list. The same blocker may be added more
    /// than once.
    /// </summary>
    public void AddHandGrabbingBlocker(Handedness handedness, IHandGrabbingBlocker grabbingBlocker) {
        if (handedness == Handedness.Left) leftHandGrabBlockers.Add(grabbingBlocker);
        else rightHandGrabBlockers.Add(grabbingBlocker);
    }

    /// <summary>
    /// List.Remove takes out only the first matching entry, so a blocker added twice must be
    /// removed twice.
    /// </summary>
    public void RemoveHandGrabbingBlocker(Handedness handedness, IHandGrabbingBlocker grabbingBlocker) {
        if (handedness == Handedness.Left) leftHandGrabBlockers.Remove(grabbingBlocker);
        else rightHandGrabBlockers.Remove(grabbingBlocker);
    }

    /// <summary>
    /// Throws NotSupportedException for any handedness other than Left or Right.
    /// </summary>
    public bool IsGrabbingBlockedForHand(Handedness handedness) {
        switch (handedness) {
            case Handedness.Left:
                return IsGrabbingBlockedForHand(leftHandGrabBlockers, handedness);
            case Handedness.Right:
                return IsGrabbingBlockedForHand(rightHandGrabBlockers, handedness);
        }
        throw new NotSupportedException($"Unsupported handedness {handedness}");
    }

    /// <summary>
    /// Returns true at the first blocking entry. An empty list yields false.
    /// </summary>
    private bool IsGrabbingBlockedForHand(List<IHandGrabbingBlocker> blockers, Handedness handedness) {
        foreach (var blocker in blockers) {
            if (blocker.IsGrabbingBlockedForHand(handedness)) return true;
        }

        return false;
    }

    /// <summary>
    /// Clears the static BowserXR callbacks only when they were the ones set up by the constructor,
    /// then stops out-of-bounds tracking if it exists.
    /// </summary>
    public void Stop() {
        if (bowserXRConnectionCallbackSender == null) {
            BowserXR.SetConnectionCallbacks(RGXR_Device.RightController, null, null);
            BowserXR.SetConnectionCallbacks(RGXR_Device.LeftController, null, null);
        }

        outOfBoundsHandler?.Stop();
    }

    /// <summary>
    /// Converts both axes into edge states using the stored previous state. For example, with grip
    /// previously released, 0.7 gives GrabPressedThisFrame, then 0.5 gives IsPressingGrab, then 0.3
    /// gives GrabReleasedThisFrame. Because each call overwrites the stored state, it must run once
    /// per device per frame; a second call in the same frame would turn a press edge into
    /// IsPressingGrab.
    /// </summary>
    private GrabInputState GrabStateThisFrame(RGXR_Device device) {
        GrabInputState grabStateReturn;
        // On a device's first read, both inputs start as released.
        if (!grabActiveStatesLastFrame.TryGetValue(device, out var grabActiveState)) {
            grabActiveState = new GrabActiveState();
        }
        var grabAxisNow = BowserXR.GetDeviceFloat(device, RGXR_Float.GripAxis);
        var triggerAxisNow = BowserXR.GetDeviceFloat(device, RGXR_Float.TriggerAxis);

        // The threshold depends on the previous state: RELEASE_THRESHOLD when already held,
        // GRAB_THRESHOLD otherwise.
        var newGrabActiveState = new GrabActiveState() {
            grip = grabAxisNow > (grabActiveState.grip ? RELEASE_THRESHOLD : GRAB_THRESHOLD),
            trigger = triggerAxisNow > (grabActiveState.trigger ? RELEASE_THRESHOLD : GRAB_THRESHOLD)
        };

        grabActiveStatesLastFrame[device] = newGrabActiveState;
        if (newGrabActiveState.grip != grabActiveState.grip) {
            grabStateReturn.grip = newGrabActiveState.grip ? GrabState.GrabPressedThisFrame : GrabState.GrabReleasedThisFrame;
        }
        else {
            grabStateReturn.grip = newGrabActiveState.grip ? GrabState.IsPressingGrab : GrabState.IsNotPressingGrab;
        }

        if (newGrabActiveState.trigger != grabActiveState.trigger) {
            grabStateReturn.trigger = newGrabActiveState.trigger ? GrabState.GrabPressedThisFrame : GrabState.GrabReleasedThisFrame;
        }
        else {
            grabStateReturn.trigger = newGrabActiveState.trigger ? GrabState.IsPressingGrab : GrabState.IsNotPressingGrab;
        }
        return grabStateReturn;
    }

    /// <summary>
    /// Mouse input only counts while the application is focused and the cursor is hidden. It maps
    /// onto grip alone, and trigger is always reported as not pressed.
    /// </summary>
    private GrabInputState MouseGrabStateThisFrame(int buttonIndex) {
        if (Application.isFocused && !Cursor.visible) {
            if (Input.GetMouseButtonDown(buttonIndex)) {
                return new GrabInputState
                    {grip = GrabState.GrabPressedThisFrame, trigger = GrabState.IsNotPressingGrab};
            }
            if (Input.GetMouseButtonUp(buttonIndex)) {
                return new GrabInputState
                    {grip = GrabState.GrabReleasedThisFrame, trigger = GrabState.IsNotPressingGrab};
            }

            bool grabbing = Input.GetMouseButton(buttonIndex);
            return new GrabInputState
                {grip = grabbing ? GrabState.IsPressingGrab : GrabState.IsNotPressingGrab, trigger = GrabState.IsNotPressingGrab};
        }
        return new GrabInputState
            {grip = GrabState.IsNotPressingGrab, trigger = GrabState.IsNotPressingGrab};
    }

    /// <summary>
    /// Returns what the hand holds after this frame. An empty hand scans its range every frame and
    /// tries the closest grabbable on a grip or trigger press edge. A hand that is holding
    /// something may release it depending on the grabbable's drop input and hold mode.
    /// </summary>
    private GrabbableData UpdateHandGrabStatus(PlayerHandPhysics playerHandPhysics, GrabbableData currentGrabbable,
        GrabberData grabberData, GrabInputState grabStateHand, RGXR_Device device, bool grabbingDisabled, Action onGrabDenied) {
        if (currentGrabbable == null) {
            playerHandPhysics.CheckForGrabbablesInRange(grabberData, device, grabbingDisabled);
            if (grabStateHand.grip == GrabState.GrabPressedThisFrame ||
                grabStateHand.trigger == GrabState.GrabPressedThisFrame) {
                // If grip and trigger are both pressed in the same frame, the grab is treated as a
                // grip pickup.
                var keyPickedUp = grabStateHand.grip == GrabState.GrabPressedThisFrame;
                currentGrabbable = playerHandPhysics.TryGrabbingClosest(keyPickedUp, onGrabDenied);
            }
        }
        else {
            // The release logic runs only on frames after the grab, so the press edge that picked
            // an item up never also counts as a Toggle release.
            var holdMode = currentGrabbable.holdMode;
            bool releasingGrabbable = false;
            bool pickingUpButtonDown = false;

            // Button check
            if (currentGrabbable.dropInput == GrabInputType.GripOnly) {
                releasingGrabbable = grabStateHand.grip == GrabState.GrabReleasedThisFrame;
                pickingUpButtonDown = grabStateHand.grip == GrabState.GrabPressedThisFrame;
            }
            else {
                // With mixed input, releasing one input drops the item only if the other input is
                // not down. For example, letting go of grip while trigger is still held does not
                // count as a release.
                bool releasingGripOnly = grabStateHand.grip == GrabState.GrabReleasedThisFrame &&
                                          grabStateHand.trigger != GrabState.GrabPressedThisFrame &&
                                          grabStateHand.trigger != GrabState.IsPressingGrab;
                bool releasingTriggerOnly = grabStateHand.trigger == GrabState.GrabReleasedThisFrame &&
                                             grabStateHand.grip != GrabState.GrabPressedThisFrame &&
                                             grabStateHand.grip != GrabState.IsPressingGrab;

                releasingGrabbable = releasingGripOnly || releasingTriggerOnly;
                bool gripPressedThisFrame = grabStateHand.grip == GrabState.GrabPressedThisFrame;
                bool triggerPressedThisFrame = grabStateHand.trigger == GrabState.GrabPressedThisFrame;
                pickingUpButtonDown = gripPressedThisFrame || triggerPressedThisFrame;
            }

            // ButtonHeld lets go on a release edge. Toggle lets go on the next press edge. Any
            // other hold mode never releases here.
            switch (holdMode) {
                case GrabbableData.HoldMode.ButtonHeld:
                    if (releasingGrabbable) {
                        ReleaseGrabbableFromDevice(ref currentGrabbable, device);
                    }
                    break;
                case GrabbableData.HoldMode.Toggle:
                    if (pickingUpButtonDown) {
                        ReleaseGrabbableFromDevice(ref currentGrabbable, device);
                    }
                    break;
            }
        }

        return currentGrabbable;
    }

    /// <summary>
    /// Clears the caller's hand through ref. If this device is the second hand, only the two-hand
    /// grab ends and the item stays with the primary hand. If it is the primary hand of a two-hand
    /// grab with the opposite controller, the other hand's field is cleared too before the drop. A
    /// device that is neither leaves everything unchanged.
    /// </summary>
    private void ReleaseGrabbableFromDevice(ref GrabbableData currentGrabbable, RGXR_Device device) {
        if (currentGrabbable.localInputSecondHandDevice == device) {
            grabbableHandler.ReleaseTwoHandGrab(currentGrabbable);
            currentGrabbable = null;
            return;
        }

        if (currentGrabbable.localInputDevice == device) {
            if (currentGrabbable.IsLocalGrabbedWithTwoHands &&
                currentGrabbable.localInputSecondHandDevice == device.GetOppositeController()) {
                grabbableHandler.ReleaseTwoHandGrab(currentGrabbable);
                // The opposite hand's field is cleared: a left device clears the right hand.
                if (device == RGXR_Device.LeftController) {
                    grabbableRightHand = null;
                }
                else {
                    grabbableLeftHand = null;
                }
            }

            grabbableHandler.Drop(currentGrabbable);
            currentGrabbable = null;
        }
    }

    /// <summary>
    /// Reflects the stored fields only, so it is true on the same frame a drop clears a field.
    /// </summary>
    public bool IsHandEmpty(Handedness handedness) {
        return handedness == Handedness.Left ? grabbableLeftHand == null : grabbableRightHand == null;
    }

    /// <summary>
    /// Checks grip only. A grip released this frame still counts as active.
    /// </summary>
    public bool IsGrabInputActive(Handedness handedness) {
        var grabState = handedness == Handedness.Left ? grabStateLeftHand : grabStateRightHand;
        return grabState.grip != GrabState.IsNotPressingGrab;
    }

    /// <summary>
    /// Grabs only into an empty hand and only if the grabbable allows local grabbing. In every
    /// other case onGrabDenied is invoked. Any device other than LeftController is treated as the
    /// right hand.
    /// </summary>
    public void TryGrabbing(RGXR_Device controller, GrabbableData grabbable, Action onGrabDenied) {
        bool isLeft = controller == RGXR_Device.LeftController;
        if (isLeft && grabbableLeftHand == null && grabbable.localGrabbingEnabled) {
            grabbableLeftHand = leftHandPhysics.TryGrabbing(grabbable, onGrabDenied);

            return;
        }

        if (!isLeft && grabbableRightHand == null && grabbable.localGrabbingEnabled) {
            grabbableRightHand = rightHandPhysics.TryGrabbing(grabbable, onGrabDenied);
            return;
        }
        onGrabDenied?.Invoke();
    }

    // Set hand manually by player script
    public void OverrideHandControl(IHandOverrideController newController, RGXR_Device hand,
        HandPoseDefinition forcedPose) {
        // The first controller to claim a hand keeps it. Later claims, or devices other than the
        // two controllers, only log a warning.
        if (hand == RGXR_Device.LeftController && leftHandOverrideController == null) {
            leftHandOverrideController = newController;
            PlayerData.visualsInstance.SetHandPose(true, forcedPose);
        }
        else if (hand == RGXR_Device.RightController && rightHandOverrideController == null) {
            rightHandOverrideController = newController;
            PlayerData.visualsInstance.SetHandPose(false, forcedPose);
        }
        else Debug.LogWarning($"[PlayerAvatar] Could not set override hand controller for device {hand}!");
    }

    // Check if not controlled by default logic
    public bool IsHandControlOverriden(RGXR_Device hand) {
        // Devices other than the two controllers are never overridden.
        switch (hand) {
            case RGXR_Device.LeftController:
                return leftHandOverrideController != null;
            case RGXR_Device.RightController:
                return rightHandOverrideController != null;
        }

        return false;
    }

    // Manually set hand gesture
    public void SetBlendHandGesture(bool isLeft, HandPoseDefinition blendPose, float value) {
        // Forwards straight to the visuals, independent of any override controller.
        PlayerData.visualsInstance.SetBlendHandPose(isLeft, blendPose, value);
    }

    // Hand override controllers should call this when they finish operating
    public void RelinquishHandControl(IHandOverrideController controller, RGXR_Device hand) {
        // Only the controller that currently owns the hand can clear it, so a stale controller
        // cannot free a hand another has claimed.
        if (hand == RGXR_Device.LeftController && leftHandOverrideController == controller)
            leftHandOverrideController = null;
        else if (hand == RGXR_Device.RightController && rightHandOverrideController == controller)
            rightHandOverrideController = null;
    }

    // Manually drop grabbable
    public void DropGrabbableInHand(RGXR_Device hand) {
        // Drops by hand. Two-hand grab state is not consulted here.
        if (hand == RGXR_Device.LeftController && grabbableLeftHand != null) {
            grabbableHandler.Drop(grabbableLeftHand);
            grabbableLeftHand = null;
        }
        else if (hand == RGXR_Device.RightController && grabbableRightHand != null) {
            grabbableHandler.Drop(grabbableRightHand);
            grabbableRightHand = null;
        }
    }

    /// <summary>
    /// Matches by reference against each hand. An object that is in neither hand is ignored.
    /// </summary>
    public void DropGrabbable(GrabbableData grabbableToDrop) {
        if (grabbableToDrop == grabbableLeftHand) {
            grabbableHandler.Drop(grabbableToDrop);
            grabbableLeftHand = null;
        }
        else if (grabbableToDrop == grabbableRightHand) {
            grabbableHandler.Drop(grabbableToDrop);
            grabbableRightHand = null;
        }
    }

    /// <summary>
    /// Each non-empty hand is dropped and cleared independently.
    /// </summary>
    public void DropAllGrabbables() {
        if (grabbableLeftHand != null) {
            grabbableHandler.Drop(grabbableLeftHand);
            grabbableLeftHand = null;
        }

        if (grabbableRightHand != null) {
            grabbableHandler.Drop(grabbableRightHand);
            grabbableRightHand = null;
        }
    }

    /// <summary>
    /// Order per frame: read input for both hands, compute blocking, update holdings, tick hand
    /// physics, then set poses.
    /// </summary>
    public void Tick() {
        if (fakeAvatar) return;

        grabStateLeftHand = GrabStateThisFrame(RGXR_Device.LeftController);
        grabStateRightHand = GrabStateThisFrame(RGXR_Device.RightController);
        
        // Same rule as IsGrabbingBlockedForHand, with an active override controller also counting
        // as blocked.
        bool ignoreGrabbables = leftHandOverrideController != null;
        foreach (var blocker in leftHandGrabBlockers) {
            if (blocker.IsGrabbingBlockedForHand(Handedness.Left)) {
                ignoreGrabbables = true;
                break;
            }
        }

        bool ignoreGrabbablesForRight = rightHandOverrideController != null;
        foreach (var blocker in rightHandGrabBlockers) {
            if (blocker.IsGrabbingBlockedForHand(Handedness.Right)) {
                ignoreGrabbablesForRight = true;
                break;
            }
        }

        // Each hand's result is stored back, so release and grab outcomes persist into the next
        // frame.
        grabbableLeftHand = UpdateHandGrabStatus(leftHandPhysics, grabbableLeftHand,
            PlayerData.leftHandReferences.grabber, grabStateLeftHand, RGXR_Device.LeftController,
            ignoreGrabbables, onLeftHandGrabbableDenied);
        grabbableRightHand = UpdateHandGrabStatus(rightHandPhysics, grabbableRightHand,
            PlayerData.rightHandReferences.grabber, grabStateRightHand, RGXR_Device.RightController,
            ignoreGrabbablesForRight, onRightHandGrabbableDenied);
        // Hand physics ticks only after holdings are updated, so it sees this frame's grab or
        // drop.
        leftHandPhysics.Tick();
        rightHandPhysics.Tick();

        // An empty hand gets a null pose. An overridden hand keeps the pose set by
        // OverrideHandControl.
        if (leftHandOverrideController == null)
            PlayerData.visualsInstance.SetHandPose(true, grabbableLeftHand == null ? null : grabbableLeftHand.handPose);
        if (rightHandOverrideController == null)
            PlayerData.visualsInstance.SetHandPose(false, grabbableRightHand == null ? null : grabbableRightHand.handPose);
    }

    public void LateTick() {
        if (fakeAvatar) return;

        // The headset moves only while the head reports a tracked position. Otherwise it keeps its
        // last pose.
        if (BowserXR.GetDeviceBool(RGXR_Device.Head, RGXR_Bool.HasDevicePosition)) {
            PlayerData.headset.SetPositionAndRotation(BowserXR.GetDeviceVector3(RGXR_Device.Head, RGXR_Vector3.DevicePosition), BowserXR.GetDeviceQuaternion(RGXR_Device.Head, RGXR_Quaternion.DeviceRotation));
        }
        // Follow controller position unless the grabbable or an override controls the hand
        if (!((grabbableLeftHand != null) && grabbableLeftHand.controlHandPositionWhileGrabbed) &&
            leftHandOverrideController == null) {
            // The controller transform is left in place when its device reports no position.
            if (BowserXR.GetDeviceBool(RGXR_Device.LeftController, RGXR_Bool.HasDevicePosition))
                PlayerData.leftController.transform.SetPositionAndRotation(
                    BowserXR.GetDeviceVector3(RGXR_Device.LeftController, RGXR_Vector3.DevicePosition),
                    BowserXR.GetDeviceQuaternion(RGXR_Device.LeftController, RGXR_Quaternion.DeviceRotation));
        }

        if (!((grabbableRightHand != null) && grabbableRightHand.controlHandPositionWhileGrabbed) &&
            rightHandOverrideController == null) {
            if (BowserXR.GetDeviceBool(RGXR_Device.RightController, RGXR_Bool.HasDevicePosition))
                PlayerData.rightController.transform.SetPositionAndRotation(
                    BowserXR.GetDeviceVector3(RGXR_Device.RightController, RGXR_Vector3.DevicePosition), 
                    BowserXR.GetDeviceQuaternion(RGXR_Device.RightController, RGXR_Quaternion.DeviceRotation));
        }
    }

    /// <summary>
    /// Linear force is hand speed scaled by PlayerData.throwStrength, while angular force is the
    /// unscaled angular speed. Any device other than LeftController reads the right hand.
    /// </summary>
    public void CalculateThrowForce(ref Vector3 force, ref Vector3 angularForce, RGXR_Device playerInputDevice) {
        var playerHandPhysics = playerInputDevice == RGXR_Device.LeftController ? leftHandPhysics : rightHandPhysics;
        force = playerHandPhysics.GetHandMovementSpeed() * PlayerData.throwStrength;
        angularForce = playerHandPhysics.GetHandAngularSpeed();
    }

    private void HandConnected(Transform handTransform) {
        // Reactivates the hand object that HandDisconnected switched off.
        handTransform.gameObject.SetActive(true);
    }

    private void HandDisconnected(Transform handTransform) {
        // player hands can be not initialized than a controller is removed
        // this ensures that we don't get a NullReferenceException when disabling the no-longer-found hand
        if (handTransform != null) {
            handTransform.gameObject.SetActive(false);
            // The hand is identified by comparing against the LeftHand and RightHand transforms.
            // Its held item is dropped and its field cleared.
            if (handTransform == LeftHand) {
                if (grabbableLeftHand != null) {
                    grabbableHandler.Drop(grabbableLeftHand);
                    grabbableLeftHand = null;
                }
            }
            else if (handTransform == RightHand) {
                if (grabbableRightHand != null) {
                    grabbableHandler.Drop(grabbableRightHand);
                    grabbableRightHand = null;
                }
            }
        }
    }
}

}
