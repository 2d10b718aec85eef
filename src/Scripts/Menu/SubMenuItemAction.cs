using UnityEngine;

// Akce položky podmenu: otevře panel, jehož jméno nese ikona položky
public class SubMenuItemAction : MonoBehaviour
{
    public string actionType;

    /// <summary>
    /// actionType is passed unchanged as the panel name to MenuManager.Instance.
    /// </summary>
    public void ExecuteAction()
    {
        Debug.Log("SubMenuItemAction: opening panel " + actionType);
        MenuManager.Instance.ShowPanelByName(actionType);
    }
}
