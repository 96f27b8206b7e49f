/*
 * Inspector list of the grabbables that GrabbablePropHandler registers.
 */
using Bowser.Core;
using UnityEngine;

namespace Bowser
{
    public class GrabbablePropHandlerData : MonoBehaviour
    {
        public GrabbableData[] grabbables;
    }
}
