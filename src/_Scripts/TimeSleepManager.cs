/*
 * Links the StartSleepTime and WakeUpTime editors. isEditingStartSleepTime chooses which editor is
 * active, and isActiveStartTime/isActiveEndTime, which the editors set themselves, gate their key
 * handling. UpdateSleepState compares the DigitalClock on this GameObject with the two editors'
 * times and sets BehaviorHandler to sleeping or idle; it runs at start and after every edit in
 * TimeSettingBase.
 */
using UnityEngine;

public class TimeSleepManager : MonoBehaviour
{
    public bool isEditingStartSleepTime = true;
    public bool isActiveStartTime = false;
    public bool isActiveEndTime = false;

    private DigitalClock digitalClock;
    public StartSleepTime startSleepTime;
    public WakeUpTime wakeUpTime;

    private void Awake() { }

    private void Start()
    {
        // The first menu panel is active only while Initialize runs, because FindObjectOfType
        // skips inactive objects and would not find editors placed under it.
        MenuManager.Instance.menuPanels[0].gameObject.SetActive(true);

        Initialize();

        MenuManager.Instance.menuPanels[0].gameObject.SetActive(false);
    }

    private void Update() { }


    private void Initialize()
    {
        digitalClock = GetComponent<DigitalClock>();
        if (startSleepTime == null)
            startSleepTime = FindObjectOfType<StartSleepTime>();
        if (wakeUpTime == null)
            wakeUpTime = FindObjectOfType<WakeUpTime>();

        if (digitalClock == null)
            Debug.LogError("DigitalClock not found!");
        if (startSleepTime == null)
            Debug.LogError("StartSleepTime not found!");
        if (wakeUpTime == null)
            Debug.LogError("WakeUpTime not found!");

        UpdateTimeEditorState();
        UpdateSleepState();

        Debug.Log("Inicializace po prodlevě dokončena.");
    }

    public void ToggleTimeEditor()
    {
        string editingState = isEditingStartSleepTime ? "času spánku" : "času probuzení";
        Debug.Log("Přepnuto na úpravu " + editingState);

        UpdateTimeEditorState();
    }

    /// <summary>
    /// Exactly one editor is active at a time: the start editor when isEditingStartSleepTime is
    /// true, otherwise the wake editor.
    /// </summary>
    private void UpdateTimeEditorState()
    {
        if (startSleepTime != null)
            startSleepTime.SetActive(isEditingStartSleepTime);
        if (wakeUpTime != null)
            wakeUpTime.SetActive(!isEditingStartSleepTime);
    }

    /// <summary>
    /// Returns early without a clock; both editors must be assigned, because CheckIfSleepTime reads
    /// their times.
    /// </summary>
    public void UpdateSleepState()
    {
        if (digitalClock == null)
            return;
        System.DateTime currentTime = digitalClock.GetCurrentTime();
        bool sleepTimeActive = CheckIfSleepTime(currentTime.Hour, currentTime.Minute);
        if (sleepTimeActive)
        {
            Debug.Log("Sleep time active");
            BehaviorHandler.Instance.DisableAllStates();
            BehaviorHandler.Instance.isSleeping = true;
        }
        else
        {
            Debug.Log("Wake time active");
            BehaviorHandler.Instance.DisableAllStates();
            BehaviorHandler.Instance.isIdle = true;
        }
    }

    /// <summary>
    /// Same rule as SleepManager: sleep lasts from the start time up to the wake time, wrapping
    /// past midnight when the start is not before the wake time.
    /// </summary>
    private bool CheckIfSleepTime(int currentHour, int currentMinute)
    {
        // GetTime() by měl vracet System.TimeSpan v rozmezí 00:00:00 až 23:59:59
        System.TimeSpan sleepTime = startSleepTime.GetTime();
        System.TimeSpan wakeTime = wakeUpTime.GetTime();
        System.TimeSpan currentTime = new System.TimeSpan(currentHour, currentMinute, 0);

        Debug.Log($"Current: {currentTime}, Sleep Start: {sleepTime}, Wake Up: {wakeTime}");

        if (sleepTime < wakeTime)
            return currentTime >= sleepTime && currentTime < wakeTime;
        else
            return currentTime >= sleepTime || currentTime < wakeTime;
    }
}
