/*
 * Moves a pointer transform each frame and raycasts from it. The pose comes from the active VR
 * controller or from the mouse ray. The raycast along its forward axis then updates a line
 * renderer, a reticle and the hit's screen position in RaycastPointerData. Tick sets the pose
 * before calling CastRay, which reads the pointer back from data.
 */
using UnityEngine;

namespace Bowser
{
    public class RaycastPointer
    {
        private RaycastPointerData data;
        private Camera camera;
        private bool vrEnabled;
        
        /// <summary>
        /// A fixed buffer reused on every cast. RaycastNonAlloc fills at most 16 hits in no set
        /// order, so the nearest is searched for below, and any hits beyond 16 are not seen.
        /// </summary>
        private RaycastHit[] raycastHit = new RaycastHit[16];

        public RaycastPointer(bool vrEnabled, RaycastPointerData pointerData, Camera mainCamera)
        {
            this.vrEnabled = vrEnabled;    
            data = pointerData;
            camera = mainCamera;
        }

        public void Tick()
        {
            if (vrEnabled)
            {
                // A button press, or a trigger pulled past 0.5, on the inactive hand makes that
                // hand active. Pressing the already active hand does nothing.
                if(!data.isLeftHand && Input.GetButtonDown(data.leftHandInput)
                   || !data.isLeftHand && Input.GetAxis(data.leftHandTrigger) > 0.5f)
                {
                    data.isLeftHand = true;
                }
                else if (data.isLeftHand && Input.GetButtonDown(data.rightHandInput)
                         || data.isLeftHand && Input.GetAxis(data.rightHandTrigger) > 0.5f)
                {
                    data.isLeftHand = false;
                }
                
                RGXR_Device controller = !data.isLeftHand ? RGXR_Device.RightHand : RGXR_Device.LeftHand;
                data.pointer.SetPositionAndRotation(BowserXR.GetDeviceVector3(controller, RGXR_Vector3.PosePosition), BowserXR.GetDeviceQuaternion(controller, RGXR_Quaternion.PoseRotation));
            }
            else
            {
                // Without VR, the pointer sits at the mouse ray's origin on the camera's near
                // plane and faces along the ray.
                Ray ray = camera.ScreenPointToRay(Input.mousePosition);
                Debug.DrawRay(ray.origin, ray.direction, Color.magenta);
                
                data.pointer.position = ray.origin;
                data.pointer.rotation = Quaternion.FromToRotation(Vector3.forward, ray.direction);
            }
            
            CastRay();
        }

        private void CastRay()
        {
            Transform pointer = data.pointer;
            LineRenderer line = data.lineRenderer;
            Transform reticle = data.reticle;
            float rayCastDistance = data.rayCastDistance;
            
            Vector3 rayOrigin = pointer.position;
            Vector3 rayDirection = pointer.forward;
            
            int hits = Physics.RaycastNonAlloc(rayOrigin, rayDirection, raycastHit, rayCastDistance);

            // When nothing is hit, the line spans the full rayCastDistance and the screen position
            // falls back to the ray origin. The reticle keeps its last placement.
            if (hits == 0)
            {
                Debug.DrawLine(pointer.position, rayOrigin + rayDirection * rayCastDistance, Color.red);
                data.lastHitScreenPosition = camera.WorldToScreenPoint(rayOrigin);
                line.SetPosition(0, rayOrigin);
                line.SetPosition(1, rayOrigin + rayDirection * rayCastDistance);
                return;
            }

            RaycastHit hitPoint = new RaycastHit();
            float shortestDist = float.MaxValue;
            for (int i = 0, count = hits; i < count; i++)
            {
                RaycastHit hit = raycastHit[i];
          
                // Hits without a collider are skipped.
                if (hit.collider == null) continue;
                
                Debug.DrawLine(pointer.position, hit.point, Color.blue);
                
                // Squared distances order hits the same way as distances, without a square root.
                float dist = (hit.point - rayOrigin).sqrMagnitude;

                if (dist < shortestDist)
                {
                    hitPoint = hit;
                    shortestDist = dist;
                }
            }
            
            Debug.DrawLine(pointer.position, hitPoint.point, Color.green);
            data.lastHitScreenPosition = camera.WorldToScreenPoint(hitPoint.point);
            line.SetPosition(0, rayOrigin);
            line.SetPosition(1, hitPoint.point);
            // Points the reticle's forward axis from the hit toward the camera.
            reticle.forward = camera.transform.position - hitPoint.point;
            reticle.position = hitPoint.point;
        }
    }
}
