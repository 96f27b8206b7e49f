/*
 * Shows queued alert messages on a world-space canvas that floats a fixed distance in front of the
 * main camera. Callers add or remove message IDs. Only the head of the queue is on screen, and a
 * change of head or an emptied queue triggers a show or a hide. Each show runs a coroutine on
 * AlertData that waits a delay, dims the screen through Fade, then fades the text in. Tick must be
 * called every frame so the canvas follows the camera. Disabling alerts hides the message but
 * keeps the queue, so re-enabling shows its head again.
 */
using Bowser;
using Fidelity;
using Fidelity.Localization;
using InspectorToolkit;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Bowser
{
    /// <summary>
    /// Creates a kind of floating window in the middle of the screen. Put alert messages in this!
    /// </summary>
    public class Alert
    {
        private Fade fade;
        private AlertData alertData;
        private GameObject alertMessage;
        private LocalizedText messageLocalizedText;
        private TMP_Text messageText;
        private bool showingDialogue;
        /// <summary>
        /// A point MessageCameraDistance units along the camera transform's local forward; with the
        /// default 0.3 and an unscaled camera, that is 0.3 world units ahead of the view.
        /// </summary>
        private Vector3 targetPosition => targetTransform.TransformPoint(new(0f, 0f, alertData.MessageCameraDistance));
        private bool alertsEnabled = true;
        /// <summary>
        /// SmoothDamp state carried between Tick calls; it is never reset, so a new message starts
        /// with whatever velocity the previous one left.
        /// </summary>
        private Vector3 velocity = Vector3.zero;
        /// <summary>
        /// The running fade routine, kept so the next show or hide can stop it first; the routine
        /// clears it itself when it completes.
        /// </summary>
        private Coroutine alertCoroutine;
        private Transform targetTransform;
        private List<string> messagesToDisplay = new();
        private Transform dialogueReference;
        private WaitForSeconds showAlertDelay;

        private bool isShowingDebugMessage = false;
        private const string DEBUG_MESSAGE = "DEBUG MESSAGE";

        public Alert(AlertData alertData, Fade fade, CameraManager cameraManager)
        {
            this.fade = fade;
            this.alertData = alertData;

            // The prefab's root needs a Canvas for the camera assignment below; the instance stays
            // inactive until a message is shown.
            alertMessage = Object.Instantiate(alertData.AlertMessagePrefab);
            alertMessage.GetComponent<Canvas>().worldCamera = cameraManager.MainCamera;
            dialogueReference = alertMessage.transform;
            alertMessage.SetActive(false);
            showingDialogue = false;
            targetTransform = Camera.main.transform;
            // Cached once so every show and hide reuses the same wait; the delay is fixed here, so
            // later edits to DelayToShowAlert have no effect.
            showAlertDelay = new(alertData.DelayToShowAlert);
            messageLocalizedText = Find.ComponentOnGameObject<LocalizedText>(this, alertMessage);
            messageText = Find.ComponentOnGameObject<TMP_Text>(this, alertMessage);
        }

        public void ClearMessageQueue()
        {
            messagesToDisplay.Clear();
        }

        private void StopOngoingAnim()
        {
            if (alertCoroutine != null)
            {
                alertData.StopCoroutine(alertCoroutine);
                alertCoroutine = null;
            }
        }

        private void OnShowAnimStarted()
        {
            // Runs after the delay, just before the text fades in: it dims the screen to FadeValue
            // and turns on camera following, snapping the canvas to its target first.
            fade.FadeOut(Fade.Priority.AlertMessage, null, alertData.FadeValue, alertData.AnimationTime);
            fade.BaseAlphaValue = alertData.FadeValue;
            showingDialogue = true;
            RefreshPosition();
        }

        private IEnumerator AlertFromToRoutine(float from, float to, float time, System.Action onStart = null, System.Action onComplete = null, bool deactivateAtEnd = false)
        {
            // Every call waits this delay, the hide included; with time 0 the loop never runs, so
            // only activation, the callbacks and any deactivation happen.
            yield return showAlertDelay;
            onStart?.Invoke();
            alertMessage.SetActive(true);
            float timePassed = 0f;
            while (timePassed < time)
            {
                timePassed += Time.deltaTime;

                // The clamp holds the last step at exactly `to` when deltaTime overshoots; for
                // example, time 1 and timePassed 1.02 give a ratio of 1.
                float alpha = Mathf.Lerp(from, to, Mathf.Clamp01(timePassed / time));
                SetAlertMessageBlackAlpha(alpha);
                yield return null;
            }
            if (deactivateAtEnd)
            {
                alertMessage.SetActive(false);
            }
            onComplete?.Invoke();
            alertCoroutine = null;
        }

        private void SetAlertMessageBlackAlpha(float alpha)
        {
            messageText.alpha = alpha;
        }

        private void UpdatePosition(Vector3 newPosition)
        {
            Quaternion _camRot = targetTransform.rotation;

            dialogueReference.position = newPosition;
            // Turns the canvas to share the camera's forward and up, so the text faces the same
            // way as the view.
            dialogueReference.LookAt(dialogueReference.position + _camRot * Vector3.forward, _camRot * Vector3.up);
        }

        private void RefreshPosition()
        {
            UpdatePosition(targetPosition);
        }

        /// <summary>
        /// Do from eg. update.
        /// </summary>
        public void Tick()
        {
            if (!showingDialogue)
            {
                return;
            }

            // Eases toward the point ahead of the camera over about MessageSmoothTime seconds
            // instead of locking to it.
            Vector3 newPosition = Vector3.SmoothDamp(dialogueReference.position, targetPosition, ref velocity, alertData.MessageSmoothTime);
            UpdatePosition(newPosition);
        }

        /// <summary>
        /// Enables or disables the alert system, hiding never showing any alert messages while it is disabled.
        /// </summary>
        public void SetAlertEnabled(bool enabled, bool onDisableDoFadeIn = false)
        {
            alertsEnabled = enabled;

            if (enabled)
            {
                // Re-enabling restarts the show animation for the current head, if there is one.
                if (messagesToDisplay.Count > 0)
                {
                    ShowMessage(messagesToDisplay[0]);
                }
            }
            else
            {
                HideAlertMessage(onDisableDoFadeIn);
            }
        }

        private void HideAlertMessage(bool doFadeIn = true)
        {
            StopOngoingAnim();

            if (doFadeIn)
            {
                fade.FadeIn(Fade.Priority.AlertMessage, null, alertData.AnimationTime);
            }
            messageLocalizedText.gameObject.SetActive(false);
            // The text child is hidden at once; this zero-length routine deactivates the whole
            // canvas only after the show delay has passed.
            alertCoroutine = alertData.StartCoroutine(AlertFromToRoutine(0f, 1f, 0, null, null, true));
            showingDialogue = false;
            fade.BaseAlphaValue = 0f;
        }

        /// <summary>
        /// Add a message to be added to alert queue
        /// </summary>
        public void AddAlertMessage(string messageID)
        {
            // A repeated ID is ignored, so a single remove takes it out.
            if (messagesToDisplay.Contains(messageID))
            {
                return;  
            }

            messagesToDisplay.Add(messageID);

            // Only the first entry triggers a show; later entries wait until everything ahead of
            // them has been removed.
            if (messagesToDisplay.Count == 1 && alertsEnabled)
            {
                ShowMessage(messageID);
            }
        }

        /// <summary>
        /// Removes alert message from alert queue. This likely hides the alert.
        /// </summary>
        public void RemoveAlertMessage(string messageID)
        {
            // Remembers the head so that removing an entry behind it leaves the current message
            // alone.
            string previousMessage = null;

            if (messagesToDisplay.Count > 0)
            {
                previousMessage = messagesToDisplay[0];
            }

            if (messagesToDisplay.Remove(messageID))
            {
                // While alerts are disabled, a new head is not shown here and
                // SetAlertEnabled(true) shows it later; an emptied queue is hidden either way,
                // with the screen fade reversed.
                if (messagesToDisplay.Count > 0 && previousMessage != messagesToDisplay[0] && alertsEnabled)
                {
                    // New message to be shown
                    ShowMessage(messagesToDisplay[0]);
                }
                else if (messagesToDisplay.Count == 0)
                {
                    // No more messages, fade it out
                    HideAlertMessage();
                }
            }
        }

        [ButtonMethod]
        private void ShowMessage(string messageID)
        {
            // Cancels any show or hide in progress, makes the text transparent and moves the
            // canvas straight in front of the camera before loading the string.
            StopOngoingAnim();
            SetAlertMessageBlackAlpha(0f);
            dialogueReference.position = targetPosition;
            messageLocalizedText.ShowString(messageID);
            messageLocalizedText.gameObject.SetActive(true);
            alertCoroutine = alertData.StartCoroutine(AlertFromToRoutine(0f, 1f, alertData.AnimationTime, OnShowAnimStarted));
        }
        #region DEBUG

        public void AddDebugging(string creatorId, DebugMenu debugMenu)
        {
            debugMenu.AddButton(
                "General", "Toggle Alert", () =>
                {
                    // Puts the debug ID in the queue or takes it out, so it shows only when it
                    // reaches the head, like any other message.
                    isShowingDebugMessage = !isShowingDebugMessage;
                    if (isShowingDebugMessage)
                    {
                        AddAlertMessage(DEBUG_MESSAGE);
                    }
                    else
                    {
                        RemoveAlertMessage(DEBUG_MESSAGE);
                    }
                }, 
                creatorId);
        }

        #endregion
    }
}
