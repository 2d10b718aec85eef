/*
 * Plays reply audio received as WAV bytes: counts the reply in two stat managers, writes the bytes
 * to a temp file and loads it back as an AudioClip. While the clip plays, Update keeps the
 * behavior states off, holds isChatTalk true and runs the speaking animation; SaveWAV reads
 * isChatTalk to pause listening.
 */
using UnityEngine;
using System.IO;
using UnityEngine.Networking;
using System.Collections;


public class TextToSpeech : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource; // Reference na AudioSource
    public bool isChatTalk = false;
    public Animator animator;

    // Metoda pro přehrání audia ze serveru
    public void PlayAudioClip(byte[] audioData)
    {
        // Zavolat metodu pro zvýšení statistiky 'odpovědí' v AchievementManager
        AchievementManager.Instance.IncrementAnswers();
        StatsManager.Instance.IncrementTalks();

        // Začněte přehrávat zvukový soubor
        StartCoroutine(PlayAudioFromByteArray(audioData));
    }

    void Update()
    {
        // Checked every frame, so the flags follow playback and isChatTalk drops to false in the
        // first frame after the clip ends.
        if (audioSource.isPlaying)
        {
            BehaviorHandler.Instance.DisableAllStates();
            BehaviorHandler.Instance.isIdle = true;

            isChatTalk = true;
            animator.SetBool("isSpeakAnim", true);
        }
        else
        {
            animator.SetBool("isSpeakAnim", false);
            isChatTalk = false; // isChatTalk je nastaveno na false, když audio přestane přehrávat
        }
    }

    private IEnumerator PlayAudioFromByteArray(byte[] audioData)
    {
        // The same file name is reused, so each reply overwrites the previous one on disk.
        string tempPath = Path.Combine(Application.persistentDataPath, "tempAudio.wav");
        Debug.Log(tempPath);
        File.WriteAllBytes(tempPath, audioData);

        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip("file://" + tempPath, AudioType.WAV))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to load audio clip: " + www.error);
            }
            else
            {
                int volume = SettingsPanel.GetGlobalVoiceVolume();                
                audioSource.volume = volume;
                Debug.Log($"{volume}volume");

                AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
                audioSource.clip = clip;
                audioSource.Play();
            }
        }
    }
}
