namespace Bowser
{
	using UnityEngine;
	using UnityEngine.UI;
	using TMPro;

	/// <summary>
	/// Debug button prefab
	/// </summary>
	public class DebugButton : MonoBehaviour
	{
		public TextMeshProUGUI text;
		/// <summary>
		/// Hidden in the Inspector but still serialized; DebugConsole replaces its click listener
		/// every time the button is reused.
		/// </summary>
		[HideInInspector]public Button button;
	}
}
