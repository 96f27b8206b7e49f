/*
 * Empty ScriptableObject type; its created assets differ only by identity.
 */
using UnityEngine;

namespace Bowser.Experimental.SoundsCollider
{
    [CreateAssetMenu()]
    public class SurfaceSoundType : ScriptableObject
    {
        
    }
}
