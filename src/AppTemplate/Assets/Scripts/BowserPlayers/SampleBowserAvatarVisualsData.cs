using UnityEngine;

namespace Bowser.Core
{
    /// <summary>
    /// Base class for what your own custom Avatar Visuals Data should inherit from 
    /// </summary>
    public class SampleBowserAvatarVisualsData : BowserAvatarVisualsData {

    }
}
