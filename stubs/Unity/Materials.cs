// Stand-in for Unity's Material, MeshRenderer and LineRenderer: nothing is drawn; the material a renderer is
// given and the points of a line are kept so that they can be read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<int, int> integers = new Dictionary<int, int>();

        /// <summary>Host part: a material asset of this name.</summary>
        public Material(string name) { this.name = name; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            foreach (KeyValuePair<int, int> pair in source.integers) integers[pair.Key] = pair.Value;
        }

        public Shader shader { get; set; }

        public void SetInteger(int nameID, int value) => integers[nameID] = value;
    }

    public class MeshRenderer : Renderer
    {
        public Material sharedMaterial { get; set; }
    }

    public class LineRenderer : Renderer
    {
        private List<Vector3> positions = new List<Vector3>();

        public Material material { get; set; }

        public int positionCount
        {
            get => positions.Count;
            set
            {
                while (positions.Count > value) positions.RemoveAt(positions.Count - 1);
                while (positions.Count < value) positions.Add(Vector3.zero);
            }
        }

        internal override void Cloned()
        {
            base.Cloned();
            positions = new List<Vector3>(positions);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }
}
