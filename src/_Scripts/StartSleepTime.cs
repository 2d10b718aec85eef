/*
 * Points TimeSettingBase at the sleep-start keys SleepStartHour and SleepStartMinute, which
 * SleepManager shares, with a default of 21:00 and child texts named HourText and MinuteText.
 */
using UnityEngine;

public class StartSleepTime : TimeSettingBase
{
    protected override string HourPlayerPrefsKey
    {
        get { return "SleepStartHour"; }
    }

    protected override string MinutePlayerPrefsKey
    {
        get { return "SleepStartMinute"; }
    }

    protected override int DefaultHour
    {
        get { return 21; }
    }

    protected override int DefaultMinute
    {
        get { return 0; }
    }

    protected override string HourChildName
    {
        get { return "HourText"; }
    }

    protected override string MinuteChildName
    {
        get { return "MinuteText"; }
    }
}
