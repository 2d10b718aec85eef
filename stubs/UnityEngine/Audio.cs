// Stand-in for Unity's audio: AudioClip (PCM samples in memory, WAV decoding with NAudio), AudioSource
// (plays silently, its position kept in game time) and Microphone (fed from a WAV file named by the host).
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;

namespace UnityEngine
{
    // Unity's numeric values.
    public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public sealed class AudioClip : Object
    {
        internal float[] data = new float[0];   // interleaved, samples * channels
        internal Action filler;                 // a recording microphone writes what has arrived before each read

        AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (name == null) throw new NullReferenceException();
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[(long)lengthSamples * channels] };
        }

        // Reads data.Length / channels frames from frame offsetSamples on, wrapping past the end to the start.
        public bool GetData(float[] data, int offsetSamples)
        {
            filler?.Invoke();
            if (channels <= 0 || samples <= 0) { Debug.Log("AudioClip.GetData failed; AudioClip " + name + " contains no data"); return false; }
            if (data == null) return false;
            long start = Mod(offsetSamples, samples) * channels, count = data.Length / channels * channels;
            for (long i = 0; i < count; i++) data[i] = this.data[(start + i) % this.data.Length];
            return true;
        }

        static long Mod(long a, long n) => ((a % n) + n) % n;

        /// <summary>Decodes a WAV file (PCM or IEEE float); null when the bytes are not one.</summary>
        internal static AudioClip FromWav(byte[] bytes, string name)
        {
            if (bytes == null) return null;
            try
            {
                using var reader = new WaveFileReader(new MemoryStream(bytes, false));
                var provider = reader.ToSampleProvider();
                int ch = reader.WaveFormat.Channels, rate = reader.WaveFormat.SampleRate;
                var all = new List<float>();
                var buffer = new float[4096 * ch];
                for (int n; (n = provider.Read(buffer, 0, buffer.Length)) > 0;)
                    for (int i = 0; i < n; i++) all.Add(buffer[i]);
                if (ch <= 0 || rate <= 0 || all.Count < ch) return null;
                return new AudioClip { name = name ?? "", channels = ch, frequency = rate, samples = all.Count / ch, data = all.GetRange(0, all.Count / ch * ch).ToArray() };
            }
            catch (Exception) { return null; }
        }
    }

    // Nothing is heard; the source keeps its playback position in game time (Time.time).
    public sealed class AudioSource : Behaviour
    {
        AudioClip clipValue;
        float volumeValue = 1f, pitchValue = 1f, spatialBlendValue;
        bool running, paused;
        float position, anchorTime;   // position (seconds) at game time anchorTime

        public AudioClip clip
        {
            get => clipValue;
            set { if (!ReferenceEquals(value, clipValue)) Stop(); clipValue = value; }
        }
        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float pitch { get => pitchValue; set { Reanchor(); pitchValue = Mathf.Clamp(value, -3f, 3f); } }
        public float spatialBlend { get => spatialBlendValue; set => spatialBlendValue = Mathf.Clamp01(value); }
        public bool loop { get; set; }

        float Raw => running ? position + (Time.time - anchorTime) * Math.Abs(pitchValue) : position;
        bool Finished => clipValue == null || clipValue.length <= 0f || (!loop && Raw >= clipValue.length);
        void Reanchor() { position = Raw; anchorTime = Time.time; }

        public bool isPlaying => running && !Finished;

        public float time
        {
            get
            {
                if ((running || paused) && Finished) return 0f;
                float t = Raw;
                return loop && clipValue != null && clipValue.length > 0f ? t % clipValue.length : t;
            }
            set { position = clipValue == null ? 0f : Mathf.Clamp(value, 0f, clipValue.length); anchorTime = Time.time; }
        }

        // Play restarts from the start, or resumes where Pause left off.
        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (!paused || Finished) position = 0f;
            anchorTime = Time.time;
            running = true;
            paused = false;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            position = Raw;
            running = false;
            paused = true;
        }

        public void Stop() { running = paused = false; position = 0f; }

        // One-shots do not count for isPlaying (as in Unity); nothing is heard here.
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
        }
    }

    // The stand-in microphone hears the WAV file the host names in sourceFile, from its start at
    // Microphone.Start, in game time; after the file's end it hears silence.
    public static class Microphone
    {
        /// <summary>The host's setting: the WAV file the one microphone hears. Null, empty or a missing
        /// file means the machine has no microphone (devices is empty).</summary>
        public static string sourceFile;

        sealed class Recording
        {
            public AudioClip clip;
            public float[] source;   // the file mixed to mono, at the clip's frequency
            public float startTime;
            public long written;
            public bool loop, stopped;
        }

        static Recording current;

        public static string[] devices =>
            string.IsNullOrEmpty(sourceFile) || !File.Exists(sourceFile)
                ? new string[0]
                : new[] { $"Stand-in microphone ({Path.GetFileName(sourceFile)})" };

        // Null or empty names the default device.
        static bool IsDevice(string deviceName)
        {
            var d = devices;
            return d.Length > 0 && (string.IsNullOrEmpty(deviceName) || deviceName == d[0]);
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (!IsDevice(deviceName)) throw new ArgumentException("Couldn't acquire device ID for device name " + deviceName);
            if (lengthSec <= 0) throw new ArgumentException($"Length of recording must be greater than zero seconds (was: {lengthSec} seconds)");
            if (lengthSec > 60 * 60) throw new ArgumentException($"Length of recording must be less than one hour (was: {lengthSec} seconds)");
            if (frequency <= 0) throw new ArgumentException($"Frequency of recording must be greater than zero (was: {frequency} Hz)");
            if (Active(deviceName) is Recording old) Stop(old);

            var wav = AudioClip.FromWav(File.ReadAllBytes(sourceFile), Path.GetFileNameWithoutExtension(sourceFile));
            if (wav == null) Debug.LogError($"Microphone: {sourceFile} is not a WAV file; recording silence.");
            var rec = new Recording
            {
                clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false),
                source = wav == null ? new float[0] : MonoAt(wav, frequency),
                startTime = Time.time,
                loop = loop,
            };
            rec.clip.filler = () => Fill(rec);
            current = rec;
            return rec.clip;
        }

        // Mixes to mono and resamples with linear interpolation.
        static float[] MonoAt(AudioClip wav, int frequency)
        {
            var mono = new float[wav.samples];
            for (int i = 0; i < wav.samples; i++)
            {
                float sum = 0f;
                for (int c = 0; c < wav.channels; c++) sum += wav.data[(long)i * wav.channels + c];
                mono[i] = sum / wav.channels;
            }
            if (wav.frequency == frequency || mono.Length == 0) return mono;
            var result = new float[(long)mono.Length * frequency / wav.frequency];
            for (long j = 0; j < result.Length; j++)
            {
                double p = (double)j * wav.frequency / frequency;
                long i0 = (long)p, i1 = Math.Min(i0 + 1, mono.Length - 1);
                float f = (float)(p - i0);
                result[j] = mono[i0] * (1 - f) + mono[i1] * f;
            }
            return result;
        }

        // Writes the frames that have arrived by now into the clip (a ring when looping).
        static void Fill(Recording r)
        {
            if (r.stopped) return;
            int n = r.clip.samples;
            long target = (long)Math.Round((double)(Time.time - r.startTime) * r.clip.frequency);   // rounded: Time.time is a float
            bool full = !r.loop && target >= n;
            if (full) target = n;
            for (long i = Math.Max(r.written, target - n); i < target; i++)
                r.clip.data[i % n] = i < r.source.Length ? r.source[i] : 0f;
            if (target > r.written) r.written = target;
            if (full) Stop(r);
        }

        static void Stop(Recording r)
        {
            r.stopped = true;
            r.clip.filler = null;
            if (current == r) current = null;
        }

        static Recording Active(string deviceName)
        {
            if (current == null || !IsDevice(deviceName)) return null;
            var r = current;
            Fill(r);
            return r.stopped ? null : r;
        }

        public static int GetPosition(string deviceName)
        {
            var r = Active(deviceName);
            return r == null ? 0 : (int)(r.written % r.clip.samples);
        }
    }
}
