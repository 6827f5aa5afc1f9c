/*
 * Shows how many medals a chapter needs, as "x" plus the count (e.g. "x5"), and plays the panel's
 * Animator states. StartUnlockAnimation sets isAnimating. Whoever calls UnlockAnimationEnded
 * clears it and raises OnUnlockAnimationCompleted.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CareerChapterLockPanel : MonoBehaviour
{
    public Text RequiredMedalsText;

    public bool isAnimating = false;

    CanvasGroup myCanvasGroup;

    // Use this for initialization
    void Start()
    {
        myCanvasGroup = GetComponent<CanvasGroup>();
        isAnimating = false;
    }

    public event EventHandler OnUnlockAnimationCompleted;

    // Update is called once per frame
    void Update()
    {

    }

    public void Show()
    {
        
    }

    public void Setup(int medalsRequired)
    {
        // Setup can run before Start, so the CanvasGroup is fetched here if it is still unset.
        if (myCanvasGroup == null)
            myCanvasGroup = GetComponent<CanvasGroup>();

        myCanvasGroup.alpha = 1;

        RequiredMedalsText.text = "x" + medalsRequired;
        GetComponent<Animator>().Play("Idle");
        isAnimating = false;
    }

    public void StartUnlockAnimation()
    {
        isAnimating = true;
        GetComponent<Animator>().Play("UnlockBarrierAnimation");
    }

    public void UnlockAnimationEnded()
    {
        isAnimating = false;
        if (OnUnlockAnimationCompleted != null)
            OnUnlockAnimationCompleted(this, null);
    }
}
