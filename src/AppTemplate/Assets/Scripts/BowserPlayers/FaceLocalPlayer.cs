using UnityEngine;

namespace Bowser.Core
{
    /// <summary>
    /// Marks an avatar part, such as the name tag, that the visuals turn towards the local player.
    /// </summary>
    public class FaceLocalPlayer : MonoBehaviour
    {
    }
}
