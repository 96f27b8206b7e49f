// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (messages are called by Engine's frame loop).
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        private GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner?.name; set { if (owner != null) owner.name = value; } }

        internal void Attach(GameObject go) => owner = go;

        /// <summary>Called on a copy made by Instantiate: a component that holds state in objects gives the copy its own.</summary>
        internal virtual void Cloned() { }

        internal Component CloneFor(GameObject go)
        {
            // The copy here takes every field of the original, private and unserialized ones
            // included, and shares whatever objects they reference; Unity's Instantiate copies
            // only serialized fields, gives the copy its own lists and arrays, and leaves other
            // fields as the constructor set them.
            Component copy = (Component)MemberwiseClone();
            copy.destroyed = false;
            typeof(Object).GetField("instanceId", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(copy, Engine.NextCloneId());
            copy.owner = go;
            copy.Cloned();
            go.components.Add(copy);
            if (copy is MonoBehaviour mb) mb.ResetLifecycle();
            return copy;
        }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        private bool enabledState = true;
        public bool enabled
        {
            get => enabledState;
            set
            {
                if (enabledState == value) return;
                enabledState = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy) Engine.EnabledChanged(mb, value);
            }
        }
        public bool isActiveAndEnabled => enabledState && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool enabledCalled;

        internal void ResetLifecycle() { awoken = false; started = false; enabledCalled = false; }

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(routine);
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float waitUntil;
        internal bool done;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
