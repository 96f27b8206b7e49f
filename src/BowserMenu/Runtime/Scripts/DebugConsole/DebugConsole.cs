/*
 * Mirrors Unity log messages into a fixed pool of on-screen buttons, recycling the oldest button
 * for each new message, and clicking a button shows that message's stack trace. The constructor
 * hooks the global log event only when debugging is allowed, and DebugConsoleData's destroy
 * callback unhooks it.
 */
using System.Collections.Generic;

namespace Bowser
{
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// Console logging for debugging in editor or in-game
	/// <remarks>This means of debugging is inherently slow</remarks>
	/// </summary>
	public class DebugConsole
	{
		private DebugConsoleData consoleData;
		private bool debuggingAllowed;

		public DebugConsole(DebugConsoleData consoleData, bool debuggingAllowed)
		{
			this.consoleData = consoleData;
			this.debuggingAllowed = debuggingAllowed;

			// Returning here leaves the console unhooked from both the log event and the destroy
			// callback.
			if (!debuggingAllowed)
			{
				return;
			}

			consoleData.stackTraceText.text = "";
			
			consoleData.onDestroyed += this.OnDestroy;

			Application.logMessageReceived += this.OnLogMessage;
		}

		/// <summary>
		/// Maps all five LogType values, so the lookup in OnLogMessage always finds a color.
		/// </summary>
		private Dictionary<LogType, Color> logColor = new Dictionary<LogType, Color>
		{
			{LogType.Log     , Color.white},
			{LogType.Assert  , Color.red},
			{LogType.Warning , Color.yellow},
			{LogType.Exception         , Color.red},
			{LogType.Error   , Color.red}
		};

		public void OnLogMessage(string logString, string stackTrace, LogType type)
		{
			if (!debuggingAllowed)
			{
				return;
			}
			
			// Pushing all other log buttons down
			var scrollPosition = consoleData.scrollRect.verticalNormalizedPosition;
			var scrollButtonOffset = 1.0f / consoleData.logSize;

			// Remove first log button
			var debugButton = consoleData.logButtons[0];
			// The list works as a fixed-size pool: the oldest button comes off the front and is
			// re-added at the end, so logButtons must not be empty.
			consoleData.logButtons.RemoveAt(0);

			debugButton.button.onClick.RemoveAllListeners();
			debugButton.button.onClick.AddListener(() => this.ShowStackTrace(stackTrace));

			debugButton.text.text = logString;
			var colors = debugButton.button.colors;
			colors.normalColor = logColor[type];
			consoleData.logButtons.Add(debugButton);

			debugButton.text.color = colors.normalColor;

			debugButton.gameObject.transform.SetAsLastSibling();

			var localPos = Vector3.zero;
			for (int i = 0; i < consoleData.logButtons.Count; ++i)
			{
				localPos = consoleData.logButtons[i].transform.localPosition;
				// Each button sits 30 units below the previous one, starting at -15; e.g. the
				// third button (index 2) lands at -75.
				consoleData.logButtons[i].transform.localPosition = new Vector3(localPos.x, -15 + -30 * i, localPos.z);
			}
		}

		private void ShowStackTrace(string stackTrace)
		{
			consoleData.stackTraceText.text = stackTrace;
		}

		public void OnDestroy()
		{
			Application.logMessageReceived -= this.OnLogMessage;
		}
	}
}
