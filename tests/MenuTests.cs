/*
 * Drives scene Main through a Sim with key holds and taps, then checks which menus and panels are
 * active, option texture names and TMP texts. LoadMain sets PlayerPrefs through an optional
 * callback, loads Main and runs half a second so startup settles before any key is sent. Panel,
 * Look and Text find a panel by its MenuPanel name and read its children by hierarchy path, so the
 * assertions depend on the object names in the scene. Tests that change shared state
 * (Resources.root, the battery server) put it back in finally blocks.
 */
using System;
using System.IO;
using RobotServerStub;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        /// <summary>
        /// The prefs callback goes to the Sim constructor ahead of Load, so values it sets are in
        /// place when Main starts; the stats and achievements tests rely on this.
        /// </summary>
        static Sim LoadMain(Action<Sim> prefs = null)
        {
            var sim = new Sim(prefs).Load("Main");
            sim.Run(0.5f);
            return sim;
        }

        static GameObject Panel(Sim sim, string name) => sim.Get<MenuPanel>(name).gameObject;
        /// <summary>
        /// Option states are told apart only by the name of the RawImage texture on the option's
        /// child object, e.g. TimeSelected, TimeDefault or ToggleClicked.
        /// </summary>
        static string Look(Sim sim, string panel, string option) => Panel(sim, panel).transform.Find(option).GetComponent<RawImage>().texture.name;
        /// <summary>
        /// The path may be nested, as in "InfoTalks/Text"; a wrong path makes Find return null and
        /// the test fails with an exception rather than an assertion.
        /// </summary>
        static string Text(Sim sim, string panel, string path) => Panel(sim, panel).transform.Find(path).GetComponent<TMP_Text>().text;

        [Fact]
        public void HoldingSpaceOpensTheCircularMenuWhoseEntryOpensItsPanel()
        {
            using var sim = LoadMain();
            var circle = sim.Get<CircularMenu>();
            // A 0.6 s hold leaves the menu shut and a 1.1 s hold opens it, so the hold needed to
            // open it lies between the two.
            sim.Hold(KeyCode.Space, 0.6f);
            Assert.False(circle.gameObject.activeSelf);
            sim.Hold(KeyCode.Space, 1.1f);
            Assert.True(circle.gameObject.activeSelf);
            Assert.Equal("Device", circle.menuTitleText.text);
            sim.Tap(KeyCode.D);
            Assert.Equal("Music", circle.menuTitleText.text);
            sim.Tap(KeyCode.Space);
            Assert.True(circle.subMenuContainer.activeSelf);
            Assert.Equal("SongPanel", circle.subMenuTitleText.text);
            sim.Tap(KeyCode.S);                       // out of the sub-menu
            Assert.False(circle.subMenuContainer.activeSelf);
            Assert.Equal("Music", circle.menuTitleText.text);
            sim.Tap(KeyCode.S);                       // out of the menu
            Assert.False(circle.gameObject.activeSelf);

            // Reopened, the same D, Space, Space sequence lands on SongPanel, so the menu starts
            // again on Device; the second Space opens the panel and hides the circle, and 0.2 s
            // lets the panel show.
            sim.Hold(KeyCode.Space, 1.1f);
            sim.Tap(KeyCode.D);
            sim.Tap(KeyCode.Space);
            sim.Tap(KeyCode.Space);
            sim.Run(0.2f);
            Assert.True(Panel(sim, "SongPanel").activeSelf);
            Assert.False(circle.gameObject.activeSelf);
        }

        [Fact]
        public void TheCircularMenuWrapsAroundInTheMenuAndTheSubMenu()
        {
            using var sim = LoadMain();
            var circle = sim.Get<CircularMenu>();
            sim.Hold(KeyCode.Space, 1.1f);
            // From Device, the first entry, A wraps back to Stats, the last one, and D returns to
            // Device.
            sim.Tap(KeyCode.A);
            Assert.Equal("Stats", circle.menuTitleText.text);
            sim.Tap(KeyCode.D);
            Assert.Equal("Device", circle.menuTitleText.text);
            // Two more taps of D select the entry whose sub-menu starts on CameraPanel; A there
            // wraps to SleepTimePanel at the end of that sub-menu.
            sim.Tap(KeyCode.D);
            sim.Tap(KeyCode.D);
            sim.Tap(KeyCode.Space);
            Assert.Equal("CameraPanel", circle.subMenuTitleText.text);
            sim.Tap(KeyCode.A);
            Assert.Equal("SleepTimePanel", circle.subMenuTitleText.text);
            sim.Tap(KeyCode.D);
            Assert.Equal("CameraPanel", circle.subMenuTitleText.text);
        }

        [Fact]
        public void AMainEntryWithNoIconsInItsFolderKeepsTheMainMenuAndTheFolderCheckFindsTheFolders()
        {
            // Resources under the project's Assets folder, as in Unity, with one more main icon whose folder holds none.
            string shared = Resources.root;
            try
            {
                // The Sim is created before the root changes, but Main is loaded only after the
                // copies exist, so the scene reads its icons from the new root.
                using var sim = new Sim();
                Resources.root = Path.Combine(Application.dataPath, "Resources");
                // Every file is copied under the same relative path; File.Copy without overwrite
                // throws if a copy already exists, so the target folder must not yet hold these
                // files.
                foreach (var file in Directory.GetFiles(shared, "*", SearchOption.AllDirectories))
                {
                    string copy = Path.Combine(Resources.root, Path.GetRelativePath(shared, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy);
                }
                // A copy of Pet.png adds an Empty main icon, and the Empty folder is left with no
                // icons at all.
                File.Copy(Path.Combine(shared, "UI_Loader/MenuIcons/_MainMenuIcons/Pet.png"), Path.Combine(Resources.root, "UI_Loader/MenuIcons/_MainMenuIcons/Empty.png"));
                Directory.CreateDirectory(Path.Combine(Resources.root, "UI_Loader/MenuIcons/Empty"));
                sim.Load("Main");
                sim.Run(0.5f);

                var circle = sim.Get<CircularMenu>();
                sim.Hold(KeyCode.Space, 1.1f);
                // With Empty added, one D from Device lands on Empty instead of Music, and one
                // more D reaches Music.
                sim.Tap(KeyCode.D);
                Assert.Equal("Empty", circle.menuTitleText.text);
                sim.Tap(KeyCode.Space);
                // Space on an entry without icons opens neither the sub-menu nor its title; the
                // main menu stays up.
                Assert.False(circle.subMenuContainer.activeSelf || circle.subMenuTitleContainer.gameObject.activeSelf);
                Assert.True(circle.menuTitleContainer.gameObject.activeSelf);
                sim.Tap(KeyCode.D);
                Assert.Equal("Music", circle.menuTitleText.text);

                circle.DebugDirectoryStructure();
                // The folder check writes its count to the log; 6 main folders are expected with
                // the extra folder in place.
                Assert.True(sim.Logged("Nalezeno 6 hlavních složek"));
            }
            finally { Resources.root = shared; }
        }

        [Fact]
        public void APanelIsFoundByItsExactNameThenIgnoringCaseThenIgnoringSpaces()
        {
            using var sim = LoadMain();
            var menu = MenuManager.Instance;
            menu.ShowPanelByName("StatsPanel");
            Assert.True(Panel(sim, "StatsPanel").activeSelf);
            // Lower case with padding spaces still finds AchievementsPanel, and showing it hides
            // the panel shown before.
            menu.ShowPanelByName(" achievementspanel ");
            Assert.True(Panel(sim, "AchievementsPanel").activeSelf);
            Assert.False(Panel(sim, "StatsPanel").activeSelf);
            // "Song Panel" matches SongPanel only once the spaces are ignored.
            menu.ShowPanelByName("Song Panel");
            Assert.True(Panel(sim, "SongPanel").activeSelf);
            // A name that matches in none of the three ways is logged and leaves the current panel
            // shown.
            menu.ShowPanelByName("Songs");
            Assert.True(sim.Logged("Panel with name 'Songs' not found."));
            Assert.True(Panel(sim, "SongPanel").activeSelf);
        }

        [Fact]
        public void PanelSelectionWrapsStopsOnALockedOptionFlipsAToggleAndCloses()
        {
            using var sim = LoadMain();
            MenuManager.Instance.ShowPanelByName("SleepTimePanel");
            Assert.Equal("TimeSelected", Look(sim, "SleepTimePanel", "EditSleepStart"));
            // W from the first option wraps to Close, the last one, and the option it left returns
            // to TimeDefault.
            sim.Tap(KeyCode.W);
            Assert.Equal("OptionSelected", Look(sim, "SleepTimePanel", "Close"));
            Assert.Equal("TimeDefault", Look(sim, "SleepTimePanel", "EditSleepStart"));
            sim.Tap(KeyCode.S);
            sim.Tap(KeyCode.Space);                   // locks the option
            // While the option is locked, S does not move the selection: EditSleepStart keeps
            // TimeClicked and EditWakeUp stays default.
            sim.Tap(KeyCode.S);
            sim.Run(0.2f);
            Assert.True(sim.Get<MenuOption>("EditSleepStart").IsLocked);
            Assert.Equal("TimeClicked", Look(sim, "SleepTimePanel", "EditSleepStart"));
            Assert.Equal("TimeDefault", Look(sim, "SleepTimePanel", "EditWakeUp"));
            sim.Tap(KeyCode.Space);                   // unlocks it
            sim.Tap(KeyCode.S);
            Assert.False(sim.Get<MenuOption>("EditSleepStart").IsLocked);
            Assert.Equal("TimeSelected", Look(sim, "SleepTimePanel", "EditWakeUp"));

            MenuManager.Instance.ShowPanelByName("SongPanel");
            var song = sim.Get<SongPanel>();
            var toggle = sim.Get<MenuOption>("VolumeKeys");
            // Order as the song test uses it: PlayStop, Restart, Stop, VolumeKeys, Close, so three
            // taps of S from PlayStop reach VolumeKeys.
            for (int i = 0; i < 3; i++) sim.Tap(KeyCode.S);
            sim.Tap(KeyCode.Space);
            Assert.True(toggle.GetToggleState());
            sim.Tap(KeyCode.W);                       // away from it, it shows it is on
            Assert.Equal("ToggleClicked", Look(sim, "SongPanel", "VolumeKeys"));
            // From Stop, S goes back to VolumeKeys; later two taps of S from Stop reach Close.
            sim.Tap(KeyCode.S);
            sim.Tap(KeyCode.Space);
            Assert.False(toggle.GetToggleState());
            sim.Tap(KeyCode.W);                       // keys no longer set the volume
            // With the toggle off, W only moves the selection and the volume stays at its starting
            // 0.5.
            Assert.Equal(0.5f, song.GetVolume(), 3);
            Assert.Equal("ToggleDefault", Look(sim, "SongPanel", "VolumeKeys"));
            sim.Tap(KeyCode.S);
            sim.Tap(KeyCode.S);
            sim.Tap(KeyCode.Space);                   // Close
            Assert.False(Panel(sim, "SongPanel").activeSelf);
        }

        [Fact]
        public void TheStatsPanelShowsTheCountersAndTheBattery()
        {
            // The stub server reports a battery of 42 and is stopped in finally even if an
            // assertion fails.
            Server.Start("--battery", "42");
            try
            {
                using var sim = LoadMain(_ => { PlayerPrefs.SetInt("Stat_Talks", 4); PlayerPrefs.SetInt("Stat_SuccessfulFeeds", 2); });
                // Hunger starts at 100, so this feed is refused and becomes the one unsuccessful
                // feed counted below.
                FoodManager.instance.IncreaseHungerAmount(10);   // full: a refused feed
                // RunUntil steps until the battery update is logged, and then the capacity is
                // read.
                Assert.True(sim.RunUntil(() => sim.Logged("Baterie aktualizována")));
                Assert.Equal(42f, MenuManager.Instance.lastKnownCapacity);
                MenuManager.Instance.ShowPanelByName("StatsPanel");
                Assert.Equal("Úspěšná krmení: 2", Text(sim, "StatsPanel", "InfoSuccessfulFeeds/Text"));
                Assert.Equal("Promluveno: 4", Text(sim, "StatsPanel", "InfoTalks/Text"));
                Assert.Equal("Neúspěšná krmení: 1", Text(sim, "StatsPanel", "InfoUnsuccessfulFeeds/Text"));
                // The battery is shown with one decimal, so 42 becomes "42.0%".
                Assert.Equal("Baterie: 42.0%", Text(sim, "StatsPanel", "InfoBattery/Text"));
            }
            finally { Server.Stop(); }
        }

        [Fact]
        public void TheAchievementsPanelClaimsAReachedRewardAndRefusesAnother()
        {
            // A Feeds_Current of 2 already meets the first goal of 2.
            using var sim = LoadMain(_ => PlayerPrefs.SetInt("Feeds_Current", 2));
            MenuManager.Instance.ShowPanelByName("AchievementsPanel");
            Assert.Equal("Krmení: 2/2", Text(sim, "AchievementsPanel", "FeedsText"));
            sim.Tap(KeyCode.S);
            // Claiming resets the count to 0 and raises the goal to 4; a second claim at 0/4 is
            // refused and logged.
            sim.Tap(KeyCode.Space);                   // ClaimFeeds
            Assert.Equal("Krmení: 0/4", Text(sim, "AchievementsPanel", "FeedsText"));
            sim.Tap(KeyCode.Space);
            Assert.Equal("Krmení: 0/4", Text(sim, "AchievementsPanel", "FeedsText"));
            Assert.True(sim.Logged("cíl ještě nebyl dosažen (0/4)"));
        }

        [Fact]
        public void TheSongPanelPlaysPausesRestartsStopsAndKeepsItsVolume()
        {
            using var sim = LoadMain();
            MenuManager.Instance.ShowPanelByName("SongPanel");
            var audio = sim.Get<SongPanel>().GetComponent<AudioSource>();
            // The first option, PlayStop, starts the song; after 2 s the same option pauses it and
            // the label turns back to Play.
            sim.Tap(KeyCode.Space);                   // PlayStop
            sim.Run(2f);
            sim.Tap(KeyCode.Space);
            Assert.False(audio.isPlaying);
            Assert.Equal("Play", Text(sim, "SongPanel", "PlayStopText"));
            // Playing again resumes at about 2 s, so one more second takes the time past 2.9.
            sim.Tap(KeyCode.Space);                   // goes on from where it paused
            sim.Run(1f);
            Assert.True(audio.isPlaying && audio.time > 2.9f);
            Assert.Equal("Stop", Text(sim, "SongPanel", "PlayStopText"));
            sim.Tap(KeyCode.S);
            sim.Tap(KeyCode.Space);                   // Restart
            Assert.True(audio.isPlaying && audio.time < 0.1f);
            sim.Tap(KeyCode.S);
            sim.Tap(KeyCode.Space);                   // Stop
            Assert.False(audio.isPlaying);
            sim.Tap(KeyCode.S);
            sim.Tap(KeyCode.Space);                   // VolumeKeys on
            // With VolumeKeys on, W sets the volume instead of moving the selection: two taps take
            // it from 50 to 70, so each adds 10.
            sim.Tap(KeyCode.W);
            sim.Tap(KeyCode.W);
            Assert.Equal("70", Text(sim, "SongPanel", "VolumeText"));

            // Main is loaded again in the same Sim, and the volume of 70 is still shown.
            sim.Load("Main");
            sim.Run(0.5f);
            MenuManager.Instance.ShowPanelByName("SongPanel");
            Assert.Equal("70", Text(sim, "SongPanel", "VolumeText"));
        }

        [Fact]
        public void TheSleepTimePanelEditsAndSavesTheWindowAndThePetFallsAsleep()
        {
            int start = 0;
            // The start that Window returns is read as minutes of the day; the pet is idle at
            // load, so the window has not yet begun.
            using var sim = LoadMain(_ => start = SleepTimeTests.Window(60, 120));
            Assert.True(BehaviorHandler.Instance.isIdle);
            MenuManager.Instance.ShowPanelByName("SleepTimePanel");
            sim.Tap(KeyCode.Space);                   // EditSleepStart
            sim.Tap(KeyCode.S);                       // an hour earlier: now
            sim.Tap(KeyCode.Space);
            sim.Tap(KeyCode.S);
            sim.Tap(KeyCode.Space);                   // EditWakeUp
            sim.Tap(KeyCode.D);                       // minutes
            sim.Tap(KeyCode.W);
            sim.Tap(KeyCode.Space);
            sim.Run(1f);
            Assert.True(BehaviorHandler.Instance.isSleeping);
            // Example: start 600 (10:00) gives hour (10 + 23) % 24 = 9, one hour earlier; a start
            // minute of 59 gives wake minute (59 + 1) % 60 = 0.
            int hour = (start / 60 + 23) % 24, wakeMinute = (start % 60 + 1) % 60;
            Assert.Equal(hour, PlayerPrefs.GetInt("SleepStartHour"));
            Assert.Equal(wakeMinute, PlayerPrefs.GetInt("WakeUpMinute"));
            // The hour and minute texts are padded to two digits, as "D2" formats them.
            Assert.Equal(hour.ToString("D2"), Text(sim, "SleepTimePanel", "StartSleepTime/HourText"));
            Assert.Equal(wakeMinute.ToString("D2"), Text(sim, "SleepTimePanel", "WakeUpTime/MinuteText"));
        }

        [Fact]
        public void ResetClearsThePrefsAndTheCountersAndReloadsMain()
        {
            using var sim = LoadMain(_ => { PlayerPrefs.SetInt("Stat_Talks", 4); PlayerPrefs.SetInt("Feeds_Current", 1); PlayerPrefs.SetInt("WakeUpHour", 7); });
            MenuManager.Instance.ShowPanelByName("SettingsPanel");
            var oldMenu = MenuManager.Instance;
            // ResetApplication is the first option of SettingsPanel; after half a second a new
            // MenuManager instance exists, so the scene was reloaded.
            sim.Tap(KeyCode.Space);                   // ResetApplication
            sim.Run(0.5f);
            Assert.NotSame(oldMenu, MenuManager.Instance);
            Assert.False(PlayerPrefs.HasKey("WakeUpHour"));
            // With the WakeUpHour key gone, the wake hour falls back to its default of 09.
            Assert.Equal("09", Text(sim, "SleepTimePanel", "WakeUpTime/HourText"));
            MenuManager.Instance.ShowPanelByName("StatsPanel");
            Assert.Equal("Promluveno: 0", Text(sim, "StatsPanel", "InfoTalks/Text"));
            // The feeds counter returns to 0 and its goal to the first goal of 2.
            Assert.Equal("0/2", AchievementManager.Instance.GetFeedsData().GetDisplayText());
        }
    }
}
