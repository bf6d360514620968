/*
 * Copies arrow-key steering into the driver Animator every frame. Holding Left sets IsLeft,
 * holding Right sets IsRight, and releasing both clears them. Left wins when both keys are held
 * because it is tested first.
 */
using UnityEngine;

public class DriverAnimation : MonoBehaviour
{
    public Animator driverAnimator;

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            driverAnimator.SetBool("IsLeft", true);
            driverAnimator.SetBool("IsRight", false);

        }
        else if (Input.GetKey(KeyCode.RightArrow))
        {
            driverAnimator.SetBool("IsRight", true);
            driverAnimator.SetBool("IsLeft", false);
        }
        else
        {
            driverAnimator.SetBool("IsLeft", false);
            driverAnimator.SetBool("IsRight", false);
        }
    }
}
