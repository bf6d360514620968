/*
 * Turns this object to face its target every frame. Outside spectator mode, Start waits until the
 * end of the first frame and then asks CarFinder.GetMyCar once per frame until a car is returned.
 * SetTarget can replace the target at any time.
 */
using UnityEngine;
using System.Collections;

namespace IxveTo
{
    public class TrackCamera : MonoBehaviour
    {
        public GameObject target;

        IEnumerator Start()
        {

            // 🟢 Wait 1 frame so Instantiation completes
            yield return new WaitForEndOfFrame();

            // If the session manager is missing or this is a spectator session, no search runs and
            // the target comes only from SetTarget.
            if (GameSessionManager.Instance != null && GameSessionManager.Instance.isSpectator == false)
            {
                while (target == null)
                {
                    target = CarFinder.GetMyCar();
                    yield return null;
                }
            }
        }
        public void SetTarget(GameObject newTarget)
        {
            target = newTarget;
        }

        void Update()
        {
            if (target != null)
            {
                transform.LookAt(target.transform.position);
            }
        }
    }
}
