/*
 * Holds the scene references and runtime state of one networked player prefab: input transforms,
 * avatar parts, per-hand references, and networking and voice components. As a pool listener it
 * raises OnInstantiate and OnDestroy when the prefab pool spawns or releases it. On pool unload it
 * calls Stop, which shuts down the observable proxy and both hand grabbers, empties the view's
 * observed components and drops both callbacks. Other code reads the public fields, or calls
 * GetHandReferences to reach a hand by Handedness.
 */
using System;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bowser.Core
{
    public class PlayerData : MonoBehaviour, IBowserPhotonPrefabPoolListener {
        #region Serialized Members
        // local input 
        [Header("Local Input References")][Tooltip("The Avatar hand and the controller might not always match up due to IK")] 
        public Transform headset;
        public Transform leftController;
        public Transform rightController;
        [Header("Throwing")]
        public float throwStrength = 1.25f;

        [Header("Avatar References")] 
        public Transform avatarHead;
        public ColliderProxy avatarHeadCollider;
        public GameObject avatarBody;
        public HandReferences leftHandReferences;
        public HandReferences rightHandReferences;

        [Header("Visuals")]
        public BowserAvatarVisualsData visualsData;

        [Header("Networking")] 
        public PhotonView photonView;
        public PhotonObservableProxy photonObservableProxy;
        // syncs the headset's & controller's velocity to the avatars's corresponding body parts 
        public BowserPhotonTransformView syncMainTransformView;
        public BowserPhotonTransformView[] syncTransformViews;

        [Header("VoIP")]
        public Bowser.Voice.VoiceView voiceView;
        public Bowser.Voice.VoiceRecorder recorder;
        public AudioSource speakerAudioSource;

        [Header("Debug")] 
        public GrabbablesWidget debugWidgetPrefab;

        #endregion
        
        #region NonSerializedMembers

        [NonSerialized] public bool isNetworked = true;

        [NonSerialized, InspectorToolkit.ShowInInspector]
        public IBowserAvatarVisuals visualsInstance;
        
        [NonSerialized]
        public TalkingPlayerHandler talkingHandler;

        [NonSerialized] 
        public float instantiatedTime;

        [NonSerialized] 
        public HideRequestsManager hider;
        
        #endregion
        
        #region Callbacks
        public Action<PlayerData> OnInstantiate;
        /// <summary>
        /// This is a delegate field raised from OnPoolDestroy, not a Unity message method, so Unity
        /// itself never calls it.
        /// </summary>
        public Action<PlayerData> OnDestroy;
        #endregion
        
        #region Getters

        /// <summary>
        /// True in offline mode even when the view is not marked as mine, so every player object
        /// counts as locally owned there.
        /// </summary>
        public bool IsOwnedByLocal => photonView.IsMine || PhotonNetwork.OfflineMode; 

        #endregion

        #region Unity Messages
        public void OnPoolInstantiate() {
            OnInstantiate?.Invoke(this);
        }

        public void OnPoolDestroy() {
            OnDestroy?.Invoke(this);
        }

        void IBowserPhotonPrefabPoolListener.OnPoolUnload() {
            Stop();
        }

        #endregion

        /// <summary>
        /// Clearing the callbacks means subscribers attached before an unload are not called when
        /// this pooled object is spawned again; they must subscribe anew.
        /// </summary>
        public void Stop() {
            photonObservableProxy.Stop();
            leftHandReferences.grabber.Stop();
            rightHandReferences.grabber.Stop();
            photonView.ObservedComponents.Clear();

            OnInstantiate = null;
            OnDestroy = null;
        }

        public HandReferences GetHandReferences(Handedness handedness)
        {
            switch (handedness)
            {
                case Handedness.Left:
                    return leftHandReferences;
                case Handedness.Right:
                    return rightHandReferences;
                // Any Handedness other than Left or Right throws NotSupportedException instead of
                // returning null.
                default:
                    throw new NotSupportedException();
            }
        }
        
        [Serializable]
        public class HandReferences {
            public Transform transform;
            public Transform wrist;
            public Transform menuContainer;
            public GrabberData grabber;
            public Transform throwAnchor;
            /// <summary>
            /// FormerlySerializedAs lets data serialized under the name palm still load into this
            /// field.
            /// </summary>
            [FormerlySerializedAs("palm")] public Transform emoteMenuContainer;
            public Transform handAxis;
            public BowserPhysicalHandData physicalHand;
        }
    }
}
