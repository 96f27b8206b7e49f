/*
 * Stands up a minimal runtime for testing a scene. It starts XR, builds BowserXR, fade and
 * teleport, and adds a debug controller when its data is assigned. It ticks them each frame and
 * stops XR on disable.
 */
using System.Collections;
using Bowser.Core;
using UnityEngine;

namespace Bowser
{
    public class SceneTester : MonoBehaviour
    {
        public TeleportData teleportData;
        public FadeData fadeData;
        public NavMeshProximityHandler navMeshProximityHandler;

        public DebugControllerData debugControllerData;
        
        public BowserTrailerManagerData bowserTrailerManagerData;

        public LayerSettings layerSettings;
        
        private XRPluginManager xrPluginManager;
        private BowserXR bowserXR;

        private Teleport teleport;
        private Fade fade;
        private DebugController debugController;

        /// <summary>
        /// Code before the first yield runs as soon as Start is called, so every field is set
        /// before the first Update. The single yield only ends the coroutine a frame later.
        /// </summary>
        private IEnumerator Start()
        {
            xrPluginManager = new XRPluginManager();
            xrPluginManager.InitializeXRSynchronously(false);
            
            bowserXR = new BowserXR(Camera.main.transform.parent, Camera.main.gameObject, null);
            fade = new Fade(fadeData);
            DoorTriggerHandler doorTriggerHandler = new DoorTriggerHandler();
            teleport = new Teleport(teleportData, navMeshProximityHandler, doorTriggerHandler, fade, layerSettings.teleportBeamLayerMask);

            // The debug controller is optional, and both Update and OnDestroy check for it.
            if (debugControllerData != null)
            {   
                debugController = new DebugController(debugControllerData, teleportData.xrRig.transform);
            }
            
            yield return null;
        }

        private void Update()
        {
            bowserXR.Tick();
            teleport.Tick();
            if(debugController != null) debugController.Tick();
        }

        private void OnDisable()
        {
            xrPluginManager.Stop(false);
        }

        private void OnDestroy()
        {
            // Removes debug menu elements and tick actions registered with this type's name as the
            // creator id.
            debugController?.DebugMenu.ClearDebugElementsFrom(GetType().Name);
        }
    }
}
