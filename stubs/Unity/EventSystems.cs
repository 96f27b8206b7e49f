// Stand-in for Unity's UI input modules (UnityEngine.EventSystems): the standalone input module's pointer data
// for a mouse and for a pointer the project moves, pointer event data and ExecuteEvents. The scenes here have no
// UI raycasters, so a pointer never hits an object: presses, moves and drags reach nothing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        /// <summary>
        /// The event system is dropped here; Unity keeps it for the data's currentInputModule and
        /// selectedObject.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public enum FramePressState { Pressed, Released, PressedAndReleased, NotChanged }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }

        public void Reset() { }
    }

    public interface IEventSystemHandler { }

    public interface IScrollHandler : IEventSystemHandler
    {
        void OnScroll(PointerEventData eventData);
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IScrollHandler> scrollHandler { get; } = (handler, data) => handler.OnScroll((PointerEventData)data);

        /// <summary>The object itself or its nearest parent that has a component handling T.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root?.transform; t != null; t = t.parent)
            {
                // A component counts here even when it is disabled or on an inactive object; Unity
                // passes over a handler that is not active and enabled.
                if (t.GetComponent<T>() != null) return t.gameObject;
            }
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            GameObject handler = GetEventHandler<T>(root);
            if (handler != null)
            {
                // A handler that throws here stops the rest, and the exception reaches the caller;
                // Unity's ExecuteEvents catches it, logs it and goes on to the next handler.
                foreach (T target in handler.GetComponents<T>()) callbackFunction(target, eventData);
            }
            return handler;
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();

        protected EventSystem eventSystem => GetComponent<EventSystem>();

        public abstract void Process();

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (RaycastResult candidate in candidates)
            {
                if (candidate.gameObject != null) return candidate;
            }
            return new RaycastResult();
        }

        internal override void Cloned() => m_RaycastResultCache = new List<RaycastResult>();
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;
        public const int kMouseRightId = -2;
        public const int kMouseMiddleId = -3;

        private Dictionary<int, PointerEventData> pointerData = new Dictionary<int, PointerEventData>();

        public class MouseButtonEventData
        {
            public PointerEventData.FramePressState buttonState;
            public PointerEventData buttonData;
        }

        public class ButtonState
        {
            public PointerEventData.InputButton button;
            public MouseButtonEventData eventData = new MouseButtonEventData();
        }

        protected class MouseState
        {
            private readonly List<ButtonState> buttons = new List<ButtonState>();

            public ButtonState GetButtonState(PointerEventData.InputButton button)
            {
                ButtonState state = buttons.Find(b => b.button == button);
                if (state == null) buttons.Add(state = new ButtonState { button = button });
                return state;
            }

            public void SetButtonState(PointerEventData.InputButton button, PointerEventData.FramePressState stateForMouseButton, PointerEventData data)
            {
                ButtonState state = GetButtonState(button);
                state.eventData.buttonState = stateForMouseButton;
                state.eventData.buttonData = data;
            }
        }

        internal override void Cloned()
        {
            base.Cloned();
            pointerData = new Dictionary<int, PointerEventData>();
        }

        /// <summary>The pointer's data; true when it was made now.</summary>
        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (pointerData.TryGetValue(id, out data) || !create) return false;
            pointerData[id] = data = new PointerEventData(eventSystem);
            return true;
        }

        protected void CopyFromTo(PointerEventData from, PointerEventData to)
        {
            to.position = from.position;
            to.delta = from.delta;
            to.scrollDelta = from.scrollDelta;
            to.pointerCurrentRaycast = from.pointerCurrentRaycast;
        }

        protected PointerEventData.FramePressState StateForMouseButton(int buttonId)
        {
            bool pressed = Input.GetMouseButtonDown(buttonId), released = Input.GetMouseButtonUp(buttonId);
            if (pressed && released) return PointerEventData.FramePressState.PressedAndReleased;
            if (pressed) return PointerEventData.FramePressState.Pressed;
            return released ? PointerEventData.FramePressState.Released : PointerEventData.FramePressState.NotChanged;
        }

        /// <summary>No object is ever under the pointer here: there is nothing to enter, leave or drag.</summary>
        protected virtual void ProcessMove(PointerEventData pointerEvent) { }
        protected virtual void ProcessDrag(PointerEventData pointerEvent) { }
    }

    public class StandaloneInputModule : PointerInputModule
    {
        private readonly MouseState mouseState = new MouseState();

        /// <summary>
        /// Process handles only the mouse here; Unity's module also sends events to the selected
        /// object and handles touch input.
        /// </summary>
        public override void Process() => ProcessMouseEvent();

        /// <summary>The mouse pointer: no mouse is connected here, so it never presses.</summary>
        protected void ProcessMouseEvent()
        {
            // Only the position and the left button are filled in here; Unity also sets the delta,
            // the scroll delta and the button, raycasts under the pointer and fills the right and
            // middle buttons.
            GetPointerData(kMouseLeftId, out PointerEventData data, true);
            data.position = Input.mousePosition;
            mouseState.SetButtonState(PointerEventData.InputButton.Left, StateForMouseButton(0), data);
            ProcessMousePress(mouseState.GetButtonState(PointerEventData.InputButton.Left).eventData);
        }

        /// <summary>No object is ever under the pointer here: a press or release reaches nothing.</summary>
        protected void ProcessMousePress(MouseButtonEventData data) { }

        /// <summary>No object is selected to update, move or submit here.</summary>
        protected bool SendUpdateEventToSelectedObject() => false;
        protected bool SendMoveEventToSelectedObject() => false;
        protected bool SendSubmitEventToSelectedObject() => false;
    }
}
