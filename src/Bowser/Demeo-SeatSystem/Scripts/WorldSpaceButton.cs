using System;
using UnityEngine.UI;

namespace Bowser.Interaction
{
    /// <summary>
    /// A button on a world-space canvas that tells its listeners which button was clicked.
    /// </summary>
    public class WorldSpaceButton : Button
    {
        public event Action<WorldSpaceButton> OnClicked;

        protected override void Awake()
        {
            base.Awake();
            // Added once per instance after the base setup. Passing this lets one handler tell
            // buttons apart.
            onClick.AddListener(() => OnClicked?.Invoke(this));
        }
    }
}
