using System;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SleepTimeTests
    {
        /// <summary>Saves the sleep window as minutes from now (the clock cannot be set, the window can).</summary>
        internal static int Window(int startFromNow, int wakeFromNow)
        {
            // Now is read once, so both ends of the window are counted from the same minute.
            var now = DateTime.Now;
            // Adding 1440 keeps the remainder non-negative for negative offsets: at 00:00 with
            // wakeFromNow = -1, (0 - 1 + 1440) % 1440 = 1439, saved as 23:59. Offsets must stay
            // above -1440.
            int n = now.Hour * 60 + now.Minute, start = (n + startFromNow + 1440) % 1440, wake = (n + wakeFromNow + 1440) % 1440;
            PlayerPrefs.SetInt("SleepStartHour", start / 60);
            PlayerPrefs.SetInt("SleepStartMinute", start % 60);
            PlayerPrefs.SetInt("WakeUpHour", wake / 60);
            PlayerPrefs.SetInt("WakeUpMinute", wake % 60);
            return start;
        }

        // The windows lie a few minutes around the present one, so each takes the same branch at any time of day
        // (but for a few minutes around midnight, where the answer stays the same).
        [Theory]
        [InlineData(0, -1, true)]   // across midnight, now after the start (as 23:30 in 21:00-09:00)
        [InlineData(3, 2, true)]    // across midnight, now before the wake-up (as 03:00)
        [InlineData(2, 0, false)]   // across midnight, now between wake-up and start (as 12:00)
        [InlineData(0, 2, true)]    // same-day window, now inside
        [InlineData(2, 4, false)]   // same-day window, now before it
        public void ThePetSleepsInsideTheWindowAndIdlesOutsideIt(int startFromNow, int wakeFromNow, bool sleeps)
        {
            using var sim = new Sim(_ => Window(startFromNow, wakeFromNow));
            sim.Load("Main");
            sim.Run(1f);
            var pet = BehaviorHandler.Instance;
            Assert.Equal(sleeps, pet.isSleeping);
            Assert.Equal(sleeps, pet.sleepingAnimationScript.enabled);
            Assert.Equal(!sleeps, pet.isIdle);
            Assert.Equal(!sleeps, pet.headMovementScript.enabled);
        }
    }
}
