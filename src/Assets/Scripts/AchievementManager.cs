/*
 * Tracks three achievements (answers, feeds, wins) in one instance that survives scene loads and
 * is reached through the static Instance. Awake keeps only the first instance, and that instance
 * gives each data object its id, display name, starting target and step. Every increment and every
 * successful claim goes through a shared helper, then writes all three achievements to PlayerPrefs
 * and flushes them. UI reads the data through the getters and claims rewards through the TryClaim
 * methods, which return false and log a warning while the target is not yet reached.
 */
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
    [Header("Answers Config")]
    [SerializeField]
    private int initialAnswersTarget = 2;
    [SerializeField]
    private int answersTargetIncrement = 2;

    [SerializeField]
    [Header("Feeds Config")]
    private int initialFeedsTarget = 2;
    [SerializeField]
    private int feedsTargetIncrement = 2;

    [Header("Wins Config")]
    [SerializeField]
    private int initialWinsTarget = 1; // Pro výhry může cíl být vždy 1
    [SerializeField]
    private int winsTargetIncrement = 1;

    // Instance třídy AchievementData pro jednotlivé achievementy
    public AchievementData answersAchievement;
    public AchievementData feedsAchievement;
    public AchievementData winsAchievement;

    // Singleton instance pro snadný přístup z jiných skriptů
    public static AchievementManager Instance { get; private set; }

    private void Awake()
    {
        // Implementace Singletonu
        if (Instance == null)
        {
            Instance = this;
            // Manager přežije přechody mezi scénami
            DontDestroyOnLoad(gameObject);
            // Only the surviving instance initializes, so a duplicate destroyed in the else branch
            // never touches the data.
            InitializeAchievements();
        }
        else
        {
            // Pokud už instance existuje, zničíme tento duplicitní objekt
            Destroy(gameObject);
        }
    }

    private void InitializeAchievements()
    {
        // Inicializace každého achievementu.
        answersAchievement.Initialize("Answers", "Odpovědi", initialAnswersTarget, answersTargetIncrement);
        feedsAchievement.Initialize("Feeds", "Krmení", initialFeedsTarget, feedsTargetIncrement);
        winsAchievement.Initialize("Wins", "Výhry", initialWinsTarget, winsTargetIncrement);

        Debug.Log("Achievement Manager Initialized and data loaded.");
    }

    // Funkce pro zvýšení progressu
    public void IncrementAnswers()
    {
        ProcessIncrement(ref answersAchievement);
    }

    public void IncrementFeeds()
    {
        ProcessIncrement(ref feedsAchievement);
    }

    public void IncrementWins()
    {
        ProcessIncrement(ref winsAchievement);
    }

    /// <summary>
    /// Because the field is taken by ref, changes made through the parameter reach the manager's
    /// own field whatever kind of type AchievementData is.
    /// </summary>
    private void ProcessIncrement(ref AchievementData achievement)
    {
        achievement.IncrementProgress();
        Debug.Log(achievement.name + " progress: " + achievement.GetDisplayText());
        // Reaching the target only logs here; nothing is granted until one of the TryClaim methods
        // is called.
        if (achievement.IsTargetReached())
        {
            Debug.Log("Achievement '" + achievement.name + "' cíl dosažen! Připraveno k vyzvednutí odměny.");
        }
        // Saving after every increment keeps progress on disk even if OnApplicationQuit never
        // runs.
        SaveAllAchievements(); // Po každém zvýšení uložíme celý savestate
    }

    // Funkce pro vyzvednutí odměny
    public bool TryClaimAnswerReward()
    {
        return TryClaimReward(ref answersAchievement);
    }

    public bool TryClaimFeedReward()
    {
        return TryClaimReward(ref feedsAchievement);
    }

    public bool TryClaimWinReward()
    {
        return TryClaimReward(ref winsAchievement);
    }

    /// <summary>
    /// Claims only when IsTargetReached is true; ProcessRewardClaim runs first and the save
    /// follows, so the stored state is the one after the claim, and true tells the caller to
    /// refresh its display.
    /// </summary>
    private bool TryClaimReward(ref AchievementData achievement)
    {
        if (achievement.IsTargetReached())
        {
            achievement.ProcessRewardClaim();
            SaveAllAchievements();
            return true;
        }
        else
        {
            Debug.LogWarning("Pokus o vyzvednutí odměny pro '" + achievement.name + "', ale cíl ještě nebyl dosažen (" + achievement.GetDisplayText() + ").");
            return false;
        }
    }

    // Funkce pro uložení dat všech achievementů
    public void SaveAllAchievements()
    {
        answersAchievement.SaveProgress();
        feedsAchievement.SaveProgress();
        winsAchievement.SaveProgress();
        // The Set calls inside SaveProgress only stage values, and PlayerPrefs.Save writes them
        // out right away.
        PlayerPrefs.Save(); // ZAJISTÍ FYZICKÉ ULOŽENÍ NA DISK!
        Debug.Log("All achievement data saved to PlayerPrefs.");
    }

    // Velmi důležité: Uložit data, když aplikace končí
    private void OnApplicationQuit()
    {
        SaveAllAchievements();
        Debug.Log("Application quitting, achievements saved.");
    }

    // Veřejné gettery pro přístup k datům achievementů z UI
    public AchievementData GetAnswersData() => answersAchievement;
    public AchievementData GetFeedsData() => feedsAchievement;
    public AchievementData GetWinsData() => winsAchievement;

    #region TEST FUNKCE PRO REDAKTOR
    [ContextMenu("Test: Increment Answers")]
    public void TestIncrementAnswers() => IncrementAnswers();

    [ContextMenu("Test: Increment Feeds")]
    public void TestIncrementFeeds() => IncrementFeeds();

    [ContextMenu("Test: Increment Wins")]
    public void TestIncrementWins() => IncrementWins();

    /// <summary>
    /// This runs only from the editor's context menu. It deletes the six keys named id + "_Current"
    /// and id + "_Target", then initializes again so the data in memory starts over from the
    /// configured targets.
    /// </summary>
    [ContextMenu("DEBUG: Clear All PlayerPrefs (Achievements)")]
    public void ClearAllAchievementPlayerPrefs()
    {
        PlayerPrefs.DeleteKey("Answers_Current");
        PlayerPrefs.DeleteKey("Answers_Target");
        PlayerPrefs.DeleteKey("Feeds_Current");
        PlayerPrefs.DeleteKey("Feeds_Target");
        PlayerPrefs.DeleteKey("Wins_Current");
        PlayerPrefs.DeleteKey("Wins_Target");
        PlayerPrefs.Save();
        Debug.LogWarning("Cleared all achievement PlayerPrefs! Reinitialize manager or restart game.");
        // Re-initialize to apply defaults
        InitializeAchievements();
    }
    #endregion
}
