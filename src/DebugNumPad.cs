/*
 * Types digits into whichever TMP_InputField the EventSystem last selected. Tick watches the
 * selection, remembers a newly selected input field and shows the pad. The digit, backspace and
 * clear buttons then edit that field's text. Hide forgets the field and hides the pad, and the pad
 * starts hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace Bowser
{
    /// <summary>
    /// NumPad controller that works integrated with a debug menu made for VR.
    /// </summary>
    public class DebugNumPad
    {
        private readonly DebugNumPadData data;
        
        private GameObject SelectedGameObject;
        private TMP_InputField selectedInputField;
        private bool vrEnabled;
        public DebugNumPad(DebugNumPadData data, Camera camera, bool vrEnabled)
        {
            this.data = data;
            this.vrEnabled = vrEnabled;

            data.canvas.worldCamera = camera;
            
            // Add number button listeners
            for (int i = 0; i < data.numberButtons.Length; i++)
            {
                // Copies the loop index so each listener keeps its own value. Button i appends the
                // digit i, so the array order sets which digit each button types.
                int number = i;
                data.numberButtons[i].onClick.AddListener(() => OnNumberPressed(number));
            }

            // Add control button listeners
            data.backSpace.onClick.AddListener(Backspace);
            data.Clear.onClick.AddListener(Clear);

            data.gameObject.SetActive(false);
        }

        public void Tick()
        {
            // Without VR, Tick does nothing, so no field is ever picked and the pad stays hidden.
            if (!vrEnabled)
            {
                return;
            }
            
            // Acts only when the selection changes. Selecting something that is not an input field
            // leaves the pad open and keeps the previous field as the target.
            if(data.eventSystem.currentSelectedGameObject != SelectedGameObject)
            {
                SelectedGameObject = data.eventSystem.currentSelectedGameObject;
            
                if (SelectedGameObject != null)
                {
                     
                    TMP_InputField inputField = SelectedGameObject.GetComponent<TMP_InputField>();
                    if(inputField != null)
                    {
                        selectedInputField = inputField;
                        data.gameObject.SetActive(true);
                    }
                }
            }
        }

        public void Hide()
        {
            selectedInputField = null;
            if (data != null)
            {
                data.gameObject.SetActive(false);
            }
        }

        private void OnNumberPressed(int number)
        {
            if (selectedInputField != null)
            {
                selectedInputField.text += number.ToString();
                // Keeps the caret at the end of the text after each digit.
                selectedInputField.MoveTextEnd(true);
            }
        }

        private void Clear()
        {
            if (selectedInputField != null)
            {
                selectedInputField.text = string.Empty;
            }
        }

        private void Backspace()
        {
            // Removes the last character whatever the caret position. An empty field is left
            // alone.
            if (selectedInputField != null && selectedInputField.text.Length > 0)
            {
                selectedInputField.text =
                    selectedInputField.text.Substring(0, selectedInputField.text.Length - 1);
            }
        }
    }
}
