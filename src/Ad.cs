/*
 * Accumulates per-category float totals, integrals and times, for an ad across five categories,
 * along with an impression count.
 */
using UnityEngine;

public class Ad
{
    public const int MAXCATEGORIES = 5;
    private int mImpressionCount;
    /// <summary>
    /// Both arrays are sized 5 to match MAXCATEGORIES, so valid categories are 0 to 4.
    /// </summary>
    private float[] mIntegrals = new float[5];
    private float[] mTimes = new float[5];

    public void RecordImpression()
    {
        this.mImpressionCount++;
    }

    /// <summary>
    /// The range check runs only in the editor; in a build, an out-of-range category throws
    /// IndexOutOfRangeException from the array access.
    /// </summary>
    public void AddIntegral(float value, int category)
    {
        if (UnityEngine.Application.isEditor)
        {
            Client.Logger.Assert(category >= 0 && category < this.mIntegrals.Length, "Invalid category");
        }

        this.mIntegrals[category] += value;
    }

    public void AddTime(float value, int category)
    {
        if (UnityEngine.Application.isEditor)
        {
            Client.Logger.Assert(category >= 0 && category < this.mTimes.Length, "Invalid category");
        }
        this.mTimes[category] += value;
    }

    /// <summary>
    /// Clears the times and integrals for all five categories but leaves the impression count as it
    /// is.
    /// </summary>
    public void ResetAll()
    {
        for (int i = 0; i < 5; i++)
        {
            this.mTimes[i] = 0f;
            this.mIntegrals[i] = 0f;
        }
    }

    public float GetIntegral(int category)
    {
        if (UnityEngine.Application.isEditor)
        {
            Client.Logger.Assert(category >= 0 && category < this.mIntegrals.Length, "Invalid category");
        }
        return this.mIntegrals[category];
    }

    public float GetTime(int category)
    {
        if (UnityEngine.Application.isEditor)
        {
            Client.Logger.Assert(category >= 0 && category < this.mTimes.Length, "Invalid category");
        }
        return this.mTimes[category];
    }
}
