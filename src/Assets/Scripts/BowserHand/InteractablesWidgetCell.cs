/*
 * Holds the five text labels of one row in the interactables widget, which fills them with one
 * grab target's name, scores and bias.
 */
using TMPro;
using UnityEngine;

namespace Bowser.Core
{
    // a single cell in the interactables widget
    public class InteractablesWidgetCell : MonoBehaviour
    {
        public TextMeshProUGUI nameLabel;
        public TextMeshProUGUI distanceScoreLabel;
        public TextMeshProUGUI directionScoreLabel;
        public TextMeshProUGUI totalScoreLabel;
        public TextMeshProUGUI biasLabel;
    }
}
