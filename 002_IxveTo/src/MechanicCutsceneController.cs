/*
 * Starts two walk sequences at the same time when the scene begins. Each plays the "Walk" state on
 * its group of animators one after another, waiting delayBetweenAnimations between them.
 */
using UnityEngine;
using System.Collections.Generic;

public class MechanicCutsceneController : MonoBehaviour
{
    public Animator[] mechanicAnimator1;
    public Animator[] mechanicAnimator2;

    [SerializeField] private float delayBetweenAnimations = 0.3f;

    private void Start()
    {
        PlayWalkAnimation();
        PlayWalkAnimation2();
    }

    void PlayWalkAnimation()
    {
        StartCoroutine(PlayWalkAnimationWithDelay());
    }

    private System.Collections.IEnumerator PlayWalkAnimationWithDelay()
    {
        foreach (var anim in mechanicAnimator1)
        {
            anim.Play("Walk");
            // With three animators and a 0.3 s delay, they start walking at 0, 0.3 and 0.6
            // seconds.
            yield return new WaitForSeconds(delayBetweenAnimations);
        }
    }

    void PlayWalkAnimation2()
    {
        StartCoroutine(PlayWalkAnimationWithDelay2());
    }

    private System.Collections.IEnumerator PlayWalkAnimationWithDelay2()
    {
        foreach (var anim in mechanicAnimator2)
        {
            anim.Play("Walk");
            yield return new WaitForSeconds(delayBetweenAnimations);
        }
    }
}
