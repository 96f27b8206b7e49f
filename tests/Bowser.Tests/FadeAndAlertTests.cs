/*
 * Loads the entry scene directly and waits for the game state before each test. The tests then
 * drive the fade and the alert through GameState and check the result in the fade plane's material
 * or in the host's screen text.
 */
using System.Linq;
using Bowser.Core;
using UnityEngine;
using Xunit;

namespace Bowser.Tests
{
    /// <summary>The fade's priorities and the alert's message queue, in the entry scene's offline room.</summary>
    public class FadeAndAlertTests : HostTest
    {
        public FadeAndAlertTests()
        {
            host.Command($"load {PlayModeTestData.SCENE_NAME}");
            RunUntil(() => GameState != null);
        }

        /// <summary>
        /// Reads the alpha the fade plane is drawn with. Single throws unless exactly one renderer
        /// is named FadePlane(Clone).
        /// </summary>
        private static float FadeAlpha()
        {
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            Object.FindObjectsOfType<Renderer>().Single(r => r.name == "FadePlane(Clone)").GetPropertyBlock(block);
            return block.GetColor("_BaseColor").a;
        }

        [Fact]
        public void AFadeOfLowerPriorityIsIgnoredAndFadeInOutReturnsToTheBaseValue()
        {
            Fade fade = GameState.Fade;
            bool fadedOut = false, lowerFadedIn = false;
            fade.FadeOut(Fade.Priority.Teleport, () => fadedOut = true, 1, 0.1f);
            // This fade is issued while the Teleport fade-out runs, so its lower priority means
            // its callback must never fire.
            fade.FadeInOut(Fade.Priority.AlertMessage, () => lowerFadedIn = true);
            RunUntil(() => fadedOut);
            // Ten extra frames give the ignored fade time to show itself; alpha must stay fully
            // opaque.
            host.Frames(10);
            Assert.False(lowerFadedIn);
            Assert.Equal(1, FadeAlpha());

            fade.BaseAlphaValue = 0.5f;
            float alphaWhenFadedIn = -1;
            bool completed = false;
            // The first callback samples alpha at the faded-in point, where it is expected to be
            // 1. Alpha must then settle at the 0.5 base rather than at 0.
            fade.FadeInOut(Fade.Priority.AlertMessage, () => alphaWhenFadedIn = FadeAlpha(), () => completed = true);
            RunUntil(() => completed);
            Assert.Equal(1, alphaWhenFadedIn);
            Assert.Equal(0.5f, FadeAlpha());
            Assert.True(fade.IsFading);
        }

        [Fact]
        public void AlertsShowOneAtATimeAndTheLastOneRemovedHides()
        {
            Alert alert = GameState.Alert;
            alert.AddAlertMessage("first");
            // The message is added twice, yet one removal of "first" below is enough to move the
            // screen on to "second".
            alert.AddAlertMessage("first");
            alert.AddAlertMessage("second");
            RunUntil(() => Screen.Contains("alert: first") && Screen.Contains("fade 0.8"));
            alert.RemoveAlertMessage("first");
            RunUntil(() => Screen.Contains("alert: second"));
            alert.RemoveAlertMessage("second");
            // Removing the last message clears both the alert text and its 0.8 fade.
            RunUntil(() => !Screen.Contains("alert:") && !Screen.Contains("fade"));
        }
    }
}
