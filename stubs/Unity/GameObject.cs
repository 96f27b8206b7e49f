// Stand-in for UnityEngine.GameObject: components, active state, layer, tag, hierarchy cloning, primitives.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType { Cylinder = 2 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelfState = true;
        internal bool dontDestroyOnLoad;
        internal int sceneHandle;

        public int layer { get; set; }
        /// <summary>
        /// Any string can be set as the tag here; Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfState;
        public bool CompareTag(string value) => tag == value;
        public bool activeInHierarchy => !destroyed && activeSelfState && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public SceneManagement.Scene scene => new SceneManagement.Scene(sceneHandle);

        public GameObject() : this("New Game Object") { }

        /// <summary>With RectTransform among the components, that is the object's transform (as for UI objects).</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.Attach(this);
            this.components.Add(transform);
            sceneHandle = SceneManagement.SceneManager.ActiveHandle;
            Engine.Register(this);
            foreach (Type t in components) if (t != typeof(RectTransform)) AddComponent(t);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // RequireComponent is not honoured here; Unity also adds the components that the type
            // requires.
            Component component = (Component)Activator.CreateInstance(type);
            component.Attach(this);
            components.Add(component);
            if (component is MonoBehaviour mb) Engine.Added(mb);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.ComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.ComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.ComponentInParent<T>();

        public void SetActive(bool value)
        {
            if (activeSelfState == value) return;
            bool wasActive = activeInHierarchy;
            activeSelfState = value;
            if (wasActive != activeInHierarchy) Engine.ActiveChanged(this, activeInHierarchy);
        }

        /// <summary>A cylinder 2 high, 1 across, with its mesh renderer and (as in Unity) a capsule collider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // No MeshFilter is added here, unlike Unity's primitive, which carries one holding the
            // cylinder mesh.
            GameObject primitive = new GameObject(type.ToString());
            primitive.AddComponent<MeshRenderer>();
            primitive.AddComponent<CapsuleCollider>();
            return primitive;
        }

        public static GameObject Find(string name) => Engine.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        internal GameObject CloneHierarchy(Dictionary<object, object> map)
        {
            GameObject clone = new GameObject(name, transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]) { layer = layer, tag = tag, activeSelfState = activeSelfState };
            map[this] = clone;
            map[transform] = clone.transform;
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localRotation = transform.localRotation;
            clone.transform.localScale = transform.localScale;
            foreach (Component c in components)
            {
                if (c is Transform) continue;
                Component copy = c.CloneFor(clone);
                map[c] = copy;
            }
            foreach (Transform child in transform.Children)
            {
                GameObject childClone = child.gameObject.CloneHierarchy(map);
                childClone.transform.SetParent(clone.transform, false);
            }
            return clone;
        }
    }
}
