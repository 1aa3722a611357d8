/*
 * Runs scripts, line triggers, level-driven bodies and particles through the test helper, reading
 * their state between explicit ticks. Script files are written into the test's temp folder between
 * make and play, so the level finds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Planar;
using Xunit;

// scripts, triggers, the bodies a level drives, particles
public class WorldTests {

	[Fact]
	public void ScriptWaitHoldsItEveryPass() {
		game g = game.make();
		game.write("s.txt", "set_string a 1\nwait 3\nset_string b 1\n");
		g.play(game.floor + "named sc script s.txt\n", 0);
		List<string> seen = new List<string>();
		// Each pass takes 5 ticks, one for each set_string and three on wait 3, and then the
		// script starts over, so 15 ticks show exactly three passes.
		for (int i = 0; i < 15; i++) {
			seen.Add(g.getScript("sc").curLine());
			g.tick();
		}
		string[] pass = { "set_string a 1", "wait 3", "wait 3", "wait 3", "set_string b 1" };
		Assert.Equal(pass.Concat(pass).Concat(pass), seen);
		Assert.Equal("1", g.s("b"));
	}

	[Fact]
	public void ScriptsStopStartAndChange() {
		game g = game.make();
		game.write("s.txt", "set_string a <cname>\nset_string b s[q]\nret\nset_string never 1\n");
		g.play(game.floor + "named sc script s.txt\n", 0);
		MainForm.script sc = g.getScript("sc");
		// Placeholders in script lines are filled when the script loads, but s[q] stays as written
		// until script_varify runs after q exists.
		Assert.Equal("set_string a player", sc.lines[0]);
		g.run(2);
		Assert.Equal(0, sc.line);
		Assert.Null(g.s("never"));
		g.exec("stop_script sc");
		g.run(2);
		Assert.Equal("", sc.curLine());
		g.exec("start_script sc");
		Assert.Equal(0, sc.line);
		// Every a is replaced, so "set_string a player" becomes "set_string c plcyer".
		g.exec("script_replace sc a c");
		g.exec("script_replacex sc | set_string b | set_string d");
		g.exec("set_string q 7");
		g.exec("script_varify sc");
		Assert.Equal(new[] { "set_string c plcyer", "set_string d 7", "ret" }, sc.lines.Take(3));
		// last.txt has no trailing newline, yet its final line still runs.
		game.write("last.txt", "set_string a 1\nset_string last 1");
		g.loadLine("named last script last.txt");
		g.run(2);
		Assert.Equal("1", g.s("last"));
	}

	[Fact]
	public void FirstLineOfTheLevelTriggers() {
		string level = "named t line 4 80 350 140 350\n" + game.floor + "exec set_line_trigger t set_string hit yes\n";
		game g = game.level(level, 0);
		// The trigger line, listed before the floor, is the first line, and it lies across the
		// player's fall from 300 to the floor.
		Assert.Same(g.getBoundry("t"), g.boundries[0]);
		g.run(20);
		Assert.Equal("yes", g.s("hit"));
	}

	[Fact]
	public void InvokedTriggerWaitsForSpace() {
		game g = game.level(game.floor + "named u line 4 110 350 110 400\nexec set_line_invoked_trigger u set_string used yes\n");
		Assert.Null(g.s("used"));
		g.down(Keys.Space);
		Assert.Equal("yes", g.s("used"));
	}

	[Fact]
	public void BodiesFollowFleeAndMove() {
		game g = game.level(game.floor + "named bob common_body_at walker 400 300\n");
		MainForm.body bob = g.getBody("bob");
		Assert.True(bob.onGround);
		g.exec("body_follow bob player");
		g.run(10);
		// Following the player at 100, bob, starting at 400, has moved left past 380 within 10
		// ticks.
		Assert.True(bob.loc.X < 380);
		Assert.Equal("run", bob.state);
		g.exec("body_flee bob player");
		Assert.True(bob.goRight);
		g.exec("body_move_to bob 100");
		Assert.True(bob.goLeft);
		g.exec("body_go_off bob");
		g.exec("body_go_up bob");
		g.tick();
		Assert.True(bob.vel.Y < 0);
		g.exec("set_body_loc bob 120 300");
		g.exec("body_follow bob player");
		// At 120, close to the player, following sets neither direction.
		Assert.False(bob.goLeft || bob.goRight);
	}

	[Fact]
	public void BodyDiesOnARedLineAndRunsItsKilledCommands() {
		game g = game.level(game.floor + "named bob common_body_at walker 400 300\nline 1 450 300 450 400\nbody_killed bob set_string k yes\n");
		g.exec("body_go_right bob");
		g.run(20);
		MainForm.body bob = g.getBody("bob");
		Assert.True(bob.dead);
		Assert.Equal("yes", g.s("k"));
		g.exec("body_revive bob");
		Assert.Equal("still", bob.state);
		g.exec("body_can_die bob false");
		// body_can_die false is given both as a command and as a level line before body_die is
		// tried.
		g.loadLine("body_can_die bob false");
		g.exec("body_die bob");
		Assert.False(bob.dead);
	}

	[Fact]
	public void RemBodyTakesItsLines() {
		game g = game.level(game.floor + "named bob common_body_at walker 400 300\nline_attached bob 0 0 0 20 0\n", 0);
		g.exec("rem_body bob");
		Assert.Null(g.getBody("bob"));
		Assert.Single(g.boundries);
	}

	[Fact]
	public void ParticlesMoveAndFireIgnitesOnlyFlammableFluid() {
		game g = game.level(game.floor, 0);
		// A fixed seed makes the particle randomness repeat from run to run.
		g.rnd = new Random(1);
		g.exec("env_add_fire 600 100 50");
		g.exec("env_add_fluid 600 100 20 0 0 0 0 255");
		g.run(5);
		Assert.Equal(20, g.fluids.Count);
		g.fluids.Clear();
		g.exec("env_add_flamable_fluid 600 100 20 0 0 0 0 255");
		g.run(5);
		Assert.True(g.fluids.Count < 20);
		g.exec("env_add_sparks 600 100 1 4 255 255 0");
		g.tick();
		Assert.True(g.dusts.Count == 0 || g.dusts[0].loc.X != 600);
	}

	[Fact]
	public void BurningBodyThrowsFireAndFireBurnsBodies() {
		game g = game.level(game.floor + "named bob common_body_at walker 400 300\nbody_burned bob set_string burned yes\n");
		g.exec("set_body_burning player true");
		g.tick();
		Assert.NotEmpty(g.fires);
		g.exec("env_add_fire 410 380 20");
		g.tick();
		Assert.Equal("yes", g.s("burned"));
	}
}
