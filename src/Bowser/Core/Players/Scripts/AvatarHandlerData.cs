/*
 * Inspector settings for AvatarHandler: avatar prefab, pool size and growth, teleport setup
 * duration, plus the avatar title localization key.
 */
using UnityEngine;

namespace Bowser
{
    public class AvatarHandlerData : MonoBehaviour
    {
        [Header("References")]
        public Bowser.Core.BowserPhotonPrefabPoolEntry avatarPrefab;

        [Header("Pool Settings")]
        public int poolSize = 16;
        public int growthCount = 2;

        [Header("Setup Settings")]
        public float avatarSetupTeleportDuration = 1.0f;
    }

    public class AvatarSettings
    {
        public const string avatarTitleKey = "Bowser.AvatarTitle";
    }
}
