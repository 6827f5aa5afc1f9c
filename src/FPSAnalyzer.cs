/*
 * Measures frame rate over fixed time windows and watches it for lasting changes. Each frame,
 * Update counts frames until the accumulated frame time passes timeStep, then turns that count
 * into an fps sample. After iterationsBeforeEvaluateChange samples, it takes a trimmed average and
 * compares it with a reference rate. A move larger than fpsChangeRange raises OnFpsChanged and
 * becomes the new reference. A ring buffer keeps the recent Steady, Improvent or Worsening results
 * for callers to read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FPSAnalyzer : MonoBehaviour
{

    public float timeStep = 1.0f;
    public int iterationsBeforeEvaluateChange = 5;
    public float fpsChangeRange = 3;
    public int variationsBufferSize = 10;

    /// <summary>
    /// Raised only when the averaged fps leaves the reference by more than fpsChangeRange, with the
    /// new average and the previous reference.
    /// </summary>
    public System.EventHandler<OnFpsChangedEventArgs> OnFpsChanged;

    public class OnFpsChangedEventArgs : EventArgs
    {

        public float fps, oldFps;
        public OnFpsChangedEventArgs(float fps, float oldFps)
        {
            this.fps = fps;
            this.oldFps = oldFps;
        }
    }

    public enum FpsVariation
    {
        NotRegistered, Steady, Improvent, Worsening
    }

    bool started = false;
    float fps = 0;
    int frameCount = 0;
    float totalTime = 0;

    float[] fpsBuffer;
    float fpsAvg = 0;
    int currentIteration = 0;
    /// <summary>
    /// Stays 0 until the first full batch of samples is averaged; after that it changes only when a
    /// change event is raised.
    /// </summary>
    float currentRefFps = 0;

    FpsVariation[] fpsVariations = null;
    /// <summary>
    /// Next slot to write in the ring buffer, so the newest entry sits just before it.
    /// </summary>
    int fpsVariationsIdx = 0;


    void OnEnable()
    {
        // Does nothing before Start has run. Later re-enables clear the partly collected samples
        // but keep the reference rate and the variation history.
        if (!started) return;
        currentIteration = 0;
        frameCount = 0;
        totalTime = 0.0f;
        fps = 0;
        fpsAvg = 0;
    }

    // Use this for initialization
    void Start()
    {
        fps = 0;
        currentRefFps = 0;
        frameCount = 0;
        totalTime = 0.0f;
        // Clamps the settings before the sample buffer is sized from them. The buffer keeps that
        // length from then on.
        if (fpsChangeRange < 0.5f)
            fpsChangeRange = 0.5f;
        if (iterationsBeforeEvaluateChange <= 0)
            iterationsBeforeEvaluateChange = 1;
        fpsBuffer = new float[iterationsBeforeEvaluateChange];
        currentIteration = 0;
        fpsVariationsIdx = 0;
        // A size of zero or less leaves fpsVariations null, which turns off history recording.
        if (variationsBufferSize > 0)
        {
            fpsVariations = new FpsVariation[variationsBufferSize];
            for (int i = 0; i < fpsVariations.Length; i++)
                fpsVariations[i] = FpsVariation.NotRegistered;
        }
        started = true;
    }

    // Update is called once per frame
    void Update()
    {
        if(UpdateFPS())
        {
            fpsBuffer[currentIteration] = fps;
            currentIteration++;
            if(currentIteration >= iterationsBeforeEvaluateChange)
            {
                ComputeFpsAvg();
                EvaluateFpsChange();               
                currentIteration = 0;
            }
        }
    }

    bool UpdateFPS()
    {
        // For example, 61 frames that together pass a 1.0 s step at 1.01 s give about 60.4 fps.
        // The counters then restart for the next window.
        this.frameCount++;
        totalTime += Time.deltaTime;
        if (totalTime > timeStep)
        {
            fps = frameCount / totalTime;
            frameCount = 0;
            totalTime = 0.0f;
            return true;
        }
        else
            return false;
    }

    void ComputeFpsAvg()
    {
        if (fpsBuffer.Length == 1)
            fpsAvg = fpsBuffer[0];
        else if (fpsBuffer.Length == 2)
            fpsAvg = (fpsBuffer[0] + fpsBuffer[1]) / 2.0f;
        else if(fpsBuffer.Length == 3)
            fpsAvg = (fpsBuffer[0] + fpsBuffer[1] + fpsBuffer[2]) / 3.0f;
        else
        {
            // Despite their names, maxIdx ends on the first smallest sample and minIdx on the
            // first largest. Both are left out of the mean.
            int maxIdx = -1, minIdx = -1;
            for(int i=0; i< fpsBuffer.Length; i++)
            {
                if (maxIdx < 0 || fpsBuffer[maxIdx] > fpsBuffer[i])
                    maxIdx = i;
                if (minIdx < 0 || fpsBuffer[minIdx] < fpsBuffer[i])
                    minIdx = i;
            }
            // Both indices are equal only when all samples are equal, so any sample is the
            // average.
            if(maxIdx == minIdx)
            {
                fpsAvg = fpsBuffer[0];
                return;
            }
            float sum = 0;
            for (int i = 0; i < fpsBuffer.Length; i++)
            {
                if (i == maxIdx || i == minIdx)
                    continue;
                sum += fpsBuffer[i];
            }
            // Example: for [30, 60, 58, 62, 59], 30 and 62 are dropped, giving 177 / 3 = 59.
            fpsAvg = sum / (fpsBuffer.Length - 2);
        }
    }

    void EvaluateFpsChange()
    {
        if(currentRefFps > 0)
        {
            // Example: with a reference of 60 and a range of 3, an average of 55 records
            // Worsening, raises the event with (55, 60) and sets the reference to 55. An average
            // of 58 only records Steady.
            if(Mathf.Abs(fpsAvg - currentRefFps)  > fpsChangeRange)
            {
                if (fpsVariations != null)
                {
                    if (fpsAvg > currentRefFps)
                        fpsVariations[fpsVariationsIdx] = FpsVariation.Improvent;
                    else
                        fpsVariations[fpsVariationsIdx] = FpsVariation.Worsening;
                    fpsVariationsIdx = (fpsVariationsIdx + 1) % fpsVariations.Length;
                }
                if (OnFpsChanged != null)
                    OnFpsChanged.Invoke(this, new OnFpsChangedEventArgs(fpsAvg, currentRefFps));
                currentRefFps = fpsAvg;
            }
            else if(fpsVariations != null)
            {
                fpsVariations[fpsVariationsIdx] = FpsVariation.Steady;
                fpsVariationsIdx = (fpsVariationsIdx + 1) % fpsVariations.Length;
            }
        }
        else
            currentRefFps = fpsAvg;
    }

    public float GetFps()
    {
        return fps;
    }

    public int GetIntFps()
    {
        return (int) Mathf.Round(fps);
    }

    public float GetCurrentRefFps()
    {
        return currentRefFps;
    }

    public FpsVariation GetLastVariation()
    {
        if (fpsVariations == null)
            return FpsVariation.NotRegistered;
        // Wraps back to the last slot when the write index has returned to 0.
        if (fpsVariationsIdx == 0)
            return fpsVariations[fpsVariations.Length - 1];
        return fpsVariations[fpsVariationsIdx - 1];
    }

    public List<FpsVariation> GetVariations()
    {
        List<FpsVariation> list = new List<FpsVariation>();
        if (fpsVariations == null)
            return list;
        // Walks backwards from the newest entry, so the list runs newest first. It stops at the
        // first slot never written.
        int idx = fpsVariationsIdx;
        for(int i=0; i < fpsVariations.Length; i++)
        {
            if (idx == 0)
                idx = fpsVariations.Length - 1;
            else
                idx--;
            if (fpsVariations[idx] == FpsVariation.NotRegistered)
                break;
            list.Add(fpsVariations[idx]);
        }
        return list;
    }
}
