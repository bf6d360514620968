using System.Collections;
using TMPro;
using UnityEngine;

namespace IxveTo
{
    /// <summary>
    /// The start countdown: after one step it counts countFrom down to 1, one step each, and then
    /// shows GO, so with the defaults GO comes 11 steps after StartCounter, when Race_Manager
    /// lets the clutches go. Steps are stepSeconds long times timeScale, which Race_Manager sets to
    /// the race's time scale so the countdown keeps its real length when the race runs slowed.
    /// </summary>
    public class Start_Counter : MonoBehaviour
    {
        public float timeScale = 1f;
        public int countFrom = 10;
        public float stepSeconds = 1f;
        public float goShownSeconds = 1f;

        public TextMeshProUGUI counterText;
        public AudioSource countSound;
        public AudioSource goSound;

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
                if (countSound != null) countSound.Play();
                yield return step;
            }

            Show("GO");
            if (goSound != null) goSound.Play();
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
