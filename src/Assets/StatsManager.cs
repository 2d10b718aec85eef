// Soubor: StatsManager.cs
using UnityEngine;

public class StatsManager : MonoBehaviour
{
    public static StatsManager Instance { get; private set; }

    // Proměnné pro statistiky
    private int successfulFeedsCount = 0;
    private int talksCount = 0;
    private int unsuccessfulFeedsCount = 0;
    private int winsCount = 0;
    // Nové proměnné pro baterii a jídlo
    private float batteryLevel = 0f; // Stav baterie (0-100%)
    /// <summary>
    /// These start values are replaced in Awake by LoadStats, whose defaults for missing keys are
    /// 100 for battery and 50 for food.
    /// </summary>
    private float foodSupplyLevel = 0f; // Úroveň zásoby jídla (0-100, nebo jiná škála)

    // Klíče pro PlayerPrefs (konstanty pomáhají vyhnout se překlepům)
    private const string KeySuccessfulFeeds = "Stat_SuccessfulFeeds";
    private const string KeyTalks = "Stat_Talks";
    private const string KeyUnsuccessfulFeeds = "Stat_UnsuccessfulFeeds";
    private const string KeyWins = "Stat_Wins";
    private const string KeyBatteryLevel = "Stat_BatteryLevel";
    private const string KeyFoodSupplyLevel = "Stat_FoodSupplyLevel";

    /// <summary>
    /// The first instance becomes the singleton, survives scene loads and loads saved stats once;
    /// any later copy destroys its whole GameObject, including other components on it.
    /// </summary>
    void Awake()
    {
        // Implementace Singleton
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            LoadStats();
        }
        else
        {
            // Destroy takes effect at the end of the frame; Instance keeps pointing to the first
            // object.
            Destroy(gameObject);
        }
    }

    // --- Metody pro aktualizaci statistik ---

    public void IncrementSuccessfulFeeds()
    {
        successfulFeedsCount++;
        // Every change rewrites all six keys and flushes to disk, so each increment costs one disk
        // write.
        SaveStats();
        Debug.Log($"Úspěšné krmení: {successfulFeedsCount}");
    }

    public void IncrementTalks()
    {
        talksCount++;
        SaveStats();
        Debug.Log($"Promluveno: {talksCount}");
    }

    public void IncrementUnsuccessfulFeeds()
    {
        unsuccessfulFeedsCount++;
        SaveStats();
        Debug.Log($"Neúspěšné krmení: {unsuccessfulFeedsCount}");
    }

    public void IncrementWins()
    {
        winsCount++;
        SaveStats();
        Debug.Log($"Výhry: {winsCount}");
    }

    // Nová metoda pro nastavení úrovně baterie
    public void UpdateBatteryLevel(float newLevel)
    {
        // For example 120 becomes 100 and -5 becomes 0.
        batteryLevel = Mathf.Clamp(newLevel, 0f, 100f); // Ujistíme se, že je v rozsahu 0-100
        SaveStats();
        Debug.Log($"Stav baterie: {batteryLevel}%");
    }

    // Nová metoda pro aktualizaci zásoby jídla
    public void UpdateFoodSupplyLevel(float newLevel)
    {
        // Only the lower bound is enforced: -3 becomes 0, while 250 stays 250.
        foodSupplyLevel = Mathf.Max(0f, newLevel); // Zajištění, že zásoba nebude záporná
        SaveStats();
        Debug.Log($"Zásoba jídla: {foodSupplyLevel}");
    }


    // --- Metody pro získání statistik ---

    public int GetSuccessfulFeeds() => successfulFeedsCount;
    public int GetTalks() => talksCount;
    public int GetUnsuccessfulFeeds() => unsuccessfulFeedsCount;
    public int GetWins() => winsCount;
    // Nové metody pro získání stavu baterie a jídla
    public float GetBatteryLevel() => batteryLevel;
    public float GetFoodSupplyLevel() => foodSupplyLevel;

    // --- Práce s PlayerPrefs ---

    private void LoadStats()
    {
        successfulFeedsCount = PlayerPrefs.GetInt(KeySuccessfulFeeds, 0);
        talksCount = PlayerPrefs.GetInt(KeyTalks, 0);
        unsuccessfulFeedsCount = PlayerPrefs.GetInt(KeyUnsuccessfulFeeds, 0);
        winsCount = PlayerPrefs.GetInt(KeyWins, 0);
        // Načítání nových hodnot
        batteryLevel = PlayerPrefs.GetFloat(KeyBatteryLevel, 100f);
        foodSupplyLevel = PlayerPrefs.GetFloat(KeyFoodSupplyLevel, 50f);
        Debug.Log("Statistiky načteny z PlayerPrefs.");
    }

    private void SaveStats()
    {
        PlayerPrefs.SetInt(KeySuccessfulFeeds, successfulFeedsCount);
        PlayerPrefs.SetInt(KeyTalks, talksCount);
        PlayerPrefs.SetInt(KeyUnsuccessfulFeeds, unsuccessfulFeedsCount);
        PlayerPrefs.SetInt(KeyWins, winsCount);
        // Ukládání nových hodnot
        PlayerPrefs.SetFloat(KeyBatteryLevel, batteryLevel);
        PlayerPrefs.SetFloat(KeyFoodSupplyLevel, foodSupplyLevel);
        PlayerPrefs.Save(); // Důležité pro uložení na disk
        Debug.Log("Statistiky uloženy do PlayerPrefs.");
    }

    void OnApplicationQuit()
    {
        SaveStats();
    }

    // --- Nástroje pro debugging (volitelné) ---

    [ContextMenu("DEBUG: Smazat všechny statistiky (PlayerPrefs)")]
    public void ClearAllStatsPlayerPrefs()
    {
         PlayerPrefs.DeleteKey(KeySuccessfulFeeds);
         PlayerPrefs.DeleteKey(KeyTalks);
         PlayerPrefs.DeleteKey(KeyUnsuccessfulFeeds);
         PlayerPrefs.DeleteKey(KeyWins);
         // Mazání nových klíčů
         PlayerPrefs.DeleteKey(KeyBatteryLevel);
         PlayerPrefs.DeleteKey(KeyFoodSupplyLevel);
         PlayerPrefs.Save();
         Debug.LogWarning("Všechny uložené statistiky smazány! Pro zobrazení změn restartujte hru nebo načtěte znovu.");
         // Reloading after the delete resets memory to the defaults: counters 0, battery 100, food
         // 50. Panels already showing stats keep their old text until they refresh.
         LoadStats();
    }
}
