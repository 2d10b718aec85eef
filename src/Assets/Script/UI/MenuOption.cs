using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events; // Add this for UnityEvents

// Enum for texture types
public enum TextureSetType
{
    Normal,
    LoadTime,
    Toggle
}

// Enum to define the visual state of a menu option
public enum MenuOptionState
{
    Default, // Default texture for the current TextureSetType
    Selected, // Highlighted texture for the current TextureSetType
    Click  // Click/Active texture for the current TextureSetType
}

/// <summary>
/// A menu entry that draws one of three texture sets and acts as a plain button, a toggle or a
/// lockable option.
/// </summary>
public class MenuOption : MonoBehaviour
{
    [SerializeField] private RawImage itemImage; // Reference to the visual RawImage component
    [SerializeField] private UnityEvent onClickAction; // Event to call when this option is clicked

    // Individual Events for Toggle State
    [SerializeField] private UnityEvent onToggleOn;
    [SerializeField] private UnityEvent onToggleOff;

    // Texture sets
    private Texture normalDefaultTexture;
    private Texture normalSelectedTexture;
    private Texture normalClickTexture;

    private Texture loadTimeDefaultTexture;
    private Texture loadTimeSelectedTexture;
    private Texture loadTimeClickTexture;

    private Texture toggleDefaultTexture;
    private Texture toggleSelectedTexture;
    private Texture toggleClickTexture;

    [SerializeField] private TextureSetType textureSet = TextureSetType.Normal;
    /// <summary>
    /// This is the serialized starting value. Awake draws it only when textureSet is Toggle.
    /// </summary>
    [SerializeField] private bool isToggleOn = false;

    private MenuOptionState currentState = MenuOptionState.Default;
    
    // Lock properties
    [SerializeField] private bool canBeLocked = false;
    private bool isLocked = false;
    public bool IsLocked => isLocked;

    private void Awake()
    {
        // Each instance loads from Resources and keeps the first texture found per folder. An
        // empty folder leaves that slot null.
        LoadNormalTextures();
        LoadLoadTimeTextures();
        LoadToggleTextures();
        // isLocked is still false here, so this initial Default state is never blocked.
        SetState(MenuOptionState.Default);
    }

    private void LoadNormalTextures()
    {
        // Load from Resources
        Texture[] clickTextures = Resources.LoadAll<Texture>("UI_Loader/SelectedMenu/States/Click");
        if (clickTextures.Length > 0) normalClickTexture = clickTextures[0];

        Texture[] defaultTextures = Resources.LoadAll<Texture>("UI_Loader/SelectedMenu/States/Default");
        if (defaultTextures.Length > 0) normalDefaultTexture = defaultTextures[0];

        Texture[] selectedTextures = Resources.LoadAll<Texture>("UI_Loader/SelectedMenu/States/Selected");
        if (selectedTextures.Length > 0) normalSelectedTexture = selectedTextures[0];
    }

    private void LoadLoadTimeTextures()
    {
        // Load from Resources
        Texture[] clickTextures = Resources.LoadAll<Texture>("UI_Loader/SelectedMenu/LoadTimeState/Clicked");
        if (clickTextures.Length > 0) loadTimeClickTexture = clickTextures[0];

        Texture[] defaultTextures = Resources.LoadAll<Texture>("UI_Loader/SelectedMenu/LoadTimeState/Default");
        if (defaultTextures.Length > 0) loadTimeDefaultTexture = defaultTextures[0];

        Texture[] selectedTextures = Resources.LoadAll<Texture>("UI_Loader/SelectedMenu/LoadTimeState/Selected");
        if (selectedTextures.Length > 0) loadTimeSelectedTexture = selectedTextures[0];
    }

    private void LoadToggleTextures()
    {
        // Load from Resources
        Texture[] clickTextures = Resources.LoadAll<Texture>("UI_Loader/SelectedMenu/Toggle/Clicked");
        if (clickTextures.Length > 0) toggleClickTexture = clickTextures[0];

        Texture[] defaultTextures = Resources.LoadAll<Texture>("UI_Loader/SelectedMenu/Toggle/Default");
        if (defaultTextures.Length > 0) toggleDefaultTexture = defaultTextures[0];

        Texture[] selectedTextures = Resources.LoadAll<Texture>("UI_Loader/SelectedMenu/Toggle/Selected");
        if (selectedTextures.Length > 0) toggleSelectedTexture = selectedTextures[0];
    }

    public void SetState(MenuOptionState state)
    {
        // While locked, only Click gets through, so selection highlighting cannot overwrite the
        // locked look. Unlocking works because callers clear isLocked before asking for Default.
        if (isLocked && state != MenuOptionState.Click)
        {
            Debug.Log($"SetState on '{gameObject.name}': Blocked by lock. isLocked={isLocked}, requestedState={state}");
            return;
        }

        Debug.Log($"SetState on '{gameObject.name}': Setting to {state.ToString().ToUpper()}. Current isLocked={isLocked}");
        currentState = state;
        UpdateVisuals();
    }

    private void UpdateVisuals()
    {
        Texture textureToUse = null;
        MenuOptionState drawState = currentState; // Store the intended drawing state

        // If locked and current intended state is Default, force drawing as Click state visually.
        if (isLocked && currentState == MenuOptionState.Default)
        {
            drawState = MenuOptionState.Click;
        }

        // Select texture based on the (potentially overridden) drawState and texture set
        switch (textureSet)
        {
            case TextureSetType.Normal:
                switch (drawState)
                {
                    case MenuOptionState.Default: textureToUse = normalDefaultTexture; break;
                    case MenuOptionState.Selected: textureToUse = normalSelectedTexture; break;
                    case MenuOptionState.Click: textureToUse = normalClickTexture; break;
                }
                break;
                
            case TextureSetType.LoadTime:
                switch (drawState)
                {
                    case MenuOptionState.Default: textureToUse = loadTimeDefaultTexture; break;
                    case MenuOptionState.Selected: textureToUse = loadTimeSelectedTexture; break;
                    case MenuOptionState.Click: textureToUse = loadTimeClickTexture; break;
                }
                break;
                
            case TextureSetType.Toggle:
                // In Default, a toggle entry draws the Click texture when it is on, so an on
                // toggle looks active without being selected.
                if (drawState == MenuOptionState.Click) textureToUse = toggleClickTexture;
                else if (drawState == MenuOptionState.Selected) textureToUse = toggleSelectedTexture;
                else textureToUse = isToggleOn ? toggleClickTexture : toggleDefaultTexture; // Zapnutý přepínač se ukazuje jako aktivní
                break;
        }

        // Apply the texture
        if (itemImage != null)
        {
            // A null texture leaves the image unchanged instead of blanking it.
            if (textureToUse != null)
            {
                itemImage.texture = textureToUse;
            }
        }
    }

    public void Execute()
    {
        Debug.Log($"--------------------------------------------------");
        Debug.Log($"EXECUTE CALLED for '{gameObject.name}'");
        Debug.Log($"Initial state: isLocked={isLocked}, canBeLocked={canBeLocked}, textureSet={textureSet}, currentState={currentState}");

        // Lockable entries flip their lock first and then invoke onClickAction, so the handler
        // already sees the new IsLocked value.
        if (canBeLocked) // If this option can be locked, any execution makes it the 'active' one.
        {
            Debug.Log($"'{gameObject.name}' can be locked. Current lock state: {isLocked}");
            bool oldLockState = isLocked;
            ToggleLockState(); // Toggle its lock state. If it becomes locked, visuals become Click. If unlocked, visuals become Default.
            Debug.Log($"'{gameObject.name}' after ToggleLockState: isLocked changed from {oldLockState} to {isLocked}");

            if (onClickAction != null)
            {
                 // We always invoke the primary onClickAction when executing a lockable item.
                 // The decision of what to do with the lock state (Lock/Unlock) is already made by this point.
                Debug.Log($"'{gameObject.name}' Invoking onClickAction for LOCK STATE CHANGE (isLocked={isLocked})");
                onClickAction.Invoke();
            }
            // If it was just unlocked, it should not do the standard "click" visual feedback or toggle its own logical toggle state immediately.
            // Its visual state is now Default after ToggleLockState.
            // The action it performed was its onClickAction, which now makes others locked or itself unlocked.
            if (oldLockState == true && isLocked == false) 
            {
                Debug.Log($"'{gameObject.name}' was just unlocked. Skipping rest of Execute().");
                Debug.Log($"EXECUTE ENDED for '{gameObject.name}'. Final currentState={currentState}, isLocked={isLocked}");
                Debug.Log($"--------------------------------------------------");
                return; // It's now unlocked, its action (onClickAction) already happened. Don't proceed to visual click or its own toggle state.
            }
        }

        // Click-specific visual feedback (Click state for visual) for non-lockable buttons.
        if (!canBeLocked && textureSet != TextureSetType.Toggle) // Only if it wasn't lockable and not a toggle.
        { 
            // Toggle entries skip the Click visual because ToggleState draws their on/off texture
            // itself. Lockable entries already got their visual from ToggleLockState.
            Debug.Log($"'{gameObject.name}' (non-lockable, non-toggle) Setting state to Click (visual feedback)");
            SetState(MenuOptionState.Click);
        }

        // Additional actions based on type (only for non-lockable items)
        if (!canBeLocked)
        {
            // Lockable entries never reach this block, so Execute never changes their isToggleOn,
            // even when they use the Toggle texture set.
            Debug.Log($"'{gameObject.name}' (non-lockable) invoking onClickAction and/or ToggleState.");
            if (onClickAction != null)
            {
                // For toggles, onClickAction runs before ToggleState, so it still reads the old
                // GetToggleState value.
                onClickAction.Invoke();
                Debug.Log($"'{gameObject.name}' onClickAction.Invoke() was called.");
            }
            if (textureSet == TextureSetType.Toggle)
            {
                Debug.Log($"'{gameObject.name}' is a Toggle. Toggling its state.");
                ToggleState(); // ToggleState also updates its visuals
            }
        }
       
        Debug.Log($"EXECUTE ENDED for '{gameObject.name}'. Final currentState={currentState}, isLocked={isLocked}");
        Debug.Log($"--------------------------------------------------");
    }

    public void ToggleState()
    {
        Debug.Log($"ToggleState called for '{gameObject.name}'. Current isToggleOn={isToggleOn}");
        isToggleOn = !isToggleOn;
        Debug.Log($"'{gameObject.name}' isToggleOn is now: {isToggleOn}");
        // The on/off event fires before the visuals are refreshed.
        if (isToggleOn) onToggleOn?.Invoke(); else onToggleOff?.Invoke();
        UpdateVisuals();
    }

    public void SetToggleState(bool state)
    {
        // Events fire only on a real change, but the visuals always refresh, so calling this with
        // the current value resyncs the image.
        if (isToggleOn != state)
        {
            isToggleOn = state;
            if (isToggleOn) onToggleOn?.Invoke(); else onToggleOff?.Invoke();
        }
        UpdateVisuals();
    }
    
    public void UnShowMenuBig()
    {
        Debug.Log($"--- UnShowMenuBig CALLED for MenuOption '{gameObject.name}' ---");
        MenuPanel parentMenu = GetComponentInParent<MenuPanel>();
        Debug.Log($"parentMenu object: {parentMenu}", parentMenu?.gameObject); // Log parentMenu as separate message
        Debug.Log($"Is parentMenu actually null? {parentMenu == null}", this.gameObject); // Log the null status

        if (parentMenu != null)
        {
            Debug.Log($"UnShowMenuBig: Found parentMenu '{parentMenu.name}'. Setting it inactive.");
            // Clearing isMenuOpen lets SaveWAV resume listening on its next Update.
            parentMenu.gameObject.SetActive(false);
            if (MenuManager.Instance != null)
            {
                MenuManager.Instance.isMenuOpen = false;
            }
            else
            {
                 Debug.LogWarning($"UnShowMenuBig: MenuManager.Instance is NULL!");
            }
            Debug.Log($"UnShowMenuBig: Successfully hid menu: {parentMenu.name}");
        }
        else
        {
            Debug.LogWarning($"UnShowMenuBig: Could not find parent MenuPanel for '{gameObject.name}'");
        }
        Debug.Log($"--- UnShowMenuBig ENDED for MenuOption '{gameObject.name}' ---");
    }
    
    public bool GetToggleState() => isToggleOn;
    public void SetTextureSet(TextureSetType newTextureSet)
    {
        textureSet = newTextureSet;
        UpdateVisuals();
    }
    
    public void ToggleLockState()
    {
        if (!canBeLocked)
        {
            Debug.Log($"ToggleLockState on '{gameObject.name}': Cannot toggle, not lockable.");
            return;
        }
        // isLocked changes before SetState, so the lock gate lets Click through on lock and
        // Default through on unlock.
        isLocked = !isLocked;
        Debug.Log($"ToggleLockState on '{gameObject.name}': isLocked set to {isLocked}.");
        if (isLocked)
        {
            SetState(MenuOptionState.Click);
            Debug.Log($"'{gameObject.name}' is now LOCKED. Set visual state to Click.");
        }
        else
        {
            SetState(MenuOptionState.Default);
            Debug.Log($"'{gameObject.name}' is now UNLOCKED. Set visual state to Default.");
        }
    }
    
    public void SetLockState(bool locked)
    {
        // Unlike ToggleLockState, this ignores a non-lockable entry without logging.
        if (!canBeLocked) return;
        isLocked = locked;
        if (isLocked) SetState(MenuOptionState.Click); else SetState(MenuOptionState.Default);
    }
    
    public void ResetSelection()
    {
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        // GetComponentsInChildren includes this entry itself. Locked entries keep their Click
        // look.
        MenuOption[] allOptions = GetComponentsInChildren<MenuOption>();
        foreach (MenuOption option in allOptions)
        {
            if (!option.IsLocked) option.SetState(MenuOptionState.Default);
        }
    }
    
    public bool CanBeLocked() => canBeLocked;
}
