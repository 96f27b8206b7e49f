/*
 * Tags a GameObject's collider, which RequireComponent guarantees, with a SurfaceSoundType asset;
 * its enable and disable hooks do nothing.
 */
using UnityEngine;

namespace Bowser.Experimental.SoundsCollider
{
    [RequireComponent(typeof(Collider))]
    public class SurfaceSoundData : MonoBehaviour
    {
        public SurfaceSoundType type;

        private void OnEnable() {
            
        }
        
        private void OnDisable() {
            
        }
    }
}
