using System.Collections;
using TMPro;
using UnityEngine;

namespace IxveTo
{
    /// <summary>
    /// The start countdown, shown in the text under this object: after one step it counts
    /// countFrom down to 1, one step each, and then shows GO, so with the defaults GO comes 11
    /// steps after StartCounter, when Race_Manager lets the clutches go. Steps are stepSeconds
    /// long times timeScale, which Race_Manager sets to the race's time scale so the countdown
    /// keeps its real length when the race runs slowed.
    /// </summary>
    public class Start_Counter : MonoBehaviour
    {
        public float timeScale = 1f;
        public int countFrom = 10;
        public float stepSeconds = 1f;
        public float goShownSeconds = 1f;

        TextMeshProUGUI counterText;

        void Awake()
        {
            counterText = GetComponentInChildren<TextMeshProUGUI>(true);
        }

        public void StartCounter()
        {
            StopAllCoroutines();
            StartCoroutine(Counting());
        }

        IEnumerator Counting()
        {
            WaitForSeconds step = new WaitForSeconds(stepSeconds * timeScale);
            Show("");
            yield return step;

            for (int count = countFrom; count >= 1; count--)
            {
                Show(count.ToString());
                yield return step;
            }

            Show("GO");
            yield return new WaitForSeconds(goShownSeconds * timeScale);
            Show("");
        }

        void Show(string text)
        {
            if (counterText == null) return;
            counterText.gameObject.SetActive(!string.IsNullOrEmpty(text));
            counterText.text = text;
        }
    }
}
