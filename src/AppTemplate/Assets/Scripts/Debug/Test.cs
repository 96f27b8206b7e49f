/*
 * Registers two buttons under the General/Test path of an IDebugMenu, each with an empty action
 * and an empty string as the last argument.
 */
using Bowser.Experimental.Debug;
using UnityEngine;

namespace Bowser.Experimental.Debug
{
    public class Test
    {
        private IDebugMenu menu;

        private void TestMenu() {
            menu.AddButton("General/Test", "Button1", () =>
            {
                
            }, "");
            menu.AddButton("General/Test", "Button2", () =>
            {
                
            }, "");
        }

        public void AddDebugging() {
        }
    }
}
