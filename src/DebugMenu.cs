/*
 * Builds a world-space debug menu whose tabs are addressed by slash-separated paths such as "a/b".
 * Each Add* call resolves its path through GetTabContent and GetOrCreateTab, which create tab
 * buttons and content panels on first use. It then clones a template into that tab and records the
 * clone under the caller's creatorId. ClearDebugElementsFrom later destroys one creator's elements
 * and drops its tick actions, while Tick drives the num pad and every registered tick action each
 * frame. Tab selection runs through toggle callbacks that track a single selected tab.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Bowser
{

    public class DebugMenu
    {
        /// <summary>
        /// Node of the tab tree. Name holds only the last path segment, while the full path is the
        /// key in tabs. GetOrCreateTab always sets TabButton, but TabView stays null until
        /// something is added to the tab.
        /// </summary>
        public class Tab
        {
            public string Name { get; private set; }
            public DebugTabButtonData TabButton { get; set; }
            public DebugTabContentData TabView { get; set; }
            public List<Tab> Children { get; private set; } = new List<Tab>();

            public Tab(string name)
            {
                Name = name;
            }
        }
        
        /// <summary>
        /// Every element created by the Add* calls, grouped by creatorId so one caller's elements
        /// can be destroyed together. Callers that omit creatorId share one group.
        /// </summary>
        private readonly Dictionary<string, List<GameObject>> uiElements = new Dictionary<string, List<GameObject>>();

        private readonly Dictionary<string, List<Action>> tickActions = new Dictionary<string, List<Action>>();
        /// <summary>
        /// Reused by AddConsoleDebugButtons: each call clears and refills this one list and returns
        /// it, so a list returned earlier changes on the next call.
        /// </summary>
        private readonly List<DebugButton> buttonContainer = new List<DebugButton>();
        private readonly Dictionary<string, Tab> tabs = new Dictionary<string, Tab>();
        private readonly List<Tab> roots = new List<Tab>();

        private Transform xrRig;
        private Camera camera;
        private Action stopDebugging;
        private DebugMenuData data;
        private DebugNumPad debugNumPad;
        private Tab selected;

        public DebugMenu(DebugMenuData data, Transform xrRig, Camera camera, Action stopDebugging, bool vrEnabled)
        {
            this.data = data;

            data.canvas.worldCamera = camera;
            this.xrRig = xrRig;
            this.camera = camera;
            this.stopDebugging = stopDebugging;

            // These lookups replace whatever data.debugNumPadData and data.debugButton held. They
            // must run before DebugNumPad is built from that field.
            data.debugNumPadData = Find.ComponentInChildren<DebugNumPadData>(data);
            data.debugButton = Find.ComponentInChildren<DebugButton>(data);
            
            debugNumPad = new DebugNumPad(data.debugNumPadData, camera, vrEnabled);
        }

        public void Tick()
        {
            debugNumPad.Tick();

            // Running tick actions should not register or remove tick actions: changing the
            // dictionary or a list while it is being enumerated throws InvalidOperationException.
            foreach (var entry in tickActions)
            {
                foreach (var tickAction in entry.Value)
                {
                    tickAction?.Invoke();
                }
            }
        }

        public void PlaceInFrontOfPlayer()
        {
            // Worked example: the camera is at (0, 1.7, 0) looking along +Z, the rig's up is world
            // up and placementDistance is 2.2. The projected center becomes (0, 0, 2.2) and
            // cameraToRig flattens to (0, 0, 2.2). The height is then set to 1.7 - 1.4 = 0.3, so
            // the canvas lands at (0, 0.3, 2.2) plus placementOffset, with its forward axis
            // pointing away from the camera.
            Vector3 flatCameraForward = Vector3.ProjectOnPlane(camera.transform.forward, Vector3.up);
            Vector3 flatCameraCenter = Vector3.ProjectOnPlane(camera.transform.position,
                xrRig.up) + flatCameraForward.normalized * data.placementDistance;
            Vector3 cameraToRig = flatCameraCenter - camera.transform.position;
            cameraToRig.y = 0;
            // The canvas height follows the camera at 1.4 units below it, replacing the projected
            // height.
            flatCameraCenter.y = camera.transform.position.y - 1.4f;
            data.canvas.transform.rotation = Quaternion.LookRotation(cameraToRig);
            data.canvas.transform.position = flatCameraCenter + data.placementOffset;
        }

        public void ClearDebugElementsFrom(string creatorId)
        {
            // Elements are destroyed from last to first, and the list is emptied but kept under
            // its key. Object.Destroy takes effect at the end of the frame. Tab buttons and tab
            // panels never enter uiElements, so tabs created for this creator stay and only their
            // contents go.
            if (uiElements.TryGetValue(creatorId, out var elements) && elements != null)
            {
                for (int i = elements.Count - 1; i >= 0; i--)
                {
                    Object.Destroy(elements[i]);
                }
                elements.Clear();
            }

            if (tickActions.ContainsKey(creatorId))
            {
                tickActions.Remove(creatorId);
            }
            // The num pad is hidden on every call, even when the creator had nothing registered.
            debugNumPad.Hide();
        }

        public void CloseDebugMenu()
        {
            stopDebugging();
        }

        private DebugTabButtonData CreateTabButton(GameObject root)
        {
            return Object.Instantiate(data.tabButtonTemplate, root.transform);
        }

        public void AddButton(string tabPath, string buttonText, Action onClick, string creatorId = "")
        {
            GameObject tabContent = GetTabContent(tabPath);
            var debugButton = Object.Instantiate(data.buttonTemplate, tabContent.transform);
            // onClick is captured and called at click time, so a null action fails only when the
            // button is pressed.
            debugButton.onClick.AddListener(() =>
            {
                onClick();
            });
            debugButton.GetComponentInChildren<TextMeshProUGUI>().text = buttonText;
            AddUIElement(creatorId, debugButton.gameObject);
        }

        /// <summary>
        /// Buttons are cloned from the DebugButton found by the constructor and parented directly
        /// to position, with no tab involved.
        /// </summary>
        public List<DebugButton> AddConsoleDebugButtons(int size,Transform position, string creatorId = "")
        {
            buttonContainer.Clear();
            for (int i = 0; i < size; i++)
            {
                var debugButton =
                    Object.Instantiate(data.debugButton, position);
                AddUIElement(creatorId, debugButton.gameObject);
                buttonContainer.Add(debugButton);
            }

            return buttonContainer;
        }

        /// <summary>
        /// The whole template clone is stored for cleanup. The returned value is its first
        /// TMP_InputField child, which the num pad can target once it is selected.
        /// </summary>
        public TMP_InputField AddInputField(string tabPath, string defaultText, string creatorId = "")
        {
            GameObject tabContent = GetTabContent(tabPath);
            var inputField = Object.Instantiate(data.inputFieldTemplate, tabContent.transform);
            var debugInputField = inputField.GetComponentInChildren<TMP_InputField>();
            debugInputField.text = defaultText;

            AddUIElement(creatorId, inputField);
            
            return debugInputField;
        }

        /// <summary>
        /// Same template and setup as AddExpandingTextBox, except that the text component is not
        /// returned, so the caller cannot update the text later.
        /// </summary>
        public void AddTextBox(string tabPath, string text, string creatorId = "")
        {
            GameObject tabContent = GetTabContent(tabPath);
            var textBox = Object.Instantiate(data.expandingTextBoxTemplate, tabContent.transform);
            textBox.GetComponentInChildren<TextMeshProUGUI>().text = text;
            AddUIElement(creatorId, textBox);
        }

        public TextMeshProUGUI AddExpandingTextBox(string tabPath, string text, string creatorId = "")
        {
            GameObject tabContent = GetTabContent(tabPath);
            var textBox = Object.Instantiate(data.expandingTextBoxTemplate, tabContent.transform);
            var debugText = textBox.GetComponentInChildren<TextMeshProUGUI>();
            debugText.text = text;
            AddUIElement(creatorId, textBox);
            return debugText;
        }

        public void AddSeparator(string tabPath, string creatorId = "")
        {
            GameObject tabContent = GetTabContent(tabPath);
            var separator =
                Object.Instantiate(data.separatorTemplate, tabContent.transform);
            
            AddUIElement(creatorId, separator);
        }

        public void AddToggle(string tabPath, string text, bool isToggled, Action<bool> onToggle, string creatorId = "")
        {
            GameObject tabContent = GetTabContent(tabPath);
            var toggle = Object.Instantiate(data.toggleTemplate, tabContent.transform);
            // isOn is set before the listener is attached, so the initial state does not invoke
            // onToggle.
            toggle.isOn = isToggled;
            toggle.GetComponentInChildren<TextMeshProUGUI>().text = text;

            toggle.onValueChanged.AddListener(value =>
            {
                onToggle(value);
            });
            AddUIElement(creatorId, toggle.gameObject);
        }

        public void AddDropDown(string tabPath, List<TMP_Dropdown.OptionData> options, Action<int> onValueChanged, string creatorId = "")
        {
            GameObject tabContent = GetTabContent(tabPath);
            TMP_Dropdown dropDown = Object.Instantiate(data.dropdownTemplate, tabContent.transform);
            // Options from the template are removed first, so the dropdown lists exactly the given
            // options. They are indexed from 0, which is the value passed to onValueChanged.
            dropDown.ClearOptions();
            dropDown.AddOptions(options);

            dropDown.onValueChanged.AddListener(value =>
            {
                onValueChanged(value);
            });
            
            AddUIElement(creatorId, dropDown.gameObject);
        }

        /// <summary>
        /// Actions are grouped by creatorId and run by Tick until ClearDebugElementsFrom removes
        /// that creator's group. The same action added twice runs twice.
        /// </summary>
        public void AddTickAction(Action onTick, string creatorId = "")
        {
            if (tickActions.ContainsKey(creatorId))
            {
                tickActions[creatorId].Add(onTick);
            }
            else
            {
                tickActions[creatorId] = new List<Action>() { onTick };
            }
        }

        private GameObject GetTabContent(string path)
        {
            Tab tab = GetOrCreateTab(path);
            // The content panel is created once per tab, on first use, under contentPanel. Later
            // calls for the same path reuse it.
            if (tab.TabView == null)
            {
                tab.TabView = Object.Instantiate(data.tabContentTemplate, data.contentPanel);
                tab.TabView.HeaderText.text = tab.Name;
            }

            return tab.TabView.Content;
        }

        /// <summary>
        /// Trace of switching from tab A to tab B. B's toggle turns on, so this runs with (B,
        /// true). Setting A's toggle off re-enters with (A, false), which hides A's view and sets
        /// selected to null. Back in the outer call, B's view is shown and selected becomes B.
        /// Turning off a tab other than the selected one changes nothing.
        /// </summary>
        private void OnTabClick(Tab tab, bool state)
        {
            if (!state)
            {
                if (selected == tab)
                {
                    if (selected.TabView != null)
                    {
                        selected.TabView.gameObject.SetActive(false);
                    }
                    selected = null;       
                }
               
                return;
            }

            if (selected != null)
            {
                if (selected.TabView != null)
                {
                    selected.TabView.gameObject.SetActive(false);
                }
                selected.TabButton.selectToggle.isOn = false;
            }
            
            if (tab.TabView != null)
            {
                tab.TabView.gameObject.SetActive(true);
            }
            selected = tab;
        }

        /// <summary>
        /// Trace for "a/b/c". The loop first finds "a", created as a top-level button. It then
        /// finds "a/b", whose own recursive call creates "b" under a's button content, and adds it
        /// to a's children. The remainder "c" becomes the new tab, with its button inside the
        /// content of "a/b"'s button. Tabs are cached by full path, so each prefix is built once. A
        /// trailing slash, as in "a/", yields a tab with an empty name.
        /// </summary>
        private Tab GetOrCreateTab(string path)
        {
            if (tabs.ContainsKey(path))
            {
                return tabs[path];
            }

            //Find parent.
            Tab parent = null;
            int lastIndex = 0;
            while (lastIndex < path.Length)
            {
                int index = path.IndexOf('/', lastIndex);
                if (index < 0)
                {
                    break;
                }
                
                Tab tab = GetOrCreateTab(path.Substring(0, index));
                // The first prefix becomes a top-level tab, and each deeper prefix is recorded
                // once as a child of the one before it.
                if (parent == null && !roots.Contains(tab))
                {
                    roots.Add(tab);
                }
                else if (parent != null && !parent.Children.Contains(tab))
                {
                    parent.Children.Add(tab);
                }
                tabs[path.Substring(0, index)] = tab;
                parent = tab;
                lastIndex = index + 1;
            }

            Tab newTab = new Tab(path.Substring(lastIndex, path.Length - lastIndex));
            // Create tab button.
            if (parent != null)
            {
                newTab.TabButton = CreateTabButton(parent.TabButton.content);
            }
            else
            {
                newTab.TabButton = CreateTabButton(data.tabPanel.gameObject);
            }
            // The listener captures newTab, so every change of this toggle reports to OnTabClick
            // with this tab.
            newTab.TabButton.selectToggle.onValueChanged.AddListener(state => OnTabClick(newTab, state));
            newTab.TabButton.nameLabel.text = newTab.Name;
            // If the template's toggle was on, this fires OnTabClick(newTab, false), which returns
            // without effect because the new tab is not the selected one.
            newTab.TabButton.selectToggle.isOn = false;

            return tabs[path] = newTab;
        }

        private void AddUIElement(string creatorId, GameObject element)
        {
            if (uiElements.TryGetValue(creatorId, out var value))
            {
                value.Add(element);
            }
            else
            {
                uiElements.Add(creatorId, new List<GameObject> { element });
            }
        }
    }
}
