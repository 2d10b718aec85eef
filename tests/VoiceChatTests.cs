/*
 * Feeds generated WAV audio through a file-backed Microphone into the Main scene and checks the
 * voice path: a sound is detected, recording runs until a second of silence, the recording is
 * uploaded to the in-process server, and the reply is played with talk counts and animator flags.
 * Tests that use the server start it before loading the scene and stop it in finally, so a later
 * test can bind the ports again. Waits on network replies use RunUntil or Server.Await, which
 * pause real time between frames, while fixed stretches of game time use Run.
 */
using System;
using System.IO;
using System.Linq;
using PlayerHost;
using RobotServerStub;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class VoiceChatTests
    {
        // 16 kHz mono 16-bit PCM: silence, a loud 440 Hz tone, silence (seconds).
        static byte[] Wav(float before, float tone, float after)
        {
            // Example: Wav(1, 2, 4) gives n = 16000 + 32000 + 64000 = 112000 samples, or 224000
            // data bytes.
            const int rate = 16000;
            int n0 = (int)(before * rate), n1 = (int)(tone * rate), n = n0 + n1 + (int)(after * rate);
            using var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms))
            {
                // The RIFF size is 36 header bytes plus the data bytes.
                w.Write("RIFF"u8.ToArray()); w.Write(36 + n * 2); w.Write("WAVEfmt "u8.ToArray());
                // 16-byte fmt chunk: PCM format 1, one channel, rate, byte rate rate × 2, block
                // align 2, 16 bits.
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
                w.Write("data"u8.ToArray()); w.Write(n * 2);
                // Samples inside the tone have amplitude 20000 of 32767, about 0.61, which is why
                // the peak checks expect 0.5–1.
                for (int i = 0; i < n; i++)
                    w.Write(i >= n0 && i < n0 + n1 ? (short)(20000 * Math.Sin(2 * Math.PI * 440 * i / rate)) : (short)0);
            }
            // MemoryStream.ToArray still works after the writer has closed the stream.
            return ms.ToArray();
        }

        /// <summary>
        /// The Sim constructor sets sourceFile to null, so a scene has a microphone only after this
        /// call.
        /// </summary>
        static void Mic(Sim sim, byte[] wav)
        {
            Directory.CreateDirectory(sim.Folder);
            Microphone.sourceFile = Path.Combine(sim.Folder, "mic.wav");
            File.WriteAllBytes(Microphone.sourceFile, wav);
        }

        /// <summary>
        /// Largest absolute sample over all channels.
        /// </summary>
        static float Peak(AudioClip clip)
        {
            var data = new float[clip.samples * clip.channels];
            clip.GetData(data, 0);
            return data.Max(Math.Abs);
        }

        [Fact]
        public void SpeechIsRecordedUploadedAndTheReplySpokenAndCounted()
        {
            // The voice volume is saved as 0, which the source volume must show later.
            using var sim = new Sim(s => PlayerPrefs.SetInt("GlobalVoiceVolume", 0));
            Mic(sim, Wav(1f, 2f, 4f));
            Server.Start();
            try
            {
                sim.Load("Main");
                var tts = sim.Get<TextToSpeech>();
                var source = tts.GetComponent<AudioSource>();
                var animator = tts.animator;
                var pet = BehaviorHandler.Instance;

                sim.Run(0.9f);
                Assert.False(sim.Logged("Voice detected"));
                // The tone starts at 1 s, so detection comes between 0.9 and 1.2 s.
                sim.Run(0.3f);
                Assert.True(sim.Logged("Voice detected"));
                Assert.True(animator.GetBool("isListAnim"));
                sim.Run(2.6f); // the tone ends at 3 s: one second of silence ends the recording
                // At 3.8 s the silence has lasted only 0.8 s, so the recording is still open.
                Assert.False(sim.Logged("Silence detected"));

                bool thinking = false;
                // isThinking is only set while waiting, so it is collected across frames.
                Assert.True(sim.RunUntil(() => { thinking |= pet.isThinking; return animator.GetBool("isSpeakAnim"); }));
                Assert.True(sim.Logged("Silence detected") && sim.Logged("Úspěšně odesláno na server."));
                Assert.True(thinking);
                Assert.False(animator.GetBool("isListAnim"));
                Assert.True(source.isPlaying && tts.isChatTalk);
                Assert.Equal(0f, source.volume);
                // The reply is the recording sent back: 16 kHz mono, from the window the voice was heard in to the end of the silence.
                Assert.Equal((1, 16000), (source.clip.channels, source.clip.frequency));
                // 2 s of tone plus 1 s of silence is 3 s, plus up to 0.2 s from the window the
                // voice was heard in.
                Assert.InRange(source.clip.length, 3.05f, 3.2f);
                Assert.InRange(Peak(source.clip), 0.5f, 1f);
                // One talk is counted, which is also the first of the two answers the achievement
                // needs.
                Assert.Equal(1, StatsManager.Instance.GetTalks());
                Assert.Equal("1/2", AchievementManager.Instance.GetAnswersData().GetDisplayText());

                // Once the clip has played through, speaking and thinking are over.
                sim.Run(source.clip.length);
                Assert.False(animator.GetBool("isSpeakAnim") || tts.isChatTalk);
                Assert.False(pet.isThinking);
                Assert.Equal(1, sim.Count("Voice detected"));

                // The stats panel: circular menu, Stats group, its second entry.
                sim.Hold(KeyCode.Space, 1.2f);
                // Holding Space for 1.2 s opened the circular menu, as the menu test below also
                // relies on.
                sim.Tap(KeyCode.A);
                sim.Tap(KeyCode.Space);
                sim.Tap(KeyCode.D);
                sim.Tap(KeyCode.Space);
                var stats = sim.Get<StatsPanelUI>();
                Assert.True(stats.isActiveAndEnabled);
                Assert.Equal("Promluveno: 1", stats.transform.Find("InfoTalks").GetComponentInChildren<TMP_Text>().text);
            }
            finally { Server.Stop(); }
        }

        [Fact]
        public void SpeechAcrossTheEndOfTheMicrophoneLoopIsSentWholeAndHeardOnce()
        {
            using var sim = new Sim();
            Mic(sim, Wav(9f, 2f, 4f)); // the 10 s looping clip wraps in the middle of the tone
            Server.Start();
            try
            {
                sim.Load("Main");
                var source = sim.Get<TextToSpeech>().GetComponent<AudioSource>();
                // The tone lies from 9 to 11 s, across the 10 s wrap; the closing second of
                // silence then begins.
                sim.Run(11.5f);
                Assert.True(Server.Await(() => source.isPlaying));
                Assert.InRange(source.clip.length, 3.05f, 3.2f);
                // The first 1600 samples, 0.1 s at 16 kHz, already hold the tone, so the recording
                // starts at the voice and not in stale silence.
                var start = new float[1600];
                source.clip.GetData(start, 0);
                Assert.InRange(start.Max(Math.Abs), 0.5f, 1f);
                sim.Run(9f); // past the next wrap, where the tone's old samples still lie in the clip
                Assert.Equal(1, sim.Count("Voice detected"));
            }
            finally { Server.Stop(); }
        }

        [Fact]
        public void NothingIsRecordedWithoutAMicrophoneOrWhileAMenuIsOpen()
        {
            // No Mic call here, so the scene has no microphone at all.
            using (var sim = new Sim())
            {
                sim.Load("Main");
                sim.Run(1f);
                Assert.True(sim.Logged("No microphone detected."));
                // Without a microphone no levels are logged and nothing throws.
                Assert.False(sim.Logged("Audio Level") || sim.Logged("Exception"));
            }
            using (var sim = new Sim())
            {
                Mic(sim, Wav(1f, 5f, 1f));
                sim.Load("Main");
                sim.Hold(KeyCode.Space, 1.2f);
                Assert.True(MenuManager.Instance.isMenuOpen);
                // The tone plays from 1 to 6 s, yet nothing is detected while the menu is open.
                sim.Run(2f);
                Assert.False(sim.Logged("Voice detected"));
                sim.Tap(KeyCode.S); // closes the circular menu: the pet listens again
                Assert.False(MenuManager.Instance.isMenuOpen);
                sim.Run(0.1f);
                Assert.True(sim.Logged("Voice detected"));
            }
        }

        [Fact]
        public void AFailedUploadCountsNoTalkAndThePetListensAgain()
        {
            using var sim = new Sim();
            Mic(sim, Wav(0.5f, 1f, 3f));
            sim.Load("Main");
            // Points the uploader at a local address where the upload fails.
            Scenes.Set(sim.Get<WavUploader>(), "serverURL", "http://127.0.0.1:9/upload_audio");
            var tts = sim.Get<TextToSpeech>();
            // The tone ends at 1.5 s, so by 2.6 s the second of silence has ended the recording.
            sim.Run(2.6f);
            Assert.True(sim.RunUntil(() => sim.Logged("Chyba při odesílání na server")));
            Assert.True(sim.RunUntil(() => sim.Logged("WAV data sent to server.")));
            int levels = sim.Count("Audio Level");
            sim.Run(0.1f);
            Assert.False(tts.isChatTalk);
            // Level logging resumes, so the pet is listening again.
            Assert.True(sim.Count("Audio Level") > levels);
            sim.Run(0.5f); // the pet stops thinking and idles again
            var pet = BehaviorHandler.Instance;
            Assert.True(!pet.isThinking && !pet.thinkingAnimationScript.enabled && pet.isIdle && pet.headMovementScript.enabled);
            Assert.Equal(0, StatsManager.Instance.GetTalks());
            Assert.False(sim.Get<AudioSource>("Voice").isPlaying);
        }

        [Fact]
        public void SavedServerAudioIsWrittenAndPlayed()
        {
            using var sim = new Sim();
            // The data folders set by Sim start under Folder, which may not exist yet.
            Directory.CreateDirectory(sim.Folder);
            var go = new GameObject("ServerAudio");
            var source = go.AddComponent<AudioSource>();
            var saver = go.AddComponent<SaveAudioFromServer>();
            var wav = Wav(0.5f, 1f, 0.5f);
            saver.SaveAudio(wav);
            // The saved file holds exactly the bytes given.
            Assert.Equal(wav, File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "output_audio.wav")));
            saver.PlayAudio();
            // Playback may start some frames later, so this waits for it.
            Assert.True(sim.RunUntil(() => source.isPlaying));
            Assert.True(sim.Logged("Audio is playing."));
            // 0.5 + 1 + 0.5 = 2 s of audio.
            Assert.Equal(2f, source.clip.length, 2);
            Assert.InRange(Peak(source.clip), 0.5f, 1f);
            sim.Run(2.1f);
            Assert.False(source.isPlaying);
        }
    }
}
