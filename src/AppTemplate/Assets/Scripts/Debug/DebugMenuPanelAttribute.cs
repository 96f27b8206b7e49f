/*
 * Attribute that takes a menu path, which its constructor does not store.
 */
using System;
using UnityEngine;

namespace Bowser.Experimental.Debug
{
    public class DebugMenuPanelAttribute : Attribute
    {
        public DebugMenuPanelAttribute(string path) {
            
        }
    }
}
