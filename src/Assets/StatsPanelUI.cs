// Soubor: StatsPanelUI.cs
using UnityEngine;
using TMPro;

/// <summary>
/// Fills six labels of a stats panel with values from StatsManager; the labels are looked up once
/// in Awake by child name and refreshed each time the panel is enabled.
/// </summary>
public class StatsPanelUI : MonoBehaviour
{
    /// <summary>
    /// Each name must match a direct child of this panel; the text component itself may sit deeper
    /// below that child.
    /// </summary>
    [Header("Názvy nadřazených GameObjectů pro texty")]
    public string successfulFeedsInfoObjectName = "InfoSuccessfulFeeds";
    public string talksInfoObjectName = "InfoTalks";
    public string unsuccessfulFeedsInfoObjectName = "InfoUnsuccessfulFeeds";
    public string winsInfoObjectName = "InfoWins";
    public string batteryLevelInfoObjectName = "InfoBattery";
    public string foodSupplyInfoObjectName = "InfoFood";

    // Povoláno probuzení panelu nebo při aktivaci, abychom si vzali nejnovější data
    private void OnEnable()
    {
        // On an object that starts active, Awake runs before this first OnEnable, so the label
        // lookups are already done when the display is filled.
        UpdateDisplay();
    }

    /// <summary>
    /// These stay null when a lookup fails; UpdateDisplay checks each one and logs a warning
    /// instead of throwing.
    /// </summary>
    private TMP_Text successfulFeedsText;
    private TMP_Text talksText;
    private TMP_Text unsuccessfulFeedsText;
    private TMP_Text winsText;
    private TMP_Text batteryLevelText;
    private TMP_Text foodSupplyText;

    // Preferovaným způsobem je použít public TMP_Text pole a v Inspectoru před spuštěním
    // přiřadit do něj odkazy. Pokud to z nějakého důvodu není možné, tak můžete
    // odhalit textové prvky takto:

    void Awake()
    {
        successfulFeedsText = FindTextComponentInChildren(successfulFeedsInfoObjectName);
        talksText = FindTextComponentInChildren(talksInfoObjectName);
        unsuccessfulFeedsText = FindTextComponentInChildren(unsuccessfulFeedsInfoObjectName);
        winsText = FindTextComponentInChildren(winsInfoObjectName);
        batteryLevelText = FindTextComponentInChildren(batteryLevelInfoObjectName);
        foodSupplyText = FindTextComponentInChildren(foodSupplyInfoObjectName);
    }

    // Pomocná funkce pro nalezení TMP_Text komponenty v dítěti podle jména nadřazeného GameObjectu
    private TMP_Text FindTextComponentInChildren(string parentGameObjectName)
    {
        // An empty name skips the search and yields null with a warning rather than looking up an
        // empty path.
        if (string.IsNullOrEmpty(parentGameObjectName))
        {
            Debug.LogWarning("Název nadřazeného GameObjectu pro TMP_Text není zadán v StatsPanelUI.", this);
            return null;
        }

        // Transform.Find with a plain name only checks direct children, so a label object nested
        // one level deeper is not found.
        Transform parentTransform = transform.Find(parentGameObjectName);
        if (parentTransform == null)
        {
            Debug.LogError($"StatsPanelUI: GameObject s názvem '{parentGameObjectName}' nebyl nalezen jako dítě objektu '{gameObject.name}'. Ujistěte se, že název je správný a objekt je přímým dítětem panelu.", this);
            return null;
        }

        // Hledáme TMP_Text komponentu rekurzivně v nalezeném objektu a jeho potomcích
        TMP_Text textComponent = parentTransform.GetComponentInChildren<TMP_Text>(true); // true pro hledání i v neaktivních objektech

        if (textComponent == null)
        {
            Debug.LogError($"StatsPanelUI: V GameObjectu '{parentGameObjectName}' (nebo jeho dětech) nebyl nalezen žádný TMP_Text komponent. Ujistěte se, že TMP_Text je přítomen.", this);
            return null;
        }
        return textComponent;
    }

    /// <summary>
    /// Reads all six values fresh from StatsManager on each call, so calling it after a stat
    /// changes updates the panel while it is open.
    /// </summary>
    public void UpdateDisplay()
    {
        // Without a StatsManager only the first label shows the error text; the other labels keep
        // whatever they showed before.
        if (StatsManager.Instance == null)
        {
            Debug.LogError("StatsManager instance nebyla nalezena! Nelze aktualizovat UI statistik.");
            if (successfulFeedsText != null) successfulFeedsText.text = "Chyba";
            return;
        }
        // Kontrola null odkazů před přiřazením textu
    if (successfulFeedsText != null) { successfulFeedsText.text = $"Úspěšná krmení: {StatsManager.Instance.GetSuccessfulFeeds()}";} else { Debug.LogWarning("successfulFeedsText není přiřazen nebo nalezen."); }
    if (talksText != null) { talksText.text = $"Promluveno: {StatsManager.Instance.GetTalks()}"; } else { Debug.LogWarning("talksText není přiřazen nebo nalezen."); }
    if (unsuccessfulFeedsText != null) { unsuccessfulFeedsText.text = $"Neúspěšná krmení: {StatsManager.Instance.GetUnsuccessfulFeeds()}"; } else { Debug.LogWarning("unsuccessfulFeedsText není přiřazen nebo nalezen."); }
    if (winsText != null) { winsText.text = $"Výhry: {StatsManager.Instance.GetWins()}"; } else { Debug.LogWarning("winsText není přiřazen nebo nalezen."); }
    // F1 keeps one decimal, so 87.26 shows as "Baterie: 87.3%"; food uses F0, so 49.6 shows as
    // "Jídlo: 50".
    if (batteryLevelText != null) { batteryLevelText.text = $"Baterie: {StatsManager.Instance.GetBatteryLevel():F1}%"; } else { Debug.LogWarning("batteryLevelText není přiřazen nebo nalezen."); }
    if (foodSupplyText != null) { foodSupplyText.text = $"Jídlo: {StatsManager.Instance.GetFoodSupplyLevel():F0}"; } else { Debug.LogWarning("foodSupplyText není přiřazen nebo nalezen."); }
    }
}
