/*
 * Keeps its own copy of the sleep start and wake-up times, loaded from the same PlayerPrefs keys
 * that StartSleepTime and WakeUpTime use, with defaults 21:00 and 09:00. At Start it compares the
 * DigitalClock time with that window and sets BehaviorHandler to sleeping or idle. Editing moves a
 * cursor: ToggleHoursMinutes switches between hour and minute, ConfirmAndNext moves from sleep to
 * wake time, and AdjustUp/AdjustDown change the selected field with wrap-around. Changes reach
 * PlayerPrefs only through SaveCurrentSettings or the second ConfirmAndNext.
 */
using TMPro;
using UnityEngine;

public class SleepManager : MonoBehaviour
{
    public TextMeshProUGUI sleepHourText, sleepMinuteText, wakeHourText, wakeMinuteText;
    /// <summary>
    /// Cursor state: which time (sleep or wake) and which part (hour or minute) the adjust methods
    /// change and the highlight marks.
    /// </summary>
    private bool isEditingSleepTime = true,
        isEditingHour = true;
    private DigitalClock digitalClock;
    private int sleepStartHour, sleepStartMinute, wakeUpHour, wakeUpMinute;

    private void Awake()
    {
        digitalClock = FindObjectOfType<DigitalClock>();
        if (digitalClock == null)
        {
            Debug.LogError("DigitalClock not found!");
        }
        // Loading before display makes the texts show saved values rather than zeros.
        LoadSettings();
        UpdateDisplayedTime();
    }

    private void Start()
    {
        // Relies on digitalClock having been found in Awake; the state is decided once here, not
        // per frame.
        var current = digitalClock.GetCurrentTime();

        UpdateClock(current);
        HighlightCurrentField();
    }

    void UpdateClock(System.DateTime currentTime)
    {
        int currentHour = currentTime.Hour;
        int currentMinute = currentTime.Minute;

        bool sleepTime = CheckIfSleepTime(currentHour, currentMinute);

        if (sleepTime)
        {
            Debug.Log("Sleep time");
            // DisableAllStates runs before one flag is set, so each branch leaves only its own
            // flag set by this method.
            BehaviorHandler.Instance.DisableAllStates();
            BehaviorHandler.Instance.isSleeping = true;
        }
        else
        {
            BehaviorHandler.Instance.DisableAllStates();
            BehaviorHandler.Instance.isIdle = true;
        }
    }

    private void Update() { }

    #region Public Methods
    public void AdjustUp()
    {
        AdjustTimeValue(true);
        UpdateDisplayedTime();
    }

    public void AdjustDown()
    {
        AdjustTimeValue(false);
        UpdateDisplayedTime();
    }

    private void AdjustTimeValue(bool increase)
    {
        if (isEditingSleepTime)
        {
            if (isEditingHour)
                sleepStartHour = AdjustValue(sleepStartHour, increase, 23);
            else
                sleepStartMinute = AdjustValue(sleepStartMinute, increase, 59);
        }
        else
        {
            if (isEditingHour)
                wakeUpHour = AdjustValue(wakeUpHour, increase, 23);
            else
                wakeUpMinute = AdjustValue(wakeUpMinute, increase, 59);
        }
    }

    public void ToggleHoursMinutes()
    {
        isEditingHour = !isEditingHour;
        HighlightCurrentField();
    }

    /// <summary>
    /// The first call moves from the sleep time to the wake time. The second saves both times and
    /// returns to the sleep hour. Each step starts on the hour field.
    /// </summary>
    public void ConfirmAndNext()
    {
        if (isEditingSleepTime)
        {
            isEditingSleepTime = false;
            isEditingHour = true;
        }
        else
        {
            SaveCurrentSettings();
            isEditingSleepTime = true;
            isEditingHour = true;
        }

        HighlightCurrentField();
    }
    #endregion

    #region Graphics updates methods
    private void HighlightCurrentField()
    {
        Color normal = new Color(1f, 1f, 1f),
            highlight = new Color(1f, 0.8f, 0.2f);
        // All four fields are reset to the normal colour first, so only one stays highlighted.
        sleepHourText.color = sleepMinuteText.color = wakeHourText.color = wakeMinuteText.color = normal;

        if (isEditingSleepTime)
        {
            if (isEditingHour)
                sleepHourText.color = highlight;
            else
                sleepMinuteText.color = highlight;
        }
        else
        {
            if (isEditingHour)
                wakeHourText.color = highlight;
            else
                wakeMinuteText.color = highlight;
        }
    }

    public void SaveCurrentSettings()
    {
        SaveSettings();
    }

    /// <summary>
    /// Writes two-digit values to each assigned text, then reapplies the highlight.
    /// </summary>
    private void UpdateDisplayedTime()
    {
        if (sleepHourText != null)
        {
            sleepHourText.text = LeadingZero(sleepStartHour);
        }
        if (sleepMinuteText != null)
        {
            sleepMinuteText.text = LeadingZero(sleepStartMinute);
        }
        if (wakeHourText != null)
        {
            wakeHourText.text = LeadingZero(wakeUpHour);
        }
        if (wakeMinuteText != null)
        {
            wakeMinuteText.text = LeadingZero(wakeUpMinute);
        }
        HighlightCurrentField();
    }
    #endregion

    #region Time Management
    /// <summary>
    /// Sleep runs from the start time up to, but not including, the wake time. If start is before
    /// wake, it is a same-day range; otherwise it crosses midnight. Example with 21:00 and 09:00:
    /// 23:30 and 08:59 count as sleep, 09:00 does not. Equal times take the second branch, where
    /// every time counts as sleep.
    /// </summary>
    private bool CheckIfSleepTime(int currentHour, int currentMinute)
    {
        System.TimeSpan sleepTime = new System.TimeSpan(sleepStartHour, sleepStartMinute, 0);
        System.TimeSpan wakeTime = new System.TimeSpan(wakeUpHour, wakeUpMinute, 0);
        System.TimeSpan currentTime = new System.TimeSpan(currentHour, currentMinute, 0);

        Debug.Log($"Current Time: {currentTime}, Sleep Start: {sleepTime}, Wake Up: {wakeTime}");

        if (sleepTime < wakeTime)
        {
            return currentTime >= sleepTime && currentTime < wakeTime;
        }
        else
        {
            return currentTime >= sleepTime || currentTime < wakeTime;
        }
    }

    /// <summary>
    /// Wraps within 0..maxValue. Example with maxValue 23: 23 up gives 24 % 24 = 0, and 0 down
    /// gives (0 − 1 + 24) % 24 = 23. Adding maxValue + 1 keeps the left operand non-negative, since
    /// % keeps the sign in C#.
    /// </summary>
    private int AdjustValue(int currentValue, bool increase, int maxValue)
    {
        if (increase)
        {
            return (currentValue + 1) % (maxValue + 1);
        }
        else
        {
            return (currentValue - 1 + (maxValue + 1)) % (maxValue + 1);
        }
    }
    #endregion

    #region Util Methods
    private string LeadingZero(int number)
    {
        return number.ToString("D2");
    }
    #endregion

    #region PlayerPrefs
    private void SaveSettings()
    {
        PlayerPrefs.SetInt("SleepStartHour", sleepStartHour);
        PlayerPrefs.SetInt("SleepStartMinute", sleepStartMinute);
        PlayerPrefs.SetInt("WakeUpHour", wakeUpHour);
        PlayerPrefs.SetInt("WakeUpMinute", wakeUpMinute);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Defaults apply only when a key is absent.
    /// </summary>
    private void LoadSettings()
    {
        sleepStartHour = PlayerPrefs.GetInt("SleepStartHour", 21);
        sleepStartMinute = PlayerPrefs.GetInt("SleepStartMinute", 0);
        wakeUpHour = PlayerPrefs.GetInt("WakeUpHour", 9);
        wakeUpMinute = PlayerPrefs.GetInt("WakeUpMinute", 0);
    }
    #endregion
}
