/*
 * Sends a recorded WAV plus the current hunger value to a server as a multipart form, switches the
 * behavior to thinking while waiting, and hands the returned audio bytes to TextToSpeech for
 * playback.
 */
using UnityEngine;
using System.Net.Sockets;

public class WavUploader : MonoBehaviour
{
    public TextToSpeech textToSpeech;
    [SerializeField] private string serverURL = "http://10.53.26.211:5000/upload_audio"; // Změňte na správnou adresu

    public System.Collections.IEnumerator UploadWavData(byte[] wavData)
    {
        Debug.Log("Odesílání WAV dat na server...");
        textToSpeech.isChatTalk = true; // Nastavení příznaku pro komunikaci s serverem
        
        BehaviorHandler.Instance.DisableAllStates();
        BehaviorHandler.Instance.isThinking = true;
        // Read at send time, so the server gets the hunger as it was when the recording ended.
        float currentHunger = FoodManager.instance.GetCurrentHunger();
        // Vytvoříme multipart formulář
        WWWForm form = new WWWForm();
        form.AddBinaryData("file", wavData, "recording.wav", "audio/wav");
        // Hunger goes as text via float.ToString, which follows the current culture's decimal
        // separator.
        form.AddField("hunger", currentHunger.ToString()); // Přidání hladu do požadavku

        using (UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(serverURL, form))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityEngine.Networking.UnityWebRequest.Result.ConnectionError || www.result == UnityEngine.Networking.UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError("Chyba při odesílání na server: " + www.error);
                BehaviorHandler.Instance.isThinking = false; // Bez odpovědi se přestane přemýšlet
            }
            else
            {
                Debug.Log("Úspěšně odesláno na server.");
                
                // The whole response body is taken as WAV bytes for playback.
                byte[] audioData = www.downloadHandler.data;                
                textToSpeech.PlayAudioClip(audioData);
            }
        }
    }
}
