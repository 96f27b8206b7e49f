/*
 * Records that a scene load was requested instead of loading one.
 */
namespace Bowser {
    public class MockEntrypointLoader : EntrypointLoader {
        public bool loadSceneCalled = false;
        protected override void LoadScene() {
            loadSceneCalled = true;
        }
    }
}
