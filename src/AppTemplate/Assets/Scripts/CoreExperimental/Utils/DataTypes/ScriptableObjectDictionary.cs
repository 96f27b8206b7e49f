/*
 * Abstract asset wrapping an in-memory Dictionary that Unity does not serialize. Add throws on a
 * duplicate key, Get throws for a missing key, and Remove ignores missing keys.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bowser.Experimental.SoundsCollider
{
    public abstract class ScriptableObjectDictionary<TKey, TValue> : ScriptableObject
    {
        private Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();

        public void Add(TKey key, TValue value) {
            values.Add(key, value);
        }
        
        public void Remove(TKey key) {
            values.Remove(key);
        }
        
        public TValue Get(TKey key) {
            return values[key];
        }
    }
}
