using UnityEngine;

namespace Bowser.Core
{
    /// <summary>
    /// Marks the physical part of an avatar's hand (see PlayerData.HandReferences).
    /// </summary>
    public class BowserPhysicalHandData : MonoBehaviour
    {
    }
}
