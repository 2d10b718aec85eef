using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Linq;
using System.Threading;
using PlayerHost;
using RobotServerStub;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs a scene the way the host does, with frames stepped in game time.</summary>
    public sealed class Sim : IDisposable
    {
        /// <summary>
        /// Every read and write takes the lock on Logs, so a message logged off the main thread
        /// while a test is searching the list cannot change it mid-read.
        /// </summary>
        public readonly List<string> Logs = new List<string>();
        /// <summary>
        /// Each Sim gets its own temp folder, so saved prefs and copied files never carry over to
        /// another test; Dispose deletes it.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "robotpet-tests-" + Guid.NewGuid().ToString("N"));
        const float Frame = 1f / 60f;

        /// <summary>
        /// Order matters: Reset clears the previous scene, the data folders are set before prefs
        /// run so PlayerPrefs land in this Sim's folder, and prefs run before Register and any Load
        /// so the scene starts with them. Seed 7 makes blinks and head moves repeat from run to
        /// run.
        /// </summary>
        public Sim(Action<Sim> prefs = null)
        {
            Engine.Reset();
            Microphone.sourceFile = null;
            Application.SetDataFolders(Folder, Path.Combine(Folder, "Data"));
            Application.logMessageReceived += OnLog;
            UnityEngine.Random.InitState(7);
            prefs?.Invoke(this);
            Scenes.Register();
        }

        void OnLog(string text, string stack, LogType type)
        {
            lock (Logs) Logs.Add(type == LogType.Log ? text : type + ": " + text);
        }

        public Sim Load(string scene) { Engine.LoadScene(scene); return this; }

        public void Run(float seconds)
        {
            // Whole frames only: 0.5 s is about 30 frames, and summing 1/60 in float can add one
            // more.
            for (float t = 0; t < seconds; t += Frame) Engine.Step(Frame);
        }

        /// <summary>Steps frames until the condition holds; network replies come in real time, so frames wait a little.</summary>
        public bool RunUntil(Func<bool> done, float maxSeconds = 10f) => StepUntil(done, maxSeconds, 1);

        /// <summary>Steps frames, pausing pauseMs of real time before each, until done or maxSeconds of real time.</summary>
        internal static bool StepUntil(Func<bool> done, double maxSeconds, int pauseMs)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                // The limit is in real time, not game time.
                if (clock.Elapsed.TotalSeconds > maxSeconds) return false;
                Thread.Sleep(pauseMs);
                Engine.Step(Frame);
            }
            return true;
        }

        /// <summary>
        /// The key is down for one frame and up on the next, so its press and its release are seen
        /// on separate frames; a tap costs 2 frames of game time.
        /// </summary>
        public void Tap(KeyCode key)
        {
            Engine.Press(key);
            Engine.Step(Frame);
            Engine.Release(key);
            Engine.Step(Frame);
        }

        public void Hold(KeyCode key, float seconds)
        {
            Engine.Press(key);
            Run(seconds);
            Engine.Release(key);
            // One more frame so the release is seen before the caller checks anything.
            Engine.Step(Frame);
        }

        public T Get<T>() => Engine.All<T>().First();
        public T Get<T>(string name) where T : Component => Engine.All<T>().First(c => c.name == name);
        public bool Logged(string part) { lock (Logs) return Logs.Any(l => l.Contains(part)); }
        public int Count(string part) { lock (Logs) return Logs.Count(l => l.Contains(part)); }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            Engine.Reset();
            // A folder still held open is left behind rather than failing the test; only
            // IOException is swallowed.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>The server stand-in in-process; the ports are shared, so a busy one is waited for.</summary>
    static class Server
    {
        public static void Start(params string[] args)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                // Only IOException or SocketException is retried, every 500 ms for up to 120 s;
                // any other error, or a busy port after that, reaches the test.
                try { RobotServer.StartAsync(args).GetAwaiter().GetResult(); return; }
                catch (Exception e) when ((e is IOException || e is SocketException) && clock.Elapsed.TotalSeconds < 120) { Thread.Sleep(500); }
            }
        }

        public static void Stop() => RobotServer.StopAsync().GetAwaiter().GetResult();

        /// <summary>Steps frames a little slower than real time until done, so game time does not run ahead of the replies.</summary>
        public static bool Await(Func<bool> done, double seconds = 10) => Sim.StepUntil(done, seconds, 20);
    }
}
