/*
 * Scene references the DebugConsole draws into: the recycled log buttons, the scroll view and the
 * stack trace text.
 */
namespace Bowser
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using TMPro;

	/// <summary>
	/// References for DebugConsole
	/// </summary>
	public class DebugConsoleData : MonoBehaviour
	{
		[HideInInspector] public int logSize = 50;

		[HideInInspector] public bool reportedError;
		public List<DebugButton> logButtons = new List<DebugButton>();
		[HideInInspector] public float scrollOffset;
		public Transform content;
		public TextMeshProUGUI stackTraceText;
		public ScrollRect scrollRect;
		public RectTransform scrollRectTransform;

		public Action onDestroyed;

		/// <summary>
		/// Invoking onDestroyed lets the DebugConsole unhook itself from the log event when this
		/// component is destroyed.
		/// </summary>
		public void OnDestroy()
		{
			if (onDestroyed != null)
			{
				onDestroyed();
			}
		}
	}
}
