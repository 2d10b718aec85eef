using UnityEngine;

public class SettingsPanel : MonoBehaviour
{
    private const string KeyGlobalVoiceVolume = "GlobalVoiceVolume";

    // Globální hlasitost hlasu (TextToSpeech ji dává do AudioSource.volume); bez uložené hodnoty plná hlasitost
    public static int GetGlobalVoiceVolume()
    {
        // The volume is stored as an int. AudioSource.volume spans 0 to 1, so only 0 (muted) and 1
        // (full) fall in that range.
        return PlayerPrefs.GetInt(KeyGlobalVoiceVolume, 1);
    }
}
