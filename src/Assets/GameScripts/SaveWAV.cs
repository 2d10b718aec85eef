using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SaveWAV : MonoBehaviour
{
    [Header("UI Elements")]
    public WavUploader wavUploader;  // Reference na WavUploader pro odeslání WAV na server

    public AudioClip microphoneClip;
    [Header("Audio Settings")]
    private int sampleRate = 16000; // 16 kHz
    private float silenceDuration = 1.0f; // 1 sekunda ticha
    private float threshold = 0.2f;       // Prahová hodnota pro detekci zvuku (RMS)

    public TextToSpeech textToSpeech;
    public Animator animator;  // Pro ovládání animací

    private bool isRecording = false;
    private int recordingStartPosition = 0; // Pozice v klipu, kde začal hlas
    private float silenceTimer = 0f;
    private int sampleWindow = 1024; // Pro výpočet RMS

    void Start()
    {
        // Start mikrofonu, pokud jsou k dispozici nějaké mikrofony
        if (Microphone.devices.Length > 0)
        {
            string micName = Microphone.devices[0];
            // This is a looping 10 s clip at 16000 Hz, a circular buffer of 160000 samples. A
            // recording longer than 10 s wraps around and loses its start.
            microphoneClip = Microphone.Start(micName, true, 10, sampleRate);
            Log("Microphone started: " + micName);
        }
        else
        {
            Log("No microphone detected.");
        }
    }

    void Update()
    {
        // Listening pauses while speech plays or the menu is open. Both textToSpeech and
        // MenuManager.Instance must exist.
        if (!textToSpeech.isChatTalk && !MenuManager.Instance.isMenuOpen)
        {
            // Pokud není mikrofon, ukončíme
            if (microphoneClip == null) return;

            // Výpočet aktuální hlasitosti (RMS)
            float rms = GetRMS();
            Log($"Audio Level: {rms:F4}");

            if (!isRecording)
            {
                // Pokud přesáhne RMS hladina práh, začneme nahrávat
                if (rms > threshold)
                {
                    // isRecording stays true for the whole coroutine, so only one recording runs
                    // at a time.
                    animator.SetBool("isListAnim", true);
                    StartCoroutine(StartRecording());
                }
            }
        }
    }

    IEnumerator StartRecording()
    {
        isRecording = true;
        // This steps back one RMS window so the onset that crossed the threshold is kept, and
        // adding samples keeps the value non-negative. Example: position 500 gives (500 - 1024 +
        // 160000) % 160000 = 159476.
        recordingStartPosition = (Microphone.GetPosition(null) - sampleWindow + microphoneClip.samples) % microphoneClip.samples; // Okno, ve kterém byl hlas zachycen
        Log("Voice detected. Starting recording...");
        if (BehaviorHandler.Instance.isIdle != true)
        {
            BehaviorHandler.Instance.DisableAllStates();
            BehaviorHandler.Instance.isIdle = true;    
        }

        silenceTimer = 0f; // Reset časovače při začátku

        // Dokud není detekováno dostatečné ticho, reset časovače
        while (true)
        {
            float rms = GetRMS();
            if (rms > threshold)
            {
                // Pokud přijde hlas, resetujeme silence časovač
                silenceTimer = 0f;
            }
            else
            {
                // Quiet must last longer than silenceDuration without a break. Any loud window
                // resets it, so each capture ends with about one second of quiet.
                silenceTimer += Time.deltaTime;
            }

            if (silenceTimer > silenceDuration)
            {
                break;
            }

            yield return null;
        }

        Log("Silence detected. Stopping recording...");
        yield return StartCoroutine(ProcessRecording());

        isRecording = false;
    }

    IEnumerator ProcessRecording()
    {
        // Získání pozice mikrofonu a ukázek
        int micPosition = Microphone.GetPosition(null);
        // Example: start 159476 with the mic at 16000 gives 16524 samples. A capture of exactly
        // the clip length yields 0.
        int length = (micPosition - recordingStartPosition + microphoneClip.samples) % microphoneClip.samples; // Od začátku hlasu, i přes konec smyčky klipu

        float[] samples = new float[length];
        // For a looping clip, GetData wraps past the end back to sample 0.
        microphoneClip.GetData(samples, recordingStartPosition);

        Log("Recording captured. Preparing WAV...");

        // Převedeme ukázky na WAV formát
        byte[] wavData = ConvertToWav(samples, sampleRate);
        Log("WAV data prepared.");

        animator.SetBool("isListAnim", false);

        // Odeslání WAV dat na server
        yield return StartCoroutine(wavUploader.UploadWavData(wavData));
        Log("WAV data sent to server.");
    }

    // Výpočet RMS (Root Mean Square) hladiny za posledních 'sampleWindow' vzorků
    float GetRMS()
    {
        float[] data = new float[sampleWindow];
        int micPosition = Microphone.GetPosition(null) - sampleWindow;
        // Example: position 300 gives -724, so the read starts at 159276 instead.
        if (micPosition < 0) micPosition += microphoneClip.samples; // Po přetočení smyčky čteme konec klipu

        microphoneClip.GetData(data, micPosition);
        float sum = 0f;
        for (int i = 0; i < sampleWindow; i++)
        {
            sum += data[i] * data[i];
        }
        // Samples lie in -1..1, so the RMS is compared directly with the 0.2 threshold.
        return Mathf.Sqrt(sum / sampleWindow);
    }

    // Jednoduchý převod float vzorků na WAV formát
    byte[] ConvertToWav(float[] samples, int sampleRate)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // Hlavička WAV souboru
                writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF chunk size is 36 header bytes plus 2 bytes per 16-bit mono sample. For
                // example, 16524 samples give 33048 data bytes and 33084 here.
                writer.Write(36 + samples.Length * 2);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVE"));
                writer.Write(System.Text.Encoding.ASCII.GetBytes("fmt "));
                writer.Write(16);
                writer.Write((short)1);    // PCM formát
                writer.Write((short)1);    // Mono
                writer.Write(sampleRate);
                // 16000 Hz times 2 bytes per frame gives 32000.
                writer.Write(sampleRate * 2); // ByteRate
                writer.Write((short)2);    // BlockAlign
                writer.Write((short)16);   // BitsPerSample
                writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
                writer.Write(samples.Length * 2);

                foreach (var sample in samples)
                {
                    // Clamping first keeps the product within short: 1.0 maps to 32767 and -1.0 to
                    // -32767.
                    short intSample = (short)(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue);
                    writer.Write(intSample);
                }
            }
            // This is read after the writer is disposed so all bytes are flushed;
            // MemoryStream.ToArray still works on a closed stream.
            return stream.ToArray();
        }
    }

    void Log(string message)
    {
        Debug.Log(message);
    }
}
