// The example's inputs and outputs for the debug tools and utilities:
//   debug on|off          the room's debug controller shows / hides its menu (SetDebuggingEnabled, as its shortcut would)
//   debug <label>         clicks the menu's button of that label, or flips its toggle
//   perf                  prints the performance widget (FPS, network bytes, memory)
//   grabspam on|off       the Cube's GrabSpamDebug grabs and drops it over and over
// Printed on change: the host settings (fixed step, whether the environment and door layers collide), the debug
// menu while shown (tab: elements; a toggle with its state), the performance objects, the room sign, and in the
// SceneTester scene the rig's position.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bowser.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Bowser.Example
{
    public partial class Host
    {
        /// <summary>The performance widget made at start; it outlives scenes.</summary>
        public PerformanceWidget PerformanceWidget { get; private set; }

        /// <summary>The game state's debug controller, as the room's debug shortcut reaches it.</summary>
        public static DebugController DebugController => GameState == null ? null : (DebugController)typeof(BowserGameState)
            .GetField("debugController", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GameState);

        private bool DebugCommand(string[] words)
        {
            if (words[0] == "debug" && words.Length >= 2 && DebugController is DebugController controller)
            {
                string label = string.Join(" ", words.Skip(1));
                if (label == "on" || label == "off") controller.SetDebuggingEnabled(label == "on");
                else if (MenuElements().FirstOrDefault(e => Label(e) == label) is GameObject element)
                {
                    if (element.GetComponent<Toggle>() is Toggle toggle) toggle.isOn = !toggle.isOn;
                    else element.GetComponent<Button>()?.onClick.Invoke();
                }
                else Console.WriteLine($"no menu element {label}");
                return true;
            }
            if (words[0] == "perf" && PerformanceWidget != null)
            {
                PerformanceWidget w = PerformanceWidget;
                Console.WriteLine($"perf: fps {w.latestFPSLabel.text} (lowest {w.lowestFPSLabel.text}, average {w.averageFPSLabel.text}, {w.acceptableFPSLabel.text}% over {w.accpetableFPSThreshold})" +
                    $" | bytes in {w.incomingBytesAverage5Label.text}/s 5 s, {w.incomingBytesAverage30Label.text}/s 30 s, {w.incomingBytesTotalLabel.text} total" +
                    $" | out {w.outgoingBytesAverage5Label.text}/s 5 s, {w.outgoingBytesAverage30Label.text}/s 30 s, {w.outgoingBytesTotalLabel.text} total" +
                    $" | memory {w.allocatedMemoryLabel.text} MB allocated, {w.reservedMemoryLabel.text} MB reserved");
                return true;
            }
            if (words[0] == "grabspam" && words.Length == 2 && Object.FindObjectOfType<GrabSpamDebug>() is GrabSpamDebug spam)
            {
                spam.active = words[1] == "on";
                return true;
            }
            return false;
        }

        private static string Label(GameObject element) => element.GetComponentInChildren<TextMeshProUGUI>(true)?.text;

        /// <summary>The elements of the debug menu's tabs, in order.</summary>
        private static IEnumerable<GameObject> MenuElements() => Object.FindObjectsOfType<DebugTabContentData>()
            .SelectMany(tab => tab.Content.transform.Cast<Transform>().Select(t => t.gameObject));

        private static IEnumerable<(string key, string text)> DebugLines()
        {
            yield return ("settings", $"host settings: fixed step {Time.fixedDeltaTime:0.0000}, environment/door collide " +
                (Physics.GetIgnoreLayerCollision(Scenes.EnvironmentLayer, Scenes.DoorLayer) ? "no" : "yes"));
            yield return ("menu", !(Object.FindObjectOfType<DebugMenuData>() is DebugMenuData) || !MenuElements().Any() ? null : "debug menu: " + string.Join(" | ",
                Object.FindObjectsOfType<DebugTabContentData>().Select(tab => tab.HeaderText.text + ": " + string.Join(", ",
                    tab.Content.transform.Cast<Transform>().Select(t => t.GetComponent<Toggle>() is Toggle toggle
                        ? $"{Label(t.gameObject)} [{(toggle.isOn ? "on" : "off")}]" : Label(t.gameObject))))));
            PerformanceManagerData performance = Object.FindObjectOfType<BowserEntrypoint>()?.performanceManagerData;
            yield return ("performance", performance == null || GameState == null ? null : "performance objects: " +
                string.Join(", ", performance.objects.Select(o => $"{o.gameObject.name} {(o.gameObject.activeSelf ? "on" : "off")}")));
            RoomSignData sign = Object.FindObjectOfType<RoomSignData>();
            yield return ("sign", sign == null || GameState == null ? null : "sign: " + string.Join(" / ", new TMP_Text[] { sign.publicRoomNumberText, sign.privateRoomTagText, sign.privateRoomSecretCodeText }
                .Where(t => t.gameObject.activeSelf).Select(t => t.text)));
            Transform rig = Object.FindObjectOfType<SceneTester>()?.teleportData.xrRig.transform;
            yield return ("tester", rig == null ? null : $"scene tester: rig {rig.position} yaw {Mathf.RoundToInt(rig.eulerAngles.y) % 360}");
        }
    }
}
