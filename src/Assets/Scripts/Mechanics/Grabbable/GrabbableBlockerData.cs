/*
 * Empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;

namespace Bowser.Core
{
    public class GrabbableBlockerData : MonoBehaviour
    {
    }
}
