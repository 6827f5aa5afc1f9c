using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gives all best-fit texts one shared size by capping every maximum at the smallest size the
/// generator actually used.
/// </summary>
public class TextBestFitEqualizer : MonoBehaviour
{
	public Text[] allTexts;
	
    public int bestFitMaxSize;

    private Coroutine equalizeCoroutine;
    private bool shouldEqualize;

    protected float checkSizesTimer = -1;
    protected float nextCheckTime = 0.2f;
	
	/// <summary>
	/// Same name as Unity's editor Reset message. Restores the bestFitMaxSize cap on every best-fit
	/// text, and RequestReset calls it too.
	/// </summary>
	void Reset()
    {
        for (int i = 0; i < allTexts.Length; i++)
        {
            if (allTexts[i].resizeTextForBestFit)
            {
                allTexts[i].resizeTextMaxSize = bestFitMaxSize;
            }
        }
    }

    void Equalize()
    {
        // start with the maximum value, 
        // find the smallest size that is needed to fit all the texts in the boxes
        int smallest = bestFitMaxSize;
        for (int i = 0; i < allTexts.Length; i++)
        {
            if (allTexts[i].resizeTextForBestFit)
            {
                // fontSizeUsedForBestFit reflects the last generation, so this runs only after the
                // end-of-frame wait.
                if (allTexts[i].cachedTextGenerator.fontSizeUsedForBestFit < smallest)
                {
                    smallest = allTexts[i].cachedTextGenerator.fontSizeUsedForBestFit;
                }
            }
        }

        // check if all the texts are already showing identical sizes
        bool allSameSize = CheckAllSameSize();

        // if not all sizes were identical, set all text maximums to the smallest
        // needed, so that all texts are displayed identically
        if (!allSameSize)
        {
            for (int i = 0; i < allTexts.Length; i++)
            {
                // The +1 tolerance leaves a maximum at smallest or one above it. With smallest 14,
                // a max of 15 stays and 16 drops to 14.
                if (allTexts[i].resizeTextMaxSize > smallest + 1)
                {
                    allTexts[i].resizeTextMaxSize = smallest;
                }
            }
        }
    }

    // just a helper method that can be used to check if all sizes are the same
    private bool CheckAllSameSize()
    {
        bool allSameSize = true;
        int calculatedSize = -1;
        for (int i = 0; i < allTexts.Length; i++)
        {
            // Every text is compared here, including ones without best fit.
            if (i == 0)
            {
                calculatedSize = allTexts[i].cachedTextGenerator.fontSizeUsedForBestFit;
            }
            else if (allTexts[i].cachedTextGenerator.fontSizeUsedForBestFit != calculatedSize)
            {
                allSameSize = false;
            }
        }
        return allSameSize;
    }

    public void RequestEqualize()
    {
        shouldEqualize = true;
    }

    public void RequestReset()
    {
        shouldEqualize = false;
        Reset();
    }

    IEnumerator EqualizeCoroutine()
    {
        while (true)
        {
            if (shouldEqualize)
            {
                // The flag is cleared before the wait, so a request made during the wait causes
                // one more pass.
                shouldEqualize = false;
                // catch fires if a text gets a text change later than this during precull
                yield return new WaitForEndOfFrame();

                Equalize();
            }
            else
            {
                yield return null;
            }
        }
    }

    void OnEnable()
    {
        // Unity stops coroutines on disable, so OnDisable clears the handle and this restarts the
        // loop.
        if (equalizeCoroutine == null)
        {
            equalizeCoroutine = StartCoroutine(EqualizeCoroutine());
        }
    }
    void OnDisable()
    {
        if (equalizeCoroutine != null)
        {
            StopCoroutine(equalizeCoroutine);
            equalizeCoroutine = null;
        }
    }
}
