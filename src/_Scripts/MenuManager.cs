/*
 * Central menu controller kept as a single static Instance. It collects MenuPanel children, sends
 * W/S/Space to the panel last shown through ShowPanel, and uses Space hold timers to hide panels
 * and open the CircularMenu. Panels are found by object name and shown one at a time;
 * HideAllPanels clears the current panel, while SetPanelsOff only deactivates them. Every few
 * seconds it asks ApiService for battery status; the results arrive through the
 * OnBatteryStatusUpdated event, are cached in two public fields, and decide whether the panel at
 * index 7 is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Panels assigned in the Inspector; Start and RegisterPanel append more without duplicates.
    /// List order matters because index 0 and index 7 are used directly.
    /// </summary>
    [SerializeField]
    public List<MenuPanel> menuPanels = new List<MenuPanel>();

    /// <summary>
    /// Target of keyboard navigation; it is set only by ShowPanel and cleared by HideAllPanels.
    /// </summary>
    private MenuPanel currentPanel;
    public static MenuManager Instance { get; private set; }

    public CircularMenu circleMenu;
    /// <summary>
    /// The two hold timers add Time.deltaTime while Space is held and reset on release;
    /// intervalGetBatteryStatus paces the battery polling.
    /// </summary>
    private float spaceHoldTime = 0f,
        spaceHoldTimeForPanels = 0f,
        intervalGetBatteryStatus = 0f;
    /// <summary>
    /// Latches that let each hold threshold fire once per press instead of on every frame after it
    /// is reached.
    /// </summary>
    private bool actionPerformed = false,
        actionPerformedForPanels = false;
    public bool isMenuOpen = false;

    private MenuPanel[] childPanels;

    public float lastKnownCapacity;
    public bool lastKnownPluggedInState;

    /// <summary>
    /// Index 0 plays for navigation, 1 for selection and opening the circle menu, and 2 for
    /// closing, so the array needs at least three clips.
    /// </summary>
    public AudioClip[] audioClips;
    private AudioSource audioSource;

    void Awake()
    {
        // Singleton pattern
        audioSource = GetComponent<AudioSource>();
        // The circle menu is hidden here, before the singleton check, so this also happens on a
        // duplicate instance that then destroys itself.
        circleMenu = FindObjectOfType<CircularMenu>();
        if (circleMenu != null)
        {
            circleMenu.gameObject.SetActive(false);
        }
        else
        {
            Debug.Log("NULLCIRCLE");
        }

        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second MenuManager destroys its whole GameObject, keeping the first Instance.
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // Subscribing before the request lets the reply to this first GetBatteryStatus call reach
        // HandleBatteryDataReceived.
        ApiService.OnBatteryStatusUpdated += HandleBatteryDataReceived;

        ApiService.Instance.GetBatteryStatus();

        // Passing true includes inactive children, so panels that start hidden are registered too.
        childPanels = GetComponentsInChildren<MenuPanel>(true);

        foreach (var panel in childPanels)
        {
            if (!menuPanels.Contains(panel))
            {
                menuPanels.Add(panel);
                Debug.Log("Auto-registered panel: " + panel.name);
            }
        }

        SetPanelsOff();
        if (menuPanels.Count > 0)
        {
            // Briefly activating and then deactivating the first panel lets Unity run its
            // first-activation callbacks, such as Awake, before the panel is hidden again.
            menuPanels[0].gameObject.SetActive(true);
            menuPanels[0].gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (currentPanel != null)
        {
            // SetPanelsOff leaves currentPanel set, so this check keeps input from reaching a
            // panel hidden that way.
            if (currentPanel.isActiveAndEnabled)
            {
                if (Input.GetKeyDown(KeyCode.W))
                {
                    audioSource.PlayOneShot(audioClips[0]);

                    currentPanel.NavigateUp();
                }
                else if (Input.GetKeyDown(KeyCode.S))
                {
                    audioSource.PlayOneShot(audioClips[0]);
                    currentPanel.NavigateDown();
                }
                else if (Input.GetKeyDown(KeyCode.Space))
                {
                    audioSource.PlayOneShot(audioClips[1]);
                    currentPanel.SelectCurrent();
                }
            }
        }

        // S also closes the circle menu unless its submenu container is open, so one S press can
        // both navigate the current panel and close the menu.
        if (circleMenu != null)
        {
            if (Input.GetKeyDown(KeyCode.S))
            {
                if (circleMenu.subMenuContainer.activeSelf == false)
                {
                    UnShowCircleMenuFromOtherScript();
                    isMenuOpen = false;
                    audioSource.PlayOneShot(audioClips[2]);
                }
            }

            // Example: holding Space for 1.2 s hides all panels once at 0.5 s and opens the circle
            // menu once at 1 s, while the first frame's GetKeyDown also selects in the current
            // panel. Releasing resets both timers and both latches.
            if (Input.GetKey(KeyCode.Space))
            {
                spaceHoldTimeForPanels += Time.deltaTime;

                if (spaceHoldTimeForPanels >= 0.5f && !actionPerformedForPanels)
                {
                    SetPanelsOff();
                    audioSource.PlayOneShot(audioClips[2]);

                    actionPerformedForPanels = true;
                }

                spaceHoldTime += Time.deltaTime;

                if (spaceHoldTime >= 1f && !actionPerformed)
                {
                    isMenuOpen = true;
                    actionPerformed = true;
                    ShowCircleMenuFromOtherScript();
                    audioSource.PlayOneShot(audioClips[1]);
                }
            }
            else
            {
                spaceHoldTime = 0f;
                actionPerformed = false;

                spaceHoldTimeForPanels = 0f;
                actionPerformedForPanels = false;
            }
        }

        intervalGetBatteryStatus += Time.deltaTime;

        // Polling runs only when more than eight panels are registered, which also guarantees that
        // index 7 exists.
        if (menuPanels.Count > 8)
        {
            if (intervalGetBatteryStatus > 5f)
            {
                ApiService.Instance.GetBatteryStatus();

                intervalGetBatteryStatus = 0f;

                // Uses the values last cached by HandleBatteryDataReceived, which may come from an
                // earlier request than the one just sent. Example: capacity 40, not plugged in and
                // panel 7 hidden shows the panel; being plugged in shows it regardless of
                // capacity.
                if (lastKnownPluggedInState == true || (lastKnownCapacity <= 50f && menuPanels[7].isActiveAndEnabled == false))
                {
                    menuPanels[7].gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Hides every registered panel, then activates and initializes the given one and makes it the
    /// input target.
    /// </summary>
    public void ShowPanel(MenuPanel panel)
    {
        if (panel == null)
        {
            Debug.LogError("Trying to show a null panel");
            return;
        }

        Debug.Log("Showing panel: " + panel.PanelName);

        HideAllPanels();

        panel.gameObject.SetActive(true);

        panel.Initialize();

        currentPanel = panel;
        Debug.Log(string.Format("Panel activated: {0}", panel.gameObject.activeSelf));
    }

    public void ShowPanelByName(string panelName)
    {
        MenuPanel panel = FindPanelByName(panelName);
        if (panel != null)
        {
            ShowPanel(panel);
        }
        else
        {
            Debug.LogWarning("Panel with name '" + panelName + "' not found.");
        }
    }

    public void HideAllPanels()
    {
        foreach (MenuPanel panel in menuPanels)
        {
            panel.gameObject.SetActive(false);
        }

        currentPanel = null;
    }

    /// <summary>
    /// Makes three passes over the list, each comparing trimmed names: exact, then
    /// case-insensitive, then exact with spaces removed; the first hit wins. Example: " Death
    /// Screen Panel" matches a panel named "DeathScreenPanel" only in the third pass. Returns null
    /// when nothing matches or the list is empty.
    /// </summary>
    private MenuPanel FindPanelByName(string panelName)
    {
        foreach (MenuPanel panel in menuPanels)
        {
            string panelObjectName = panel.name.Trim();
            string searchName = panelName.Trim();

            Debug.Log("Checking panel: '" + panelObjectName + "' against '" + searchName + "'");

            if (panelObjectName == searchName)
            {
                Debug.Log("Found exact match: " + panel);
                return panel;
            }
        }

        foreach (MenuPanel panel in menuPanels)
        {
            string panelObjectName = panel.name.Trim();
            string searchName = panelName.Trim();

            if (string.Equals(panelObjectName, searchName, System.StringComparison.OrdinalIgnoreCase))
            {
                Debug.Log("Found case-insensitive match: " + panel);
                return panel;
            }
        }

        foreach (MenuPanel panel in menuPanels)
        {
            string panelObjectName = panel.name.Trim();
            string searchName = panelName.Trim();

            string panelObjectNameNoSpaces = panelObjectName.Replace(" ", "");
            string searchNameNoSpaces = searchName.Replace(" ", "");

            if (panelObjectNameNoSpaces == searchNameNoSpaces)
            {
                Debug.Log("Found match after removing spaces: " + panel);
                return panel;
            }
        }

        Debug.LogWarning("No panel found with name similar to '" + panelName + "'");
        return null;
    }

    /// <summary>
    /// A panel already in the list is ignored.
    /// </summary>
    public void RegisterPanel(MenuPanel panel)
    {
        if (!menuPanels.Contains(panel))
        {
            menuPanels.Add(panel);
        }
    }

    public void ShowCircleMenuFromOtherScript()
    {
        if (circleMenu != null)
        {
            circleMenu.ResetMenu();
            if (!circleMenu.gameObject.activeSelf)
                circleMenu.gameObject.SetActive(true);
        }
        else
        {
            Debug.LogError("CircularMenu not found in scene!");
        }
    }

    /// <summary>
    /// Resets the menu before hiding it and clears isMenuOpen even when circleMenu is null.
    /// </summary>
    public void UnShowCircleMenuFromOtherScript()
    {
        if (circleMenu != null)
        {
            circleMenu.ResetMenu();
        }

        if (circleMenu != null && circleMenu.gameObject.activeSelf)
            circleMenu.gameObject.SetActive(false);
        isMenuOpen = false;
    }

    /// <summary>
    /// Unlike HideAllPanels, this leaves currentPanel untouched.
    /// </summary>
    private void SetPanelsOff()
    {
        foreach (MenuPanel panel in menuPanels)
        {
            panel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// If the circle menu exists but is already hidden, only the flag is cleared; a missing circle
    /// menu leaves isMenuOpen as it was.
    /// </summary>
    public void CloseAllMenusAndPanels()
    {
        Debug.Log("Closing all menus and panels...");
        SetPanelsOff();
        if (circleMenu != null && circleMenu.gameObject.activeSelf)
        {
            UnShowCircleMenuFromOtherScript();
        }
        else if (circleMenu == null)
        {
            Debug.LogWarning("CircularMenu reference is null, cannot close it.");
        }
        else
        {
            isMenuOpen = false;
        }
    }

    /// <summary>
    /// Closing everything first leaves the death screen as the only visible panel; this depends on
    /// a panel whose name matches "DeathScreenPanel".
    /// </summary>
    public void AnimalDead()
    {
        CloseAllMenusAndPanels();

        ShowPanelByName("DeathScreenPanel");
    }

    public void ResetApplication()
    {
        Debug.LogWarning("!!! RESETTING ENTIRE APPLICATION !!!");

        CloseAllMenusAndPanels();

        // All keys are deleted first, then each manager clears its own keys, and Save writes the
        // result before scene 0 reloads.
        PlayerPrefs.DeleteAll();
        StatsManager.Instance.ClearAllStatsPlayerPrefs();
        AchievementManager.Instance.ClearAllAchievementPlayerPrefs();
        PlayerPrefs.Save();
        Debug.Log("All PlayerPrefs have been deleted.");

        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Unsubscribes from the static event so it stops calling into this destroyed instance.
    /// </summary>
    private void OnDestroy()
    {
        ApiService.OnBatteryStatusUpdated -= HandleBatteryDataReceived;
    }

    /// <summary>
    /// Caches both values for the polling check in Update and passes capacity to StatsManager when
    /// one exists.
    /// </summary>
    private void HandleBatteryDataReceived(float capacity, bool isPluggedIn)
    {
        Debug.Log($"MyGameController - Baterie aktualizována! Kapacita: {capacity}%, Připojeno: {isPluggedIn}");

        lastKnownCapacity = capacity;

        lastKnownPluggedInState = isPluggedIn;

        StatsManager.Instance?.UpdateBatteryLevel(capacity);
    }

    /// <summary>
    /// Unlike Start and Update, this checks ApiService.Instance for null before sending the
    /// request.
    /// </summary>
    public void UIGetBatteryStatusManual()
    {
        if (ApiService.Instance != null)
        {
            Debug.Log("MyGameController: Requesting manual battery status update...");
            ApiService.Instance.GetBatteryStatus();
        }
    }
}
