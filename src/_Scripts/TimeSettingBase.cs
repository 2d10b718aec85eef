using UnityEngine;
using TMPro;

/// <summary>
/// Edits one hour and minute pair; subclasses supply the PlayerPrefs keys, defaults and child
/// object names.
/// </summary>
public abstract class TimeSettingBase : MonoBehaviour
{
    protected TMP_Text hourText;
    protected TMP_Text minuteText;
    protected int hours;
    protected int minutes;
    protected bool isEditingHour = true;
    private bool isActive = false;
    protected TimeSleepManager manager; // Reference na hlavní manažer

    protected abstract string HourPlayerPrefsKey
    {
        get;
    }
    protected abstract string MinutePlayerPrefsKey
    {
        get;
    }
    protected abstract int DefaultHour
    {
        get;
    }
    protected abstract int DefaultMinute
    {
        get;
    }
    protected abstract string HourChildName
    {
        get;
    }
    protected abstract string MinuteChildName
    {
        get;
    }

    protected virtual void Awake()
    {
        // Find without a slash looks only at direct children; a missing child or text component is
        // logged and the field stays null.
        Transform hourTransform = transform.Find(HourChildName);
        Transform minuteTransform = transform.Find(MinuteChildName);

        if (hourTransform != null)
            hourText = hourTransform.GetComponent<TMP_Text>();
        if (minuteTransform != null)
            minuteText = minuteTransform.GetComponent<TMP_Text>();

        if (hourText == null)
            Debug.LogError("Hour TMP_Text not found in child '" + HourChildName + "' of " + gameObject.name);
        if (minuteText == null)
            Debug.LogError("Minute TMP_Text not found in child '" + MinuteChildName + "' of " + gameObject.name);

        manager = FindObjectOfType<TimeSleepManager>();

        // Load before display so the texts show the stored time.
        LoadSettings();
        UpdateDisplayedTime();
    }

    protected virtual void Update()
    {
        // Only the instance switched on through SetActive reacts to keys, even when the manager
        // flags allow editing.
        if (!isActive)
            return;

        if (manager.isActiveStartTime || manager.isActiveEndTime)
        {
            // Toggle mezi hodinami a minutami
            if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.D))
            {
                // A and D both toggle, since there are only two fields to move between.
                ToggleHoursMinutes();
            }
            // W wins if W and S are pressed in the same frame.
            if (Input.GetKeyDown(KeyCode.W))
            {
                AdjustTimeValue(true); // zvýšení hodnoty
            }
            else if (Input.GetKeyDown(KeyCode.S))
            {
                AdjustTimeValue(false); // snížení hodnoty
            }
        }
    }

    /// <summary>
    /// Nastaví, zda je tato komponenta aktivní (a tedy zobrazuje highlight).
    /// </summary>
    public void SetActive(bool active)
    {
        isActive = active;
        UpdateVisualState();
    }

    /// <summary>
    /// Přetočení mezi editací hodin a minut.
    /// </summary>
    private void ToggleHoursMinutes()
    {
        isEditingHour = !isEditingHour;
        UpdateVisualState();
    }

    /// <summary>
    /// Zvýší nebo sníží aktuální časovou hodnotu podle toho, zda editujeme hodiny nebo minuty.
    /// Po změně se uloží do PlayerPrefs a aktualizuje se zobrazení.
    /// </summary>
    private void AdjustTimeValue(bool increase)
    {
        if (isEditingHour)
            hours = AdjustValue(hours, increase, 23);
        else
            minutes = AdjustValue(minutes, increase, 59);
        // Each step is saved immediately, then the manager is asked to recompute the sleep state
        // with the new value.
        UpdateDisplayedTime();
        SaveSettings();
        if (manager != null)
            manager.UpdateSleepState();
    }

    /// <summary>
    /// Vypočítá novou hodnotu s wrap-around.
    /// </summary>
    protected int AdjustValue(int currentValue, bool increase, int maxValue)
    {
        // Wraps within 0..maxValue: with 59, 59 goes up to 0 and 0 goes down to 59.
        if (increase)
            return (currentValue + 1) % (maxValue + 1);
        else
            return (currentValue - 1 + (maxValue + 1)) % (maxValue + 1);
    }

    /// <summary>
    /// Aktualizuje vizuální style podle aktivity. Pokud je komponenta aktivní,
    /// zobrazí se highlight u vybrané části (hodiny nebo minuty), jinak se zobrazí normální barva.
    /// </summary>
    private void UpdateVisualState()
    {
        Color normalColor = Color.white;
        Color highlightColor = new Color(1f, 0.8f, 0.2f);
        if (isActive)
        {
            hourText.color = isEditingHour ? highlightColor : normalColor;
            minuteText.color = isEditingHour ? normalColor : highlightColor;
        }
        else
        {
            hourText.color = normalColor;
            minuteText.color = normalColor;
        }
    }

    /// <summary>
    /// Aktualizuje zobrazení časových TMP_Text komponent.
    /// </summary>
    protected void UpdateDisplayedTime()
    {
        if (hourText != null)
            hourText.text = FormatTimeComponent(hours);
        if (minuteText != null)
            minuteText.text = FormatTimeComponent(minutes);
        UpdateVisualState();
    }

    /// <summary>
    /// Převrátí hodnotu do formátu s nulou na začátku (např. 7 -> "07").
    /// </summary>
    protected string FormatTimeComponent(int value)
    {
        return value.ToString("D2");
    }

    /// <summary>
    /// Ukládá aktuální nastavení do PlayerPrefs pomocí zadaných klíčů.
    /// </summary>
    protected void SaveSettings()
    {
        PlayerPrefs.SetInt(HourPlayerPrefsKey, hours);
        PlayerPrefs.SetInt(MinutePlayerPrefsKey, minutes);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Načte nastavení z PlayerPrefs nebo použije výchozí hodnoty.
    /// </summary>
    protected void LoadSettings()
    {
        hours = PlayerPrefs.GetInt(HourPlayerPrefsKey, DefaultHour);
        minutes = PlayerPrefs.GetInt(MinutePlayerPrefsKey, DefaultMinute);
    }

    public System.TimeSpan GetTime()
    {
        return new System.TimeSpan(hours, minutes, 0);
    }

    /// <summary>
    /// A second call only clears the flag; turning on also marks the start time as the one edited
    /// before ToggleTimeEditor runs.
    /// </summary>
    public void ChangeStartTime()
    {
        if (manager.isActiveStartTime == true)
        {
            manager.isActiveStartTime = false;
        }

        else
        {
            manager.isActiveStartTime = true;
            manager.isEditingStartSleepTime = true;
            manager.ToggleTimeEditor();
        }
    }

    /// <summary>
    /// Same as ChangeStartTime, but marks the wake time as the one being edited.
    /// </summary>
    public void ChangeEndTime()
    {
        if (manager.isActiveEndTime == true)
        {
            manager.isActiveEndTime = false;
        }
        else
        {
            manager.isActiveEndTime = true;
            manager.isEditingStartSleepTime = false;
            manager.ToggleTimeEditor();

        }
    }
}
