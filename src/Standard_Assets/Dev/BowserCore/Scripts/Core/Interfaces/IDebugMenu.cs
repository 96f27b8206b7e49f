/*
 * Adds a button with a click handler under a debug menu tab path.
 */
using System;

namespace Bowser.Experimental.Debug
{
    public interface IDebugMenu
    {
        void AddButton(string tabPath, string buttonText, Action onClick, string creatorId = "");
    }
}
