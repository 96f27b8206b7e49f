// Stand-in for Photon's ExitGames.Client.Photon.Hashtable (the property table) and ConnectionProtocol.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        /// <summary>The value for a key, or null when the key is missing (as Photon's Hashtable does).</summary>
        public new object this[object key]
        {
            get => TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }

        /// <summary>A copy as it would arrive over the wire: arrays and nested tables are copied too.</summary>
        internal Hashtable Copy()
        {
            Hashtable copy = new Hashtable();
            foreach (KeyValuePair<object, object> pair in this) copy.Add(pair.Key, CopyValue(pair.Value));
            return copy;
        }

        /// <summary>Merges changed properties in; a null value removes its key.</summary>
        internal void Merge(Hashtable changes)
        {
            foreach (KeyValuePair<object, object> pair in changes)
            {
                if (pair.Value == null) Remove(pair.Key);
                else base[pair.Key] = CopyValue(pair.Value);
            }
        }

        private static object CopyValue(object value) => value is Hashtable table ? table.Copy() : value is Array array ? array.Clone() : value;
    }

    public enum ConnectionProtocol : byte { Udp = 0 }
}
