// Stand-in for UnityEngine.Events, UnityEngine.UI and TMPro: controls whose events really invoke their
// listeners, and text components that hold their text. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (UnityAction l in listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> l in listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine
{
    public class RectTransform : Transform { }

    public enum StereoTargetEyeMask { None, Left, Right, Both }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        /// <summary>
        /// Both properties are read-only after construction in this stub, unlike Unity's Ray, whose
        /// origin and direction can be set.
        /// </summary>
        public Vector3 origin { get; }
        public Vector3 direction { get; }
    }

    /// <summary>A pinhole camera looking along its forward, onto a screen of pixelWidth × pixelHeight pixels.</summary>
    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.CompareTag("MainCamera"));

        public float fieldOfView { get; set; } = 60;
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
        /// <summary>
        /// The screen size is fixed at 1920 × 1080 here, whatever the display, while Unity reports
        /// the size of the camera's pixel rect.
        /// </summary>
        public int pixelWidth => 1920;
        public int pixelHeight => 1080;

        private float FocalLength => pixelHeight / 2f / (float)System.Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Ray ScreenPointToRay(Vector3 position) => new Ray(transform.position,
            transform.TransformDirection(new Vector3(position.x - pixelWidth / 2f, position.y - pixelHeight / 2f, FocalLength)));

        /// <summary>Screen pixels of a world point; z is its distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (local.z == 0) return new Vector3(pixelWidth / 2f, pixelHeight / 2f, 0);
            return new Vector3(pixelWidth / 2f + local.x / local.z * FocalLength, pixelHeight / 2f + local.y / local.z * FocalLength, local.z);
        }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
    }

    /// <summary>Each frame it has its input module process the input; raycasts over the UI find what its raycasters hit.</summary>
    public class EventSystem : UIBehaviour
    {
        public GameObject currentSelectedGameObject { get; set; }
        public bool isFocused => Application.isFocused;
        public bool sendNavigationEvents { get; set; } = true;

        /// <summary>The hits of the scene's raycasters, nearest first (there are no graphic or physics raycasters here).</summary>
        public void RaycastAll(PointerEventData eventDataCurrentPosition, System.Collections.Generic.List<RaycastResult> raycastResults) => raycastResults.Clear();

        private void Update() => GetComponent<BaseInputModule>()?.Process();
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public struct ColorBlock
    {
        public Color normalColor;
    }

    public class Selectable : UIBehaviour
    {
        public ColorBlock colors { get; set; }
    }

    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// The stub only stores the value: setting it scrolls no content, unlike Unity, where the
        /// getter and setter follow the content's position.
        /// </summary>
        public float verticalNormalizedPosition { get; set; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>Listeners added at run time are not copied by Instantiate.</summary>
        internal override void Cloned() => onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        private bool on;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        internal override void Cloned() => onValueChanged = new ToggleEvent();
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Graphic : UIBehaviour
    {
        private static readonly Material defaultMaterial = new Material("Default UI Material");
        private Material customMaterial;

        public Color color { get; set; } = Color.white;
        public Material material { get => customMaterial ?? defaultMaterial; set => customMaterial = value; }
        /// <summary>
        /// The stub returns material unchanged, while Unity first passes it through the object's
        /// IMaterialModifier components, such as Mask.
        /// </summary>
        public Material materialForRendering => material;
    }

    public class Text : Graphic
    {
        public string text { get; set; }
    }
}

namespace TMPro
{
    using System.Collections.Generic;
    using UnityEngine.UI;

    public class TMP_Text : Graphic
    {
        public virtual string text { get; set; }
        public float alpha { get => color.a; set => color = new UnityEngine.Color(color.r, color.g, color.b, value); }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public string text { get; set; } = string.Empty;
        /// <summary>
        /// The body is empty, so there is no caret to move; Unity moves the caret to the end and
        /// extends the selection when shift is true.
        /// </summary>
        public void MoveTextEnd(bool shift) { }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEngine.Events.UnityEvent<int> { }
        private List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        internal override void Cloned()
        {
            options = new List<OptionData>(options);
            onValueChanged = new DropdownEvent();
        }
        public void ClearOptions() => options.Clear();
        public void AddOptions(List<OptionData> newOptions) => options.AddRange(newOptions);
    }
    public class TextMeshPro : TMP_Text { }
}
