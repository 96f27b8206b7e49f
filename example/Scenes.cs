// Unity's part: builds each scene's GameObjects in code, with their inspector references, as the
// scene file would, and registers it with the SceneManager under its name.
using Bowser.Core;
using Bowser.GameIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Bowser.Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// Key under which BuildLobby is registered with the SceneManager.
        /// </summary>
        public const string Lobby = "BowserAPIIntegration";
        /// <summary>
        /// This key is a full asset path rather than a bare name, and the entrypoint builder is
        /// registered under this exact string.
        /// </summary>
        public const string Entrypoint = "Assets/RG/Bowser/Scenes/BowserEntrypoint.unity";

        /// <summary>The host game's BowserIntegration asset: it outlives scenes.</summary>
        public static BowserIntegration Integration { get; private set; }

        /// <summary>
        /// Must run before any of these scenes is built, since the builders read Integration.
        /// </summary>
        public static void Register()
        {
            // Each call makes a new asset and replaces Integration, so scenes built afterwards get
            // the new one.
            Integration = ScriptableObject.CreateInstance<BowserIntegration>();
            Integration.bowserConfig = new BowserConfiguration { bowserDeepLinkDestination = "bowser", useCustomCollisionMatrix = true };
            // Enables every layer pair first, so only the pairs switched off after the loop end up
            // not colliding; a disable placed before this loop would be undone by it.
            for (int i = 0; i < BowserConfiguration.MaxLayersCount; i++)
            {
                for (int j = 0; j < BowserConfiguration.MaxLayersCount; j++) Integration.bowserConfig.SetLayerCollisionMatrix(i, j, true);
            }
            // Inside Bowser the walls and the exit door do not collide.
            Integration.bowserConfig.SetLayerCollisionMatrix(EnvironmentLayer, DoorLayer, false);
            SceneManager.RegisterScene(Lobby, BuildLobby);
            SceneManager.RegisterScene(Entrypoint, BuildEntrypoint);
            SceneManager.RegisterScene(SceneTesterScene, BuildSceneTester);
            // The play-mode test scene is the entrypoint scene plus one object carrying
            // PlayModeTestData, made after the entrypoint's objects.
            SceneManager.RegisterScene(PlayModeTestData.SCENE_NAME, () =>
            {
                BuildEntrypoint();
                new GameObject("PlayModeTestData").AddComponent<PlayModeTestData>();
            });
        }

        /// <summary>A prefab asset that scripts instantiate: kept out of the live scene under an inactive holder.</summary>
        internal static GameObject Prefab(string name)
        {
            // Each call makes its own inactive holder, so the returned object is inactive in the
            // hierarchy although its own active flag stays on.
            GameObject holder = new GameObject("Prefabs");
            holder.SetActive(false);
            return Child(holder, name);
        }

        private static void BuildLobby()
        {
            GameObject canvas = new GameObject("Canvas");
            BowserAPIIntegration screen = new GameObject("BowserAPIIntegration").AddComponent<BowserAPIIntegration>();
            screen.bowserIntegration = Integration;
            screen.spinningVelocity = 180;
            screen.joinPublicRoomLabel = Child(canvas, "joinPublicRoomLabel");
            screen.createPublicRoomButton = NewButton(canvas, "createPublicRoomButton", "Create public room");
            // The loop follows this array's length, so changing the size here is enough; each
            // button gets an empty label.
            screen.joinPublicRoomButtons = new Button[6];
            for (int i = 0; i < screen.joinPublicRoomButtons.Length; i++)
            {
                screen.joinPublicRoomButtons[i] = NewButton(canvas, $"joinPublicRoomButton{i}", "");
            }
            screen.joinPrivateRoomLabel = Child(canvas, "joinPrivateRoomLabel").AddComponent<TextMeshProUGUI>();
            screen.createPrivateRoomButton = NewButton(canvas, "createPrivateRoomButton", "Create private room");
            screen.joinPrivateRoomButton = NewButton(canvas, "joinPrivateRoomButton", "Join");
            screen.clearRoomCodeButton = NewButton(canvas, "clearRoomCodeButton", "Clear");
            // The loop below uses the literal 10 rather than the length, so the two must change
            // together.
            screen.addNumberToRoomCodeButtons = new Button[10];
            for (int i = 0; i < 10; i++)
            {
                screen.addNumberToRoomCodeButtons[i] = NewButton(canvas, $"addNumberToRoomCodeButton{i}", "");
            }
            screen.errorMessageParent = Child(canvas, "errorMessageParent");
            screen.errorMessage = Child(screen.errorMessageParent, "errorMessage").AddComponent<TextMeshProUGUI>();
            screen.loadingPanel = Child(canvas, "loadingPanel");
            screen.loadingSpinner = Child(screen.loadingPanel, "loadingSpinner");
        }

        internal static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            // Passing false keeps the child's local position, rotation and scale as created
            // instead of preserving its world pose.
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private static Button NewButton(GameObject parent, string name, string label)
        {
            GameObject go = Child(parent, name);
            // The text sits on a child named Label, while the returned Button is on the parent
            // object.
            Child(go, "Label").AddComponent<TextMeshProUGUI>().text = label;
            return go.AddComponent<Button>();
        }
    }
}
