/*
 * Shows one dot of a health bar by setting or animating a child fill image between empty and full.
 * It also plays a matching Animator state: Idle for instant changes, Lose for draining, Refill for
 * filling. Every public method calls InitIfNeeded first, so the dot can be driven before Start has
 * run.
 */
using UnityEngine;


public class HealthBarDotHandler : MonoBehaviour
{
    private ImageFillerAnimatorScript imageFiller;
    private Animator myAnimator;

    void Start()
    {
        myAnimator = GetComponent<Animator>();
    }
    void Update()
    {

    }

    public void InitIfNeeded()
    {
        // Both components are looked up again if either is missing, so a call made before Start
        // still finds them.
        if (imageFiller == null || myAnimator == null)
        {
            imageFiller = GetComponentInChildren<ImageFillerAnimatorScript>();
            myAnimator = GetComponent<Animator>();
        }
    }

    public void SetEmpty(bool makeStopwatchAppear)
    {
        InitIfNeeded();
        imageFiller.SetFill(0.0f);
        if (myAnimator != null)
        {
            myAnimator.Play("Idle", 0);
        }
    }

    public void SetFull()
    {
        InitIfNeeded();
        imageFiller.SetFill(1.0f);
        if (myAnimator != null)
        {
            myAnimator.Play("Idle", 0);
        }
    }

    public void AnimateEmpty(bool makeStopwatchAppear)
    {
        InitIfNeeded();
        // Draining runs from 1 to 0 through the delayed filler method, while refilling uses the
        // undelayed one.
        imageFiller.AnimateFillFromToDealyed(1.0f, 0.0f);
        if (myAnimator != null)
        {
            myAnimator.Play("Lose", 0);
        }
    }

    public void AnimateFull()
    {
        InitIfNeeded();
        imageFiller.AnimateFillFromTo(0.0f, 1.0f);
        if (myAnimator != null)
        {
            myAnimator.Play("Refill", 0);
        }
    }

    public void EventuallyRemoveStopwatch()
    {

    }

    public void EventuallyShowStopwatch()
    {

    }
}
