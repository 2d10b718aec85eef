using UnityEngine;
using Xunit;

namespace Tests
{
    public class AchievementTests
    {
        [Fact]
        public void ClaimingAReachedRewardRaisesTheTargetAndAnUnreachedOneIsRefused()
        {
            using var sim = new Sim();
            sim.Load("Main");
            var manager = AchievementManager.Instance;
            Assert.False(manager.TryClaimFeedReward());
            manager.IncrementFeeds();
            manager.IncrementFeeds();
            manager.IncrementFeeds(); // progress stops at the target
            Assert.Equal("2/2", manager.GetFeedsData().GetDisplayText());
            Assert.True(manager.TryClaimFeedReward());
            Assert.Equal("0/4", manager.GetFeedsData().GetDisplayText());
            Assert.Equal(4, PlayerPrefs.GetInt("Feeds_Target"));
        }
    }
}
