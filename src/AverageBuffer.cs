/*
 * Keeps a fixed-size ring of values and their weights and returns the weighted mean of the stored
 * values, optionally clamped to a range. Each public method creates the buffer with defaultLenth
 * slots on first use if Init was never called. With keepSignOrReset set, a value whose sign
 * differs from the latest one clears the buffer, so the average only covers a run of same-signed
 * values.
 */
using UnityEngine;

// FOR FILTER VALUE
public class AverageBuffer
{
    public int defaultLenth = 5;

    private int bufLenth = 0;
    private int dataCnt = 0;
    private int idx = 0;

    private float[] dataBuffer = null;
    private float[] weightsBuffer = null;

    private bool keepSignOrReset = false;

    public AverageBuffer Init(int lenth, bool keepSignOrReset = false)
    {

        this.bufLenth = lenth;

        this.dataBuffer = new float[bufLenth];
        this.weightsBuffer = new float[bufLenth];
        this.dataCnt = 0;
        this.idx = 0;
        this.keepSignOrReset = keepSignOrReset;

        return this;
    }

    public void Reset()
    {
        this.dataCnt = 0;
        this.idx = 0;
    }

    public void Add(float data, float weight = 1f)
    {
        if (this.dataBuffer == null) Init(defaultLenth);
        if (dataCnt > 0 && this.keepSignOrReset)
        {
            // Mathf.Sign returns 1 for zero, so zero counts as positive here.
            if (Mathf.Sign(GetLastData()) != Mathf.Sign(data))
                this.Reset();
        }

        this.dataBuffer[this.idx] = data;
        this.weightsBuffer[this.idx] = weight;
        // The index wraps, so once the buffer is full each new value overwrites the oldest one.
        this.idx = (this.idx + 1) % this.bufLenth;
        if (this.dataCnt < this.bufLenth) this.dataCnt++;
    }

    public float GetLastData()
    {
        if (this.dataBuffer == null) Init(defaultLenth);

        if (this.dataCnt <= 0) return 0f;
        if (this.idx > 0)
        {
            // idx points at the next slot to write, so the latest value sits just before it, or in
            // the last slot after a wrap.
            return dataBuffer[idx - 1];
        }
        return dataBuffer[bufLenth - 1];
    }

    public float GetAverage(float min = float.NegativeInfinity, float max = float.PositiveInfinity)
    {
        float f = 0f;

        if (this.dataBuffer == null) Init(defaultLenth);

        if (this.dataCnt > 0)
        {
            float temp = 0f;
            float tempW = 0f;
            // Slots 0 to dataCnt-1 are always the filled ones, because Reset also sets idx back to
            // 0.
            for (int i = 0; i < this.dataCnt; i++)
            {
                temp += dataBuffer[i] * weightsBuffer[i];
                tempW += weightsBuffer[i];
            }
            if (tempW <= 0f) return float.NaN;
            // For example, 2 with weight 1 and 4 with weight 3 give (2 + 12) / 4 = 3.5. An empty
            // buffer yields 0 before clamping.
            f = temp / tempW;
        }

        if (f < min) return min;
        else if (f > max) return max;
        return f;
    }
}
