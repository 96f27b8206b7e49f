// The example's inputs and outputs inside a Bowser room: the headset and controllers (XR stand-in), the other
// players' avatars, saved settings, and what the in-room systems show.
//   xr head|left|right <x> <y> <z> [yaw [pitch]]   that device is tracked at this pose in the rig's tracking
//                                          space (the world's while the rig stands at the origin); pitch > 0 aims down
//   xr left|right off|on                   that controller disconnects / connects
//   xr left|right stick <x> <y>            that controller's stick is held there (0 0: centred)
//   player move <actor> <x> <y> <z> [yaw]   that remote player's avatar is sent to this pose
//   pref <key> <int>                       PlayerPrefs.SetInt, read when the next room starts (e.g. Bowser.MovementType 2)
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bowser.Core;
using Photon.Pun;
using UnityEngine;
using UnityEngine.XR;

namespace Bowser.Example
{
    public partial class Host
    {
        private static readonly Dictionary<string, XRNode> devices = new Dictionary<string, XRNode>
        {
            { "head", XRNode.Head }, { "left", XRNode.LeftHand }, { "right", XRNode.RightHand },
        };

        private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        /// <summary>An in-room input; false when the line is not one.</summary>
        private bool RoomCommand(string[] words)
        {
            if (words[0] == "xr" && words.Length >= 3 && devices.TryGetValue(words[1], out XRNode node))
            {
                if (words[2] == "on" || words[2] == "off") XRInput.SetConnected(node, words[2] == "on");
                else if (words[2] == "stick" && words.Length >= 5) XRInput.Device(node).Set(CommonUsages.primary2DAxis, new Vector2(Number(words[3]), Number(words[4])));
                else if (words.Length >= 5)
                {
                    XRDeviceState device = XRInput.Device(node);
                    device.Set(CommonUsages.isTracked, true);
                    device.Set(CommonUsages.devicePosition, new Vector3(Number(words[2]), Number(words[3]), Number(words[4])));
                    device.Set(CommonUsages.deviceRotation, Quaternion.Euler(words.Length > 6 ? Number(words[6]) : 0, words.Length > 5 ? Number(words[5]) : 0, 0));
                }
                else return false;
                return true;
            }
            if (words[0] == "player" && words[1] == "move" && words.Length >= 6)
            {
                remotePlayers.Move(words[2], new Vector3(Number(words[3]), Number(words[4]), Number(words[5])), words.Length > 6 ? Number(words[6]) : 0);
                return true;
            }
            if (words[0] == "pref" && words.Length == 3)
            {
                PlayerPrefs.SetInt(words[1], int.Parse(words[2]));
                return true;
            }
            return false;
        }

        private static BowserGameState GameState => Object.FindObjectOfType<BowserEntrypoint>()?.CurrentGameState as BowserGameState;

        /// <summary>Lines printed when they change: the avatars and the objects' visibility flags; null outside a room.</summary>
        private static IEnumerable<(string key, string text)> RoomLines()
        {
            BowserGameState gameState = GameState;
            yield return ("avatars", gameState == null ? null : "avatars: " + string.Join(", ", gameState.AvatarHandler.ActiveAvatars
                .OrderBy(a => a.photonView.CreatorActorNr).Select(a =>
                {
                    SampleBowserAvatarVisualsData visuals = (SampleBowserAvatarVisualsData)a.visualsData;
                    return $"#{a.photonView.CreatorActorNr} {visuals.nameTag.text} rank {visuals.rankTag.text}" +
                        (visuals.namePlateParent.activeSelf ? " plate" : "") + $" head {a.headset.position}" +
                        (a.leftHandReferences.transform.gameObject.activeSelf ? "" : " no left hand") +
                        (a.rightHandReferences.transform.gameObject.activeSelf ? "" : " no right hand");
                })));
            yield return ("visibility", gameState == null ? null : "visibility: " + string.Join(", ", Object.FindObjectsOfType<ObjectVisibilityData>()
                .Select(v => $"{v.name}{(v.passVisibilityCheck ? " visible" : "")}{(v.passDistanceCheck ? " near" : "")}{(v.passAllChecks ? " pass" : "")}")));
            Transform rig = gameState?.MovementManager.GetXrRigTransform();
            Transform head = Object.FindObjectOfType<CameraManagerData>()?.mainCamera.transform;
            yield return ("rig", gameState == null ? null : $"rig: {rig.position} yaw {Mathf.RoundToInt(rig.eulerAngles.y) % 360} | camera {head.position} yaw {Mathf.RoundToInt(head.eulerAngles.y) % 360}");
            LineRenderer beam = GameObject.Find("TeleportBaseObject")?.GetComponentInChildren<LineRenderer>(true);
            GameObject arrow = GameObject.Find("TeleportArrow(Clone)");
            yield return ("teleport", gameState == null ? null : "teleport: " + (beam != null && beam.enabled ? $"beam {beam.material?.name}" : "no beam") +
                (arrow != null ? $" | arrow at {arrow.transform.position} yaw {Mathf.RoundToInt(arrow.transform.eulerAngles.y) % 360}" : ""));
            yield return ("door", gameState == null ? null : "doors: " + string.Join(", ", Object.FindObjectsOfType<DoorTriggerData>()
                .Select(d => d.name + (d.highlightGameObject.activeSelf ? " highlighted" : ""))));
        }
    }
}
