// Unity's part for the debug tools and utilities of the entry scene (debug controller with its menu, pointer and
// event system; host settings override; performance objects; shader warm-up; room sign; loading visuals; grab
// spam on the Cube), for the performance widget the host makes at start, and for the SceneTester scene.
using System.Collections.Generic;
using Bowser.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bowser.Example
{
    public static partial class Scenes
    {
        public const string SceneTesterScene = "SceneTester";

        /// <summary>
        /// Fills the debug fields of an entrypoint that BuildEntrypoint has already built. It reads
        /// cameraManagerData.mainCamera and looks up the Cube made by BuildGrabbables, so it has to
        /// run after both, which it does as the last call in BuildEntrypoint.
        /// </summary>
        private static void BuildDebugTools(BowserEntrypoint entrypoint)
        {
            entrypoint.projectSettingsOverrideData = new GameObject("ProjectSettingsOverride").AddComponent<ProjectSettingsOverrideData>();
            // The override flag switches the step on; 1/72 gives about 0.0139 s per physics step,
            // which is 72 steps a second.
            entrypoint.projectSettingsOverrideData.overrideFixedTimeStep = true;
            entrypoint.projectSettingsOverrideData.fixedTimeStep = 1f / 72f;

            entrypoint.loadingVisualsData = new GameObject("LoadingVisuals").AddComponent<LoadingVisualsData>();
            entrypoint.loadingVisualsData.loadingVisualPrefab = Prefab("LoadingVisual");
            // Loading visuals are placed under the main camera's transform with local position (0,
            // 0, 1). cameraManagerData must already be set, or this line throws.
            entrypoint.loadingVisualsData.container = entrypoint.cameraManagerData.mainCamera.transform;
            entrypoint.loadingVisualsData.localPosition = new Vector3(0, 0, 1);

            entrypoint.debugControllerData = NewDebugControllerData();

            // Each entry pairs a newly made scene object with the lowest performance level it
            // requires: Plant from Level0, Fountain only from Level1 up.
            entrypoint.performanceManagerData = new PerformanceManagerData
            {
                objects = new[]
                {
                    new PerformanceSetting { minimumRequiredLevel = PerformanceLevel.Level0, gameObject = new GameObject("Plant") },
                    new PerformanceSetting { minimumRequiredLevel = PerformanceLevel.Level1, gameObject = new GameObject("Fountain") },
                },
            };

            entrypoint.shaderWarmupData = new GameObject("ShaderWarmup").AddComponent<BowserShaderWarmupData>();
            entrypoint.shaderWarmupData.warmUpMesh = new Mesh { name = "Quad" };
            entrypoint.shaderWarmupData.logWarmedUpShaders = true;
            // The material list is a ScriptableObject made at run time with CreateInstance, not an
            // asset. It is filled right after with the two materials to warm up.
            entrypoint.shaderWarmupData.materialList = ScriptableObject.CreateInstance<BowserShaderWarmupMaterialList>();
            entrypoint.shaderWarmupData.materialList.materials = new[]
            {
                new Material("Floor") { shader = new Shader("Bowser/Lit") },
                new Material("Hologram") { shader = new Shader("Bowser/Hologram", false) },
            };

            GameObject sign = new GameObject("RoomSign");
            entrypoint.roomSignData = sign.AddComponent<RoomSignData>();
            // Each of the three sign texts sits on its own named child of RoomSign and pairs with
            // one localization id below: Number with public, PrivateTag with private, Code with
            // code.
            entrypoint.roomSignData.publicRoomNumberText = Child(sign, "Number").AddComponent<TextMeshPro>();
            entrypoint.roomSignData.privateRoomTagText = Child(sign, "PrivateTag").AddComponent<TextMeshPro>();
            entrypoint.roomSignData.privateRoomSecretCodeText = Child(sign, "Code").AddComponent<TextMeshPro>();
            entrypoint.roomSignData.publicRoomNumberLocalizationId = "bowser/sign/public";
            entrypoint.roomSignData.privateTagLocalizationId = "bowser/sign/private";
            entrypoint.roomSignData.privateSecretCodeLocalizationId = "bowser/sign/code";

            // GameObject.Find returns only an active object named Cube. If there is none, or it
            // lacks GrabbableData, the next lines throw, so BuildGrabbables has to run first.
            GrabbableData cube = GameObject.Find("Cube").GetComponent<GrabbableData>();
            // The spam component sits on the Cube itself, targets it, and is driven from the right
            // controller.
            entrypoint.grabSpamDebug = cube.gameObject.AddComponent<GrabSpamDebug>();
            entrypoint.grabSpamDebug.target = cube;
            entrypoint.grabSpamDebug.controller = RGXR_Device.RightController;
        }

        /// <summary>
        /// The debug controller: its pointer (line, reticle), the event system with the world raycast input module, and
        /// the debug menu with its tab, content and element templates, its numpad and the console's debug button.
        /// </summary>
        private static DebugControllerData NewDebugControllerData()
        {
            GameObject root = new GameObject("DebugController");
            DebugControllerData data = root.AddComponent<DebugControllerData>();
            // The pointer component shares the root object. Its line renderer goes on the Pointer
            // child and gets two positions, the start and the end of one straight segment.
            data.pointerData = root.AddComponent<RaycastPointerData>();
            data.pointerData.pointer = Child(root, "Pointer").transform;
            data.pointerData.reticle = Child(root, "Reticle").transform;
            data.pointerData.lineRenderer = data.pointerData.pointer.gameObject.AddComponent<LineRenderer>();
            data.pointerData.lineRenderer.positionCount = 2;
            // Each hand gets a primary-button input name and a trigger input name as plain
            // strings, so a misspelt name is not caught at build time.
            data.pointerData.leftHandInput = "XRI_Left_PrimaryButton";
            data.pointerData.rightHandInput = "XRI_Right_PrimaryButton";
            data.pointerData.leftHandTrigger = "XRI_Left_Trigger";
            data.pointerData.rightHandTrigger = "XRI_Right_Trigger";

            // The EventSystem lives on its own top-level object, not under the controller. The
            // numpad below fetches this same EventSystem with GetComponent.
            GameObject eventSystem = new GameObject("EventSystem");
            eventSystem.AddComponent<EventSystem>();
            data.inputModule = eventSystem.AddComponent<WorldRaycastInputModule>();

            // Passing RectTransform to the constructor makes the menu a UI object. SetParent with
            // worldPositionStays false keeps its local position, rotation and scale instead of
            // preserving its world pose.
            GameObject menuObject = new GameObject("DebugMenu", typeof(RectTransform));
            menuObject.transform.SetParent(root.transform, false);
            DebugMenuData menu = data.debugMenuData = menuObject.AddComponent<DebugMenuData>();
            menu.canvas = menuObject.AddComponent<Canvas>();
            menu.tabPanel = UIChild(menuObject, "Tabs");
            menu.contentPanel = UIChild(menuObject, "Content");

            // Each template is built once from a prefab object. The tab button gets a toggle for
            // selection, a Children object for its content and a legacy UI Text label; the tab
            // content uses TMP for its header.
            GameObject tabButton = Prefab("TabButton");
            menu.tabButtonTemplate = tabButton.AddComponent<DebugTabButtonData>();
            menu.tabButtonTemplate.selectToggle = tabButton.AddComponent<Toggle>();
            menu.tabButtonTemplate.content = Child(tabButton, "Children");
            menu.tabButtonTemplate.nameLabel = Child(tabButton, "Label").AddComponent<Text>();
            GameObject tabContent = Prefab("TabContent");
            menu.tabContentTemplate = tabContent.AddComponent<DebugTabContentData>();
            menu.tabContentTemplate.HeaderText = Child(tabContent, "Header").AddComponent<TextMeshProUGUI>();
            menu.tabContentTemplate.Content = Child(tabContent, "Elements");
            // Labelled adds the TMP label child before the Button or Toggle is added and returns
            // the same object, so the chain ends on the new component.
            menu.buttonTemplate = Labelled(Prefab("Button")).AddComponent<Button>();
            menu.toggleTemplate = Labelled(Prefab("Toggle")).AddComponent<Toggle>();
            menu.expandingTextBoxTemplate = Labelled(Prefab("TextBox"));
            // The input field template holds the GameObject itself, so the TMP_InputField is added
            // in a separate statement rather than chained.
            menu.inputFieldTemplate = Prefab("InputField");
            menu.inputFieldTemplate.AddComponent<TMP_InputField>();
            menu.separatorTemplate = Prefab("Separator");
            menu.dropdownTemplate = Prefab("Dropdown").AddComponent<TMP_Dropdown>();

            GameObject numPad = Child(menuObject, "NumPad");
            DebugNumPadData numPadData = numPad.AddComponent<DebugNumPadData>();
            numPadData.canvas = numPad.AddComponent<Canvas>();
            // There are ten digit buttons, named NumPad0 to NumPad9, so index i holds the button
            // for digit i; for example, numberButtons[7] is NumPad7.
            numPadData.numberButtons = new Button[10];
            for (int i = 0; i < 10; i++) numPadData.numberButtons[i] = Child(numPad, $"NumPad{i}").AddComponent<Button>();
            numPadData.backSpace = Child(numPad, "NumPadBackspace").AddComponent<Button>();
            numPadData.Clear = Child(numPad, "NumPadClear").AddComponent<Button>();
            numPadData.eventSystem = eventSystem.GetComponent<EventSystem>();

            // The console's debug button gets a label through Labelled. GetComponentInChildren
            // then finds that label's TextMeshProUGUI, because the DebugButton object itself has
            // none.
            DebugButton debugButton = Labelled(Child(menuObject, "DebugButton")).AddComponent<DebugButton>();
            debugButton.text = debugButton.GetComponentInChildren<TextMeshProUGUI>();
            debugButton.button = debugButton.gameObject.AddComponent<Button>();
            // Only the controller data is returned. The numpad data and the debug button are not
            // stored in its fields and are reached only through the objects made above.
            return data;
        }

        /// <summary>
        /// Makes a UI child under parent. The cast cannot fail, because an object created with
        /// typeof(RectTransform) has a RectTransform as its transform. worldPositionStays false
        /// keeps the child's local values.
        /// </summary>
        private static RectTransform UIChild(GameObject parent, string name)
        {
            GameObject child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return (RectTransform)child.transform;
        }

        /// <summary>The object with a TMP label child, as the menu's element templates have.</summary>
        private static GameObject Labelled(GameObject element)
        {
            Child(element, "Label").AddComponent<TextMeshProUGUI>();
            return element;
        }

        /// <summary>The performance widget the host makes at start: FPS, network and memory labels; it outlives scenes.</summary>
        public static PerformanceWidget NewPerformanceWidget()
        {
            GameObject widgetObject = new GameObject("PerformanceWidget");
            // The object starts inactive so that Unity delays the widget's Awake and OnEnable
            // until it is activated at the end, after every label below has been assigned.
            widgetObject.SetActive(false);
            PerformanceWidget widget = widgetObject.AddComponent<PerformanceWidget>();
            // GetFields with no flags returns public fields only. Every public TextMeshProUGUI
            // field gets a label child named exactly after the field; for example, latestFPSLabel
            // gets a child latestFPSLabel. Public fields of other types are left alone.
            foreach (System.Reflection.FieldInfo field in typeof(PerformanceWidget).GetFields())
            {
                if (field.FieldType == typeof(TextMeshProUGUI)) field.SetValue(widget, Child(widgetObject, field.Name).AddComponent<TextMeshProUGUI>());
            }
            widgetObject.SetActive(true);
            return widget;
        }

        /// <summary>The teleport test scene: XR rig and camera, fade, teleport, NavMesh scan, floor, debug controller and SceneTester.</summary>
        private static void BuildSceneTester()
        {
            // The tester builds its own rig, camera and layer settings, separate from the entry
            // scene's. The camera is tagged MainCamera so Camera.main can find it.
            GameObject xrRig = new GameObject("XRRig");
            GameObject camera = Child(Child(xrRig, "CameraOffset"), "Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            // layerSettings must exist before NewTeleportData, which writes the teleport beam mask
            // into it; the tester keeps that same instance.
            LayerSettings layerSettings = ScriptableObject.CreateInstance<LayerSettings>();
            SceneTester tester = new GameObject("SceneTester").AddComponent<SceneTester>();
            tester.layerSettings = layerSettings;
            tester.teleportData = NewTeleportData(xrRig, camera, layerSettings);
            tester.fadeData = NewFadeData();
            tester.navMeshProximityHandler = NewNavMeshProximityHandler();
            // A second, independent debug controller with its own EventSystem and menu is made for
            // this scene.
            tester.debugControllerData = NewDebugControllerData();
            tester.bowserTrailerManagerData = new GameObject("TrailerManager").AddComponent<BowserTrailerManagerData>();
            // BuildFloor clears the NavMesh areas before adding its own, so this scene gets the
            // same 10×10 area as the entry scene.
            BuildFloor();
        }
    }
}
