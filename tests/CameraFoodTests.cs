using System;
using System.IO;
using System.Linq;
using RobotServerStub;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class CameraFoodTests : IDisposable
    {
        public void Dispose() => Server.Stop();

        static Sim LoadMain(float seconds)
        {
            var sim = new Sim();
            sim.Load("Main");
            sim.Run(seconds); // hunger drops 10 every 30 s
            return sim;
        }

        // The camera panel as the Pet sub-menu opens it; Space there saves the frame and sends it.
        static void TryFood(Sim sim)
        {
            MenuManager.Instance.ShowPanelByName("CameraPanel");
            sim.Tap(KeyCode.Space);
        }

        [Fact]
        public void CameraFrameFeedsAHungryPetAndClientSenderGreetsTheServer()
        {
            Server.Start("--food", "Ano");
            using var sim = LoadMain(30.5f);
            Assert.Equal(90f, FoodManager.instance.GetCurrentHunger());

            // Hold Space: circular menu; D D: Pet; Space: its sub-menu, CameraPanel first; Space: the panel.
            sim.Hold(KeyCode.Space, 1.1f);
            sim.Tap(KeyCode.D);
            sim.Tap(KeyCode.D);
            sim.Tap(KeyCode.Space);
            sim.Tap(KeyCode.Space);
            sim.Run(0.2f); // the circular menu closes 0.1 s after its choice
            var camera = sim.Get<UdpCamFixed>();
            Assert.True(camera.isActiveAndEnabled);
            Assert.True(Server.Await(() => sim.Logged("MJPEG decode success: True")));
            var frame = camera.GetComponent<RawImage>().texture;
            Assert.Equal(64, frame.width);

            sim.Tap(KeyCode.Space);
            Assert.True(File.Exists(Path.Combine(Application.dataPath, "Images", "screenshot.png")));
            Assert.False(camera.isActiveAndEnabled); // the panel closes
            sim.Run(0.1f);
            Assert.False(frame); // and lets its frame texture go; the next opening makes a new one
            Assert.True(Server.Await(() => sim.Logged("Poslání jídla")));
            Assert.Equal(100f, FoodManager.instance.GetCurrentHunger());
            Assert.True(BehaviorHandler.Instance.isEating);
            Assert.Equal(1, StatsManager.Instance.GetSuccessfulFeeds());
            Assert.Contains("Ahoj ze Unity!", RobotServer.TcpMessages); // ClientSender at start
        }

        [Fact]
        public void FoodForAFullPetIsRefusedAndAnyFoodStartsTheHourLongWait()
        {
            Server.Start("--food", "Ano");
            using var sim = LoadMain(0.5f);
            TryFood(sim);
            Assert.True(Server.Await(() => sim.Logged("NOFOOD"))); // FoodManager refuses: not hungry
            Assert.Equal((0, 1), (StatsManager.Instance.GetSuccessfulFeeds(), StatsManager.Instance.GetUnsuccessfulFeeds()));

            sim.Run(30f); // hungry now, but within the hour
            TryFood(sim);
            Assert.True(sim.Logged("Please wait"));
            Server.Await(() => false, 0.5f);
            Assert.Equal(1, sim.Count("Image uploaded successfully."));

            for (int i = 0; i < 360; i++) Engine.Step(10f);
            float hunger = FoodManager.instance.GetCurrentHunger();
            TryFood(sim);
            Assert.True(Server.Await(() => sim.Count("Poslání jídla") == 2));
            Assert.Equal(hunger + 10f, FoodManager.instance.GetCurrentHunger());
            Assert.Equal(1, StatsManager.Instance.GetSuccessfulFeeds());
        }

        [Fact]
        public void NoFoodInThePictureSulksWithoutCountingOrWaiting()
        {
            Server.Start("--food", "Ne");
            using var sim = LoadMain(30.5f);
            TryFood(sim);
            Assert.True(Server.Await(() => sim.Logged("Jídlo nebylo nalezeno.")));
            Assert.True(BehaviorHandler.Instance.noFood);
            Assert.Equal(90f, FoodManager.instance.GetCurrentHunger());
            Assert.Equal(0, StatsManager.Instance.GetSuccessfulFeeds() + StatsManager.Instance.GetUnsuccessfulFeeds());

            Server.Stop();
            TryFood(sim); // no wait: it goes to the (stopped) server again
            Assert.True(Server.Await(() => sim.Logged("Error sending image to server: Cannot connect to destination host")));
            Assert.False(sim.Logged("Please wait"));
        }
    }
}
