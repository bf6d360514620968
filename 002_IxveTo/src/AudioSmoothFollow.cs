using UnityEngine;

public class AudioSmoothFollow : MonoBehaviour
{
    [Header("Camera References")]
    public Transform playerCamera;
    public Transform spectatorCamera;

    [Header("Settings")]
    public float smoothTime = 0.15f;
    private Vector3 velocity = Vector3.zero;

    private Transform currentTarget;

    void Start()
    {
        // Logic to pick the correct camera at start
        if (GameSessionManager.Instance.isSpectator)
        {
            currentTarget = spectatorCamera;
        }
        else
        {
            currentTarget = playerCamera;
        }

        // Fallback: If assigned target is null, try to find by tag or name
        if (currentTarget == null)
        {
            GameObject fallback = GameSessionManager.Instance.isSpectator ? 
                                  GameObject.Find("Spectator_Cam") : 
                                  GameObject.FindGameObjectWithTag("Main Camera");
            
            if (fallback != null) currentTarget = fallback.transform;
        }
    }

    void LateUpdate()
    {
        if (currentTarget == null) return;

        // Move the Audio Listener to match the target camera
        transform.position = Vector3.SmoothDamp(transform.position, currentTarget.position, ref velocity, smoothTime);
        
        // Full rotation matching. 
        // For 3D audio, full rotation is best so stereo sounds feel correct.
        transform.rotation = Quaternion.Slerp(transform.rotation, currentTarget.rotation, 15f * Time.deltaTime);
    }
}
