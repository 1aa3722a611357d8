/*
 * Sends single command lines to a game built by the test helper and checks what they leave in its
 * strings, points, lines, objects, bodies, environment and console. Each game works in a fresh
 * temp folder holding a copy of the shipped data. Most tests run zero ticks, so the asserts see
 * only what the commands did to the freshly loaded level.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Planar;
using Xunit;

// the command language's values, loops, conditions and changes
public class CommandTests {

	[Fact]
	public void ExpressionGivesItsValueAndABadOneDropsTheLine() {
		game g = game.level(game.floor, 0);
		g.exec("set_point a 12.5 4");
		// Braced parts are computed as numbers: p[a.x] is 12.5, so the first gives 12.5 + 10 =
		// 22.5 and {2*3} gives 6, making b (22.5, 6).
		g.exec("set_point b {p[a.x]+10} {2*3}");
		Assert.Equal(new PointF(22.5f, 6), g.points["b"]);
		g.exec("set_string x {2*}");
		g.exec("set_string y {nothing here}");
		Assert.Null(g.s("x"));
		Assert.Null(g.s("y"));
	}

	[Fact]
	public void ValuesFillTheLine() {
		game g = game.level(game.floor + "named bob common_body_at walker 150 330\n");
		g.exec("set_cname cb");
		// With cname set to cb, the placeholders give cb, player and bob, while s[n] stays as
		// written because n does not exist yet.
		g.exec("set_string n <cname> <cbody> <tbody> s[n]");
		Assert.Equal("cb player bob s[n]", g.s("n"));
		// n now holds the earlier text, so s[n]! gives that text plus "!". p#[x] keeps p[x]
		// unexpanded, ## leaves one #, and b[bob.x] gives bob's X of 150.
		g.exec("set_string n s[n]! p#[x] ## b[bob.x]");
		Assert.Equal("cb player bob s[n]! p[x] # 150", g.s("n"));
		g.exec("set_point q b[player]");
		Assert.Equal(g.player.loc.Y, g.points["q"].Y, 3);
		g.exec("set_string r <rnd>");
		Assert.InRange(double.Parse(g.s("r")), 0, 1);
		g.exec("no_varify set_string v <cname> s[n]");
		Assert.Equal("<cname> s[n]", g.s("v"));
		g.exec("set_body_loc bob 150 100");
		g.exec("set_string t <tbody>");
		Assert.Null(g.s("t"));
	}

	[Fact]
	public void LoopsRunForEachNumberAndBody() {
		game g = game.level(game.floor + "named bob common_body_at walker 150 100\nnamed sue common_body_at walker 250 100\n", 0);
		// <num> runs from 0 to 2, so exactly p0, p1 and p2 are made, with p2 at (2, 1).
		g.exec("for 3 set_point p<num> <num> 1");
		Assert.Equal(new PointF(2, 1), g.points["p2"]);
		Assert.Equal(3, g.points.Count);
		g.exec("for_all_bodies set_string <body> all");
		Assert.Equal("allallall", g.s("player") + g.s("bob") + g.s("sue"));
		g.exec("for_other_bodies bob set_string <body> other");
		Assert.Equal("otherallother", g.s("player") + g.s("bob") + g.s("sue"));
	}

	[Fact]
	public void ConditionsRunTheRestOnlyWhenTheyHold() {
		game g = game.level(game.floor + "named bob common_body_at walker 220 140\n", 0);
		g.exec("if_rnd 1 set_string rnd yes");
		g.exec("if_rnd -1 set_string rnd no");
		Assert.Equal("yes", g.s("rnd"));
		// At zero ticks bob is at 220,140 and the player at 100,300. They are 120 and 160 apart,
		// so 200 in all: lt fails at 200 and holds at 201, while le holds at 200.
		int d = 200;
		g.exec("if_body_dist_lt bob player " + d + " set_string lt yes");
		g.exec("if_body_dist_le bob player " + d + " set_string le yes");
		Assert.Null(g.s("lt"));
		Assert.Equal("yes", g.s("le"));
		g.exec("if_body_dist_lt bob player " + (d + 1) + " set_string lt yes");
		Assert.Equal("yes", g.s("lt"));
	}

	[Fact]
	public void IfKeyDownRunsTheRestWhileTheKeyIsDown() {
		game g = game.level(game.floor, 0);
		g.exec("if_key_down Space set_string k up");
		Assert.Null(g.s("k"));
		g.down(Keys.Space);
		g.exec("if_key_down Space set_string k down now");
		Assert.Equal("down now", g.s("k"));
		g.up(Keys.Space);
		g.exec("if_key_down Space set_string k up");
		Assert.Equal("down now", g.s("k"));
	}

	[Fact]
	public void ChangesLinesObjectsAndBodies() {
		// gate runs from (10,10) to (20,10), so moving it by 5,-5 puts p2 at (25,5).
		game g = game.level(game.floor + "named gate line 0 10 10 20 10\nnamed box b_obj 0 0 data/img/player.png:1\nnamed bob common_body_at walker 500 100\n", 0);
		g.exec("move_line gate 5 -5");
		Assert.Equal(new PointF(25, 5), g.getBoundry("gate").p2);
		g.exec("set_line_loc gate 0 0 0 1");
		g.exec("line_move_p1_to gate 2 10 -10");
		Assert.Equal(new PointF(2, -1), g.getBoundry("gate").p2);
		g.exec("line_move_p2_to gate 2 2 -1");
		Assert.Equal(new PointF(2, -2), g.getBoundry("gate").p1);
		g.exec("set_line_type gate 1");
		g.exec("set_line_angle gate 30");
		g.exec("set_line_name gate door");
		Assert.Equal(1, g.getBoundry("door").type);
		Assert.Equal(30, g.getBoundry("door").angle);
		g.exec("rem_line door");
		Assert.Null(g.getBoundry("door"));
		g.exec("set_obj_loc box 50 60");
		// Here and in the velocity commands below, a * takes one coordinate's place, and each
		// assert checks only the other coordinate.
		g.exec("obj_move_to box 5 0 *");
		Assert.Equal(new PointF(45, 60), g.getObj("box").points[0]);
		g.exec("rem_obj box");
		Assert.Null(g.getObj("box"));
		g.exec("set_body_vel bob * -3");
		g.exec("set_body_state bob run");
		g.exec("set_body_name bob rob");
		Assert.Equal(-3, g.getBody("rob").vel.Y);
		Assert.Equal("run", g.getBody("rob").state);
		g.exec("set_player_vel 2 *");
		Assert.Equal(2, g.player.vel.X);
		g.exec("rem_player_animg run");
		Assert.False(g.player.animgs.ContainsKey("run"));
	}

	[Fact]
	public void StandingOnAMovingLineCarriesTheBody() {
		// The default 30 ticks let the player land on lift, so moving the line by 10,-20 must move
		// the player by exactly 10,-20 too.
		game g = game.level("player_start 100 300\nnamed lift line 0 0 400 1200 400\n");
		PointF was = g.player.loc;
		g.exec("move_line lift 10 -20");
		Assert.Equal(new PointF(was.X + 10, was.Y - 20), g.player.loc);
	}

	[Fact]
	public void EnvironmentMovesTheWorld() {
		game g = game.level(game.floor, 0);
		g.exec("set_env_gravity 2");
		g.exec("set_env_drag 0");
		g.tick();
		Assert.Equal(2, g.player.vel.Y);
		g.exec("set_env_shake 3");
		g.tick();
		Assert.Equal(2.8f, g.envShake, 3);
		g.loadLevel("data/levels/level0.txt");
		Assert.Equal(0.6f, g.envGravity);
	}

	[Fact]
	public void ReqPrintsIntoTheConsole() {
		game g = game.make();
		game.write("s.txt", "wait 1\nret\n");
		g.play(game.floor + "named box b_obj 1 2 data/img/player.png:1\nnamed sc script s.txt\n", 0);
		g.exec("req body_info player");
		g.exec("req body_list");
		g.exec("req obj_info box");
		g.exec("req obj_list");
		g.exec("req script_lines sc");
		// The history holds only the replies, one per line. The eighth entry is empty because
		// addHistory ends every line with a newline.
		Assert.Equal(new[] { "body player at {X=100, Y=300}", "player", "obj box Point0 at {X=1, Y=2}", "BG", "box", "wait 1", "ret", "" },
			g.con().history.Lines.Take(8));
	}

	[Fact]
	public void CloseEndsTheGame() {
		game g = game.level(game.floor, 0);
		g.Show();
		g.exec("close");
		Assert.True(g.IsDisposed);
		Assert.Empty(g.player.animgs);
	}
}
