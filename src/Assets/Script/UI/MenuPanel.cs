/*
 * Keeps the ordered list of MenuOption components placed directly under this object and moves one
 * highlight through it with a shared cursor, currentIndex. Navigating sets the old option to
 * Default and the new one to Selected, wrapping at both ends. SelectCurrent runs the highlighted
 * option's Execute, then briefly restores its Selected look. Initialize or RefreshMenuOptions
 * should run before navigating so the highlight matches currentIndex.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuPanel : MonoBehaviour
{
    [SerializeField] private string panelName;
    [SerializeField] private List<MenuOption> menuOptions = new List<MenuOption>();
    
    private int currentIndex = 0;
    
    public string PanelName => panelName;
    
    private void Awake()
    {
        // Replaces any name set in the Inspector with the GameObject's name.
        panelName = gameObject.name;
        CollectMenuOptions();
    }
    
    private void CollectMenuOptions()
    {
        menuOptions.Clear();
        // Passing true also picks up inactive options; the list keeps hierarchy order, which
        // becomes the navigation order.
        MenuOption[] allOptions = GetComponentsInChildren<MenuOption>(true);
        
        foreach (MenuOption option in allOptions)
        {
            // Only add options that are direct children of this panel
            if (option.transform.parent == transform)
            {
                menuOptions.Add(option);
            }
        }
        
        Debug.Log($"Panel {panelName} found {menuOptions.Count} menu options");
    }
    
    public void Initialize()
    {
        // Make sure we have options
        if (menuOptions.Count == 0)
        {
            CollectMenuOptions();
        }
        
        // Set all options to default state
        for (int i = 0; i < menuOptions.Count; i++)
        {
            // SetState ignores this for a locked option, so locked options keep their Click look.
            menuOptions[i].SetState(MenuOptionState.Default);
        }
        
        // Select the first option by default
        currentIndex = 0;
        if (menuOptions.Count > 0)
        {
            menuOptions[currentIndex].SetState(MenuOptionState.Selected);
        }
    }
    
    public void NavigateUp()
    {
        if (menuOptions.Count == 0) return;
        
        // Check if current option is locked - if so, prevent unnecessary deselection
        if (menuOptions[currentIndex].IsLocked) return;
        
        // Reached only when the current option is unlocked, so a locked option freezes the cursor
        // in both directions.
        menuOptions[currentIndex].SetState(MenuOptionState.Default);
        
        currentIndex--;
        // Wraps from the first option to the last: index 0 of 3 options becomes 2.
        if (currentIndex < 0) currentIndex = menuOptions.Count - 1;
        
        menuOptions[currentIndex].SetState(MenuOptionState.Selected);
    }
    
    public void NavigateDown()
    {
        if (menuOptions.Count == 0) return;
        
        // Check if current option is locked - if so, prevent unnecessary deselection
        if (menuOptions[currentIndex].IsLocked) return;
        
        menuOptions[currentIndex].SetState(MenuOptionState.Default);
        
        currentIndex++;
        // Wraps from the last option back to the first: index 2 of 3 becomes 0.
        if (currentIndex >= menuOptions.Count) currentIndex = 0;
        
        menuOptions[currentIndex].SetState(MenuOptionState.Selected);
    }
    
    public void SelectCurrent()
    {
        if (menuOptions.Count == 0 || currentIndex < 0 || currentIndex >= menuOptions.Count) return;
        
        Debug.Log($"Executing option: {gameObject.name}. Setting state to Clicked."); 
        menuOptions[currentIndex].Execute(); 
        
        // Unity cannot start a coroutine on an inactive object, and Execute may hide this panel,
        // so the reset is skipped then; a locked option keeps its Click look instead.
        if (!menuOptions[currentIndex].IsLocked && gameObject.activeInHierarchy)
        {
            StartCoroutine(ReturnToSelectedState(menuOptions[currentIndex]));
        }
    }
    
    private IEnumerator ReturnToSelectedState(MenuOption optionToReset)
    {
        // The 0.1 second pause leaves the Click texture visible before switching back.
        yield return new WaitForSeconds(0.1f);
        
        // During the delay the cursor may move or the list may shrink, so the option is reset only
        // if it is still unlocked and still at currentIndex.
        if (optionToReset != null && !optionToReset.IsLocked) {
             // Only reset to Selected if it's still the current option and not locked
            if (menuOptions.Count > currentIndex && menuOptions[currentIndex] == optionToReset)
            {
                optionToReset.SetState(MenuOptionState.Selected);
            }
        }
    }
    
    public void RefreshMenuOptions()
    {
        CollectMenuOptions();
        // Initialize also moves the cursor back to the first option.
        Initialize();
    }
}
