/*
 * An EventSystem input module that drives Unity UI either from the mouse or from an XR pointer
 * whose screen position comes from a RaycastPointerData. Setup must run before Process does
 * anything. In XR mode it builds a left mouse button each frame at the pointer's last hit screen
 * position and raycasts the UI from there. It then feeds the result through the press, move, drag
 * and scroll handling inherited from StandaloneInputModule.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Bowser
{
    public class WorldRaycastInputModule : StandaloneInputModule
    {
        [Header("Input Settings")] 
        public string[] leftHandClickInputs;
        public string[] rightHandClickInputs;

        public enum InputType
        {
            None,
            Mouse,
            XR,
        }

        private bool isInitialized;
        private InputType inputType;
        private RaycastPointerData pointerData;

        public void Setup(InputType inputType, RaycastPointerData pointerData)
        {
            this.inputType = inputType;
            this.pointerData = pointerData;
            isInitialized = true;
        }

        /// <summary>
        /// Mouse input is processed only while the cursor is not locked. Navigation move and submit
        /// events are sent only if no earlier step used the frame, and move is tried before submit.
        /// </summary>
        public override void Process()
        {
            if (!isInitialized)
            {
                return;
            }

            if (!eventSystem.isFocused)
            {
                return;
            }
            
            bool usedEvent = SendUpdateEventToSelectedObject();

            if (inputType == InputType.Mouse && Cursor.lockState != CursorLockMode.Locked)
            {
                ProcessMouseEvent();
            }
            else if (inputType == InputType.XR)
            {
                ProcessXREvent();
            }

            if (eventSystem.sendNavigationEvents)
            {
                if (!usedEvent)
                    usedEvent |= SendMoveEventToSelectedObject();

                if (!usedEvent)
                    SendSubmitEventToSelectedObject();
            }
        }

        /// <summary>
        /// Only the left button state is used. Scroll is sent up the hierarchy from the object
        /// under the pointer to the nearest IScrollHandler, and only when the scroll delta is not
        /// zero.
        /// </summary>
        protected void ProcessXREvent()
        {
            MouseButtonEventData data = GetVrPointerEventData().GetButtonState(PointerEventData.InputButton.Left).eventData;
            ProcessMousePress(data);
            ProcessMove(data.buttonData);
            ProcessDrag(data.buttonData);

            if (!Mathf.Approximately(data.buttonData.scrollDelta.sqrMagnitude, 0.0f))
            {
                ExecuteEvents.ExecuteHierarchy<IScrollHandler>(
                    ExecuteEvents.GetEventHandler<IScrollHandler>(data.buttonData.pointerCurrentRaycast.gameObject), 
                    data.buttonData, 
                    ExecuteEvents.scrollHandler);
            }
        }

        /// <summary>
        /// On the first call the pointer data is created and placed at the hit position, so its
        /// first delta is zero rather than a jump from the origin. Later deltas are the move since
        /// the previous frame: a move from (100,50) to (110,50) gives (10,0).
        /// </summary>
        protected MouseState GetVrPointerEventData()
        {
            PointerEventData eventData;
            var created = GetPointerData(kMouseLeftId, out eventData, create: true);

            eventData.Reset();

            if (created)
            {
                eventData.position = pointerData.lastHitScreenPosition;
            }

            var recalcedPosForSS = pointerData.lastHitScreenPosition;

            eventData.delta = recalcedPosForSS - eventData.position;
            eventData.position = recalcedPosForSS;

            eventData.scrollDelta = GetScrollInput();

            eventData.button = PointerEventData.InputButton.Left;
            // FindFirstRaycast takes the first valid hit from the sorted results, and the shared
            // cache is cleared so the next raycast starts empty.
            eventSystem.RaycastAll(eventData, m_RaycastResultCache);
            var raycast = FindFirstRaycast(m_RaycastResultCache);
            eventData.pointerCurrentRaycast = raycast;
            m_RaycastResultCache.Clear();

            // copy the apropriate data into right and middle slots
            PointerEventData rightData;
            GetPointerData(kMouseRightId, out rightData, create: true);
            CopyFromTo(eventData, rightData);
            rightData.button = PointerEventData.InputButton.Right;

            PointerEventData middleData;
            GetPointerData(kMouseMiddleId, out middleData, create: true);
            CopyFromTo(eventData, middleData);
            middleData.button = PointerEventData.InputButton.Middle;

            // The right and middle slots copy the left pointer's position and raycast but read
            // mouse buttons 1 and 2. The left press state comes from GetFrameInputState.
            mouseState.SetButtonState(PointerEventData.InputButton.Left, GetFrameInputState(), eventData);
            mouseState.SetButtonState(PointerEventData.InputButton.Right, StateForMouseButton(1), rightData);
            mouseState.SetButtonState(PointerEventData.InputButton.Middle, StateForMouseButton(2), middleData);

            return mouseState;
        }
        /// <summary>
        /// Reused every frame, because GetVrPointerEventData overwrites its three button states
        /// before returning it.
        /// </summary>
        private readonly MouseState mouseState = new MouseState();

        private PointerEventData.FramePressState GetFrameInputState()
        {
            if (inputType == InputType.Mouse)
            {
                return StateForMouseButton(0);
            }
            
            return StateForVrButton();
        }

        /// <summary>
        /// Maps this frame's down and up signals to a press state, and both in the same frame give
        /// PressedAndReleased.
        /// </summary>
        private PointerEventData.FramePressState StateForVrButton()
        {
            bool pressed = GetActiveUiInteractionDown();
            bool released = GetActiveUiInteractionUp();
            if (pressed && released)
                return PointerEventData.FramePressState.PressedAndReleased;
            if (pressed)
                return PointerEventData.FramePressState.Pressed;
            if (released)
                return PointerEventData.FramePressState.Released;
            return PointerEventData.FramePressState.NotChanged;
        }
        
        private bool GetActiveUiInteractionDown()
        {
            return false;
        }

        private bool GetActiveUiInteractionUp()
        {
            return false;
        }
    	
        private Vector2 GetScrollInput()
        {
            return Vector2.zero;
        }
    }
}
