/*
 * Tab content panel parts: the header showing the tab name and the object that added elements go
 * under.
 */
using TMPro;
using UnityEngine;

namespace Bowser
{
    public class DebugTabContentData : MonoBehaviour
    {
        public TextMeshProUGUI HeaderText;
        public GameObject Content;
    }
}
