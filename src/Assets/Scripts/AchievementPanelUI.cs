using UnityEngine;
using TMPro; // Důležité pro práci s TextMeshPro

/// <summary>
/// Holds no achievement data of its own. Each refresh reads AchievementManager.Instance again.
/// </summary>
public class AchievementPanelUI : MonoBehaviour
{
    [Header("Text Mesh Pro References")]
    public TMP_Text answersText; // Přetáhni sem tvůj textový objekt pro odpovědi
    public TMP_Text feedsText;   // Přetáhni sem tvůj textový objekt pro krmení
    public TMP_Text winsText;    // Přetáhni sem tvůj textový objekt pro výhry

    // Tato funkce se zavolá vždy, když se tento objekt stane aktivním
    // To je ideální pro aktualizaci zobrazení při každém otevření panelu
    void OnEnable()
    {
        // If this panel is enabled before the manager's Awake has set Instance, the error text
        // below is shown instead of progress.
        UpdateDisplay();
    }

    // Veřejná funkce pro aktualizaci textu v UI
    public void UpdateDisplay()
    {
        if (AchievementManager.Instance == null)
        {
            Debug.LogError("AchievementManager instance not found! Cannot update UI.");
            // Vyplnit nějakým defaultním textem, aby nebyl prázdný
            if (answersText) answersText.text = "Chyba: Manager";
            if (feedsText) feedsText.text = "Chyba: Manager";
            if (winsText) winsText.text = "Chyba: Manager";
            return;
        }

        // Odpovědi
        if (answersText != null)
        {
            answersText.text = "Odpovědi: " + AchievementManager.Instance.GetAnswersData().GetDisplayText();
        }
        else
        {
            Debug.LogWarning("Answers TMP_Text field not assigned in AchievementPanelUI.");
        }

        // Krmení
        if (feedsText != null)
        {
            feedsText.text = "Krmení: " + AchievementManager.Instance.GetFeedsData().GetDisplayText();
        }
        else
        {
            Debug.LogWarning("Feeds TMP_Text field not assigned in AchievementPanelUI.");
        }

        // Výhry
        if (winsText != null)
        {
            winsText.text = "Výhry: " + AchievementManager.Instance.GetWinsData().GetDisplayText();
        }
        else
        {
            Debug.LogWarning("Wins TMP_Text field not assigned in AchievementPanelUI.");
        }
    }

    // Funkce, která se zavolá z UI tlačítka pro vyzvednutí odměny za odpovědi
    public void OnClaimAnswersRewardClicked()
    {
        // With no manager present the click does nothing and nothing is logged.
        if (AchievementManager.Instance != null)
        {
            bool successfullyClaimed = AchievementManager.Instance.TryClaimAnswerReward();
            // The display is refreshed only after a successful claim. On failure the manager logs
            // the warning and the text stays as it was.
            if (successfullyClaimed)
            {
                UpdateDisplay(); // Aktualizovat UI po vyzvednutí odměny
            }
        }
    }

    // Funkce, která se zavolá z UI tlačítka pro vyzvednutí odměny za krmení
    public void OnClaimFeedsRewardClicked()
    {
        if (AchievementManager.Instance != null)
        {
            bool successfullyClaimed = AchievementManager.Instance.TryClaimFeedReward();
            if (successfullyClaimed)
            {
                UpdateDisplay(); // Aktualizovat UI po vyzvednutí odměny
            }
        }
    }

    // Funkce, která se zavolá z UI tlačítka pro vyzvednutí odměny za výhry
    public void OnClaimWinsRewardClicked()
    {
        if (AchievementManager.Instance != null)
        {
            bool successfullyClaimed = AchievementManager.Instance.TryClaimWinReward();
            if (successfullyClaimed)
            {
                UpdateDisplay(); // Aktualizovat UI po vyzvednutí odměny
            }
        }
    }

    // Volitelná funkce pro ruční vynucení aktualizace, pokud by to bylo potřeba odjinud
    public void ForceRefreshUI()
    {
        UpdateDisplay();
    }
}
