/*
 * Repeatedly grabs and drops one target with one controller through LocalPlayer, as a three-state
 * loop run from Tick. Setup must come first, because it stores the player and arms the first
 * attempt.
 */
using Bowser.Core;
using UnityEngine;

namespace Bowser
{
    public class GrabSpamDebug : MonoBehaviour
    {
        private enum State
        {
            WaitingToGrab,
            WaitingOnGrabRequest,
            Grabbed
        }
        
        public bool active;
        public GrabbableData target;
        public RGXR_Device controller;
        public float grabAttemptInterval = 0.2f;
        public float timeToDrop = 0.1f;

        private State state;
        private float timer;
        
        private LocalPlayer localPlayer;

        public void Setup(LocalPlayer localPlayer)
        {
            this.localPlayer = localPlayer;
            state = State.WaitingToGrab;
            timer = grabAttemptInterval;
        }

        /// <summary>
        /// With the defaults 0.2 and 0.1, a grab is requested about 0.2 s after setup or a drop.
        /// Tick then waits, with no timeout, until the target is locally grabbed or OnGrabDenied
        /// fires. It holds the target about 0.1 s, then drops it and starts over. While inactive or
        /// without a target, the timer is frozen.
        /// </summary>
        public void Tick()
        {
            if (!active) return;
            if (target == null) return;

            switch(state)
            {
                case State.WaitingToGrab:
                    timer -= Time.deltaTime;
                    if (timer < 0)
                    {
                        state = State.WaitingOnGrabRequest;
                        // The state changes before the request, so a denial callback arriving
                        // during TryGrabbing still finds WaitingOnGrabRequest.
                        localPlayer.TryGrabbing(controller, target, OnGrabDenied);
                    }
                    break;
                case State.WaitingOnGrabRequest:
                    if (target.IsLocallyGrabbed)
                    {
                        state = State.Grabbed;
                        timer = timeToDrop;
                    }
                    break;
                case State.Grabbed:
                    timer -= Time.deltaTime;
                    if (timer < 0)
                    {
                        localPlayer.DropGrabbableInHand(controller);
                        state = State.WaitingToGrab;
                        timer = grabAttemptInterval;
                    }
                    break;
            }
        }

        private void OnGrabDenied()
        {
            // Ignored unless a request is pending, so a late denial cannot interrupt a hold that
            // has already started.
            if (state == State.WaitingOnGrabRequest)
            {
                state = State.WaitingToGrab;
                timer = grabAttemptInterval;
            }
        }
    }
}
