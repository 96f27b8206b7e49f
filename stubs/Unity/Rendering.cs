// Stand-in for Unity's renderers and material property blocks: nothing is drawn; the values a script
// sets on a renderer are kept so that they can be read back, by name or by Shader.PropertyToID's id.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private MaterialPropertyBlock properties = new MaterialPropertyBlock();
        public bool enabled { get; set; } = true;
        /// <summary>Nothing is drawn: a renderer counts as seen while it is enabled on an active object.</summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;

        internal override void Cloned()
        {
            MaterialPropertyBlock copy = new MaterialPropertyBlock();
            copy.CopyFrom(properties);
            properties = copy;
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(properties);
        public void SetPropertyBlock(MaterialPropertyBlock source) => properties.CopyFrom(source);
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetColor(string name, Color value) => values[name] = value;
        public Color GetColor(string name) => values.TryGetValue(name, out object v) && v is Color c ? c : default;
        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out object v) && v is float f ? f : 0;
        public void SetInt(string name, int value) => values[name] = value;
        public int GetInt(string name) => values.TryGetValue(name, out object v) && v is int i ? i : 0;

        public void SetFloat(int nameID, float value) => SetFloat(Shader.NameOf(nameID), value);
        public float GetFloat(int nameID) => GetFloat(Shader.NameOf(nameID));

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            foreach (KeyValuePair<string, object> pair in other.values) values[pair.Key] = pair.Value;
        }
    }
}
