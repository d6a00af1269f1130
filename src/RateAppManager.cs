/*
 * Decides when to show the rate-the-app prompt, using counters kept in the saved user config.
 * InitRateDialog must run first, because every other method reads the config it loads. It counts
 * this app start, starts the clock if needed and derives thresholds that grow with each
 * postponement. Best-time and postpone events update the counters, and ShouldShowRateDialog
 * compares them with the thresholds.
 */
using System;

public class RateAppManager : State
{
    private const int APP_CONDITION_NEW_BEST_TIMES = 3;
    private const int APP_CONDITION_RELEASED_DAYS = 10;
    private const int APP_CONDITION_STARTS = 7;
    private int mAppConditionBestTimes;
    private int mAppConditionReleasedDays;
    private int mAppConditionStarts;
    private XmlGameUserConfig mUserConfig;
    
    public override void InitRateDialog()
    {
        mUserConfig = State.Get<UserConfigManager>().Config as XmlGameUserConfig;
        if (mUserConfig.RateDialog.Enabled)
        {
            // The thresholds are computed only here. After a postpone they stay unchanged until
            // the next init. With Later 0 the start threshold is 7, with Later 1 it is 14, and
            // with Later 2 it is 21.
            mAppConditionStarts = getFibonacci(APP_CONDITION_STARTS, mUserConfig.RateDialog.Later + 1);
            mAppConditionReleasedDays = getFibonacci(APP_CONDITION_RELEASED_DAYS, mUserConfig.RateDialog.Later + 1);
            mAppConditionBestTimes = getFibonacci(APP_CONDITION_NEW_BEST_TIMES, mUserConfig.RateDialog.Later + 1);
            mUserConfig.RateDialog.AppStarts++;
            // Zero means the clock is not running, for example after a postpone. The count then
            // restarts from this start.
            if (mUserConfig.RateDialog.TimestampTicks == 0)
            {
                DateTime now = DateTime.Now.ToUniversalTime();
                mUserConfig.RateDialog.TimestampTicks = now.Ticks;
            }

            State.Get<UserConfigManager>().SaveDelayed();
        }
    }

    public void RecordBestTime()
    {
        if (mUserConfig.RateDialog.Enabled)
        {
            mUserConfig.RateDialog.BestTimes++;
            State.Get<UserConfigManager>().SaveDelayed();
        }
    }
    
    public void DisableRateDialog()
    {
        mUserConfig.RateDialog.Enabled = false;
        State.Get<UserConfigManager>().SaveDelayed();
    }
    
    public void PostponeRateDialog()
    {
        // Clears every counter and the clock, so every condition must be met again from zero.
        mUserConfig.RateDialog.Later++;
        mUserConfig.RateDialog.AppStarts = 0;
        mUserConfig.RateDialog.BestTimes = 0;
        mUserConfig.RateDialog.TimestampTicks = 0;
        State.Get<UserConfigManager>().SaveDelayed();
    }

    public bool ShouldShowRateDialog()
    {
        if (!mUserConfig.RateDialog.Enabled)
            return false;

        DateTime now = DateTime.Now.ToUniversalTime();
        long passedMilliseconds = (now.Ticks - mUserConfig.RateDialog.TimestampTicks) / TimeSpan.TicksPerMillisecond;
        TimeSpan timeSpan = TimeSpan.FromMilliseconds(passedMilliseconds);
        bool dialogConditionStarts = mUserConfig.RateDialog.AppStarts >= mAppConditionStarts;
        // The best-times and elapsed-days conditions count only before the first postpone. After
        // that, only the app-start count can trigger the dialog.
        bool dialogConditionBestTimes = mUserConfig.RateDialog.Later == 0 && !(mUserConfig.RateDialog.BestTimes < mAppConditionBestTimes);
        bool dialogConditionReleasedDays = mUserConfig.RateDialog.Later == 0 && !(timeSpan.Days < mAppConditionReleasedDays);

        bool showDialog = false;
        showDialog = showDialog || dialogConditionStarts;
        showDialog = showDialog || dialogConditionBestTimes;
        showDialog = showDialog || dialogConditionReleasedDays;
        return showDialog;

    }
    
    /// <summary>
    /// Each step is the sum of the two before it, starting from aStart twice. For aStart 7 and aNr
    /// 1 to 4, the results are 7, 14, 21 and 35.
    /// </summary>
    private int getFibonacci(int aStart, int aNr)
    {
        return aNr < 2 ? aStart : getFibonacci(aStart, aNr - 2) + getFibonacci(aStart, aNr - 1);
    }
}
