// Stand-in for Unity's GPU side: shaders, meshes, matrices and Graphics.DrawMesh, and the profiler's memory
// figures (from the .NET garbage collector). Nothing is drawn: the draw calls are recorded for the host part.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly List<string> propertyNames = new List<string>();

        /// <summary>Host part: a shader of this name that the device does or does not support.</summary>
        public Shader(string name, bool isSupported = true)
        {
            this.name = name;
            this.isSupported = isSupported;
        }

        public bool isSupported { get; }

        /// <summary>The same number for the same property name, for the whole run.</summary>
        public static int PropertyToID(string name)
        {
            int id = propertyNames.IndexOf(name);
            if (id < 0)
            {
                id = propertyNames.Count;
                propertyNames.Add(name);
            }
            return id;
        }

        internal static string NameOf(int id) => propertyNames[id];
    }

    public class Mesh : Object { }

    public struct Matrix4x4
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new Matrix4x4 { position = pos, rotation = q, scale = s };
    }

    public static class Graphics
    {
        /// <summary>Host side: the DrawMesh calls, in order.</summary>
        public static readonly List<(Mesh mesh, Matrix4x4 matrix, Material material, Rendering.ShadowCastingMode castShadows, bool receiveShadows)> Drawn =
            new List<(Mesh, Matrix4x4, Material, Rendering.ShadowCastingMode, bool)>();

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex,
            MaterialPropertyBlock properties, Rendering.ShadowCastingMode castShadows, bool receiveShadows) =>
            Drawn.Add((mesh, matrix, material, castShadows, receiveShadows));
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetTotalReservedMemoryLong() => Math.Max(GC.GetGCMemoryInfo().HeapSizeBytes, GetTotalAllocatedMemoryLong());
        public static long GetTotalUnusedReservedMemoryLong() => GetTotalReservedMemoryLong() - GetTotalAllocatedMemoryLong();
        /// <summary>Nothing is drawn here, so no memory is held for the graphics driver.</summary>
        public static long GetAllocatedMemoryForGraphicsDriver() => 0;
    }
}
