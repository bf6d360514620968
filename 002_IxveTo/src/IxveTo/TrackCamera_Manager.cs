using System.Collections.Generic;
using UnityEngine;

namespace IxveTo
{
    /// <summary>
    /// The trackside cameras (TrackCamera children). Given a target, it keeps the camera nearest to
    /// that target as currentCamera and points it at the target; the chase camera's track mode
    /// sits at currentCamera. With no trackside camera, this object itself is the camera spot.
    /// </summary>
    public class TrackCamera_Manager : MonoBehaviour
    {
        public List<TrackCamera> trackCameras = new List<TrackCamera>();
        Transform target;
        public Transform currentCamera;

        void Awake()
        {
            if (trackCameras == null || trackCameras.Count == 0)
                trackCameras = new List<TrackCamera>(GetComponentsInChildren<TrackCamera>(true));
            currentCamera = transform;
        }

        public void SetTarget(Transform newTarget)
        {
            target = newTarget;
            UpdateCurrentCamera();
        }

        void LateUpdate()
        {
            if (target != null) UpdateCurrentCamera();
        }

        void UpdateCurrentCamera()
        {
            TrackCamera nearest = null;
            float nearestDistance = float.MaxValue;
            foreach (TrackCamera trackCamera in trackCameras)
            {
                if (trackCamera == null) continue;
                float distance = target != null ? (trackCamera.transform.position - target.position).sqrMagnitude : 0f;
                if (distance < nearestDistance)
                {
                    nearest = trackCamera;
                    nearestDistance = distance;
                }
            }

            if (nearest == null)
            {
                currentCamera = transform;
                return;
            }

            if (target != null && nearest.target != target.gameObject)
                nearest.SetTarget(target.gameObject);
            currentCamera = nearest.transform;
        }
    }
}
