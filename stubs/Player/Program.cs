// The host program standing in for the Unity player: it loads scene Main or SI, runs frames in
// real time at about 60 per second and takes commands from standard input, one a line:
//   A | D | W | S | Space | Return   tap that key for a frame
//   hold KEY SECONDS                 hold a key
//   wait SECONDS                     let the scene run
//   screen                           print the active UI, the animators' flags, the face's blend shapes
//                                    and mesh textures (the renderer stand-in)
//   quit                             end (so does the end of input)
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PlayerHost
{
    public static class Program
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame;

        public static int Main(string[] args)
        {
            string scene = "Main";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--mic" && i + 1 < args.Length) Microphone.sourceFile = args[++i];
                else if (args[i] == "Main" || args[i] == "SI") scene = args[i];
                else { Console.Error.WriteLine("usage: Player [Main|SI] [--mic FILE.wav]"); return 2; }
            }

            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) commands.Add(line);
                commands.CompleteAdding();
            }) { IsBackground = true };

            Scenes.Register();
            Engine.LoadScene(scene);
            reader.Start();
            lastFrame = clock.Elapsed.TotalSeconds;

            while (true)
            {
                string line;
                while (!commands.TryTake(out line))
                {
                    if (commands.IsCompleted) { line = "quit"; break; }
                    Frame();
                }
                var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                try
                {
                    if (!Run(words)) break;
                }
                catch (FormatException) { Console.WriteLine($"? {line}"); }
            }
            Engine.Quit();
            return 0;
        }

        static bool Run(string[] words)
        {
            switch (words[0].ToLowerInvariant())
            {
                case "quit": return false;
                case "wait": RunFor(Seconds(words, 1)); break;
                case "screen": Screen(); break;
                case "hold":
                    var key = Key(words.Length > 1 ? words[1] : "");
                    Engine.Press(key);
                    RunFor(Seconds(words, 2));
                    Engine.Release(key);
                    Frame();
                    break;
                default:
                    var tapped = Key(words[0]);
                    Engine.Press(tapped);
                    Frame();
                    Engine.Release(tapped);
                    Frame();
                    break;
            }
            return true;
        }

        static float Seconds(string[] words, int index) =>
            words.Length > index ? float.Parse(words[index], CultureInfo.InvariantCulture) : throw new FormatException();

        static KeyCode Key(string name) =>
            Enum.TryParse(name, true, out KeyCode key) && key != KeyCode.None ? key : throw new FormatException();

        static void RunFor(float seconds)
        {
            double end = clock.Elapsed.TotalSeconds + seconds;
            while (clock.Elapsed.TotalSeconds < end) Frame();
        }

        // One frame of real time, about 1/60 s (a slow frame counts at most 1/3 s, as Unity's maximum delta time).
        static void Frame()
        {
            double wait = lastFrame + 1.0 / 60 - clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            double now = clock.Elapsed.TotalSeconds;
            Engine.Step((float)Math.Clamp(now - lastFrame, 0.001, 1.0 / 3));
            lastFrame = now;
        }

        static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

        // The renderer stand-in: what the screen shows now.
        public static void Screen()
        {
            Console.WriteLine($"== screen: scene {SceneManager.GetActiveScene().name}, t={Time.time:F1}s ==");
            var open = Engine.All<MenuPanel>().Where(p => p.isActiveAndEnabled).Select(p => p.name).ToList();
            Console.WriteLine("panels open: " + (open.Count == 0 ? "none" : string.Join(", ", open)));
            foreach (var c in Engine.All<Component>().Where(c => c.gameObject.activeInHierarchy))
            {
                string shown = c switch
                {
                    TMP_Text t => $"text \"{t.text.Replace("\n", "\\n")}\"",
                    Text t => $"text \"{t.text}\"",
                    Slider s => $"slider {s.value:0.#}",
                    RawImage r => $"image {(r.texture == null ? "(none)" : r.texture.name)}",
                    Animator a when a.BoolParameters.Any() => $"animator [{string.Join(", ", a.BoolParameters.Select(b => $"{b.name} {(b.value ? "on" : "off")}"))}]",
                    MeshRenderer r => $"texture {(r.material.mainTexture == null ? "(none)" : r.material.mainTexture.name)}",
                    SkinnedMeshRenderer m => $"blend shapes [{string.Join(", ", Enumerable.Range(0, m.sharedMesh.blendShapeCount).Select(i => m.GetBlendShapeWeight(i).ToString("0", CultureInfo.InvariantCulture)))}]",
                    _ => null,
                };
                if (shown != null) Console.WriteLine($"  {Path(c.transform)}: {shown}");
            }
        }
    }
}
