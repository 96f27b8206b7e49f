// Stand-in for UnityEngine.Physics: the layer collision matrix.
namespace UnityEngine
{
    public static class Physics
    {
        private static bool[,] ignoredLayerCollisions = new bool[32, 32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignoredLayerCollisions[layer1, layer2] = ignore;
            ignoredLayerCollisions[layer2, layer1] = ignore;
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignoredLayerCollisions[layer1, layer2];

        internal static void Reset() => ignoredLayerCollisions = new bool[32, 32];
    }
}
