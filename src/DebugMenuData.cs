/*
 * Inspector-filled settings and prefab templates that DebugMenu reads to build and place its UI.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bowser
{
    public class DebugMenuData : MonoBehaviour
    {
        [Header("References & Settings")]
        public Canvas canvas;
        /// <summary>
        /// DebugMenu overwrites this at construction with a component found among this object's
        /// children, and does the same for debugButton.
        /// </summary>
        public DebugNumPadData debugNumPadData;
        /// <summary>
        /// Added after PlaceInFrontOfPlayer computes the canvas position, so it shifts the menu
        /// along world axes.
        /// </summary>
        public Vector3 placementOffset;
        
        [Header("Templates")]
        public DebugTabButtonData tabButtonTemplate;
        public DebugTabContentData tabContentTemplate;
        public Button buttonTemplate;
        public GameObject inputFieldTemplate;
        public GameObject expandingTextBoxTemplate;
        public Toggle toggleTemplate;
        public GameObject separatorTemplate;
        public TMP_Dropdown dropdownTemplate;
        public DebugButton debugButton;
        
        /// <summary>
        /// Top-level tab buttons are created under tabPanel, and every tab content panel goes under
        /// contentPanel.
        /// </summary>
        public RectTransform tabPanel;
        public RectTransform contentPanel;
        
        /// <summary>
        /// Horizontal distance in front of the camera used by PlaceInFrontOfPlayer.
        /// </summary>
        public float placementDistance = 2.2f;
    }
}
