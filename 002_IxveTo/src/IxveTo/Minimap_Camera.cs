using UnityEngine;

namespace IxveTo
{
    /// <summary>
    /// The small map's camera: it hangs height above its target looking straight down and, when
    /// rotateWithTarget is set, turns with the target so the car always points up the map.
    /// Without a target it follows the local car as soon as there is one.
    /// </summary>
    public class Minimap_Camera : MonoBehaviour
    {
        Transform target;
        public float height = 120f;
        public bool rotateWithTarget = true;

        public void SetTarget(Transform newTarget)
        {
            target = newTarget;
        }

        void LateUpdate()
        {
            if (target == null)
            {
                if (GameSessionManager.Instance != null && GameSessionManager.Instance.isSpectator) return;
                GameObject myCar = CarFinder.GetMyCar();
                if (myCar == null) return;
                target = myCar.transform;
            }

            transform.position = target.position + Vector3.up * height;
            float yaw = rotateWithTarget ? target.eulerAngles.y : 0f;
            transform.rotation = Quaternion.Euler(90f, yaw, 0f);
        }
    }
}
