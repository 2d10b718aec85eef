/*
 * Drives the SI scene through Sim, stepping frames in game time and then checking positions, tags,
 * texts, PlayerPrefs and scene changes. Most tests start from Play, which loads the scene and
 * waits out the opening countdown, so the player can move and the grid is up. Shots are made
 * directly through CreateBullet with the game's own tags and prefabs, which lets Kill and Die
 * remove enemies or lives without aiming. Each of them then runs 0.2 s so that the hits resolve
 * before the next check. The dead panel is driven by key taps: W and S move the selection, A and D
 * change the name, and Space confirms.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>Scene SI as the host builds it: orthographic camera of size 50 (16:9), player at the bottom centre.</summary>
    public class SpaceInvadersTests
    {
        /// <summary>
        /// One frame at 60 a second, the step Sim uses, so a single Engine.Step here matches one of
        /// Sim.Run's frames.
        /// </summary>
        const float Frame = 1f / 60f;
        /// <summary>
        /// The extra 0.2 s past the four counted seconds lets the level finish coming up before a
        /// test acts.
        /// </summary>
        const float Countdown = 4.2f; // "3", "2", "1", "Start!" a second each, then the level comes up
        /// <summary>
        /// The orthographic size is half the visible height, so multiplying by the aspect gives
        /// half the width: 50 × 16/9 ≈ 88.9 world units.
        /// </summary>
        static float HalfWidth => Camera.main.orthographicSize * Camera.main.aspect;

        /// <summary>
        /// Returns a running Sim that the caller must dispose; enemies exist and the player can
        /// move when it returns.
        /// </summary>
        static Sim Play()
        {
            var sim = new Sim();
            sim.Load("SI");
            sim.Run(Countdown);
            return sim;
        }

        /// <summary>
        /// A snapshot of the live enemies; entries destroyed later compare equal to null, which the
        /// tests rely on.
        /// </summary>
        static Transform[] Enemies() => Engine.All<Enemy>().Select(e => e.transform).ToArray();
        /// <summary>
        /// Only shots carrying the given tag, so player and enemy shots are counted apart.
        /// </summary>
        static Bullet[] Shots(string tag) => Engine.All<Bullet>().Where(b => b.CompareTag(tag)).ToArray();

        // A shot made the way the player and the enemies make theirs.
        static GameObject Shot(Vector3 at, bool fromPlayer) =>
            new GameObject("Gun").AddComponent<CreateBullet>().Create(at, fromPlayer ? Vector3.up : Vector3.down,
                fromPlayer ? "PlayerBullet" : "EnemyBullet", fromPlayer ? "Prefabs/ShotPlayer" : "Prefabs/ShotEnemy");

        /// <summary>
        /// Places an upward player shot 8 units below each given enemy.
        /// </summary>
        static void Kill(Sim sim, params Transform[] enemies)
        {
            foreach (var e in enemies) Shot(e.position + Vector3.down * 8f, true); // in the next frame it is inside
            // 0.2 s is about 12 frames, enough for every placed shot to hit and for the destroyed
            // objects to be gone.
            sim.Run(0.2f);
        }

        /// <summary>
        /// Lives are read once at the start, so with 3 lives it fires three downward shots from 20
        /// above the player, each given 0.2 s to land separately. The returned reference may
        /// already compare equal to null.
        /// </summary>
        static Player Die(Sim sim)
        {
            var player = sim.Get<Player>();
            for (int life = player.lives; life > 0; life--) { Shot(player.transform.position + Vector3.up * 20f, false); sim.Run(0.2f); }
            return player;
        }

        /// <summary>
        /// Taps the keys in order; each tap takes two frames.
        /// </summary>
        static void Tap(Sim sim, params KeyCode[] keys) { foreach (var k in keys) sim.Tap(k); }

        [Fact]
        public void ThePlayerMovesWithAAndDOnlyAfterTheCountdownAndStaysOnScreen()
        {
            using var sim = new Sim();
            sim.Load("SI");
            // Only 0.5 s is run, so the countdown is still on while D is held below.
            sim.Run(0.5f);
            var player = sim.Get<PlayerController>().transform;
            Assert.Equal(new Vector3(0f, -50f + 4f, 0f), player.position); // bottom centre, raised by half the sprite
            sim.Hold(KeyCode.D, 0.5f);
            Assert.Equal(0f, player.position.x);

            sim.Run(Countdown);
            sim.Hold(KeyCode.A, 0.5f);
            // Each frame moves 60 × 1/60 = 1 unit, and the float loop in Run may step 30 or 31
            // frames, hence the range around −30.
            Assert.InRange(player.position.x, -31.01f, -29.99f); // 60 a second
            float edge = HalfWidth - 6f; // half the sprite's width inside the screen
            // 3 s more would move 180 units, far past the edge, so the position must have been
            // clamped within 1 of −edge.
            sim.Hold(KeyCode.A, 3f);
            Assert.InRange(player.position.x, -edge - 1f, -edge);
            // 5 s to the right is 300 units, more than the whole track of 2 × edge, so it ends
            // clamped at the right edge.
            sim.Hold(KeyCode.D, 5f);
            Assert.InRange(player.position.x, edge, edge + 1f);

            // The on-screen buttons' calls move it as the keys do, until StopMoving.
            var controller = player.GetComponent<PlayerController>();
            float x = player.position.x;
            controller.StartMovingLeft();
            sim.Run(0.5f);
            // Running another 0.5 s after StopMoving checks that the motion really ends with the
            // call.
            controller.StopMoving();
            sim.Run(0.5f);
            Assert.InRange(x - player.position.x, 29.99f, 31.01f); // 60 a second, for the half second it was asked
        }

        [Fact]
        public void SpaceShootsAPlayerShotUpFromTheGunWithItsSound()
        {
            using var sim = Play();
            var player = sim.Get<PlayerController>();
            // A tap steps two frames, so the shot has already moved; only its x is compared with
            // the spawn point.
            sim.Tap(KeyCode.Space);
            var shot = Assert.Single(Shots("PlayerBullet"));
            Assert.Equal("ShotPlayer(Clone)", shot.name);
            Assert.Equal(player.bulletSpawnPoint.position.x, shot.transform.position.x);
            Assert.True(player.audioSource.isPlaying);
            float y = shot.transform.position.y;
            // At 300 a second, 0.1 s moves the shot 30 units.
            sim.Run(0.1f);
            Assert.InRange(shot.transform.position.y - y, 29f, 31f); // 300 a second, up
        }

        [Fact]
        public void TheSpawnerLaysOutTheGridThatMovesDropsAtBothEdgesAndFires()
        {
            using var sim = new Sim();
            sim.Load("SI");
            sim.Get<Player>().GetComponent<Collider2D>().enabled = false; // the player's lives are not what this watches
            // The countdown is not skipped here, so this waits until the spawner has filled the
            // grid.
            Assert.True(sim.RunUntil(() => Enemies().Length > 0));
            // The spawn time bounds the edge loops below and gives the expected number of enemy
            // shots.
            float spawned = Time.time;
            var spawner = sim.Get<EnemySpawner>();
            var grid = sim.Get<EnemyManager>();
            Assert.Equal(spawner.rows * spawner.columns, grid.transform.childCount);
            // Cell size is the full screen width times spacingRatio, used for both columns and
            // rows.
            float spacing = 2f * HalfWidth * spawner.spacingRatio;
            for (int r = 0; r < spawner.rows; r++)
                for (int c = 0; c < spawner.columns; c++)
                {
                    // Children are in row-major order: row r, column c sits at index r × columns +
                    // c.
                    var e = grid.transform.GetChild(r * spawner.columns + c);
                    // The first column sits half a cell in from the left edge.
                    Assert.Equal(-HalfWidth + spacing / 2f + c * spacing, e.position.x, 3);
                    // The top edge is at y = 50, and the first row sits one cell below it.
                    Assert.Equal(50f - spacing - r * spacing, e.position.y, 3);
                    // Each enemy is turned 180° about z.
                    Assert.Equal(180f, e.eulerAngles.z, 3);
                }
            // The spawner passes the values it drew to the grid.
            Assert.Equal((spawner.speed, spawner.dropDistance, spawner.shootingInterval), (grid.speed, grid.dropDistance, grid.shootingInterval));

            // Right until an enemy reaches the edge, one drop in world space, then left to the other edge and down again.
            var first = grid.transform.GetChild(0);
            var last = grid.transform.GetChild(grid.transform.childCount - 1);
            float y = first.position.y, x = first.position.x;
            Engine.Step(Frame);
            // One frame moves every enemy right by speed × Frame.
            Assert.Equal(x + grid.speed * Frame, first.position.x, 3);
            while (first.position.y == y && Time.time < spawned + 30f) Engine.Step(Frame);
            // The last child is the rightmost column of the bottom row, so it is the one that
            // reached the edge.
            Assert.True(last.position.x >= HalfWidth);
            x = first.position.x;
            Assert.Equal(y - grid.dropDistance, first.position.y, 3);
            // The whole grid drops together by the same dropDistance.
            Assert.All(grid.transform.Cast<Transform>(), e => Assert.Equal(y - grid.dropDistance, e.position.y, 3));
            Engine.Step(Frame);
            // After the drop the direction is reversed.
            Assert.True(first.position.x < x);
            y = first.position.y;
            while (first.position.y == y && Time.time < spawned + 60f) Engine.Step(Frame);
            // Column 0 is the leftmost, so the first enemy is the one that reaches the left edge.
            Assert.True(first.position.x <= -HalfWidth);
            Assert.Equal(y - grid.dropDistance, first.position.y, 3);

            // It fires every shootingInterval from a random enemy; the shot passes its own enemies by.
            int fired = (int)((Time.time - spawned) / grid.shootingInterval);
            // Shots are counted from their SHOOT log lines; one fewer is allowed, since the first
            // shot may not have come by the time measured.
            Assert.InRange(sim.Count("SHOOT"), fired - 1, fired);
            Assert.All(Shots("EnemyBullet"), s => Assert.Equal("ShotEnemy(Clone)", s.name));
            fired = sim.Count("SHOOT");
            // The wait is one interval plus a second of margin for the next shot.
            Assert.True(sim.RunUntil(() => sim.Count("SHOOT") > fired, grid.shootingInterval + 1f));
            var shot = Shots("EnemyBullet").Last();
            // The shot appears exactly at the position of one of the grid's enemies.
            Assert.Contains(grid.transform.Cast<Transform>(), e => e.position == shot.transform.position);
            Assert.True(grid.GetComponent<AudioSource>().isPlaying);
            y = shot.transform.position.y;
            sim.Run(0.1f);
            Assert.InRange(y - shot.transform.position.y, 29f, 31f);
            // No enemy was lost to the enemy shots that started inside the grid.
            Assert.Equal(spawner.rows * spawner.columns, grid.transform.childCount);
        }

        [Fact]
        public void APlayerShotThatHitsAnEnemyScores100ExplodesSoundsAndRemovesBoth()
        {
            using var sim = Play();
            var enemies = Enemies();
            var target = enemies[0];
            // The upward shot starts 8 units below the target and overlaps it in the next frame.
            var shot = Shot(target.position + Vector3.down * 8f, true);
            sim.Run(0.2f);
            Assert.True(target == null && shot == null);
            Assert.Equal(100f, SIScoreManager.instance.score);
            Assert.Equal(enemies.Length - 1, Enemies().Length);
            // At level 0 there is only one row, so enemies[1] shares the destroyed target's y,
            // where the explosion was placed.
            Assert.Equal(enemies[1].position.y, sim.Get<SpriteRenderer>("Explosion(Clone)").transform.position.y);
            var sound = sim.Get<AudioSource>("DeathSound");
            Assert.Equal("DeathSound", sound.clip.name);
            Assert.True(sound.isPlaying);
            sim.Run(sound.clip.length);
            // The DeathSound object is removed once its clip has played through.
            Assert.True(sound == null);
        }

        [Fact]
        public void AnEnemyShotThatHitsThePlayerTakesALifeAndShowsIt()
        {
            using var sim = Play();
            var player = sim.Get<Player>();
            Assert.Equal("Lives: 3", player.livesText.text);
            // The downward shot starts 20 units above the player and reaches it within 0.2 s.
            var shot = Shot(player.transform.position + Vector3.up * 20f, false);
            sim.Run(0.2f);
            Assert.True(shot == null);
            Assert.Equal(2, player.lives);
            Assert.Equal("Lives: 2", player.livesText.text);
        }

        [Fact]
        public void APlayerShotAndAnEnemyShotCancelEachOther()
        {
            using var sim = Play();
            var mine = Shot(new Vector3(40f, -20f, 0f), true);
            var theirs = Shot(new Vector3(40f, -10f, 0f), false);
            // A control shot with no enemy shot in its path must survive.
            var passing = Shot(new Vector3(-40f, -20f, 0f), true);
            Engine.Step(Frame); // each moves 5 towards the other: now they overlap
            Assert.True(mine == null && theirs == null);
            Assert.True(passing != null);
        }

        [Fact]
        public void ClearingTheGridStartsTheNextHarderLevelAfterTheCountdown()
        {
            using var sim = Play();
            var countdown = sim.Get<SIGameManager>().countdownText;
            var moved = sim.Get<PlayerController>().transform;
            Kill(sim, Enemies());
            // Clearing the grid restarts the countdown at "3".
            Assert.Equal("3", countdown.text);
            sim.Hold(KeyCode.A, 0.5f);
            Assert.Equal(0f, moved.position.x); // no moving during the countdown
            // After 3 s more the text reads "Start!", but the grid is not yet up.
            sim.Run(3f);
            Assert.Equal("Start!", countdown.text);
            Assert.Empty(Enemies());
            sim.Run(0.6f);
            Assert.Equal("", countdown.text);
            // Rows are 1 + level, so 2 rows means the second level, with its columns drawn from 3
            // to 4.
            Assert.Equal(2, sim.Get<EnemySpawner>().rows);
            Assert.Equal(2 * sim.Get<EnemySpawner>().columns, Enemies().Length);
        }

        [Fact]
        public void EachLevelDrawsItsGridFromItsOwnRanges()
        {
            using var sim = Play();
            var spawner = sim.Get<EnemySpawner>();
            // The ranges grow with the level; at level 2, for example, columns are 4–5, speed
            // 11–16.6, drop 1.8–2.5 and interval 1.3–1.6.
            for (int level = 0; level < 4; level++)
            {
                Assert.Equal(1 + level, spawner.rows);
                Assert.InRange(spawner.columns, 2 + level, 3 + level);
                Assert.InRange(spawner.speed, 10f + level * 0.5f, 15f + level * 0.8f);
                Assert.InRange(spawner.dropDistance, 1.4f + level * 0.2f, 1.5f + level * 0.5f);
                Assert.InRange(spawner.shootingInterval, 1.5f - level * 0.1f, 2f - level * 0.2f);
                Assert.Equal(spawner.rows * spawner.columns, Enemies().Length);
                Kill(sim, Enemies());
                sim.Run(Countdown);
            }
            // From level 12 on the range lies below the floor of 0.4 s between shots.
            typeof(SIGameManager).GetField("currentLevelIndex", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sim.Get<SIGameManager>(), 11);
            // With the index forced to 11, clearing moves to index 12: rows 1 + 12 = 13, and the
            // interval bounds come to 0.3 and −0.4, both under the 0.4 floor.
            Kill(sim, Enemies());
            sim.Run(Countdown);
            Assert.Equal(13, spawner.rows);
            Assert.Equal(0.4f, spawner.shootingInterval);
        }

        [Fact]
        public void WithNoLifeLeftTheDeadPanelOpensAndTheEnemiesGo()
        {
            using var sim = Play();
            var panel = sim.Get<MenuPanel>("PlayerDeadPanel");
            Assert.False(panel.isActiveAndEnabled);
            var player = Die(sim);
            // The player object is gone, yet its livesText reference can still be read.
            Assert.True(player == null);
            Assert.Equal("Lives: 0", player.livesText.text);
            Assert.True(panel.isActiveAndEnabled);
            // The grid's enemies are removed as the panel opens.
            Assert.Empty(Enemies());
            sim.Run(Countdown); // and no next level comes
            Assert.Empty(Enemies());
            Assert.Equal("", sim.Get<SIGameManager>().countdownText.text);
        }

        [Fact]
        public void OnTheDeadPanelGameOverOffersTheNamesAndSubmitScoreShowsTheScoreInTheLeaderboard()
        {
            using var sim = Play();
            // One kill gives the score of 100 that is later submitted.
            Kill(sim, Enemies()[0]);
            Die(sim);
            var board = LeaderboardsManager.instance;
            Assert.False(board.leaderboardText.gameObject.activeSelf || board.selectedNameText.gameObject.activeSelf);
            Tap(sim, KeyCode.Space); // GameOver is selected first
            Assert.True(board.leaderboardText.gameObject.activeSelf);
            Assert.Equal("< Player1 >", board.selectedNameText.text);
            Tap(sim, KeyCode.D);
            Assert.Equal("< Player2 >", board.selectedNameText.text);
            // D took the name to Player2; two A taps step back to Player1 and then wrap to
            // Player10.
            Tap(sim, KeyCode.A, KeyCode.A);
            Assert.Equal("< Player10 >", board.selectedNameText.text);
            Tap(sim, KeyCode.S, KeyCode.Space); // SubmitScore
            // Each entry is written as "name: score" followed by a newline.
            Assert.Equal("Player10: 100\n", board.leaderboardText.text);
            Assert.False(board.selectedNameText.gameObject.activeSelf);
            Tap(sim, KeyCode.D);
            Assert.Equal("< Player10 >", board.selectedNameText.text); // choosing ended with the submit
        }

        [Fact]
        public void TheLeaderboardKeepsTheBestFiveInOrderInPlayerPrefs()
        {
            using var sim = new Sim();
            sim.Load("SI");
            sim.Run(0.1f);
            // Eight scores are added out of order; only the best five should remain.
            foreach (var (name, score) in new[] { ("Ann", 300), ("Bob", 100), ("Cid", 500), ("Dan", 200), ("Eve", 400), ("Fay", 600), ("Gus", 50), ("Hal", 250) })
                LeaderboardsManager.instance.AddScore(name, score);
            const string top = "Fay: 600\nCid: 500\nEve: 400\nAnn: 300\nHal: 250\n";
            Assert.Equal(top, LeaderboardsManager.instance.leaderboardText.text);
            // Entries are saved as PlayerName0–4 and PlayerScore0–4 in rank order.
            Assert.Equal(top, string.Concat(Enumerable.Range(0, 5).Select(i => $"{PlayerPrefs.GetString("PlayerName" + i)}: {PlayerPrefs.GetInt("PlayerScore" + i)}\n")));
            // No sixth entry is saved.
            Assert.False(PlayerPrefs.HasKey("PlayerName5"));

            // A new start reads them back from the saved prefs.
            Application.SetDataFolders(sim.Folder, Path.Combine(sim.Folder, "Data"));
            // Reloading the scene builds the board again from the saved prefs.
            sim.Load("SI");
            sim.Run(0.1f);
            Assert.Equal(top, LeaderboardsManager.instance.leaderboardText.text);
            LeaderboardsManager.instance.AddScore("Ivy", 350);
            // Ivy's 350 goes in between Eve and Ann and pushes Hal's 250 out.
            Assert.Equal("Fay: 600\nCid: 500\nEve: 400\nIvy: 350\nAnn: 300\n", LeaderboardsManager.instance.leaderboardText.text);
        }

        [Fact]
        public void RestartGamePlaysSIAgainFromScratchAndBackToCatLoadsMain()
        {
            using var sim = Play();
            Kill(sim, Enemies()[0]);
            Die(sim);
            Tap(sim, KeyCode.S, KeyCode.S, KeyCode.Space); // RestartGame
            Assert.Equal("SI", SceneManager.GetActiveScene().name);
            // Restarting resets the lives, the score, the countdown and the panel.
            Assert.Equal(3, sim.Get<Player>().lives);
            Assert.Equal(0f, SIScoreManager.instance.score);
            Assert.Equal("3", sim.Get<SIGameManager>().countdownText.text);
            Assert.False(sim.Get<MenuPanel>("PlayerDeadPanel").isActiveAndEnabled);
            sim.Run(Countdown);
            Assert.NotEmpty(Enemies());

            Die(sim);
            Tap(sim, KeyCode.W, KeyCode.Space); // BackToCat, from the top round to the bottom
            Assert.Equal("Main", SceneManager.GetActiveScene().name);
            // The Main scene is back with its pet.
            Assert.NotNull(sim.Get<BehaviorHandler>());
        }

        [Fact]
        public void DeathDieLeavesAnExplosionAndTheDeathSoundAndRemovesTheObject()
        {
            using var sim = new Sim();
            sim.Load("SI");
            // A bare object carrying nothing but Death, at a known position.
            var victim = new GameObject("Victim");
            victim.transform.position = new Vector3(5f, 6f, 0f);
            victim.AddComponent<Death>().Die();
            // The explosion appears at the victim's position.
            Assert.Equal(new Vector3(5f, 6f, 0f), sim.Get<SpriteRenderer>("Explosion(Clone)").transform.position);
            var sound = sim.Get<AudioSource>("DeathSound");
            Assert.True(sound.isPlaying);
            Assert.Equal(1f, sound.volume);
            Engine.Step(Frame);
            // The victim is gone only after a frame has passed.
            Assert.True(victim == null);
            sim.Run(sound.clip.length);
            Assert.True(sound == null);
        }
    }
}
