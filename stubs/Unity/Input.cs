// Stand-in for Unity's application state and legacy input (no mouse is connected here, so no button is ever
// pressed), and for the editor's gizmos (nothing is drawn).
namespace UnityEngine
{
    public static class Application
    {
        public static bool isFocused { get; set; } = true;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Input
    {
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
    }

    public static class Gizmos
    {
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
