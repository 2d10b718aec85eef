using System;
using System.Linq;
using RobotServerStub;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class DeviceApiTests : IDisposable
    {
        public void Dispose() => Server.Stop();

        static Sim LoadMain()
        {
            var sim = new Sim();
            sim.Load("Main");
            return sim;
        }

        // Hold Space opens the circular menu on Device; Space opens its sub-menu (Battery, Led, Settings, Wifi); Space opens the panel.
        static void OpenDevicePanel(Sim sim, KeyCode turn, int times)
        {
            sim.Hold(KeyCode.Space, 1.1f);
            sim.Tap(KeyCode.Space);
            for (int i = 0; i < times; i++) sim.Tap(turn);
            sim.Tap(KeyCode.Space);
            sim.Run(0.2f); // the circular menu closes 0.1 s after its choice
        }

        [Fact]
        public void LowBatteryOpensItsPanelWithThePercentage()
        {
            Server.Start("--battery", "42");
            using var sim = LoadMain();
            var menu = MenuManager.Instance;
            Assert.True(Server.Await(() => menu.lastKnownCapacity == 42f));
            sim.Run(5.1f);
            Assert.True(menu.menuPanels[7].isActiveAndEnabled);
            sim.Run(5.1f);
            Assert.Equal("42%", sim.Get<TMP_Text>("BatteryText").text);
            Assert.Equal(42f, sim.Get<Slider>("BatterySlider").value);
        }

        [Fact]
        public void BatteryPanelOpensWhenPluggedInAndRefreshAsksAtOnce()
        {
            Server.Start("--battery", "80");
            using var sim = LoadMain();
            var menu = MenuManager.Instance;
            var panel = menu.menuPanels[7];
            Assert.True(Server.Await(() => menu.lastKnownCapacity == 80f));
            sim.Run(5.1f);
            Assert.False(panel.isActiveAndEnabled); // above 50 % and unplugged

            Server.Stop();
            Server.Start("--battery", "90", "--plugged");
            OpenDevicePanel(sim, KeyCode.D, 0);
            int asked = sim.Count("Sending GET request to: http://localhost:8080/battery/status");
            sim.Tap(KeyCode.Space); // Refresh
            Assert.Equal(asked + 1, sim.Count("Sending GET request to: http://localhost:8080/battery/status"));
            Assert.True(Server.Await(() => menu.lastKnownPluggedInState));
            sim.Tap(KeyCode.S);
            sim.Tap(KeyCode.Space); // Close
            Assert.False(panel.isActiveAndEnabled);
            sim.Run(5.1f);
            Assert.True(panel.isActiveAndEnabled); // plugged in
            sim.Run(5.1f);
            Assert.Equal("90%", sim.Get<TMP_Text>("BatteryText").text);

            Server.Stop();
            Server.Start("--battery", "-1"); // no reading
            sim.Tap(KeyCode.W);
            sim.Tap(KeyCode.Space); // Refresh again
            Assert.True(Server.Await(() => menu.lastKnownCapacity == -1f));
            sim.Run(5.1f);
            Assert.Equal("N/A", sim.Get<TMP_Text>("BatteryText").text);
            Assert.Equal(0f, sim.Get<Slider>("BatterySlider").value);
        }

        [Fact]
        public void LedOptionsSetTheirColoursAndWifiOptionsScanAndPing()
        {
            Server.Start();
            using var sim = LoadMain();
            OpenDevicePanel(sim, KeyCode.D, 1); // LedPanel
            foreach (var rgb in new[] { new[] { 255, 0, 0 }, new[] { 0, 255, 0 }, new[] { 0, 0, 255 }, new[] { 0, 0, 0 } })
            {
                sim.Tap(KeyCode.Space);
                Assert.True(Server.Await(() => RobotServer.LastLedColor?.SequenceEqual(rgb) == true));
                sim.Tap(KeyCode.S);
            }
            Assert.True(sim.Logged("LED Fill Status: ok, Message: LED set to (0, 0, 0)"));

            OpenDevicePanel(sim, KeyCode.A, 1); // WifiPanel
            sim.Tap(KeyCode.Space);
            Assert.True(Server.Await(() => sim.Logged("- SSID: Sousedi-5G, Signal: 31")));
            Assert.True(sim.Logged("- SSID: RobotHome, Signal: 78"));
            sim.Tap(KeyCode.S);
            sim.Tap(KeyCode.Space);
            Assert.True(Server.Await(() => sim.Logged("Ping Status: ok")));
        }

        [Fact]
        public void WifiConnectRefusesAnEmptyOrUnknownNetwork()
        {
            Server.Start();
            using var sim = LoadMain();
            var api = ApiService.Instance;
            api.PostWifiConnect("", "heslo");
            Assert.True(sim.Logged("Error: SSID cannot be empty for Wi-Fi connect."));
            Assert.False(sim.Logged("/wifi/connect"));
            api.PostWifiConnect("Nikde", "heslo");
            Assert.True(Server.Await(() => sim.Logged("Wifi Connect Error: No network with SSID 'Nikde'")));
            api.PostWifiConnect("RobotHome", "heslo");
            Assert.True(Server.Await(() => sim.Logged("VPN Restart Status: ok")));
            Assert.True(sim.Logged("Output: Connected to RobotHome"));
        }

        [Fact]
        public void WithTheServerDownEachCallLogsItsErrorAndTheSceneRunsOn()
        {
            using var sim = LoadMain();
            var api = ApiService.Instance;
            api.SetLedRed();
            api.GetWifiScan();
            Assert.True(Server.Await(() => sim.Logged("Error on GET http://localhost:8080/wifi/scan") &&
                                           sim.Logged("GetBatteryStatus: Received null or empty response from server.")));
            Assert.True(sim.Logged("Could not parse Wi-Fi scan response or no networks found.")); // the empty body reaches the scan's fallback
            Assert.True(Server.Await(() => sim.Logged("Error on POST http://localhost:8080/led/fill: Cannot connect to destination host")));
            Assert.True(sim.Logged("Nepodařilo se připojit k serveru.")); // ClientSender
            int failed = sim.Count("GetBatteryStatus: Received null or empty response");
            sim.Run(5.1f); // the next poll fails the same way
            Assert.True(Server.Await(() => sim.Count("GetBatteryStatus: Received null or empty response") > failed));
            Assert.Equal(-1f, api.CurrentBatteryCapacity);
        }
    }
}
