/*
 * Asset holding a list of SurfaceSoundType assets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bowser.Experimental.SoundsCollider
{
    [CreateAssetMenu()]
    public class SurfaceSoundSettings : ScriptableObject
    {
        public List<SurfaceSoundType> types;
    }
}
