/*
 * Tab button parts: the selection toggle, the container for child tab buttons, and the name label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bowser
{
    public class DebugTabButtonData : MonoBehaviour
    {
        public Toggle selectToggle;
        public GameObject content;
        public Text nameLabel;
    }
}
