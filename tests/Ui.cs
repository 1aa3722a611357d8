/*
 * Checks sound, key maps, the console window, the pause menu, the level editor and plug-in loading
 * through the test helper. Sound checks point ALSA at a config whose default output writes to a
 * file, and count that file appearing as a sound. The console is driven by setting its input text
 * and raising OnKeyDown with Return, so its own key handler runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Planar;
using Xunit;

// sound, key maps, the console, the menu, the level editor, plug-ins
public class UiTests {

	// ALSA's own file plugin stands in for a sound card: what is played lands in played.raw
	static string played;
	/// <summary>
	/// Writes a standard RIFF WAV of 16-bit mono PCM at 8000 Hz: byte rate 8000 × 2 = 16000, block
	/// align 2, and 2000 samples of 2 bytes, giving the 4000-byte data chunk and a RIFF size of 36
	/// + 4000. The ALSA config and environment variable are set only on the first call, and each
	/// call deletes earlier output first.
	/// </summary>
	static void wav(string path) {
		if (played == null) {
			played = Path.Combine(Path.GetTempPath(), "planar-played-" + Guid.NewGuid() + ".raw");
			string conf = played + ".conf";
			File.WriteAllText(conf, "pcm.!default { type file slave.pcm \"nul\" file \"" + played + "\" format \"raw\" }\npcm.nul { type null }\n");
			Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", conf);
		}
		File.Delete(played);
		BinaryWriter w = new BinaryWriter(File.Create(path));
		w.Write("RIFF".ToCharArray());
		w.Write(36 + 4000);
		w.Write("WAVEfmt ".ToCharArray());
		w.Write(16);
		w.Write((short)1);
		w.Write((short)1);
		w.Write(8000);
		w.Write(16000);
		w.Write((short)2);
		w.Write((short)16);
		w.Write("data".ToCharArray());
		w.Write(4000);
		for (int i = 0; i < 2000; i++)
			w.Write((short)(i * 97));
		w.Close();
	}
	/// <summary>
	/// Waits up to 40 × 50 ms = 2 s for output, then waits 300 ms more and deletes the file, so the
	/// next check sees only new sound.
	/// </summary>
	static bool sounded() {
		for (int i = 0; i < 40 && !File.Exists(played); i++)
			System.Threading.Thread.Sleep(50);
		bool was = File.Exists(played);
		System.Threading.Thread.Sleep(300);
		File.Delete(played);
		return was;
	}

	[Fact]
	public void LevelSoundsPlay() {
		game g = game.make();
		wav("beep.wav");
		g.play(game.floor + "named beep sound beep.wav\nbody_sound player +run beep.wav\n");
		g.exec("sound_play beep");
		Assert.True(sounded());
		g.exec("sound_off");
		g.exec("sound_play beep");
		// With sound off, neither sound_play nor starting to run makes output.
		g.down(Keys.Right);
		g.run(3);
		Assert.False(sounded());
		g.exec("sound_on");
		g.up(Keys.Right);
		g.run(40);
		Assert.False(sounded());
		g.down(Keys.Right);
		g.run(3);
		Assert.True(sounded());
		g.exec("set_sound_loc beep other.wav");
		Assert.Equal("other.wav", g.sounds["beep"].SoundLocation);
		g.exec("rem_sound beep");
		Assert.Empty(g.sounds);
		Assert.ThrowsAny<Exception>(() => g.loadLine("named gone sound missing.wav"));
	}

	[Fact]
	public void SoundClassPlaysAFile() {
		game.make();
		wav("beep.wav");
		Sound s = new Sound();
		s.URL = "beep.wav";
		s.play();
		Assert.True(sounded());
		s.play_looping();
		s.stop();
		Assert.ThrowsAny<Exception>(() => s.URL = "missing.wav");
	}

	[Fact]
	public void KeyMapsRunTheirCommandAndReportErrors() {
		game g = game.level(game.floor, 0);
		g.exec("map_key K set_string k down");
		g.exec("map_key B set_line_type nothing 1");
		g.down(Keys.K);
		Assert.Equal("down", g.s("k"));
		g.down(Keys.B);
		Assert.NotEqual("", g.con().history.Text);
		g.exec("unmap_key K");
		g.exec("set_string k up");
		g.down(Keys.K);
		Assert.Equal("up", g.s("k"));
	}

	static void type(console c, string command) {
		c.input.Text = command;
		// OnKeyDown is protected on Control, so reflection raises it on the input box to fire its
		// KeyDown handler.
		typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c.input, new object[] { new KeyEventArgs(Keys.Return) });
	}

	[Fact]
	public void ConsoleRunsWhatIsTyped() {
		game g = game.level(game.floor, 0);
		g.down(Keys.Escape);
		console c = g.con();
		Assert.True(c.Visible);
		type(c, "set_string t typed");
		Assert.Equal("typed", g.s("t"));
		type(c, "set_line_type nothing 1");
		// The two typed commands plus the error from the bad one, which the console catches and
		// prints, make three lines.
		Assert.Equal(3, c.history.Lines.Count(l => l != ""));
		Assert.Equal("", c.input.Text);
		c.Close();
		g.down(Keys.Escape);
		Assert.NotSame(c, g.con());
	}

	[Fact]
	public void ReturnPausesAndResumes() {
		game g = game.level(game.floor, 0);
		g.down(Keys.Return);
		Assert.True(g.showMenu);
		g.down(Keys.Right);
		g.run(5);
		Assert.Equal(100, g.player.loc.X);
		g.down(Keys.Return);
		Assert.False(g.showMenu);
		g.down(Keys.Right);
		g.run(5);
		Assert.True(g.player.loc.X > 100);
	}

	[Fact]
	public void EditorAddsLinesAndSavesALevel() {
		game g = game.level(game.floor);
		g.exec("editor_mode true");
		Assert.Equal(0, g.envGravity);
		// In editor mode the two clicks, 50 across and 20 up, make a type 4 line. Its ends lie
		// 10,20 and 60,0 from the player, the same 50,-20 apart.
		g.click(300, 200);
		g.click(350, 180);
		MainForm.Boundry b = g.boundries.Last();
		Assert.Equal(4, b.type);
		Assert.Equal(g.player.loc.X + 10, b.p1.X, 3);
		Assert.Equal(g.player.loc.Y + 20, b.p1.Y, 3);
		Assert.Equal(g.player.loc.X + 60, b.p2.X, 3);
		Assert.Equal(g.player.loc.Y, b.p2.Y, 3);
		g.down(Keys.D1);
		Assert.Equal(1, b.type);
		g.exec("save_lines data/levels/saved.txt");
		g.exec("editor_mode false");
		Assert.Equal(0.6f, g.envGravity);
		g.loadLevel("data/levels/saved.txt");
		Assert.Equal(new[] { 0, 1 }, g.boundries.Select(l => l.type));
		Assert.Equal(b.p2.Y, g.boundries[1].p2.Y, 3);
		Assert.Equal(5, g.player.animgs.Count);
	}

	[Fact]
	public void PlugsLoadAndAreCalled() {
		game g = game.make("load_plug " + typeof(testplug.testplug).Assembly.Location + " testplug\n").play(game.floor, 0);
		g.exec("editor_mode true");
		g.exec("call testplug hello plug");
		Assert.Equal("hello plug", g.s("plug"));
	}
}

namespace testplug {
	public class testplug {
		static MainForm main;
		public static void init(MainForm m) {
			main = m;
		}
		public static void exec(string s) {
			main.exec("set_string plug " + s);
		}
	}
}
