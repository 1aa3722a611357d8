/*
 * Plays levels through the test helper, holding keys with down and up and advancing a counted
 * number of ticks with run. It then checks movement, collisions, deaths, wins, level loading and
 * plane rotation. Most levels start the player at 100,300 over a floor at y 400, where a standing
 * player settles at Y 360.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using Planar;
using Xunit;

// start, play, lose and win, the plane's rotation
public class GameTests {

	[Fact]
	public void StartsOnTheShippedLevel() {
		game g = game.make();
		g.start();
		g.run(40);
		Assert.Equal(5, g.player.animgs.Count);
		Assert.True(g.player.onGround);
		Assert.Equal("still", g.player.state);
		Assert.Equal(360, g.player.loc.Y, 0);
	}

	[Fact]
	public void FormDrawsTheWorld() {
		game g = game.make();
		g.start();
		g.Show();
		g.run(40);
		Bitmap b = new Bitmap(600, 400);
		g.DrawToBitmap(b, new System.Drawing.Rectangle(0, 0, 600, 400));
		Assert.Equal(System.Drawing.Color.FromArgb(75, 130, 180).ToArgb(), b.GetPixel(300, 200).ToArgb());
	}

	[Fact]
	public void RunsJumpsAndLands() {
		game g = game.level(game.floor);
		g.down(Keys.Right);
		g.run(10);
		Assert.Equal("run", g.player.state);
		Assert.InRange(g.player.loc.X, 140, 160);
		g.up(Keys.Right);
		g.down(Keys.A);
		g.run(20);
		Assert.True(g.player.vel.X < 0);
		g.up(Keys.A);
		g.run(20);
		Assert.Equal(0, g.player.vel.X);
		// Dust is cleared before the jump, so the dust found after landing comes from the jump and
		// landing, not from the earlier running.
		g.dusts.Clear();
		g.down(Keys.W);
		g.run(3);
		Assert.False(g.player.onGround);
		Assert.True(g.player.loc.Y < 340);
		g.up(Keys.W);
		g.run(40);
		Assert.True(g.player.onGround);
		Assert.NotEmpty(g.dusts);
		Assert.Equal(360, g.player.loc.Y, 0);
	}

	[Fact]
	public void StepsUpASmallLedgeButNotAWall() {
		// A ledge 3 units above the floor starts at x 150, and a wall at x 300 rises above it. The
		// player steps onto the ledge, settling at 357 (397 - 40, as 360 is on 400), and stops
		// against the wall at X 270 to 280.
		game g = game.level(game.floor + "line 0 150 397 600 397\nline 0 150 397 150 400\nline 0 300 200 300 397\n");
		g.down(Keys.L);
		g.run(60);
		Assert.Equal(357, g.player.loc.Y, 0);
		Assert.InRange(g.player.loc.X, 270, 280);
		g = game.level("player_start 100 300\nline 0 0 400 1200 400\nplayer_accel 0.7\nline 0 99.9 250 99.9 400\nline 0 120.1 250 120.1 400\n" +
			"named bob common_body_at walker 300 300\nbody_accel bob 0.7\nline 0 299.9 250 299.9 400\nline 0 320.1 250 320.1 400\n", 20);
		g.exec("body_go_right bob");
		g.down(Keys.Right);
		// The player and bob are each boxed between walls 20.2 apart. run(5) goes on a background
		// thread, so a hang fails the 5 s join instead of blocking the test, and neither may move.
		System.Threading.Thread wedged = new System.Threading.Thread(() => g.run(5)) { IsBackground = true };
		wedged.Start();
		Assert.True(wedged.Join(5000));
		Assert.Equal(100, g.player.loc.X);
		Assert.Equal(300, g.getBody("bob").loc.X);
	}

	[Fact]
	public void SlopeSetsTheSubState() {
		game g = game.level("player_start 100 300\nline 0 0 340 400 440\n", 60);
		Assert.True(g.player.onGround);
		Assert.Contains(g.player.subState, new[] { "leftslope", "rightslope" });
		g = game.level(game.floor, 60);
		Assert.Equal("", g.player.subState);
	}

	[Fact]
	public void FastLandingKills() {
		// Falling from 100 to the floor at 400 lands fast enough to pass a death speed of 5, while
		// a start at 350 does not.
		game g = game.level("player_death_speed 5\nplayer_start 100 100\nline 0 0 400 1200 400\n", 40);
		Assert.True(g.player.dead);
		Assert.Equal("dead", g.player.state);
		g = game.level("player_death_speed 5\nplayer_start 100 350\nline 0 0 400 1200 400\n");
		Assert.False(g.player.dead);
	}

	[Fact]
	public void RedLineKillsAndTheLevelReloads() {
		// The killed command only shows once the level reloads, so commonName changes after the
		// extra 40 ticks, not at the moment of death.
		game g = game.level(game.floor + "line 1 200 300 200 400\nbody_killed player set_cname killed\n");
		g.down(Keys.Right);
		g.run(20);
		Assert.True(g.player.dead);
		Assert.Equal("dead", g.player.state);
		float v = g.player.vel.X;
		g.run(10);
		Assert.True(g.player.vel.X < v);
		Assert.Equal("player", g.commonName);
		g.up(Keys.Right);
		g.run(40);
		Assert.Equal("killed", g.commonName);
		Assert.False(g.player.dead);
		Assert.Equal(100, g.player.loc.X);
	}

	[Fact]
	public void GreenLineWinsAndTheNextLevelLoads() {
		// two.txt is written after the level starts but before the ticks that load it. It holds no
		// lines, so boundries ends empty.
		game g = game.level(game.floor + "line 2 90 350 130 350\nnext_level data/levels/two.txt\n", 20);
		game.write("data/levels/two.txt", "load_file data/loads/normal.txt\nplayer_start 5 5\n");
		Assert.True(g.player.win);
		Assert.Equal("win", g.player.state);
		g.run(50);
		Assert.False(g.player.win);
		Assert.Empty(g.boundries);
	}

	[Fact]
	public void LevelAliasIsListedOnce() {
		game g = game.level(game.floor + "level_alias First\n", 1);
		g.loadLine("level_alias First");
		Assert.Equal(new[] { "", "First::data/levels/level0.txt" }, File.ReadAllLines("levels.txt"));
	}

	[Fact]
	public void TurningLineRotatesThePlane() {
		// The floor, listed first, turns by 90 with the plane, so its two X values become equal.
		game g = game.level(game.floor + "line 3 90 350 130 350 90\n", 20);
		Assert.Equal(90, g.planeAngle);
		Assert.Equal(g.boundries[0].p1.X, g.boundries[0].p2.X, 0);
	}

	[Fact]
	public void QAndETurnThePlaneOnlyWithCanRotate() {
		game g = game.level(game.floor);
		g.down(Keys.Q);
		Assert.Equal(0, g.planeAngle);
		g.loadLine("can_rotate true");
		g.down(Keys.Q);
		Assert.Equal(-90, g.planeAngle);
		g.down(Keys.E);
		Assert.Equal(0, g.planeAngle);
	}
}
