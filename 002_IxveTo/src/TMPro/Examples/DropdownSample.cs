using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace TMPro.Examples
{
    public class DropdownSample : MonoBehaviour
    {
        // Add these fields in the Inspector.

        [SerializeField]
        private TextMeshProUGUI text;

        [SerializeField]
        private TMP_Dropdown dropdownWithoutPlaceholder;

        [SerializeField]
        private TMP_Dropdown dropdownWithPlaceholder;

        // Method to capture the dropdown value and display in the console.
        public void OnButtonClick()
        {
            // Only the placeholder dropdown is checked. A value of -1 means nothing is selected,
            // and the error text is shown.
            text.text = dropdownWithPlaceholder.value > -1
                ? "Selected values:\n" + dropdownWithoutPlaceholder.value +" - " + dropdownWithPlaceholder.value
                : "Error: Please make a selection";
        }
    }
}
