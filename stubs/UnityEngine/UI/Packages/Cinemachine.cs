// Stands in for the Cinemachine 3 package (Unity.Cinemachine): the camera and spline-dolly values the game sets; no camera is driven.
using UnityEngine;

namespace Unity.Cinemachine
{
    public class CinemachineCamera : MonoBehaviour
    {
        /// <summary>The object the camera aims at.</summary>
        public Transform LookAt { get; set; }
    }

    public class CinemachineSplineDolly : MonoBehaviour
    {
        /// <summary>The camera's place along its spline.</summary>
        public float CameraPosition { get; set; }
    }
}
