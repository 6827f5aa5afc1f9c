/*
 * Animates a row of glow objects by switching their GameObjects on and off in patterns: single
 * lights or symmetrical pairs travelling down or up, trails that stay lit, or the whole set
 * blinking. Next clears every object, picks the next pattern and its step delay, and resets the
 * index and step count. Update advances the current pattern one step per delay and calls Next when
 * a pattern finishes or when its 3 to 5 second slot runs out. PerformPatternForSeconds overrides
 * the random choice for a span of time, and all timing reads TimeManager.time.
 */
using System;
using UnityEngine;

public class SpinWheelGlowController : MonoBehaviour
{
    /// <summary>
    /// Index 0 is where TopToBottom patterns start; pair patterns treat the first and second halves
    /// of the array as matching rows.
    /// </summary>
    public Transform[] Objects;

    public enum ActivateTypes
    {
        TopToBottom = 0,
        TopToBottomRemain,
        TopToBottomPairs,
        TopToBottomPairsRemain,
        AllToghether,
        BottomToTop,
        BottomToTopRemain,
        BottomToTopPairs,
        BottomToTopPairsRemain
    }

    /// <summary>
    /// Pattern now playing, and the pattern PerformPatternForSeconds forces while its time remains.
    /// </summary>
    private ActivateTypes m_eCurrentType = ActivateTypes.AllToghether;
    private ActivateTypes m_eForcedPatternType = ActivateTypes.AllToghether;
    /// <summary>
    /// Random length in seconds, from 3 to 5, of the current pattern's slot, measured from
    /// m_fStartTime.
    /// </summary>
    private float m_fNextDuration;
    private float m_fStartTime;
    /// <summary>
    /// Seconds between steps, and the delay used in its place while a forced pattern is active.
    /// </summary>
    private float m_fActivateDelay;
    private float m_fActivateDelayForced;
    private float m_fPreviousActivation;
    /// <summary>
    /// Remaining forced time; Next subtracts each ended slot's run time from it and stops forcing
    /// once it is no longer positive.
    /// </summary>
    private float m_fPatternForSecondsDuration;
    /// <summary>
    /// Current object index, counting up for TopToBottom types and down from the last object for
    /// BottomToTop types; m_iSteps is the remaining blink count for AllToghether.
    /// </summary>
    private int m_iIndex;
    private int m_iSteps;

    void Start ()
    {
        this.Next();
    }

    void Update ()
    {
        // A slot that outlives its random duration is cut short, even mid-sequence, and nothing
        // else happens this frame.
        if( (TimeManager.time - this.m_fStartTime) > this.m_fNextDuration )
        {
            this.Next();

            return;
        }

        // Steps run at most once per m_fActivateDelay, whatever the frame rate.
        if( (TimeManager.time - this.m_fPreviousActivation) < this.m_fActivateDelay )
        {
            return;
        }

        this.m_fPreviousActivation = TimeManager.time;

        // One light travels down: each step turns off the previous object and lights the next one,
        // and after the last object the next pattern begins early.
        if( this.m_eCurrentType == ActivateTypes.TopToBottom )
        {
            if( this.m_iIndex < this.Objects.Length )
            {
                if( this.m_iIndex > 0 )
                {
                    this.Objects[this.m_iIndex - 1].gameObject.SetActive(false);
                }

                this.Objects[this.m_iIndex].gameObject.SetActive(true);

                ++this.m_iIndex;
            }
            else
            {
                this.Next();
            }
        }
        else if ( this.m_eCurrentType == ActivateTypes.TopToBottomRemain )
        {
            if( this.m_iIndex < this.Objects.Length  )
            {
                this.Objects[this.m_iIndex].gameObject.SetActive(true);
                ++this.m_iIndex;
            }
            else
            {
                this.Next();
            }
        }
        else if( this.m_eCurrentType == ActivateTypes.TopToBottomPairs )
        {
            // Lights object i together with i + half. With 8 objects (half is 4) the pairs are 0
            // and 4, then 1 and 5, up to 3 and 7, and the previous pair is switched off each time.
            // With an odd count the last object is not lit by this pattern.
            if( this.m_iIndex < (this.Objects.Length / 2))
            {
                if( this.m_iIndex != 0 )
                {
                    this.Objects[this.m_iIndex - 1].gameObject.SetActive(false);
                    this.Objects[this.m_iIndex + (this.Objects.Length / 2) - 1].gameObject.SetActive(false);
                }

                this.Objects[this.m_iIndex].gameObject.SetActive(true);
                this.Objects[this.m_iIndex + (this.Objects.Length / 2)].gameObject.SetActive(true);

                ++this.m_iIndex;
            }
            else
            {
                this.Next();
            }
        }
        else if( this.m_eCurrentType == ActivateTypes.TopToBottomPairsRemain )
        {
            if( this.m_iIndex < (this.Objects.Length / 2))
            {
                this.Objects[this.m_iIndex].gameObject.SetActive(true);
                this.Objects[this.m_iIndex + (this.Objects.Length / 2)].gameObject.SetActive(true);

                ++this.m_iIndex;
            }
            else
            {
                this.Next();
            }
        }
        else if ( this.m_eCurrentType == ActivateTypes.BottomToTop )
        {
            // Walks from the last index to 0; the object below (index + 1) is switched off except
            // on the first step, which has no such object.
            if( this.m_iIndex >= 0 )
            {
                if( this.m_iIndex != this.Objects.Length - 1)
                {
                    this.Objects[this.m_iIndex + 1].gameObject.SetActive(false);
                }
                
                this.Objects[this.m_iIndex].gameObject.SetActive(true);

                --this.m_iIndex;
            }
            else
            {
                this.Next();
            }
        }
        else if ( this.m_eCurrentType == ActivateTypes.BottomToTopRemain )
        {
            if( this.m_iIndex >= 0 )
            {
                this.Objects[this.m_iIndex].gameObject.SetActive(true);
                --this.m_iIndex;
            }
            else
            {
                this.Next();
            }
        }
        else if( this.m_eCurrentType == ActivateTypes.BottomToTopPairs )
        {
            // Walks the index from the last object down to half, pairing it with index - half;
            // with 8 objects that gives 7 and 3, 6 and 2, 5 and 1, then 4 and 0.
            if( this.m_iIndex >= (this.Objects.Length / 2))
            {
                if( this.m_iIndex < (this.Objects.Length - 1) )
                {
                    this.Objects[this.m_iIndex + 1].gameObject.SetActive(false);
                    this.Objects[this.m_iIndex - (this.Objects.Length / 2) + 1].gameObject.SetActive(false);
                }

                this.Objects[this.m_iIndex].gameObject.SetActive(true);
                this.Objects[this.m_iIndex - (this.Objects.Length / 2)].gameObject.SetActive(true);

                --this.m_iIndex;
            }
            else
            {
                this.Next();
            }
        }
        else if( this.m_eCurrentType == ActivateTypes.BottomToTopPairsRemain )
        {
            if( this.m_iIndex >= (this.Objects.Length / 2))
            {
                this.Objects[this.m_iIndex].gameObject.SetActive(true);
                this.Objects[this.m_iIndex - (this.Objects.Length / 2)].gameObject.SetActive(true);

                --this.m_iIndex;
            }
            else
            {
                this.Next();
            }
        }
        else if( this.m_eCurrentType == ActivateTypes.AllToghether )
        {
            // Pre-decrement: with m_iSteps = 5 the set toggles four times (on, off, on, off,
            // because Next left everything off) and the fifth tick moves on. The first object's
            // state decides the direction of each toggle.
            if((--this.m_iSteps) > 0)
            {
                if( this.Objects[0].gameObject.activeSelf )
                {
                    this.DeactivateAll();
                }
                else
                {
                    this.ActivateAll();
                }
            }
            else
            {
                this.Next();
            }
        }
    }

    void ActivateAll()
    {
        for( int i = 0; i < this.Objects.Length; ++i )
        {
            this.Objects[i].gameObject.SetActive(true);
        }
    }
    
    void DeactivateAll()
    {
        for( int i = 0; i < this.Objects.Length; ++i )
        {
            this.Objects[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Forces ePatternType, with fActivateDelay as the step delay, starting at once; the duration
    /// is consumed slot by slot in Next.
    /// </summary>
    public void PerformPatternForSeconds( ActivateTypes ePatternType, float fSeconds, float fActivateDelay )
    {
        this.m_fPatternForSecondsDuration = fSeconds;
        this.m_eForcedPatternType = ePatternType;
        this.m_fActivateDelayForced = fActivateDelay;

        this.Next();
    }

    /// <summary>
    /// Ends the current pattern and sets up the next one; clearing everything first means each
    /// pattern starts from a dark wheel.
    /// </summary>
    void Next()
    {
        this.DeactivateAll();

        // Run time of the pattern that is ending; it must be read before m_fStartTime is reset
        // below.
        float fDuration = TimeManager.time - this.m_fStartTime;
        // GameUtils.Random receives the current type, and its result becomes the new pattern
        // unless a forced one overrides it.
        this.m_eCurrentType = GameUtils.Random<ActivateTypes>( this.m_eCurrentType );
        // Default delay of 0.1 s, which the two PairsRemain types keep because they have no branch
        // of their own.
        this.m_fActivateDelay = 0.1f;

        if( this.m_eCurrentType == ActivateTypes.AllToghether )
        {
            this.m_fActivateDelay = 0.1f;
        }
        else if( this.m_eCurrentType == ActivateTypes.BottomToTop )
        {
            this.m_fActivateDelay = 0.12f;
        }
        else if( this.m_eCurrentType == ActivateTypes.BottomToTopRemain )
        {
            this.m_fActivateDelay = 0.2f;
        }
        else if( this.m_eCurrentType == ActivateTypes.BottomToTopPairs )
        {
            this.m_fActivateDelay = 0.15f;
        }
        else if( this.m_eCurrentType == ActivateTypes.TopToBottom )
        {
            this.m_fActivateDelay = 0.12f;
        }
        else if( this.m_eCurrentType == ActivateTypes.TopToBottomRemain )
        {
            this.m_fActivateDelay = 0.2f;
        }
        else if( this.m_eCurrentType == ActivateTypes.TopToBottomPairs )
        {
            this.m_fActivateDelay = 0.15f;
        }

        // Example: PerformPatternForSeconds(TopToBottom, 10, 0.05) called 2 s into a slot leaves
        // 8; later 4 s slots leave 4 and then 0, and on the call after that the check fails and
        // random patterns return.
        if( this.m_fPatternForSecondsDuration > 0.0f )
        {
            this.m_fPatternForSecondsDuration -= fDuration;
            this.m_eCurrentType = this.m_eForcedPatternType;
            this.m_fActivateDelay = this.m_fActivateDelayForced;
        }

        this.m_fStartTime = TimeManager.time;
        // The float overload gives 3 to 5 s, while the int overload below excludes its upper
        // bound, so m_iSteps is 5 to 14.
        this.m_fNextDuration = UnityEngine.Random.Range( 3.0f, 5.0f );
        this.m_iIndex = 0;
        this.m_iSteps = UnityEngine.Random.Range(5,15);

        // Upward patterns begin at the last object, and all others start at 0.
        if( this.m_eCurrentType == ActivateTypes.BottomToTop
           || this.m_eCurrentType == ActivateTypes.BottomToTopRemain
           || this.m_eCurrentType == ActivateTypes.BottomToTopPairs
           || this.m_eCurrentType == ActivateTypes.BottomToTopPairsRemain )
        {
            this.m_iIndex = this.Objects.Length - 1;
        }
    }
}
