/*
 * Loads Main with the sleep window placed around the current hour so the pet starts awake or
 * asleep, then steps game time and samples blend-shape weights, head and eye rotations and the
 * enabled state of the pet's behaviour scripts. Feeding goes through FoodConector's private static
 * delegate, read by reflection, so hunger, stats and achievements change by the same path as a
 * server answer. Until steps frame by frame at 60 fps, and BackToIdle waits for idle with its four
 * scripts on and then checks that the five mood scripts are off. Some tests set the pet's state
 * flags directly, in the way other code does, to check how one mood switches off another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The pet in scene Main: its moods reached through their real paths, hunger and death, clock and date.</summary>
    public class PetTests
    {
        /// <summary>
        /// The singleton is read on each use, so after a reset or reload Pet refers to the new
        /// instance.
        /// </summary>
        static BehaviorHandler Pet => BehaviorHandler.Instance;
        static Behaviour[] Idle => new Behaviour[] { Pet.headMovementScript, Pet.eyeMovementScript, Pet.breathingScript, Pet.blinkController };
        // What FoodConector does when the server's food check answers "Ano": FoodManager.IncreaseHungerAmount(10) through its handler.
        static void Feed() => ((Action)typeof(FoodConector).GetField("SendFoodForBar", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))?.Invoke();
        /// <summary>
        /// The tests read index 1 as the eyelids (100 is shut), index 0 as the mouth while eating,
        /// and index 2 as the mouth while asleep or thinking.
        /// </summary>
        static float Shape(Sim sim, int i) => sim.Get<SkinnedMeshRenderer>("Face").GetBlendShapeWeight(i);

        // The sleep window is set around the wall clock before loading, so the mood at start is known.
        static Sim LoadMain(bool asleep, Action<Sim> before = null)
        {
            // Example for hour 10: asleep gives start 8 and wake 12, a window that holds the
            // current hour; awake gives start 13 and wake 14, a window still ahead. The % 24 keeps
            // windows across midnight valid, e.g. hour 23 asleep gives 21 to 1.
            int h = DateTime.Now.Hour;
            var sim = new Sim(_ =>
            {
                PlayerPrefs.SetInt("SleepStartHour", (h + (asleep ? 22 : 3)) % 24);
                PlayerPrefs.SetInt("WakeUpHour", (h + (asleep ? 2 : 4)) % 24);
            });
            sim.Load("Main");
            // The hook runs after Load and before the first Run, so it can change components or
            // step one odd frame before startup code runs.
            before?.Invoke(sim);
            sim.Run(0.5f);
            return sim;
        }

        // Steps game time until done, calling each frame's check; false if it never came.
        static bool Until(Sim sim, Func<bool> done, float max, Action each = null)
        {
            // The check runs after each 1/60 s step, so the loop stops on the first frame where
            // done holds; a max of 12 s allows about 720 frames.
            for (float t = 0; t < max; t += 1f / 60f) { sim.Run(1f / 60f); each?.Invoke(); if (done()) return true; }
            return false;
        }

        static void BackToIdle(Sim sim, float max)
        {
            // Idle alone is not enough: the four idle scripts must also be on before the mood
            // scripts are checked.
            Assert.True(Until(sim, () => Pet.isIdle && Idle.All(b => b.enabled), max));
            Assert.All(new Behaviour[] { Pet.cookieManagerScript, Pet.eatingExpressionScript, Pet.noFoodScript, Pet.sleepingAnimationScript, Pet.thinkingAnimationScript }, b => Assert.False(b.enabled));
        }

        [Fact]
        public void AwakePetIdlesWithHeadEyesBreathingAndBlinks()
        {
            // The hook steps a single third-of-a-second frame, so startup has to cope with a long
            // first frame.
            using var sim = LoadMain(asleep: false, s => Engine.Step(1f / 3f)); // a slow first frame, as at startup
            Assert.True(sim.Logged("Wake time active"));
            Assert.True(Pet.isIdle && Idle.All(b => b.enabled));
            var head = Pet.headMovementScript.headTransform;
            // The pet's starting height is kept so the breathing rise can be measured against it.
            float blink = 0, pupil = 0, headTurn = 0, rise = 0, y = Pet.transform.position.y;
            bool halfShut = false;
            sim.Run(0.1f);
            Until(sim, () => false, 12f, () =>
            {
                blink = Mathf.Max(blink, Shape(sim, 1));
                halfShut |= Shape(sim, 1) > 10f && Shape(sim, 1) < 90f; // the eyes close over frames, not at once
                pupil = Mathf.Max(pupil, sim.Get<SkinnedMeshRenderer>("LeftEye").GetBlendShapeWeight(0));
                headTurn = Mathf.Max(headTurn, Quaternion.Angle(head.localRotation, Quaternion.identity));
                rise = Mathf.Max(rise, Mathf.Abs(Pet.transform.position.y - y));
            });
            // Over 12 s the eyes shut fully at least once, the left pupil shape reaches 60, the
            // head turns 0.5 to 5 degrees and the body rises 0.001 to 0.03.
            Assert.Equal(100f, blink, 1);
            Assert.True(halfShut);
            Assert.Equal(60f, pupil, 1);
            Assert.InRange(headTurn, 0.5f, 5f);
            Assert.InRange(rise, 0.001f, 0.03f);

            for (int i = 0; i < 40; i++) // at 4 frames a second a blink (one comes every 3-8 s) still sets numbers
            {
                Engine.Step(0.25f);
                Assert.False(float.IsNaN(Shape(sim, 1)));
            }
        }

        [Fact]
        public void FeedingAHungryPetEatsTheCookieBiteByBiteThenIdles()
        {
            using var sim = LoadMain(asleep: false);
            // One 30 s interval lowers hunger from 100 to 90, low enough for the feed to be
            // accepted.
            sim.Run(30.5f); // one hunger interval: 90
            Feed();
            var eye = Pet.eyeMovementScript.leftEyeTransform;
            var textures = new List<string>();
            float mouth = 0, blink = 0, squint = 180;
            GameObject cookie = null;
            Material material = null;
            var fromHand = Vector3.one;
            // cookie is not null checks the C# reference, while Unity's !cookie is true once the
            // object is destroyed, so this waits until a cookie appeared and was then eaten.
            Assert.True(Until(sim, () => cookie is not null && !cookie, 10f, () =>
            {
                // The first MeshRenderer in the scene is taken to be the cookie; on first sight
                // its parent, material and the offset of its grandparent from the spawn point are
                // stored.
                var mesh = Engine.All<MeshRenderer>().FirstOrDefault();
                if (cookie is null && mesh)
                    (cookie, material, fromHand) = (mesh.transform.parent.gameObject, mesh.material, mesh.transform.parent.parent.position - Pet.cookieManagerScript.spawnPoint.position);
                // Only changes of texture are stored, so each bite adds one name however many
                // frames it lasts.
                if (mesh && textures.LastOrDefault() != mesh.material.mainTexture.name) textures.Add(mesh.material.mainTexture.name);
                mouth = Mathf.Max(mouth, Shape(sim, 0));
                blink = Mathf.Max(blink, Shape(sim, 1));
                // The smallest angle to the Euler(10, 0, -8) pose shows whether the left eye
                // reached that squint.
                squint = Mathf.Min(squint, Quaternion.Angle(eye.localRotation, Quaternion.Euler(10f, 0f, -8f)));
            }));
            Assert.Equal("Cookie(Clone)", cookie.name);
            Assert.True((fromHand - new Vector3(0f, 0.02f, 0f)).magnitude < 0.001f); // held at the hand
            Assert.False(material);                                                       // its material copy goes with it
            Assert.Null(Pet.transform.Find("CookieParent"));                              // and so does its parent
            Assert.Equal(new[] { "Cookie0", "Cookie1", "Cookie2", "Cookie3" }, textures);
            Assert.Equal(100f, mouth, 1);
            Assert.Equal(100f, blink, 1);
            Assert.True(squint < 0.1f);
            // Three feedback plays are counted for a cookie eaten over four textures.
            Assert.Equal(3, sim.Count("MMF_Player 'CookieFeedback': feedbacks played"));
            Assert.True(sim.Logged("Cookie is fully eaten!"));
            BackToIdle(sim, 1f);
        }

        [Fact]
        public void FeedingAFullPetSulksWithItsFaceThenIdles()
        {
            using var sim = LoadMain(asleep: false);
            Feed();
            // After 2.6 s the sulk is on, with face shapes 0 and 2 at 100 and the eyes open.
            sim.Run(2.6f);
            Assert.True(Pet.noFood && Pet.noFoodScript.enabled && !Pet.headMovementScript.enabled);
            Assert.Equal(new[] { 100f, 0f, 100f }, new[] { Shape(sim, 0), Shape(sim, 1), Shape(sim, 2) });
            Assert.True(sim.Logged("MMF_Player 'NoFoodFeedback': feedbacks played"));
            // The sulk ends within 4 s through a waiting coroutine, and the face shapes are back
            // to 0.
            BackToIdle(sim, 4f);
            Assert.True(sim.Logged("Wait complete. Coroutine finished."));
            Assert.Equal(new[] { 0f, 0f, 0f }, new[] { Shape(sim, 0), Shape(sim, 1), Shape(sim, 2) });
        }

        [Fact]
        public void FeedingCountsOnlyAtNinetyOrLessAndNeverGoesAboveHundred()
        {
            using var sim = LoadMain(asleep: false);
            var food = FoodManager.instance;
            // At 100 the feed is refused: hunger stays 100, the unsuccessful count becomes 1 and
            // the achievement stays at 0/2.
            Feed(); // full: refused
            Assert.Equal(100f, food.GetCurrentHunger());
            Assert.True(Pet.noFood);
            Assert.False(Pet.isEating);
            Assert.Equal((0, 1), (StatsManager.Instance.GetSuccessfulFeeds(), StatsManager.Instance.GetUnsuccessfulFeeds()));
            Assert.Equal("0/2", AchievementManager.Instance.GetFeedsData().GetDisplayText());
            sim.Run(30f);
            Assert.Equal(90f, food.GetCurrentHunger());
            // At 90, +10 gives exactly 100; the successful count and the achievement both rise by
            // one.
            Feed(); // 90: eats up to 100
            Assert.Equal(100f, food.GetCurrentHunger());
            Assert.True(Pet.isEating);
            Assert.Equal((1, 1), (StatsManager.Instance.GetSuccessfulFeeds(), StatsManager.Instance.GetUnsuccessfulFeeds()));
            Assert.Equal("1/2", AchievementManager.Instance.GetFeedsData().GetDisplayText());
            Feed(); // full again: refused
            Assert.Equal(100f, food.GetCurrentHunger());
            Assert.Equal((1, 2), (StatsManager.Instance.GetSuccessfulFeeds(), StatsManager.Instance.GetUnsuccessfulFeeds()));
        }

        [Fact]
        public void InTheSleepWindowThePetSleepsWithClosedEyesAndMovingMouth()
        {
            using var sim = LoadMain(asleep: true);
            Assert.True(sim.Logged("Sleep time active"));
            float mouth = 0, headTurn = 0;
            Until(sim, () => false, 4f, () =>
            {
                mouth = Mathf.Max(mouth, Shape(sim, 2));
                headTurn = Mathf.Max(headTurn, Quaternion.Angle(Pet.sleepingAnimationScript.headTransform.localRotation, Quaternion.identity));
            });
            Assert.True(Pet.isSleeping && Pet.sleepingAnimationScript.enabled && Idle.All(b => !b.enabled));
            Assert.Equal(100f, Shape(sim, 1));
            // Asleep, the eyes stay shut at 100 while the mouth moves between 20 and 30 and the
            // head sways 2 to 8 degrees.
            Assert.InRange(mouth, 20f, 30f);
            Assert.InRange(headTurn, 2f, 8f);

            // Woken while the sway tilts the head a little below zero: it turns back those few degrees, not a whole turn.
            var head = Pet.sleepingAnimationScript.headTransform;
            // localEulerAngles.x above 180 is a small negative pitch stored as 360 minus the
            // angle; the wait ends when the sway is in that range.
            Assert.True(Until(sim, () => head.localEulerAngles.x > 180f, 10f));
            Pet.sleepingAnimationScript.ToggleSleep();
            headTurn = 0;
            Until(sim, () => false, 1.2f, () => headTurn = Mathf.Max(headTurn, Quaternion.Angle(head.localRotation, Quaternion.identity)));
            // Waking turns the head back by a few degrees, under 8, and ends exactly at identity.
            Assert.InRange(headTurn, 0.1f, 8f);
            Assert.True(head.localRotation == Quaternion.identity);
        }

        [Fact]
        public void ThinkingSwitchesOffSleepingAndEating()
        {
            using var sim = LoadMain(asleep: true);
            sim.Run(1f);
            // Thinking takes over from sleeping within a second.
            Pet.isThinking = true; // as the inspector's Thinking toggle sets it
            sim.Run(1f);
            Assert.True(Pet.thinkingAnimationScript.enabled && !Pet.sleepingAnimationScript.enabled);
            Pet.isThinking = false;
            sim.Run(1f);
            Pet.isEating = true;
            sim.Run(0.5f);
            Assert.True(Pet.cookieManagerScript.enabled);
            // Thinking also turns off eating, and the cookie is put away instead of being eaten to
            // its end.
            Pet.isThinking = true;
            sim.Run(3f);
            Assert.True(Pet.thinkingAnimationScript.enabled && !Pet.cookieManagerScript.enabled && !Pet.eatingExpressionScript.enabled);
            Assert.Null(Pet.transform.Find("CookieParent")); // the cookie is put away, not eaten on while thinking
            Assert.False(sim.Logged("Cookie is fully eaten!"));
        }

        // WavUploader.UploadWavData starts the voice reply so; TextToSpeech ends it so once the reply plays.
        static void Think() { Pet.DisableAllStates(); Pet.isThinking = true; }
        /// <summary>
        /// Clearing every state before setting one flag matches how the voice reply switches moods.
        /// </summary>
        static void ReplyPlays() { Pet.DisableAllStates(); Pet.isIdle = true; }

        [Fact]
        public void WhileTheVoiceReplyIsAwaitedThePetThinks()
        {
            using var sim = LoadMain(asleep: false);
            Think();
            sim.Run(2f);
            Assert.True(Pet.thinkingAnimationScript.enabled && Idle.All(b => !b.enabled));
            // Thinking holds the head at Euler(-10, 15, 5) and the right eye at Euler(-15, 0, 10),
            // with shape 2 between 35 and 50.
            Assert.True(Quaternion.Angle(Pet.headMovementScript.headTransform.localRotation, Quaternion.Euler(-10f, 15f, 5f)) < 0.1f);
            Assert.True(Quaternion.Angle(Pet.eyeMovementScript.rightEyeTransform.localRotation, Quaternion.Euler(-15f, 0f, 10f)) < 0.1f);
            Assert.InRange(Shape(sim, 2), 35f, 50f);
        }

        [Fact]
        public void BetweenMoodsThePoseResetsToDefaultBeforeIdleResumes()
        {
            using var sim = LoadMain(asleep: false);
            sim.Run(3f); // idle has moved head and eyes
            Think();
            sim.Run(2f);
            ReplyPlays();
            // Once head movement is back, head, eyes and face shapes must already be at their
            // defaults, so idle starts from the neutral pose.
            Assert.True(Until(sim, () => Pet.headMovementScript.enabled, 2f));
            Assert.True(Pet.headMovementScript.headTransform.localRotation == Quaternion.identity);
            Assert.True(Pet.eyeMovementScript.leftEyeTransform.localRotation == Quaternion.identity);
            Assert.True(Pet.eyeMovementScript.rightEyeTransform.localRotation == Quaternion.identity);
            Assert.Equal(new[] { 0f, 0f, 0f }, new[] { Shape(sim, 0), Shape(sim, 1), Shape(sim, 2) });
            BackToIdle(sim, 1f);
        }

        [Fact]
        public void HungerFallsEachIntervalOnTheBarAndAsksForFoodBelowHalf()
        {
            using var sim = LoadMain(asleep: false);
            MenuManager.Instance.ShowPanelByName("HungerPanel"); // as the sub-menu item opens it
            var bar = sim.Get<UnityEngine.UI.Slider>("HungerBar");
            var ask = sim.Get<TMPro.TMP_Text>("ShowFood").gameObject;
            sim.Run(30f);
            // Hunger falls by 10 each 30 s and the bar follows it: 90 after 30 s, 50 after 120 s
            // more.
            Assert.Equal((90f, 90f, false), (FoodManager.instance.GetCurrentHunger(), bar.value, ask.activeSelf));
            sim.Run(120f);
            Assert.Equal((50f, 50f, false), (FoodManager.instance.GetCurrentHunger(), bar.value, ask.activeSelf));
            sim.Run(30f);
            // At 50 no food is asked for, at 40 it is, so the request starts below half.
            Assert.Equal((40f, 40f, true), (FoodManager.instance.GetCurrentHunger(), bar.value, ask.activeSelf));
        }

        [Fact]
        public void AHungerBarActiveAtLoadTakesItsValueOnceFoodManagerStarts()
        {
            using var sim = new Sim();
            // The bar is created before any FoodManager, so it must wait for FoodManager to start
            // instead of reading a null instance.
            FoodManager.instance = null; // no FoodManager has started yet, as at the first scene load
            var bar = new GameObject("HungerBar").AddComponent<UnityEngine.UI.Slider>();
            bar.maxValue = 100f;
            bar.gameObject.AddComponent<HungerBar>();
            new GameObject("FoodManager").AddComponent<FoodManager>().showFoodObject = new GameObject("ShowFood");
            sim.Run(0.1f);
            Assert.False(sim.Logged("Exception"));
            // No exception is logged, and the bar takes the starting hunger of 100.
            Assert.Equal(100f, bar.value);
        }

        [Fact]
        public void HungerStopsAtZeroWhereThePetDiesOnlyIfItCan()
        {
            foreach (bool canDie in new[] { true, false })
            {
                // Each second takes 30: 100, 70, 40, 10, then 0 instead of -20.
                using var sim = LoadMain(asleep: false, s => { var f = s.Get<FoodManager>(); f.decreaseAmount = 30f; f.decreaseInterval = 1f; f.canDie = canDie; });
                sim.Run(4f); // 100, 70, 40, 10, then 0 rather than -20
                Assert.Equal(0f, FoodManager.instance.GetCurrentHunger());
                // Three more seconds at 0 keep hunger at 0 and log DEAD once only if the pet can
                // die; the death panel shows only then.
                sim.Run(3f);
                Assert.Equal(0f, FoodManager.instance.GetCurrentHunger());
                Assert.Equal(canDie ? 1 : 0, sim.Count("DEAD"));
                Assert.Equal(canDie, sim.Get<MenuPanel>("DeathScreenPanel").gameObject.activeSelf);
                if (!canDie)
                {
                    // Fed at 0, hunger rises to 10 and falls back to 0 within the next 1.5 s.
                    Feed(); // fed at zero, hunger falls again
                    Assert.Equal(10f, FoodManager.instance.GetCurrentHunger());
                    sim.Run(1.5f);
                    Assert.Equal(0f, FoodManager.instance.GetCurrentHunger());
                    continue;
                }
                // After the reset hunger is back at 100, so the first feed is refused: 0
                // successful, 1 unsuccessful and no eating.
                MenuManager.Instance.ResetApplication(); // the death screen's option: a new pet, fed once
                sim.Run(0.5f);
                Feed();
                Assert.Equal((100f, 0, 1), (FoodManager.instance.GetCurrentHunger(), StatsManager.Instance.GetSuccessfulFeeds(), StatsManager.Instance.GetUnsuccessfulFeeds()));
                Assert.False(Pet.isEating);
            }
        }

        [Fact]
        public void ClockShowsHoursAndMinutesAndTheDateIsCzech()
        {
            // Times taken before and after the load let the check pass if the minute or the day
            // changes during it.
            var before = DateTime.Now;
            using var sim = LoadMain(asleep: false);
            var after = DateTime.Now;
            // The names are indexed by DayOfWeek, which starts at Sunday = 0.
            string[] days = { "Neděle", "Pondělí", "Úterý", "Středa", "Čtvrtek", "Pátek", "Sobota" };
            Assert.Contains(sim.Get<TMPro.TMP_Text>("Clock").text, new[] { before.ToString("HH:mm"), after.ToString("HH:mm") });
            // Day and month are not padded, e.g. "{day name}\n5.3.2024" for 5 March 2024.
            Assert.Contains(sim.Get<TMPro.TMP_Text>("Date").text, new[] { before, after }.Select(d => $"{days[(int)d.DayOfWeek]}\n{d.Day}.{d.Month}.{d.Year}"));

            // A ShowDay whose text was set in the inspector to a text on another object writes there.
            var text = new GameObject("DayText").AddComponent<TMPro.TextMeshProUGUI>();
            // Set to a text on another object, dateText receives the same date as the scene's own
            // Date text.
            new GameObject("Day").AddComponent<ShowDay>().dateText = text;
            sim.Run(0.1f);
            Assert.Equal(sim.Get<TMPro.TMP_Text>("Date").text, text.text);
        }
    }
}
