/*
 * Asset listing per-game speed overrides keyed by speed preset; SmoothMovementDataController uses
 * the first entry matching a requested preset and falls back to built-in speeds when none matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bowser
{
    [CreateAssetMenu(fileName = "SmoothMovementSettings", menuName = "Bowser/SmoothMovementSettings")]
    public class SmoothMovementSettings : ScriptableObject
    {
        [Header("Game Integration")]
        [Tooltip("If no value is provided here a default value is used for each setting")]
        public List<SpeedSetting> speedSettings = new List<SpeedSetting>();

        [Serializable]
        public class SpeedSetting
        {
            public SmoothMovementData.SpeedSetting setting;
            public float forwardSpeed = 1f;
            public float backwardSpeed = 0.7f;
        }
    }
}
