using InspectorToolkit;
using UnityEngine;

namespace Bowser
{
    // This class does not contain any logic. Its sole purpose is to act as a holder for all properties used by all out of bounds components.
    // - See OutOfBoundsHandler.cs
    public class OutOfBoundsData : MonoBehaviour
    {
        public bool outOfBoundsEnabled = true;
        
        public string outOfBoundsMessageId = "Parea/Alert/OutOfBounds";

        /// <summary>
        /// Only colliders on this one layer count as environment. The handler reads it once, in its
        /// constructor.
        /// </summary>
        [Layer]
        public int outOfBoundsEnvironmentLayer;
    }
}
