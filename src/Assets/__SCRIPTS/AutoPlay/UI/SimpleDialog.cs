/*
 * A reusable two-button dialog with an optional text field. Either Show method stores the two
 * callbacks and activates the panel. Each button handler then calls its callback with the field's
 * text and hides the panel.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.BattleSystem.AutoPlay.UI
{
    public class SimpleDialog : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI messageText;
        [SerializeField] private TextMeshProUGUI optionAText;
        [SerializeField] private TextMeshProUGUI optionBText;
        [SerializeField] private TMP_InputField inputField;

        private Action<string> onOptionA;
        private Action<string> onOptionB;

        public void ShowMessage(string message, string optionA, Action<string> onAClicked, string optionB, Action<string> onBClicked)
        {
            messageText.text = message;
            optionAText.text = optionA;
            optionBText.text = optionB;

            onOptionA = onAClicked;
            onOptionB = onBClicked;
            
            // The field is hidden by default, so ShowMessageWithInput must call ShowMessage first
            // and only then re-enable it.
            inputField.gameObject.SetActive(false);
            gameObject.SetActive(true);
        }
        
        public void ShowMessageWithInput(string message, string optionA, Action<string> onAClicked, string optionB, Action<string> onBClicked, string inputValue)
        {
            ShowMessage(message, optionA, onAClicked, optionB, onBClicked);
            
            inputField.gameObject.SetActive(true);
            inputField.text = inputValue;
        }

        public void OnOptionAClicked()
        {
            // The field's text is passed even when the field is hidden. Null callbacks are
            // allowed, as CheckResult relies on.
            onOptionA?.Invoke(inputField.text);
            
            // Only the clicked option's callback is cleared; the other one stays until the next
            // Show call replaces it.
            onOptionA = null;
            gameObject.SetActive(false);
        }

        public void OnOptionBClicked()
        {
            onOptionB?.Invoke(inputField.text);

            onOptionB = null;
            gameObject.SetActive(false);
        }
    }
}
