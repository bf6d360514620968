using System.Collections;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Animates a gantry of lights per a real starting sequence: all bulbs off, then
    /// bulbs illuminate red from left to right one at a time (steady red), hold for a
    /// random time, then switch to green. Bulbs are swapped between off / red / green
    /// materials by replacing the slot's material.
    /// </summary>
    public class DorrilixStartLightController : MonoBehaviour
    {
        [Header("Sequence")]
        [Tooltip("Run the start sequence automatically when the scene starts playing.")]
        public bool runOnStart = true;
        [Tooltip("Seconds between each red light illuminating.")]
        public float redStepSeconds = 1f;
        [Tooltip("Shortest random hold on all-red before going green.")]
        public float minHoldSeconds = 1f;
        [Tooltip("Longest random hold on all-red before going green.")]
        public float maxHoldSeconds = 3f;
        [Tooltip("How long the green lights stay lit before fading off.")]
        public float greenSeconds = 3f;

        [Header("Bulbs")]
        [Tooltip("The five gantry bulb renderers, left to right.")]
        public Renderer[] bulbs;
        [Tooltip("Material shown while a light is off / unlit.")]
        public Material offMaterial;
        [Tooltip("Emissive red material for the countdown.")]
        public Material redMaterial;
        [Tooltip("Emissive green material for 'go'.")]
        public Material greenMaterial;

        [Header("Car Hold")]
        [Tooltip("Hold the car on the grid until the lights go green (auto-releases on green).")]
        public bool holdCarUntilGreen = false;
        [Tooltip("The car to hold. Found automatically if left empty.")]
        public DorrilixKeyboardCarController car;

        bool _running;

        void Start()
        {
            if (car == null) car = FindAnyObjectByType<DorrilixKeyboardCarController>();
            // Bulbs start unlit even when runOnStart is off.
            SetAll(offMaterial);
            if (runOnStart) BeginSequence();
        }

        /// <summary>Start (or restart) the starting-light sequence.</summary>
        public void BeginSequence()
        {
            // Restarting stops every coroutine on this component, not just the sequence.
            if (_running) StopAllCoroutines();
            StartCoroutine(RunSequence());
        }

        IEnumerator RunSequence()
        {
            _running = true;

            // The car is released on green whenever it is set, even if this hold was off.
            if (holdCarUntilGreen && car != null) car.controlEnabled = false;

            // Lights off.
            SetAll(offMaterial);
            // With 5 bulbs and 1 s steps: first red at 1 s, all red at 5 s, hold starts at 6 s,
            // and green comes 1 to 3 s later.
            yield return new WaitForSeconds(redStepSeconds);

            // Red lights up one by one, left to right.
            int count = bulbs != null ? bulbs.Length : 0;
            for (int i = 0; i < count; i++)
            {
                SetBulb(i, redMaterial);
                yield return new WaitForSeconds(redStepSeconds);
            }

            // Hold on full red for a random time.
            float hold = Random.Range(Mathf.Min(minHoldSeconds, maxHoldSeconds), Mathf.Max(minHoldSeconds, maxHoldSeconds));
            yield return new WaitForSeconds(hold);

            // Go!
            SetAll(greenMaterial);
            if (car != null) car.controlEnabled = true;

            // There is a 0.1 s floor, so green is always visible briefly before the bulbs go off.
            yield return new WaitForSeconds(Mathf.Max(0.1f, greenSeconds));
            SetAll(offMaterial);
            _running = false;
        }

        void SetAll(Material mat)
        {
            if (bulbs == null) return;
            for (int i = 0; i < bulbs.Length; i++) SetBulb(i, mat);
        }

        void SetBulb(int index, Material mat)
        {
            // A null material leaves the bulb as it is, so an unassigned off, red or green
            // material skips that phase visually.
            if (mat == null || bulbs == null || index < 0 || index >= bulbs.Length || bulbs[index] == null)
                return;
            // Assigning sharedMaterial swaps the asset on the renderer without creating a
            // per-instance material copy.
            bulbs[index].sharedMaterial = mat;
        }
    }
}
