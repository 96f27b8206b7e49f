/*
 * Scene component holding settings for the play mode test entry scene.
 */
using UnityEngine;

namespace Bowser.Core
{
    public class PlayModeTestData : MonoBehaviour
    {
        public const string SCENE_NAME = "BowserTestEntrypoint";
        public SceneSettings sceneSettings;
    }
}
