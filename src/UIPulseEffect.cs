/*
 * Makes a UI element or plain transform pulse by scaling it up by scaleOffset and back down, along
 * a selectable ease-in curve. Awake caches the starting scale and can start the loop.
 * StartAnimation and StopAnimation toggle a single coroutine, guarded by the animating flag. The
 * coroutine repeats forever: beatCount beats, each a grow phase and a shrink phase followed by a
 * short pause, then a longer wait. EvaluateNewScale turns the elapsed time of a phase into a
 * scale, axis by axis.
 */
using System.Collections;
using DALTETEC.Math;
using UnityEngine;

/// <summary>
/// Selects the DALTETECEasing ease-in function used by EvaluateNewScale; Linear, and any value not
/// listed there, use plain interpolation.
/// </summary>
public enum PulseEffectEasingTypes
{
    Linear,
    Quad,
    Cubic,
    Quartic,
    Quintic
}

public class UIPulseEffect : MonoBehaviour
{

    [SerializeField] private Vector3 scaleOffset = Vector3.zero;
    [SerializeField] private int beatCount;
    [SerializeField] private bool autoStart;
    [SerializeField] private PulseEffectEasingTypes easingType;

    [Header("Time settings")]
    [SerializeField] private float timeToMaxSize;
    [SerializeField] private float timeToReturnToInitialSize;
    [SerializeField] private float timeToWaitBetweenBeats;
    [SerializeField] private float timeToWait;

    /// <summary>
    /// Baseline scale, captured once in Awake; every beat starts and ends here, and StopAnimation
    /// restores it.
    /// </summary>
    private Vector3 initialScale;
    private RectTransform thisRectTransform;
    /// <summary>
    /// False when the object has no RectTransform, so the plain Transform is scaled instead.
    /// </summary>
    private bool useRectTransform = true;

    private bool animating;
    private Coroutine pulseCoroutine;

    private void Awake()
    {
        thisRectTransform = GetComponent<RectTransform>();

        if (thisRectTransform == null)
        {
            useRectTransform = false;
        }

        if (useRectTransform)
        {
            initialScale = thisRectTransform.localScale;
        }
        else
        {
            initialScale = transform.localScale;
        }

        if (autoStart)
        {
            // A zero offset would produce no visible change, so no coroutine is started.
            if (!animating && scaleOffset != Vector3.zero)
            {
                animating = true;
                pulseCoroutine = StartCoroutine(PulseAnimation());
            }
        }
    }

    /// <summary>
    /// Overwrites the timing and shape of the pulse without restarting it; timeToWaitBetweenBeats
    /// keeps its serialized value. A running coroutine picks up the new values on later frames, but
    /// its finalScale was fixed when it started.
    /// </summary>
    public void SetValues(Vector3 scaleOffset, int beatCount, float timeToMaxSize, float timeToReturnToInitialSize, float timeToWait, PulseEffectEasingTypes easingType = PulseEffectEasingTypes.Linear)
    {
        this.scaleOffset = scaleOffset;
        this.beatCount = beatCount;
        this.timeToMaxSize = timeToMaxSize;
        this.timeToReturnToInitialSize = timeToReturnToInitialSize;
        this.timeToWait = timeToWait;
        this.easingType = easingType;
    }

    public void StopAnimation()
    {
        // The scale is restored before stopping, so the element is never left mid-beat.
        if (useRectTransform)
        {
            thisRectTransform.localScale = initialScale;
        }
        else
        {
            transform.localScale = initialScale;
        }

        if (pulseCoroutine != null)
        {
            StopCoroutine(pulseCoroutine);
        }
        // Clearing the flag lets StartAnimation launch a new coroutine.
        animating = false;
    }

    public void StartAnimation()
    {
        // The flag prevents a second coroutine from stacking on a running one.
        if (!animating && scaleOffset != Vector3.zero)
        {
            animating = true;
            pulseCoroutine = StartCoroutine(PulseAnimation());
        }
    }

    IEnumerator PulseAnimation()
    {
        // Peak scale; for example, initial (1,1,1) plus offset (0.2,0.2,0) gives (1.2,1.2,1).
        Vector3 finalScale = initialScale + scaleOffset;
        float time;

        while (true)
        {
            for (int i = 0; i < beatCount; i++)
            {
                time = 0;
                while (time <= timeToMaxSize)
                {
                    if (useRectTransform)
                    {
                        thisRectTransform.localScale = EvaluateNewScale(time, initialScale, scaleOffset, timeToMaxSize);
                    }
                    else
                    {
                        transform.localScale = EvaluateNewScale(time, initialScale, scaleOffset, timeToMaxSize);
                    }

                    time += Time.deltaTime;

                    yield return null;
                }
                // The last frame of the grow loop can stop short of the peak, so the exact peak is
                // set before shrinking.
                if (useRectTransform)
                {
                    thisRectTransform.localScale = finalScale;
                }
                else
                {
                    transform.localScale = finalScale;
                }

                time = 0;
                while (time <= timeToReturnToInitialSize)
                {
                    if (useRectTransform)
                    {
                        // The shrink phase runs the same curve from the peak, using the negated
                        // offset.
                        thisRectTransform.localScale = EvaluateNewScale(time, finalScale, -scaleOffset, timeToReturnToInitialSize);
                    }
                    else
                    {
                        transform.localScale = EvaluateNewScale(time, finalScale, -scaleOffset, timeToReturnToInitialSize);
                    }

                    time += Time.deltaTime;

                    yield return null;
                }
                if (useRectTransform)
                {
                    thisRectTransform.localScale = initialScale;
                }
                else
                {
                    transform.localScale = initialScale;
                }

                // Pause after each beat; after beatCount beats, the longer timeToWait follows
                // before the cycle repeats.
                yield return new WaitForSeconds(timeToWaitBetweenBeats);
            }
            yield return new WaitForSeconds(timeToWait);
        }
    }

    private Vector3 EvaluateNewScale(float time, Vector3 start, Vector3 offset, float d)
    {
        Vector3 newScale;

        switch (easingType)
        {
            case PulseEffectEasingTypes.Quad:
                newScale = new Vector3(DALTETECEasing.EaseInQuad(time, start.x, offset.x, d),
                    DALTETECEasing.EaseInQuad(time, start.y, offset.y, d),
                    DALTETECEasing.EaseInQuad(time, start.z, offset.z, d));
                break;
            case PulseEffectEasingTypes.Cubic:
                newScale = new Vector3(DALTETECEasing.EaseInCubic(time, start.x, offset.x, d),
                    DALTETECEasing.EaseInCubic(time, start.y, offset.y, d),
                    DALTETECEasing.EaseInCubic(time, start.z, offset.z, d));
                break;
            case PulseEffectEasingTypes.Quartic:
                newScale = new Vector3(DALTETECEasing.EaseInQuart(time, start.x, offset.x, d),
                    DALTETECEasing.EaseInQuart(time, start.y, offset.y, d),
                    DALTETECEasing.EaseInQuart(time, start.z, offset.z, d));
                break;
            case PulseEffectEasingTypes.Quintic:
                newScale = new Vector3(DALTETECEasing.EaseInQuint(time, start.x, offset.x, d),
                    DALTETECEasing.EaseInQuint(time, start.y, offset.y, d),
                    DALTETECEasing.EaseInQuint(time, start.z, offset.z, d));
                break;
            default:
                // Linear case: start plus the elapsed fraction of d times offset; with start 1,
                // offset 0.2, d 0.5 and time 0.25, the axis reaches 1.1.
                newScale = new Vector3(start.x + time / d * offset.x, start.y + time / d * offset.y, start.z + time / d * offset.z);
                break;
        }

        return newScale;
    }

}
