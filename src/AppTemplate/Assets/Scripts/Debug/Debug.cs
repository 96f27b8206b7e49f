/*
 * Debug UI hooks marked Conditional on DEVELOPMENT_BUILD, so the compiler drops every call to them
 * when that symbol is not defined.
 */
using UnityEngine;

namespace Bowser.Experimental.Debug
{
    public class Debug
    {
        [System.Diagnostics.Conditional("DEVELOPMENT_BUILD")]
        public void AddUI<T>(T obj) {
            obj.GetHashCode();
        }

        [System.Diagnostics.Conditional("DEVELOPMENT_BUILD")]
        public void RemoveUI<T>(T obj) {
        }
    }
}
