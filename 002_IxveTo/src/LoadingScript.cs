using UnityEngine;
using UnityEngine.UI;

public class LoadingScript : MonoBehaviour
{

    public Image fillImage; // Assign fillImage in the Inspector
    public float rotationSpeed = 200f; // Adjust rotation speed (degrees)


    /// <summary>
    /// Rotation scales by Time.deltaTime so speed stays at rotationSpeed degrees per second
    /// regardless of frame rate; 200 turns about 0.56 revolutions per second.
    /// </summary>
    void Update()
    {

        // Rotate clockwise by subtracting from Z-axis
        fillImage.transform.Rotate(0, 0, -rotationSpeed * Time.deltaTime);
    }
}
