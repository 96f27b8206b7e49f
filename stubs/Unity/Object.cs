// Stand-in for UnityEngine.Object: names, Unity's "destroyed object == null", Instantiate (clones a
// GameObject hierarchy, copying what Unity serializes and re-pointing references inside it) and Destroy
// (deferred to the end of the frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's Object base: a destroyed object compares equal to null, Destroy is queued
    /// through Engine, and Instantiate clones a GameObject hierarchy, then copies each script's
    /// serialized fields into the clone and re-points references to cloned objects through the
    /// original-to-clone map.
    /// </summary>
    public class Object
    {
        private static int nextInstanceId = 1;
        private readonly int instanceId = nextInstanceId++;
        private string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => $"{name} ({GetType().Name})";

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => instanceId;

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj == null) return;
            Engine.QueueDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.dontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Engine.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) return g;
                T c = go.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in Engine.AllGameObjects())
            {
                if (go.activeInHierarchy) found.AddRange(go.GetComponents<T>());
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent);
        /// <summary>
        /// The worldPositionStays argument is ignored and the clone is parented keeping its local
        /// position and rotation, whereas Unity, when it is true, keeps the clone's world position
        /// and rotation.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = (T)Clone(original, null);
            TransformOf(clone)?.SetPositionAndRotation(position, rotation);
            return clone;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T clone = (T)Clone(original, parent);
            TransformOf(clone)?.SetPositionAndRotation(position, rotation);
            return clone;
        }
        public static Object Instantiate(Object original) => Clone(original, null);

        private static Transform TransformOf(Object o) => (o as GameObject)?.transform ?? (o as Component)?.transform;

        private static Object Clone(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                // A ScriptableObject is copied memberwise, so its reference fields, such as lists
                // and arrays, stay shared with the original, whereas Unity copies serialized
                // fields into new instances for the clone.
                ScriptableObject copy = (ScriptableObject)so.MemberwiseClone();
                copy.ResetIdentity();
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = source.CloneHierarchy(map);
            clone.name = source.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Value is Component c && !(c is Transform)) RepointFields(pair.Key, c, map);
            }
            if (parent != null) clone.transform.SetParent(parent, false);
            Engine.AwakeHierarchy(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        private void ResetIdentity()
        {
            typeof(Object).GetField(nameof(instanceId), BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, nextInstanceId++);
        }

        /// <summary>
        /// Fields of the project's scripts are copied as Unity serializes them: serialized fields deeply (references
        /// into the cloned hierarchy re-pointed), the others as a new instance initializes them. The stand-ins'
        /// own components keep their copied state, with their references re-pointed.
        /// </summary>
        private static void RepointFields(object original, object target, Dictionary<object, object> map)
        {
            object fresh = null;
            for (Type t = target.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                bool script = t.Assembly != typeof(Object).Assembly;
                if (script && fresh == null) fresh = Activator.CreateInstance(target.GetType(), true);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (script)
                    {
                        f.SetValue(target, IsSerialized(f) ? SerializedCopy(f.GetValue(original), map) : f.GetValue(fresh));
                        continue;
                    }
                    object value = f.GetValue(target);
                    if (value == null) continue;
                    if (value is Object o)
                    {
                        if (map.TryGetValue(o, out object mapped)) f.SetValue(target, mapped);
                    }
                    else if (value is Array array && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                    {
                        Array copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                        {
                            if (copy.GetValue(i) is object item && map.TryGetValue(item, out object mappedItem)) copy.SetValue(mappedItem, i);
                        }
                        f.SetValue(target, copy);
                    }
                    else if (value is IList list && f.FieldType.IsGenericType && typeof(Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))
                    {
                        IList copy = (IList)Activator.CreateInstance(f.FieldType);
                        foreach (object item in list) copy.Add(item != null && map.TryGetValue(item, out object mappedItem) ? mappedItem : item);
                        f.SetValue(target, copy);
                    }
                }
            }
        }

        private static bool IsSerialized(FieldInfo f) =>
            (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly && IsSerializable(f.FieldType);

        private static bool IsSerializable(Type t)
        {
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsDefined(typeof(SerializableAttribute)) && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t));
        }

        /// <summary>A serialized value as the clone gets it: objects of the hierarchy re-pointed, arrays, lists and serializable classes copied.</summary>
        private static object SerializedCopy(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case Array array:
                    Array arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++) arrayCopy.SetValue(SerializedCopy(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list:
                    IList listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) listCopy.Add(SerializedCopy(item, map));
                    return listCopy;
            }
            Type type = value.GetType();
            if (type.IsValueType || type == typeof(string)) return value;
            object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f)) f.SetValue(copy, SerializedCopy(f.GetValue(value), map));
                }
            }
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            T instance = new T();
            instance.name = typeof(T).Name;
            return instance;
        }
    }
}
