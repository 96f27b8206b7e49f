using TMPro;
using UnityEngine;

namespace Bowser.Core
{
	/// <summary>
	/// One row of the grabbables widget, showing the scores of a single grab target
	/// </summary>
	public class GrabbablesWidgetCell : MonoBehaviour
	{
		/// <summary>
		/// Assigned in the inspector. GrabbablesWidget fills one row per sorted grab target.
		/// </summary>
		public TextMeshProUGUI nameLabel;
		public TextMeshProUGUI distanceScoreLabel;
		public TextMeshProUGUI directionScoreLabel;
		public TextMeshProUGUI totalScoreLabel;
		public TextMeshProUGUI biasLabel;
	}
}
