/*
 * Loads levels built from a few level-file commands, with zero ticks, and checks by position and
 * name the lines, objects, animations and body settings each command makes. The shared player
 * setup and background add no lines, so counts and indexes come from the test's text alone.
 */
using System;
using System.IO;
using System.Linq;
using Planar;
using Xunit;

// what each group of level-file commands builds
public class LevelTests {
	[Fact]
	public void ShapesBuildTheirLines() {
		// The first line is a level comment. The 18 lines are: 4 of type 1 from rect, 8 of type 0
		// from the circle of radius 50 at 500,500 (starting at 500,450), 2 from poly for three
		// points, 3 from poly_closed, and 1 door.
		game g = game.level("// rect 0 0 0 9 9\nrect 1 0 0 100 50\ncircle 0 50 8 500 500\npoly 2 0 0 10 0 10 10\npoly_closed 4 0 0 10 0 10 10\nnamed door line 3 1 2 3 4 45\n", 0);
		Assert.Equal(new[] { 1, 1, 1, 1 }, g.boundries.Take(4).Select(b => b.type));
		Assert.Equal(50, g.boundries[1].p1.Y);
		Assert.Equal(100, g.boundries[2].p1.X);
		Assert.Equal(8, g.boundries.Count(b => b.type == 0));
		Assert.Equal(500, g.boundries[4].p1.X, 3);
		Assert.Equal(450, g.boundries[4].p1.Y, 3);
		Assert.Equal(2, g.boundries.Count(b => b.type == 2));
		Assert.Equal(3, g.boundries.Count(b => b.type == 4));
		Assert.Equal(45, g.getBoundry("door").angle);
		Assert.Equal(18, g.boundries.Count);
	}

	[Fact]
	public void OffBoardKillersFrameTheBackground() {
		game g = game.level("add_std_off_board_killers\n", 0);
		Assert.Equal(4, g.boundries.Count(b => b.type == 1));
		Assert.Equal(1400, g.boundries.Max(b => Math.Max(b.p1.X, b.p2.X)));
		Assert.Equal(600, g.boundries.Max(b => Math.Max(b.p1.Y, b.p2.Y)));
	}

	[Fact]
	public void ObjectsAnimationsAndClones() {
		game g = game.level("b_obj 10 20 data/img/player.png:1\nnamed crate a_f_obj 5 5 30 60 *noloop;data/img/player.png:2:data/img/bg.png:3\n" +
			"named copy obj_clone 100 200 0 0 crate\nnamed loop animg data/img/player.png:2:*repeat;data/img/bg.png:3\nexec set_obj_animg crate *preloaded;loop\n", 0);
		// objs[0] is the background, so the b_obj is objs[1].
		Assert.Equal(new System.Drawing.PointF(10, 20), g.objs[1].points[0]);
		Assert.Equal(60, g.objs[1].points[2].Y);
		MainForm.obj crate = g.getObj("crate"), copy = g.getObj("copy");
		Assert.True(copy.foreGround);
		// The clone is placed 100,200 from crate, so crate's corner (30,60) becomes (130,260).
		Assert.Equal(new System.Drawing.PointF(130, 260), copy.points[2]);
		Assert.Same(g.animgs["loop"], crate.img);
		// Five steps leave the clone's noloop animation at 4, while crate's repeating loop ends at
		// 3. This shows the clone kept its own animation after crate's was replaced.
		for (int i = 0; i < 5; i++)
			copy.img.inc();
		Assert.Equal(4, copy.img.runTime);
		GC.Collect();
		GC.WaitForPendingFinalizers();
		Assert.Equal(400, copy.img.curImg().Height);
		for (int i = 0; i < 5; i++)
			crate.img.inc();
		Assert.Equal(3, crate.img.runTime);
	}

	[Fact]
	public void PlayerAndBodySettings() {
		game g = game.level("player_max_speed 2\nplayer_accel 0.5\nplayer_mass 2\nplayer_rects still 0,0,20,40\nnamed bob common_body_at walker 300 100\n" +
			"body_jump bob 4\nbody_can_die bob false\nbody_killed bob set_cname x y\nbody_leg_length bob 3\nline_attached bob 0 0 -5 20 -5\n", 0);
		Assert.Equal(2, g.player.maxSpeed);
		Assert.Equal(0.5f, g.player.accel);
		Assert.Equal(2, g.player.mass);
		Assert.Equal(40, g.player.areas["still"].rects[0].Height);
		MainForm.body bob = g.getBody("bob");
		Assert.Equal(new System.Drawing.PointF(300, 100), bob.loc);
		Assert.Equal(4, bob.jump);
		Assert.False(bob.canDie);
		Assert.Equal("set_cname x y", bob.killed);
		Assert.Equal(3, bob.legLength);
		// The attached line sits 5 above bob, at (300,95). With no floor in this level, it drops
		// with bob over 5 ticks.
		Assert.Equal(new System.Drawing.PointF(300, 95), g.boundries.Single().p1);
		Assert.Equal("bob", g.commonName);
		g.run(5);
		Assert.True(g.boundries.Single().p1.Y > 95);
	}

	[Fact]
	public void FilesLoadAndExecute() {
		game g = game.make();
		game.write("more.txt", "line 0 1 1 2 2\n");
		game.write("cmds.txt", "set_string a 1\nset_string b 2\n");
		g.play("load_file more.txt\nexec_file cmds.txt\nexec set_string c 3\nnext_level data/levels/next.txt\n", 0);
		Assert.Single(g.boundries);
		Assert.Equal("12" + "3", g.s("a") + g.s("b") + g.s("c"));
	}
}
