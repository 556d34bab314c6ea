// Stand-in for UnityEngine.Material (Unity engine): shader properties kept by name (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        internal Renderer owner;

        internal Material() { name = "Material"; }
        public Material(Material source)
        {
            if (source == null) { name = "Material"; return; }
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        public void SetFloat(string name, float value) { properties[name] = value; }
        public float GetFloat(string name) => properties.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetInt(string name, int value) { properties[name] = (float)value; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
    }
}
