/*
 * Gives the car a new random top speed on a fixed period for as long as the object lives. Start
 * runs as a coroutine: it sets a speed between speedMin and speedMax right away, then repeats
 * after each delayInterval seconds. Each value is written to both maxSpeed and originalMaxSpeed of
 * the EasyCarController on the same object.
 */
using System.Collections;
using System.Collections.Generic;



namespace IxveTo
{
    public class Random_Car_Speed : UnityEngine.MonoBehaviour
    {
        public float delayInterval = 5f; // Delay before changing speed
        public float speedMin = 40f; // Minimum speed value
        public float speedMax = 110f; // Maximum speed value
        private System.Collections.IEnumerator Start()
        {
            EasyCarController controller = GetComponent<EasyCarController>();
            // The wait object is created once from delayInterval as read at start, so changing
            // delayInterval later does not change the period.
            var wait = new UnityEngine.WaitForSeconds(delayInterval);
            while (true)
            {
                // Without a controller the loop keeps running but changes nothing.
                if (controller != null)
                {
                    float randomSpeed = UnityEngine.Random.Range(speedMin, speedMax);
                    controller.maxSpeed = randomSpeed;
                    controller.originalMaxSpeed = randomSpeed;
                }
                yield return wait;
            }
        }
    }
}
