/// <summary>
/// Points TimeSettingBase at the wake-up keys WakeUpHour and WakeUpMinute, which SleepManager
/// shares, with a default of 09:00 and child texts named HourText and MinuteText.
/// </summary>
public class WakeUpTime : TimeSettingBase
{
    protected override string HourPlayerPrefsKey
    {
        get { return "WakeUpHour"; }
    }

    protected override string MinutePlayerPrefsKey
    {
        get { return "WakeUpMinute"; }
    }

    protected override int DefaultHour
    {
        get { return 9; }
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
