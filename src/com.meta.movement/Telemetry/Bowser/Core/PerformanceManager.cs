/*
 * Picks a performance level from the device and shows or hides scene objects by it. SetPlatform
 * chooses Level0 for two listed devices and Level1 for all others; SetPerformanceLevel only stores
 * the level. SetupScene stores the data, applies the current level to every object, and with a
 * debug menu adds a toggle per object and a button per level under a per-scene category. StopScene
 * clears that category.
 */
using Bowser.Platform;
using System;
using UnityEngine;

namespace Bowser.Core
{
	[System.Serializable]
	public class PerformanceSetting
	{
		/// <summary>
		/// An object stays active only while the current level is at least this one, compared by
		/// the enum's underlying value.
		/// </summary>
		public PerformanceLevel minimumRequiredLevel;
		public GameObject gameObject;
	}

	[System.Serializable]
	public class PerformanceManagerData
	{
		public PerformanceSetting[] objects;
	}

	public class PerformanceManager
	{
		private PerformanceLevel currentPerformanceLevel;
		private PerformanceManagerData data;

		public void SetPlatform(BowserPlatformInfo platformInfo)
		{
			switch(platformInfo.device)
			{
				case BowserPlatformDevice.OculusQuest1:
				case BowserPlatformDevice.PicoNeo3:
					SetPerformanceLevel(PerformanceLevel.Level0);
					break;
				default:
					SetPerformanceLevel(PerformanceLevel.Level1);
					break;
			}
		}

		public void SetPerformanceLevel(PerformanceLevel performanceLevel)
		{
			currentPerformanceLevel = performanceLevel;

			Debug.Log($"Bowser.PerformanceManager.SetPerformanceLevel {performanceLevel}");

			// Only the Level0 case exists and it does nothing, so changing the level alone never
			// touches scene objects.
			switch(currentPerformanceLevel)
			{
				// no jobs and stuff in the core right now to handle that
				case PerformanceLevel.Level0:
					break;
			}
		}

		public void SetupScene(PerformanceManagerData data, DebugMenu debugMenu, string scene)
		{ 
			this.data = data;
			RefreshSceneObjects(data);

			if(debugMenu != null)
			{
				// For scene "Main" this gives "PerformanceManager_Main"; StopScene builds the same
				// string to remove these elements.
				var category = $"{this.GetType().Name}_{scene}";

				debugMenu.AddTextBox("General", "Performance Manager", category);

				for(int i = 0; i < data.objects.Length; ++i)
				{
					var gameObject = data.objects[i].gameObject;
					// The toggle starts from activeSelf, which already reflects the refresh above.
					debugMenu.AddToggle("General", $"{gameObject.name} (lvl {data.objects[i].minimumRequiredLevel})", gameObject.activeSelf, (enabled) => { gameObject.SetActive(enabled); }, category);
				}

				var levels = Enum.GetValues(typeof(PerformanceLevel));
				debugMenu.AddTextBox("General", "Set Performance Level", category);
				for(int i = 0; i < levels.Length; ++i)
				{
					// Declared inside the loop so each button's lambda captures its own level.
					var enumValue = (PerformanceLevel)levels.GetValue(i);
					debugMenu.AddButton("General", $"{enumValue}", () =>
					{
						currentPerformanceLevel = enumValue;
						RefreshSceneObjects(data);
					}, category);
				}

			}
		}

		private void RefreshSceneObjects(PerformanceManagerData data)
		{
			for(int i = 0; i < data.objects.Length; ++i)
			{
				var obj = data.objects[i];
				obj.gameObject.SetActive(currentPerformanceLevel >= obj.minimumRequiredLevel);
			}
		}

		public void StopScene(DebugMenu debugMenu, string scene)
		{
			if(debugMenu != null)
			{
				var category = $"{this.GetType().Name}_{scene}";
				debugMenu.ClearDebugElementsFrom(category);
			}
		}
	}
}
