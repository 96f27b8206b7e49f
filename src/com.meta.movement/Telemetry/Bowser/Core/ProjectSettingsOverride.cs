/*
 * Temporarily swaps Physics.gravity and Time.fixedDeltaTime for values from the data component,
 * saving the host values in its non-serialized fields so Restore can put them back.
 * hasOverriddenSettings enforces override-then-restore; a second override or a restore without an
 * override only logs a warning.
 */
using System;
using UnityEngine;

namespace Bowser.Core
{
	public class ProjectSettingsOverrideData : MonoBehaviour
	{
		[Header("Project Settings to override")]
		public bool overrideGravity = true;
		[InspectorToolkit.ConditionalField("overrideGravity", false)]
		public Vector3 gravity = new Vector3(0, -9.81f, 0);
		/// <summary>
		/// Not serialized, so the saved host value lives only while the game runs.
		/// </summary>
		[NonSerialized]
		public Vector3 hostGameGravity;

		public bool overrideFixedTimeStep;
		[InspectorToolkit.ConditionalField("overrideFixedTimeStep", false)]
		public float fixedTimeStep = (1f/72f);
		[NonSerialized]
		public float hostFixedTimeStep;
	}

	public class ProjectSettingsOverride
	{
		private ProjectSettingsOverrideData data;
		private bool hasOverriddenSettings;

		public ProjectSettingsOverride(ProjectSettingsOverrideData data)
		{
			this.data = data;
		}

		public void OverrideHostGameProjectSettings()
		{
			if(hasOverriddenSettings == false)
			{
				if(data.overrideGravity)
				{
					data.hostGameGravity = Physics.gravity;
					Physics.gravity = data.gravity;
				}

				if(data.overrideFixedTimeStep)
				{
					data.hostFixedTimeStep = Time.fixedDeltaTime;
					Time.fixedDeltaTime = data.fixedTimeStep;
				}

				// Set even when both override flags are off, so a later restore still succeeds and
				// changes nothing.
				hasOverriddenSettings = true;
				BowserLog.Log($"Host game project settings overridden", this);
			}
			else
			{
				BowserLog.LogWarning($"Trying to override host game project settings when its already been done once!", this);
			}
		}

		public void RestoreHostGameProjectSettings()
		{
			// Restores only the settings whose flags are on at this call.
			if(hasOverriddenSettings)
			{
				if(data.overrideGravity)
				{
					Physics.gravity = data.hostGameGravity;
				}

				if(data.overrideFixedTimeStep)
				{
					Time.fixedDeltaTime = data.hostFixedTimeStep;
				}

				BowserLog.Log($"Host game project settings restored", this);

				hasOverriddenSettings = false;
			}
			else
			{
				BowserLog.LogWarning($"Trying to restore host game project settings but they have not been overriden?", this);
			}
		}
	}
}
