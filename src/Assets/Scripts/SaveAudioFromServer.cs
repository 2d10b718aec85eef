using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;  // Make sure you're using this namespace for UnityWebRequest

/// <summary>
/// Writes received audio to a fixed file and plays it back through the AudioSource on this object.
/// </summary>
public class SaveAudioFromServer : MonoBehaviour
{
    /// <summary>
    /// Set only by SaveAudio, so SaveAudio has to run before PlayAudio. Each save overwrites the
    /// same "output_audio.wav" file.
    /// </summary>
    private string audioFilePath;  // Path to save the audio file

    // This function will handle the saving of the audio
    public void SaveAudio(byte[] audioData)
    {
        // Define where the audio file will be saved
        audioFilePath = Path.Combine(Application.persistentDataPath, "output_audio.wav");

        // Save the audio file to disk
        File.WriteAllBytes(audioFilePath, audioData);

        // Log the path to verify the save location
        Debug.Log("Audio saved to: " + audioFilePath);
    }

    // This function will load the saved audio file and play it
    public void PlayAudio()
    {
        // Loading is asynchronous. Playback starts only once the request has finished, not when
        // this returns.
        StartCoroutine(PlayAudioCoroutine());
    }

    private IEnumerator PlayAudioCoroutine()
    {
        // Load the audio file using UnityWebRequest
        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(audioFilePath, AudioType.WAV))
        {
            // Wait until the request is finished
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError("Error loading audio clip: " + www.error);
            }
            else
            {
                AudioClip audioClip = DownloadHandlerAudioClip.GetContent(www);
                // Needs an AudioSource on the same GameObject.
                AudioSource audioSource = GetComponent<AudioSource>();

                // Set the loaded audio to the AudioSource and play it
                audioSource.clip = audioClip;
                audioSource.Play();

                Debug.Log("Audio is playing.");
            }
        }
    }
}
