using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Bowser.Core
{
    // widget that displays information about interactables near a player hand
    public class InteractablesWidget : MonoBehaviour
    {
        [Header("Labels")]
        public TextMeshProUGUI handneesLabel;

        public float defaultOffset = 1f;
        public InteractablesWidgetCell[] cells;
        private Transform widgetTransform;
        private Transform cameraTransform;
        private float offset;

        // data from the user interactor about the targets they're pointing at
        private List<PlayerHandPhysics.GrabTarget> validCollidersHit;
        private bool isLeft;

        private float nextNetworkStatsUpdateTime;
        private Vector3 position;
        private Vector3 direction;

        private void Awake()
        {
            // get all the cells in the widget
            cells = GetComponentsInChildren<InteractablesWidgetCell>();
            widgetTransform = transform;
            cameraTransform = Camera.main?.transform;

            // hide
            gameObject.SetActive(false);
            foreach (var cell in cells)
            {
                cell.gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            // only update position
            UpdatePosition();
        }

        // public interface to update the state of the widget
        public void UpdateData(List<PlayerHandPhysics.GrabTarget> grabTargets, bool isLeftHand,
            Vector3 position, Vector3 direction, float newDistanceTreshold)
        {
            // display the widget
            gameObject.SetActive(true);

            // get the data from the new call
            validCollidersHit = grabTargets;
            isLeft = isLeftHand;
            this.position = position;
            this.direction = direction;

            // update data in cells, as many as possible
            for (var i = 0; i < cells.Length; i++)
            {
                var cell = cells[i];
                // if no info to display, hide them
                if (i >= validCollidersHit.Count)
                {
                    cell.gameObject.SetActive(false);
                    continue;
                }

                // else show in order
                cell.gameObject.SetActive(true);
                var target = validCollidersHit[i];
                UpdateDataCell(cell, target, isLeft);
            }
        }

        // update location in front of the camera
        private void UpdatePosition()
        {
            // can't proceed without camera
            if (cameraTransform == null)
            {
                // Camera.main can be null at Awake, so the lookup is retried here until a camera
                // exists.
                cameraTransform = Camera.main?.transform;
                if (cameraTransform == null)
                {
                    return;
                }
            }

            // One unit ahead along the camera's forward axis, shifted sideways by offset toward
            // the reporting hand.
            var forward = cameraTransform.forward;
            // position it in front
            widgetTransform.SetPositionAndRotation(
                cameraTransform.position + forward + (cameraTransform.right * offset),
                Quaternion.LookRotation(forward));
        }

        // update the cell with data about a target
        private void UpdateDataCell(InteractablesWidgetCell cell, PlayerHandPhysics.GrabTarget target, bool isLeft)
        {
            handneesLabel.text = isLeft ? "Left Hand" : "Right Hand";
            // Prefers the grabbable's name and falls back to the trigger's. If both are null, the
            // label gets null.
            cell.nameLabel.text = (target.grabbableData?.gameObject?.name) ??
                                  (target.grabTrigger?.gameObject?.name);
            cell.totalScoreLabel.text = $"{target.totalScore}";
            cell.directionScoreLabel.text = $"{target.directionScore:F2}";
            cell.distanceScoreLabel.text = $"{target.distance:F2}|{target.proximityScore:F2}";
            cell.biasLabel.text = $"{target.grabTargetBias}";
            // Green marks whichever score usingDistance says is in use.
            cell.directionScoreLabel.color = target.usingDistance ? Color.white : Color.green;
            cell.distanceScoreLabel.color = target.usingDistance ? Color.green : Color.white;
            // The widget is placed toward the reporting hand. For example, defaultOffset 1 gives
            // -0.5 for the left hand and 0.5 for the right. It stays 0 until a call with at least
            // one target.
            offset = isLeft ? -defaultOffset / 2f : defaultOffset / 2f;
        }

        
        private void OnDrawGizmos()
        {
            // Nothing to draw until UpdateData has run at least once.
            if (validCollidersHit == null)
            {
                return;
            }
            
            foreach (var collider in validCollidersHit)
            {
                // ray
                Debug.DrawRay(position, direction, Color.cyan);
                
                // target
                Gizmos.DrawSphere(collider.targetPosition, 0.01f);
                
                // target to hand
                Debug.DrawRay(position, collider.targetPosition - position, Color.white);
            }
        }
        
    }
}
