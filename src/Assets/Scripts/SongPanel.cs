/*
 * Drives the AudioSource on the same object. UI buttons call the play, pause, restart and stop
 * methods, and W/S keys change the volume while key control is switched on. Awake finds the source
 * and turns this component off if there is none. It then settles the identifier, builds the
 * PlayerPrefs key, loads the saved volume (0.5 if none) and sets the button label. Every volume
 * change passes through SetVolumeInternal, which clamps the value to 0..1, updates the text and
 * saves at once.
 */
using UnityEngine;
using TMPro;

public class SongPanel : MonoBehaviour
{
    [Tooltip("Unikátní klíč pro tento song panel, např. 'MainMenuSong' nebo 'Level1Music'. Používá se pro ukládání hlasitosti.")]
    public string panelIdentifier = "DefaultSongPanel";

    private AudioSource audioSource;
    /// <summary>
    /// Built once in Awake as "SongPanel_Volume_" + identifier; save, load and clear all use it.
    /// </summary>
    private string volumePlayerPrefsKey;

    [Tooltip("O kolik se změní hlasitost při jednom stisku klávesy (např. 0.1 pro 10%).")]
    public float volumeStep = 0.1f;

    public TMP_Text volumeText;
    public TMP_Text stopOrPlayText;

    // Hlídá, zda je povoleno měnit hlasitost pomocí kláves W/S
    private bool canChangeVolumeWithKeys = false;

    private void Awake()
    {
        if (stopOrPlayText == null)
        {
            Debug.LogWarning($"SongPanel na '{gameObject.name}': 'stopOrPlayText' není přiřazen v inspektoru. Text tlačítka se nebude aktualizovat.", this);
        }

        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            Debug.LogError($"SongPanel na '{gameObject.name}' nenašel AudioSource komponentu! Přidejte ji.", this);
            // With the component disabled, Update stops running, and the public methods return
            // early because audioSource stays null.
            enabled = false;
            return;
        }

        // When this fallback is used, two panels on objects with the same name share one saved
        // volume.
        if (string.IsNullOrEmpty(panelIdentifier) || panelIdentifier == "DefaultSongPanel")
        {
            panelIdentifier = gameObject.name;
            Debug.LogWarning($"SongPanel na '{gameObject.name}': panelIdentifier nebyl explicitně nastaven, používá se název objektu: '{panelIdentifier}'. Ujistěte se, že je unikátní, pokud máte více panelů.", this);
        }
        volumePlayerPrefsKey = "SongPanel_Volume_" + panelIdentifier;

        // Must run after the key is built above. The load also saves the value straight back
        // through SetVolumeInternal.
        LoadVolume();
        UpdatePlayStopButtonText();
    }

    private void Update()
    {
        // Pokud je ovládání klávesami povoleno, zkontroluj stisky W a S
        if (canChangeVolumeWithKeys)
        {
            // GetKeyDown fires once per press, so holding W changes the volume by only one step.
            if (Input.GetKeyDown(KeyCode.W))
            {
                AdjustVolume(volumeStep);
            }
            if (Input.GetKeyDown(KeyCode.S))
            {
                AdjustVolume(-volumeStep);
            }
        }
    }

    // --- Metody pro ovládání z UI ---

    public void TogglePlayStop()
    {
        if (audioSource == null) return;

        if (audioSource.isPlaying)
        {
            audioSource.Pause();
            Debug.Log($"SongPanel '{panelIdentifier}': Přehrávání pozastaveno.");
        }
        else
        {
            audioSource.Play();
            Debug.Log($"SongPanel '{panelIdentifier}': Přehrávání spuštěno.");
        }
        UpdatePlayStopButtonText();
    }

    public void RestartSong()
    {
        if (audioSource == null) return;
        // Stopping first makes Play begin from the start of the clip.
        audioSource.Stop();
        audioSource.Play();
        UpdatePlayStopButtonText();
        Debug.Log($"SongPanel '{panelIdentifier}': Písnička restartována.");
    }

    public void StopSong()
    {
        if (audioSource == null) return;
        audioSource.Stop();
        UpdatePlayStopButtonText();
        Debug.Log($"SongPanel '{panelIdentifier}': Písnička zastavena.");
    }

    /// <summary>
    /// Tuto funkci zavolej z tlačítka pro přepnutí ovládání hlasitosti klávesami.
    /// </summary>
    public void ToggleVolumeKeyControl()
    {
        // Flips the flag, so each call switches W/S control on or off.
        if (!canChangeVolumeWithKeys)
        {
            canChangeVolumeWithKeys = true;
        } else
        {
            canChangeVolumeWithKeys = false;
        }

        Debug.Log($"SongPanel '{panelIdentifier}': Ovládání hlasitosti klávesami je nyní {(canChangeVolumeWithKeys ? "Zapnuto" : "Vypnuto")}.");
    }

    public void PlaySong()
    {
        if (audioSource == null) return;
        // Does nothing if the source is already playing, so this call never restarts the song,
        // unlike RestartSong.
        if (!audioSource.isPlaying)
        {
            audioSource.Play();
            Debug.Log($"SongPanel '{panelIdentifier}': Přehrávání spuštěno (z PlaySong).");
        }
        UpdatePlayStopButtonText();
    }


    public void AdjustVolume(float amount)
    {
        if (audioSource == null) return;
        // Clamping happens later, so 0.95 + 0.1 = 1.05 ends up as 1.0, shown as "100".
        float targetVolume = audioSource.volume + amount;
        SetVolumeInternal(targetVolume);
    }

    public void SetVolumeAbsolute(float targetVolume)
    {
        if (audioSource == null) return;
        SetVolumeInternal(targetVolume);
    }

    private void SetVolumeInternal(float newVolumeValue)
    {
        if (audioSource == null) return;

        audioSource.volume = Mathf.Clamp01(newVolumeValue);

        if (volumeText != null)
        {
            // Shown as a whole-number percentage; a volume of 0.35 displays "35".
            volumeText.text = $"{(audioSource.volume * 100):F0}";
        }
        else
        {
            Debug.LogWarning($"SongPanel na '{gameObject.name}': 'volumeText' není přiřazen v inspektoru. Hlasitost se nezobrazí.", this);
        }

        // Every change is written and flushed right away, including the one made at startup by
        // LoadVolume.
        SaveVolume();
    }

    public float GetVolume()
    {
        if (audioSource == null) return 0f;
        return audioSource.volume;
    }

    private void SaveVolume()
    {
        if (audioSource == null) return;
        PlayerPrefs.SetFloat(volumePlayerPrefsKey, audioSource.volume);
        PlayerPrefs.Save();
    }

    private void LoadVolume()
    {
        if (audioSource == null) return;
        float defaultVolume = 0.5f;
        // Returns 0.5 when the key has never been saved.
        float loadedVolume = PlayerPrefs.GetFloat(volumePlayerPrefsKey, defaultVolume);
        SetVolumeInternal(loadedVolume);
    }

    private void UpdatePlayStopButtonText()
    {
        if (audioSource == null || stopOrPlayText == null) return;
        // The label names the action the button will take, so "Stop" shows while audio is playing.
        stopOrPlayText.text = audioSource.isPlaying ? "Stop" : "Play";
    }

    [ContextMenu("DEBUG: Smazat uloženou hlasitost pro tento panel")]
    public void ClearSavedVolumeForThisPanel()
    {
        // LoadVolume below sets 0.5 and saves it again, so the key exists again once this method
        // ends.
        PlayerPrefs.DeleteKey(volumePlayerPrefsKey);
        PlayerPrefs.Save();
        Debug.LogWarning($"SongPanel '{panelIdentifier}': Uložená hlasitost smazána. Načtěte znovu pro výchozí hodnotu.");
        LoadVolume();
    }
}
