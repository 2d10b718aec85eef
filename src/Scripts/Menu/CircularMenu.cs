/*
 * Builds a radial icon menu in Unity UI. Main-menu icons loaded from a Resources folder are spread
 * on a full circle, and confirming one loads a second icon set from the folder named after it and
 * spreads those on an arc. A and D step the shared selectedIndex, RotateToSelection turns it into
 * a target angle, and Update eases whichever container is active toward that angle so the chosen
 * icon ends up at the top under its title. Return or Space confirms and S goes back. Confirming a
 * submenu item runs its SubMenuItemAction and then hides the whole menu. isSubMenuActive picks
 * which list, container and title the shared selection and rotation apply to, and
 * lastMainMenuSelectedIndex holds the main selection while the submenu uses selectedIndex.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class CircularMenu : MonoBehaviour
{
    [Header("Menu Settings")]
    public Transform menuContainer;
    public GameObject menuItemPrefab;
    /// <summary>
    /// Also sets the title height: the main title sits at mainMenuRadius + textOffsetAboveIcon
    /// above the centre, which is where RotateToSelection brings the selected icon.
    /// </summary>
    public float mainMenuRadius = 100f;
    public float subMenuRadius = 70f;
    /// <summary>
    /// Read only by FixTextContainersHierarchy for the first submenu title position;
    /// UpdateSubMenuSelectionVisual later places that title without this offset.
    /// </summary>
    public float subMenuOffset = 120f;

    /// <summary>
    /// Total degrees the submenu arc spans, centred on straight up; at 180 the first and last items
    /// sit at the far left and far right.
    /// </summary>
    [Range(60f, 180f)]
    public float subMenuArcAngle = 180f;

    /// <summary>
    /// Indexes whichever list is active, so it is shared by the main menu and the submenu;
    /// LoadSubMenuItems resets it to 0 and CloseSubMenu restores the saved main value.
    /// </summary>
    public int selectedIndex = 0;
    /// <summary>
    /// Used as the Slerp factor together with Time.deltaTime; at 5 and 60 fps each frame covers
    /// about 8% of the remaining angle, so the turn eases out rather than moving at a fixed speed.
    /// </summary>
    public float rotationSpeed = 5f;

    [Header("Text Settings")]
    public RawImage mainMenuTextBackground;
    public RawImage subMenuTextBackground;
    public Color textBackgroundColor = Color.white;
    public Vector2 textBackgroundSize = new Vector2(200, 50);

    [Header("UI References")]
    public Text menuTitleText;
    public GameObject subMenuContainer;
    public Text subMenuTitleText;
    public RectTransform subMenuTitleContainer;
    public RectTransform menuTitleContainer;

    [Header("Menu Resources")]
    public string mainIconsPath = "UI_Loader/MenuIcons";
    /// <summary>
    /// Absolute disk path, used only for Directory checks; every Resources.Load call uses the
    /// relative mainIconsPath instead.
    /// </summary>
    private string MainIconsFolder => Path.Combine(Application.dataPath, "Resources", mainIconsPath); // Na disku: cesta je relativní ke složce Resources
    public string statesPath = "UI_Loader/States";
    public string textBackgroundPath = "UI_Loader/TextBackGround";

    public float textOffsetAboveIcon = 30f;

    private List<MenuItem> menuItems = new List<MenuItem>();
    private List<MenuItem> subMenuItems = new List<MenuItem>();

    /// <summary>
    /// Only element [0] of each array is used, as the item background for normal, selected and
    /// confirmed states; the Length checks elsewhere let an empty array pass without an exception.
    /// </summary>
    private Texture2D[] defaultTextures;
    private Texture2D[] selectedTextures;
    private Texture2D[] clickedTextures;

    private bool isSubMenuActive = false;
    private string currentSubMenuFolder = "";
    private int lastMainMenuSelectedIndex = 0;
    /// <summary>
    /// One target shared by both containers: Update applies it to the submenu container while
    /// isSubMenuActive and to menuContainer otherwise, so every change of mode has to recompute it.
    /// </summary>
    private Quaternion targetRotation;

    private AudioSource audioSource;
    /// <summary>
    /// Update plays index 0 on rotate, 1 on confirm and 2 on back, so this array needs at least
    /// three clips and the object needs an AudioSource.
    /// </summary>
    public AudioClip[] audioClips;

    void Start()
    {
        // Opravit hierarchii textových kontejnerů PŘED jakoukoliv práci s nimi
        FixTextContainersHierarchy();
        
        // Must run before LoadMainMenuItems, because CreateMenuItem reads defaultTextures[0] to
        // set each new item's background; if the textures were loaded later, the items would keep
        // the prefab's background.
        LoadStateTextures();

        // Načíst položky hlavního menu
        LoadMainMenuItems();

        // Uspořádání položek hlavního menu
        ArrangeItemsInCircle(menuItems, menuContainer, mainMenuRadius);

        // Inicializace výběru
        selectedIndex = 0;
        UpdateSelectionVisual();
        RotateToSelection(menuItems, menuContainer);
        // Assigning the rotation directly, instead of letting Update slerp toward it, shows the
        // menu already turned to item 0 on the first frame.
        menuContainer.rotation = targetRotation;

        LoadTextBackgroundTexture();

        // Skrýt podmenu na začátku
        if (subMenuContainer != null)
            subMenuContainer.SetActive(false);
            
        // Fetched at the end of Start; Update's key handlers call PlayOneShot on it, so the
        // component must exist on this object.
        audioSource = GetComponent<AudioSource>();
        
        Debug.Log("Hlavní cesta: " + mainIconsPath + ", existuje: " + Directory.Exists(MainIconsFolder));
    }
    
    /// <summary>
    /// Opravuje hierarchii pro oba textové kontejnery, aby byly vždy připojeny k hlavnímu kruhu
    /// </summary>
    private void FixTextContainersHierarchy()
    {
        // Oprava kontejneru hlavního menu
        if (menuTitleContainer != null)
        {
            // Ujisti se, že je to dítě hlavního kruhu
            if (menuTitleContainer.parent != this.transform)
            {
                Debug.Log("Opravuji hierarchii textového kontejneru hlavního menu při startu");
                // Reparenting under this object takes the titles out of the rotating containers,
                // so neither circle's rotation carries them around.
                menuTitleContainer.SetParent(this.transform);
            }
            
            // Nastav správnou pozici
            menuTitleContainer.anchoredPosition = new Vector2(0, mainMenuRadius + textOffsetAboveIcon);
            
            // Zajisti, že je otočenÝ správně
            menuTitleContainer.rotation = Quaternion.identity;
        }
        
        // Oprava kontejneru submenu
        if (subMenuTitleContainer != null)
        {
            // Ujisti se, že je to dítě hlavního kruhu
            if (subMenuTitleContainer.parent != this.transform)
            {
                Debug.Log("Opravuji hierarchii textového kontejneru podmenu při startu");
                // With the default values this puts the submenu title 120 + 70 + 30 = 220 units
                // above the centre. The container is then hidden until OpenSubMenu shows it.
                subMenuTitleContainer.SetParent(this.transform);
            }
            
            // Nastav správnou pozici
            subMenuTitleContainer.anchoredPosition = new Vector2(0, subMenuOffset + subMenuRadius + textOffsetAboveIcon);
            
            // Zajisti, že je otočenÝ správně
            subMenuTitleContainer.rotation = Quaternion.identity;
            
            // Nastav správný stav aktivity - skrytý protože podmenu je zatím neaktivní
            subMenuTitleContainer.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        // Only one container rotates at a time. While the submenu is open, menuContainer holds
        // whatever rotation it had when the submenu opened.
        if (isSubMenuActive)
        {
            // Když je podmenu aktivní, otáčí se kontejner podmenu
            if (subMenuContainer != null)
                subMenuContainer.transform.rotation = Quaternion.Slerp(
                    subMenuContainer.transform.rotation, 
                    targetRotation, 
                    rotationSpeed * Time.deltaTime);
        }
        else
        {
            // Normální rotace menu
            menuContainer.rotation = Quaternion.Slerp(
                menuContainer.rotation, 
                targetRotation, 
                rotationSpeed * Time.deltaTime);
        }
        
        // Zajištění, že textové kontejnery jsou vždy otočeny nahoru
        // Tím zajistíme, že texty se neotáčí s kruhem
        if (menuTitleContainer != null)
        {
            // Sets the world rotation every frame, which keeps the title upright whatever rotation
            // its parents have.
            menuTitleContainer.rotation = Quaternion.identity;
        }
        
        if (subMenuTitleContainer != null && subMenuTitleContainer.gameObject.activeSelf)
        {
            subMenuTitleContainer.rotation = Quaternion.identity;
        }
        
        // Input handling
        if (Input.GetKeyDown(KeyCode.A))
        {
            // The else-if chain handles at most one key per frame, checked in this order: A, D,
            // Return or Space, S.
            audioSource.PlayOneShot(audioClips[0]);
            RotateMenuLeft();
        }
        else if (Input.GetKeyDown(KeyCode.D))
        {
            audioSource.PlayOneShot(audioClips[0]);
            RotateMenuRight();
        }
        else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space))
        {
            audioSource.PlayOneShot(audioClips[1]);
            ConfirmSelection();
        }
        else if (Input.GetKeyDown(KeyCode.S))
        {
            audioSource.PlayOneShot(audioClips[2]);
            CloseSubMenu();
        }
        
        // Runs after this frame's Slerp step, so each item gets its container's updated rotation.
        UpdateItemsOrientation();
    }

    void LoadStateTextures()
    {
        // Each state has its own subfolder under statesPath; whichever texture LoadAll returns
        // first is the one used.
        defaultTextures = Resources.LoadAll<Texture2D>($"{statesPath}/Default");
        selectedTextures = Resources.LoadAll<Texture2D>($"{statesPath}/Select");
        clickedTextures = Resources.LoadAll<Texture2D>($"{statesPath}/Clicked");

        // A missing state folder is only logged; LoadAll returns an empty array, which the Length
        // checks in the visual updates tolerate.
        if (defaultTextures.Length == 0)
            Debug.LogError($"Nebyly nalezeny žádné textury v Resources/{statesPath}/Default");
        if (selectedTextures.Length == 0)
            Debug.LogError($"Nebyly nalezeny žádné textury v Resources/{statesPath}/Select");
        if (clickedTextures.Length == 0)
            Debug.LogError($"Nebyly nalezeny žádné textury v Resources/{statesPath}/Clicked");
    }

    void LoadMainMenuItems()
    {
        // Destroys any earlier item objects so that reloading does not leave duplicates in
        // menuContainer.
        ClearItems(menuItems);
        
        // Načítání aktuální subcesty pro hlavní menu
        string iconsSubPath = $"{mainIconsPath}/_MainMenuIcons";
        Debug.Log($"Hledám ikony hlavního menu ve složce: Resources/{iconsSubPath}");
        
        Texture2D[] iconTextures = Resources.LoadAll<Texture2D>(iconsSubPath);
        Debug.Log($"Nalezeno {iconTextures.Length} ikon v Resources/{iconsSubPath}");
        
        // Kontrola, jestli jsou nalezeny nějaké textury
        for (int i = 0; i < iconTextures.Length; i++)
        {
            if (iconTextures[i] != null)
                Debug.Log($"  > Nalezena ikona: {iconTextures[i].name}, Velikost: {iconTextures[i].width}x{iconTextures[i].height}");
            else
                Debug.Log($"  > POZOR: Ikona na indexu {i} je NULL");
        }
        
        // Alternativní cesta, pokud původní nevede k nalezení ikon
        if (iconTextures.Length == 0)
        {
            // Fallback that loads from a fixed folder rather than from the configured
            // mainIconsPath; with the default settings this is the parent of the _MainMenuIcons
            // folder.
            string alternativePath = "UI_Loader/MenuIcons";
            Debug.LogWarning($"Žádné ikony nenalezeny. Zkouším alternativní cestu: Resources/{alternativePath}");
            iconTextures = Resources.LoadAll<Texture2D>(alternativePath);
            
            if (iconTextures.Length > 0)
            {
                Debug.Log($"Nalezeno {iconTextures.Length} ikon v alternativní cestě");
            }
            else
            {
                Debug.LogError("CHYBA: Žádné ikony nenalezeny ani v alternativní cestě. Zkontrolujte následující:");
                Debug.LogError("1. Složka Resources/UI_Loader/MenuIcons/_MainMenuIcons existuje");
                Debug.LogError("2. Obsahuje PNG soubory (např. Achievement.png)");
                Debug.LogError("3. Soubory jsou korektně importovány v Unity (Texture Type: Sprite nebo Default)");
                
                // Pokud stále nejsou nalezeny, nebudeme pokračovat
                return;
            }
        }

        foreach (var texture in iconTextures)
        {
            if (texture == null)
            {
                Debug.LogError("Nalezena NULL textura, přeskakuji");
                continue;
            }
                
            string itemName = texture.name;
            // Skips names such as "_Hidden" or "a.b". Every other texture name becomes both the
            // item label and its data, which ConfirmSelection later uses as the submenu folder
            // name.
            if (itemName.StartsWith("_") || itemName.Contains("."))
                continue;

            Debug.Log($"Vytvářím položku menu: {itemName} s texturou o velikosti {texture.width}x{texture.height}");
            CreateMenuItem(itemName, texture, menuItems, menuContainer, itemName);
        }
        
        // Kontrola, jestli jsou položky vytvořeny
        if (menuItems.Count > 0)
        {
            Debug.Log($"Úspěšně vytvořeno {menuItems.Count} položek hlavního menu. Uspořádávám...");
            // Redone here so a reload lands on item 0 with no animation; Start repeats the same
            // steps afterwards.
            selectedIndex = 0;
            ArrangeItemsInCircle(menuItems, menuContainer, mainMenuRadius);
            UpdateSelectionVisual();
            RotateToSelection(menuItems, menuContainer);
            menuContainer.rotation = targetRotation;
        }
        else
        {
            Debug.LogError("CHYBA: Nepodařilo se vytvořit žádné položky hlavního menu!");
        }
    }

    /// <summary>
    /// Unlike the main menu, submenu textures get no name filter: every non-null texture in the
    /// folder becomes an item.
    /// </summary>
    void LoadSubMenuItems(string subMenuFolderName)
    {
        ClearItems(subMenuItems);

        // Načítáme ikony ze složky podmenu
        string iconsSubPath = $"{mainIconsPath}/{subMenuFolderName}";
        Debug.Log($"Načítám podmenu '{subMenuFolderName}' z cesty: Resources/{iconsSubPath}");
        
        Texture2D[] iconTextures = Resources.LoadAll<Texture2D>(iconsSubPath);
        Debug.Log($"Nalezeno {iconTextures.Length} ikon podmenu v Resources/{iconsSubPath}");
        
        // Kontrola, jestli jsou nalezeny nějaké textury
        for (int i = 0; i < iconTextures.Length; i++)
        {
            if (iconTextures[i] != null)
                Debug.Log($"  > Nalezena ikona podmenu: {iconTextures[i].name}, Velikost: {iconTextures[i].width}x{iconTextures[i].height}");
            else
                Debug.Log($"  > POZOR: Ikona podmenu na indexu {i} je NULL");
        }
        
        // Pokud nejsou nalezeny žádné ikony, podmenu se nenačte
        if (iconTextures.Length == 0)
        {
            Debug.LogError($"CHYBA: Žádné ikony nenalezeny pro podmenu '{subMenuFolderName}'. Zkontrolujte, že:");
            Debug.LogError($"1. Složka Resources/{iconsSubPath} existuje");
            Debug.LogError($"2. Obsahuje PNG soubory pro podmenu");
            // Returning here happens before selectedIndex is reset, so it still holds the main
            // menu index when OpenSubMenu falls back to CloseSubMenu.
            return;
        }

        foreach (var texture in iconTextures)
        {
            if (texture == null)
            {
                Debug.LogError("Nalezena NULL textura podmenu, přeskakuji");
                continue;
            }
                
            string itemName = texture.name;
            Debug.Log($"Vytvářím položku podmenu: {itemName} s texturou o velikosti {texture.width}x{texture.height}");
            // Passing subMenuContainer.transform as the parent is what makes CreateMenuItem give
            // the item its 70x70 size and a SubMenuItemAction.
            CreateMenuItem(itemName, texture, subMenuItems, subMenuContainer.transform, itemName);
        }
        
        // Kontrola, jestli jsou položky vytvořeny
        if (subMenuItems.Count > 0)
        {
            Debug.Log($"Úspěšně vytvořeno {subMenuItems.Count} položek podmenu. Uspořádávám...");
            ArrangeItemsInCircle(subMenuItems, subMenuContainer.transform, subMenuRadius);
            // Setting this after ArrangeItemsInCircle is fine because arranging does not read
            // selectedIndex; the main index has already been saved by OpenSubMenu.
            selectedIndex = 0;
            UpdateSubMenuSelectionVisual();
            RotateToSelection(subMenuItems, subMenuContainer.transform);
            // The snap is undone by OpenSubMenu, which resets the rotation to identity so that
            // Update animates the turn.
            subMenuContainer.transform.rotation = targetRotation;
        }
        else
        {
            Debug.LogError("CHYBA: Nepodařilo se vytvořit žádné položky podmenu!");
        }
    }

    /// <summary>
    /// Instantiates the prefab under the given parent and expects children named "Icon" and
    /// "Background" that carry RawImage components. A missing child or component is logged and that
    /// field is left null, but the item is still added to the list. Both SetState and the icon
    /// assignment depend on these fields.
    /// </summary>
    void CreateMenuItem(string name, Texture2D icon, List<MenuItem> itemsList, Transform parent, string data)
    {
        Debug.Log($"CreateMenuItem: Vytvářím položku '{name}' s ikonou {(icon != null ? icon.name : "NULL")}");
        
        GameObject itemObj = Instantiate(menuItemPrefab, parent);
        if (itemObj == null)
        {
            Debug.LogError($"KRITICKÁ CHYBA: Nepodařilo se vytvořit GameObject pro položku '{name}'");
            return;
        }
        
        // Comparing against subMenuContainer.transform requires subMenuContainer to be assigned,
        // even when main menu items are created.
        if (parent == subMenuContainer.transform)
        {
            RectTransform rectTransform = itemObj.GetComponent<RectTransform>();
            if (rectTransform != null)
                rectTransform.sizeDelta = new Vector2(70, 70);

            var actionHandler = itemObj.GetComponent<SubMenuItemAction>();
            if (actionHandler == null)
                actionHandler = itemObj.AddComponent<SubMenuItemAction>();

            if (actionHandler != null)
                actionHandler.actionType = name;
        }

        var menuItem = new MenuItem();
        menuItem.name = name;
        menuItem.data = data;
        menuItem.itemObject = itemObj;

        // Najít Icon a Background objekty v prefabech
        Transform iconTransform = itemObj.transform.Find("Icon");
        Transform backgroundTransform = itemObj.transform.Find("Background");
        
        if (iconTransform != null)
        {
            menuItem.icon = iconTransform.GetComponent<RawImage>();
            if (menuItem.icon == null)
                Debug.LogError("CHYBA: 'Icon' v prefabu položky nemá komponentu RawImage!");
        }
        else
        {
            Debug.LogError("CHYBA: Prefab položky nemá dítě s názvem 'Icon'!");
        }
            
        if (backgroundTransform != null)
        {
            menuItem.background = backgroundTransform.GetComponent<RawImage>();
            if (menuItem.background == null)
                Debug.LogError("CHYBA: 'Background' v prefabu položky nemá komponentu RawImage!");
        }
        else
        {
            Debug.LogError("CHYBA: Prefab položky nemá dítě s názvem 'Background'!");
        }

        if (menuItem.icon != null)
        {
            if (icon != null)
            {
                menuItem.icon.texture = icon;
                Debug.Log($"Nastavena textura ikony: {icon.name} pro položku '{name}'");
            }
            else
            {
                Debug.LogError($"CHYBA: Ikona pro položku '{name}' je NULL!");
            }
        }
        
        if (menuItem.background != null)
        {
            // Every new item starts with defaultTextures[0]; the selection visuals then replace it
            // on the selected item.
            if (defaultTextures != null && defaultTextures.Length > 0 && defaultTextures[0] != null)
            {
                menuItem.background.texture = defaultTextures[0];
                Debug.Log($"Nastaveno výchozí pozadí pro položku '{name}'");
            }
            else
            {
                Debug.LogError($"CHYBA: Nelze nastavit výchozí pozadí pro položku '{name}', defaultTextures nejsou správně načteny!");
            }
        }

        itemsList.Add(menuItem);
        Debug.Log($"Položka '{name}' úspěšně vytvořena a přidána do seznamu.");
    }

    /// <summary>
    /// Destroy runs at the end of the frame, but the list is cleared at once, so new items can be
    /// added in the same frame without old entries being indexed.
    /// </summary>
    void ClearItems(List<MenuItem> itemsList)
    {
        foreach (var item in itemsList)
        {
            if (item.itemObject != null)
                Destroy(item.itemObject);
        }
        itemsList.Clear();
    }

    /// <summary>
    /// Reads every .png directly from a disk folder. The 2x2 Texture2D is only a starting size,
    /// because LoadImage resizes it to the PNG's dimensions. A missing folder gives an empty array
    /// instead of an exception.
    /// </summary>
    Texture2D[] LoadTexturesFromFolder(string folderPath)
    {
        if (!Directory.Exists(folderPath))
        {
            Debug.LogError($"Složka neexistuje: {folderPath}");
            return new Texture2D[0];
        }

        string[] filePaths = Directory.GetFiles(folderPath, "*.png");
        Texture2D[] textures = new Texture2D[filePaths.Length];

        for (int i = 0; i < filePaths.Length; i++)
        {
            byte[] bytes = File.ReadAllBytes(filePaths[i]);
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(bytes);
            textures[i] = tex;
        }

        return textures;
    }

    void ArrangeItemsInCircle(List<MenuItem> itemsList, Transform container, float radius)
    {
        int itemCount = itemsList.Count;

        // Pro podmenu používáme subMenuRadius, pro hlavní menu mainMenuRadius
        float actualRadius = (container == subMenuContainer.transform) ? subMenuRadius : mainMenuRadius;

        if (container == subMenuContainer.transform)
        {
            if (itemCount == 1)
            {
                // Jediný prvek se umístí nahoru
                float x = 0f;
                // A single submenu item goes straight up at (0, radius), and RotateToSelection
                // gives it a target angle of 0 to match.
                float y = actualRadius;
                RectTransform rt = itemsList[0].itemObject.GetComponent<RectTransform>();
                if (rt != null)
                    rt.anchoredPosition = new Vector2(x, y);
                itemsList[0].itemObject.SetActive(true);
            }
            else
            {
                // Výpočet startovního úhlu tak, aby byl oblouk souměrný kolem vrcholu
                float halfSpan = subMenuArcAngle / 2f;
                // With subMenuArcAngle 180 the arc starts at 180 degrees, which is the left side;
                // with 120 it starts at 150.
                float startAngle = 90f + halfSpan;

                for (int i = 0; i < itemCount; i++)
                {
                    // Procentuální pozice v rozmezí
                    float progress = (float)i / (itemCount > 1 ? (itemCount - 1) : 1);
                    // Example with 3 items and an arc of 180: progress is 0, 0.5 and 1, giving
                    // angles 180, 90 and 0, so at radius 70 the items sit at (-70,0), (0,70) and
                    // (70,0).
                    float currentAngle = startAngle - progress * subMenuArcAngle;
                    float x = actualRadius * Mathf.Cos(currentAngle * Mathf.Deg2Rad);
                    float y = actualRadius * Mathf.Sin(currentAngle * Mathf.Deg2Rad);
                    RectTransform rt = itemsList[i].itemObject.GetComponent<RectTransform>();
                    if (rt != null)
                        rt.anchoredPosition = new Vector2(x, y);
                    itemsList[i].itemObject.SetActive(true);
                }
            }
        }
        else
        {
            // Hlavní menu se rozloží rovnoměrně
            float angleStep = 360f / itemCount;
            // Example with 4 items: angleStep is 90, so the angles are -90, 0, 90 and 180, and at
            // radius 100 item 0 sits at (0,-100) at the bottom, with the others going
            // counterclockwise.
            for (int i = 0; i < itemCount; i++)
            {
                float angle = i * angleStep - 90f;
                float x = actualRadius * Mathf.Cos(angle * Mathf.Deg2Rad);
                float y = actualRadius * Mathf.Sin(angle * Mathf.Deg2Rad);
                RectTransform rt = itemsList[i].itemObject.GetComponent<RectTransform>();
                if (rt != null)
                    rt.anchoredPosition = new Vector2(x, y);
            }
        }
    }

    public void RotateMenuLeft()
    {
        if (isSubMenuActive)
        {
            // With one item or none there is nothing to step to, so the index and target stay as
            // they are.
            if (subMenuItems.Count <= 1) return;
            
            // Adding Count before the modulo keeps the index non-negative: with 5 items, stepping
            // left from 0 gives (0 - 1 + 5) % 5 = 4.
            selectedIndex = (selectedIndex - 1 + subMenuItems.Count) % subMenuItems.Count;
            UpdateSubMenuSelectionVisual();
            RotateToSelection(subMenuItems, subMenuContainer.transform);
        }
        else
        {
            if (menuItems.Count <= 1) return;
            
            selectedIndex = (selectedIndex - 1 + menuItems.Count) % menuItems.Count;
            UpdateSelectionVisual();
            RotateToSelection(menuItems, menuContainer);
        }
    }

    public void RotateMenuRight()
    {
        if (isSubMenuActive)
        {
            if (subMenuItems.Count <= 1) return;
            
            // Wraps forward: with 3 items, 2 becomes 0. The arc is not a closed circle, so this
            // jumps from the right end back to the left end.
            selectedIndex = (selectedIndex + 1) % subMenuItems.Count;
            UpdateSubMenuSelectionVisual();
            RotateToSelection(subMenuItems, subMenuContainer.transform);
        }
        else
        {
            if (menuItems.Count <= 1) return;
            
            selectedIndex = (selectedIndex + 1) % menuItems.Count;
            UpdateSelectionVisual();
            RotateToSelection(menuItems, menuContainer);
        }
    }

    /// <summary>
    /// Only computes targetRotation; Update or the caller applies it. The angle is chosen so the
    /// selected item's position, as set by ArrangeItemsInCircle, is turned to 90 degrees, which is
    /// straight up.
    /// </summary>
    void RotateToSelection(List<MenuItem> itemsList, Transform container)
    {
        if (itemsList.Count == 0) return;
        float targetAngle;
        if (container == subMenuContainer.transform)
        {
            if (itemsList.Count == 1)
            {
                targetAngle = 0;
            }
            else
            {
                // Výpočet startovního úhlu pro P0 (první prvek)
                float halfSpan = subMenuArcAngle / 2f;
                float startAngle = 90f + halfSpan;
                float progress = (float)selectedIndex / (itemsList.Count > 1 ? (itemsList.Count - 1) : 1);
                float currentAngle = startAngle - progress * subMenuArcAngle;
                // Example with an arc of 180 and 3 items at index 0: currentAngle is 180, so
                // targetAngle is -90, which turns the left-hand item to the top.
                targetAngle = 90f - currentAngle;
            }
        }
        else
        {
            // Example with 4 items: index 0 gives 180, turning the item at -90 to 90; index 1
            // gives 90, turning the item at 0 to 90.
            targetAngle = -selectedIndex * (360f / itemsList.Count) + 180;
        }
        targetRotation = Quaternion.Euler(0, 0, targetAngle);
    }

    void UpdateSelectionVisual()
    {
        if (menuItems.Count == 0) return;

        for (int i = 0; i < menuItems.Count; i++)
        {
            // If no selected texture was loaded, the selected item falls through to the default
            // branch and looks the same as the others.
            if (i == selectedIndex && selectedTextures.Length > 0)
            {
                menuItems[i].SetState(selectedTextures[0]);
            }
            else if (defaultTextures.Length > 0)
            {
                menuItems[i].SetState(defaultTextures[0]);
            }
        }
        
        // Aktualizace textu vybraného prvku
        if (menuTitleText != null && menuTitleContainer != null)
        {
            // Assumes selectedIndex is within menuItems, which the rotate methods and CloseSubMenu
            // keep true as long as the list does not shrink.
            menuTitleText.text = menuItems[selectedIndex].name;
            
            // Nastavit pozici textu
            menuTitleContainer.anchoredPosition = new Vector2(0, mainMenuRadius + textOffsetAboveIcon);
            
            // Zajistit, že ZŮSTANE PŘIPOJENÝ k hlavnímu kruhu (je jeho potomkem)
            // a nerotuje se s ním
            menuTitleContainer.rotation = Quaternion.identity;
            
            // Ujistit se, že je viditelný
            menuTitleContainer.gameObject.SetActive(true);
            
            // Nastavit pozadí podle potřeby
            if (mainMenuTextBackground != null)
                mainMenuTextBackground.gameObject.SetActive(true);
        }
    }

    void UpdateSubMenuSelectionVisual()
    {
        if (subMenuItems.Count == 0) return;

        for (int i = 0; i < subMenuItems.Count; i++)
        {
            if (i == selectedIndex && selectedTextures.Length > 0)
            {
                subMenuItems[i].SetState(selectedTextures[0]);
            }
            else if (defaultTextures.Length > 0)
            {
                subMenuItems[i].SetState(defaultTextures[0]);
            }
        }
        
        // Aktualizace textu vybraného prvku v podmenu
        if (subMenuTitleText != null && subMenuTitleContainer != null)
        {
            // Sets the title position to subMenuRadius + textOffsetAboveIcon, which overrides the
            // larger height set in FixTextContainersHierarchy.
            subMenuTitleText.text = subMenuItems[selectedIndex].name;
            
            // Nastavit pozici textu v podmenu
            subMenuTitleContainer.anchoredPosition = new Vector2(0, subMenuRadius + textOffsetAboveIcon);
            
            // Zajistit, že ZŮSTANE PŘIPOJENÝ k hlavnímu kruhu a nerotuje se s ním
            subMenuTitleContainer.rotation = Quaternion.identity;
            
            // Ujistit se, že je viditelný
            subMenuTitleContainer.gameObject.SetActive(true);
            
            // Nastavit pozadí
            if (subMenuTextBackground != null)
                subMenuTextBackground.gameObject.SetActive(true);
        }
    }

    public void ConfirmSelection()
    {
        if (isSubMenuActive)
        {
            if (subMenuItems.Count == 0) return;
            // The clicked texture stays on the item; the later CloseCircleMenu refreshes only the
            // main menu visuals.
            if (clickedTextures.Length > 0)
                subMenuItems[selectedIndex].SetState(clickedTextures[0]);
            ExecuteMenuItemAction(subMenuItems[selectedIndex]);
        }
        else
        {
            if (menuItems.Count == 0) return;
            if (clickedTextures.Length > 0)
                menuItems[selectedIndex].SetState(clickedTextures[0]);
            // The item's data, which is its texture name, picks the Resources subfolder: a main
            // icon named Options loads from mainIconsPath + "/Options".
            currentSubMenuFolder = menuItems[selectedIndex].data;
            OpenSubMenu(currentSubMenuFolder);
        }
    }

    void OpenSubMenu(string subMenuFolder)
    {
        // Uložit index hlavního menu, u kterého došlo k výběru
        lastMainMenuSelectedIndex = selectedIndex;

        // Nastavit stav podmenu na aktivní
        isSubMenuActive = true;

        // Skrýt textové pozadí hlavního menu a titulek
        if (menuTitleContainer != null)
        {
            menuTitleContainer.gameObject.SetActive(false);
            if (mainMenuTextBackground != null)
                mainMenuTextBackground.gameObject.SetActive(false);
        }

        if (subMenuContainer != null)
        {
            // Nejprve načteme položky submenu
            LoadSubMenuItems(subMenuFolder);

            // Pokud máme nějaké položky, zobrazíme submenu
            if (subMenuItems.Count > 0)
            {
                // Umístění submenu vůči hlavnímu menu
                RectTransform subMenuRect = subMenuContainer.GetComponent<RectTransform>();
                // The submenu container is moved to a fixed spot 20 units above its anchor every
                // time it opens.
                if (subMenuRect != null)
                {
                    // Svislý posun submenu relativně k hlavnímu menu
                    subMenuRect.anchoredPosition = new Vector2(0, 20f);
                }
                
                // Také skrýt titulek hlavního menu, když se zobrazí podmenu
                if (menuTitleContainer != null)
                    menuTitleContainer.gameObject.SetActive(false);
                
                // Vynulovat rotaci podmenu
                subMenuContainer.transform.rotation = Quaternion.identity;
                
                // Aktivovat podmenu
                subMenuContainer.SetActive(true);
                
                // Zobrazit titulek submenu
                if (subMenuTitleContainer != null)
                {
                    subMenuTitleContainer.gameObject.SetActive(true);
                }
                
                // The rotation snapped in LoadSubMenuItems was reset to identity just above, so
                // the submenu opens unrotated and Update turns it toward targetRotation over the
                // next frames.
                Debug.Log("Podmenu aktivováno s " + subMenuItems.Count + " položkami");
            }
            else
            {
                Debug.LogWarning("Podmenu neobsahuje žádné položky, nezobrazuji");
                // The flag is cleared first, so CloseSubMenu saves the current selectedIndex,
                // still the main index, and restores it unchanged.
                isSubMenuActive = false;
                CloseSubMenu(); // Zpět na hlavní menu s jeho titulkem
                return;
            }

            // Zobrazit titulek submenu
            if (subMenuTitleContainer != null)
            {
                subMenuTitleContainer.gameObject.SetActive(true);
                if (subMenuTextBackground != null)
                    subMenuTextBackground.gameObject.SetActive(true);
            }
        }
    }

    void CloseSubMenu()
    {
        // V hlavním menu zůstává aktuální výběr
        if (!isSubMenuActive) lastMainMenuSelectedIndex = selectedIndex;

        // Explicitně nastavit příznak, že podmenu není aktivní
        isSubMenuActive = false;

        // Skrýt submenu
        if (subMenuContainer != null)
            subMenuContainer.SetActive(false);

        // Skrýt titulek submenu - explicitně
        if (subMenuTitleContainer != null)
        {
            subMenuTitleContainer.gameObject.SetActive(false);
            if (subMenuTextBackground != null)
                subMenuTextBackground.gameObject.SetActive(false);
        }
        
        // Přímé skrytí až nakonec
        if (subMenuTitleContainer != null)
            subMenuTitleContainer.gameObject.SetActive(false);

        // Vrátit vybraný index hlavního menu - EXPLICITNĚ obnovit
        selectedIndex = lastMainMenuSelectedIndex;

        // Zobrazit textové pozadí hlavního menu a titulek
        if (menuTitleContainer != null)
        {
            // When CloseSubMenu is called from the main menu (S pressed there, or the
            // empty-submenu path), lastMainMenuSelectedIndex was just set to selectedIndex, so
            // this restore leaves the main selection as it was.
            menuTitleContainer.gameObject.SetActive(true);
            if (mainMenuTextBackground != null)
                mainMenuTextBackground.gameObject.SetActive(true);
        }

        // Jednoduše se vracíme k hlavnímu menu
        // Jen zajistíme, že hlavní menu je správně aktualizováno na vybranou položku
        RotateToSelection(menuItems, menuContainer);
        // RotateToSelection must run here: without it, targetRotation would still hold the submenu
        // angle and Update would start turning menuContainer toward it.
        UpdateSelectionVisual();

        // Ujistěte se, že titulek hlavního menu je viditelný
        if (menuTitleContainer != null)
            menuTitleContainer.gameObject.SetActive(true);
    }
    
    // Metoda pro zavření celého CircularMenu
    void CloseCircleMenu()
    {
        // Pokud je aktivní podmenu, nejdříve ho zavřít
        if (isSubMenuActive)
        {
            // Closing the submenu first restores the main title and lastMainMenuSelectedIndex
            // before both are reset below.
            CloseSubMenu();
        }
        
        // Resetovat vybraný index a zobrazení pro budoucí použití
        selectedIndex = 0;
        lastMainMenuSelectedIndex = 0;
        UpdateSelectionVisual();
        RotateToSelection(menuItems, menuContainer);
        // Snapped while the object is still active, so the menu reappears already on item 0 the
        // next time it is shown.
        menuContainer.rotation = targetRotation;
        
        // Celé CircularMenu UI se schová
        gameObject.SetActive(false);
        // Once the GameObject is inactive, Update stops running, so no keys are read until
        // something activates the object again.
        Debug.Log("Circle Menu closed");
    }

    /// <summary>
    /// Called only for submenu items; a missing SubMenuItemAction is just logged.
    /// </summary>
    void ExecuteMenuItemAction(MenuItem item)
    {
        Debug.Log($"Vykonávám akci pro: {item.name}");
        
        var actionHandler = item.itemObject.GetComponent<SubMenuItemAction>();
        if (actionHandler != null)
        {
            actionHandler.ExecuteAction();
        }
        else
        {
            Debug.Log($"Vybráno: {item.name} z menu: {currentSubMenuFolder}");
        }
        
        // Zavřít celý Circle Menu po výběru z podmenu s malým zpožděním
        Invoke("CloseCircleMenu", 0.1f);
    }

    /// <summary>
    /// Main items are updated every frame, even while the submenu is open. Submenu items are
    /// updated only while it is active, each one receiving its container's current world rotation.
    /// </summary>
    void UpdateItemsOrientation()
    {
        foreach (var item in menuItems)
        {
            item.UpdateOrientation(menuContainer.rotation);
        }
        
        // Aktualizace orientace položek podmenu, použijeme rotaci podmenu kontejneru
        if (isSubMenuActive && subMenuContainer != null)
        {
            foreach (var item in subMenuItems)
            {
                item.UpdateOrientation(subMenuContainer.transform.rotation);
            }
        }
    }

    public void ResetMenu()
    {
        selectedIndex = 0;
        UpdateSelectionVisual();
        RotateToSelection(menuItems, menuContainer);
        // Snaps menuContainer to item 0 at once instead of animating the turn.
        menuContainer.rotation = targetRotation;
        
        if (isSubMenuActive)
        {
            CloseSubMenu();
        }
    }

    // Debug metoda pro kontrolu adresářové struktury
    public void DebugDirectoryStructure()
    {
        // Walks two levels below MainIconsFolder on disk and logs every folder and .png file; it
        // stops early when the root folder is missing.
        Debug.Log("=== KONTROLA ADRESÁŘOVÉ STRUKTURY ===");
        Debug.Log($"Hlavní cesta: {mainIconsPath}");
        
        if (!Directory.Exists(MainIconsFolder))
        {
            Debug.LogError("CHYBA: Hlavní cesta neexistuje!");
            return;
        }

        string[] mainFolders = Directory.GetDirectories(MainIconsFolder);
        Debug.Log($"Nalezeno {mainFolders.Length} hlavních složek");

        foreach (string mainFolder in mainFolders)
        {
            string folderName = Path.GetFileName(mainFolder);
            Debug.Log($"  Složka: {folderName}");
            
            string[] pngFiles = Directory.GetFiles(mainFolder, "*.png");
            Debug.Log($"    PNG souborů: {pngFiles.Length}");
            
            foreach (string file in pngFiles)
            {
                Debug.Log($"      {Path.GetFileName(file)}");
            }
            
            // Kontrola podsložek
            string[] subFolders = Directory.GetDirectories(mainFolder);
            Debug.Log($"    Podsložek: {subFolders.Length}");
            
            foreach (string subFolder in subFolders)
            {
                string subFolderName = Path.GetFileName(subFolder);
                Debug.Log($"      Podsložka: {subFolderName}");
                
                string[] subPngFiles = Directory.GetFiles(subFolder, "*.png");
                Debug.Log($"        PNG souborů: {subPngFiles.Length}");
                
                foreach (string subFile in subPngFiles)
                {
                    Debug.Log($"          {Path.GetFileName(subFile)}");
                }
            }
        }
        
        Debug.Log("=== KONEC KONTROLY ===");
    }
    
    void LoadTextBackgroundTexture()
    {
        // Resources.Load returns null when nothing is found at the path; in that case both
        // backgrounds keep their existing texture and colour.
        Texture backgroundTexture = Resources.Load<Texture>(textBackgroundPath);

        if (backgroundTexture == null)
        {
            Debug.LogWarning($"Nepodařilo se načíst texturu pozadí textu z: {textBackgroundPath}");
            return;
        }

        if (mainMenuTextBackground != null)
        {
            mainMenuTextBackground.texture = backgroundTexture;
            // The colour tints the loaded texture; the same texture and tint go to both the main
            // and submenu backgrounds.
            mainMenuTextBackground.color = textBackgroundColor;
        }

        if (subMenuTextBackground != null)
        {
            subMenuTextBackground.texture = backgroundTexture;
            subMenuTextBackground.color = textBackgroundColor;
        }
    }
}
