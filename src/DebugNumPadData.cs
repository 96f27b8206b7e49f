/*
 * Inspector references for DebugNumPad: its canvas, digit and control buttons, and the EventSystem
 * whose selection it watches.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Bowser
{
    public class DebugNumPadData : MonoBehaviour
    {
        public Canvas canvas;
        
        public Button[] numberButtons;
        public Button backSpace;
        public Button Clear;

        public EventSystem eventSystem;
    }
}
