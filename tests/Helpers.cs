using System;
using System.IO;
using System.Windows.Forms;
using Planar;

// A MainForm made as the game makes it, in a folder of its own (the shipped data, a startup.txt that
// draws into the form); keys and clicks reach it through the form's own events.
public class game : MainForm {
	public static game make(string startup = "") {
		// Four folders up from the test binary to the game's source. This depends on the build
		// output layout.
		string src = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../Planar"));
		// A fresh folder per game, because the game reads relative paths and tests write files
		// there. The current directory is process-wide.
		string dir = Path.Combine(Path.GetTempPath(), "planar-" + Guid.NewGuid());
		foreach (string f in Directory.GetFiles(Path.Combine(src, "data"), "*", SearchOption.AllDirectories)) {
			// Keeps the path below src, starting at "data".
			string to = Path.Combine(dir, f.Substring(src.Length + 1));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		File.Copy(Path.Combine(src, "levels.txt"), Path.Combine(dir, "levels.txt"));
		// OpenGL is turned off before any of the test's startup lines.
		File.WriteAllText(Path.Combine(dir, "startup.txt"), "set_use_opengl false\n" + startup);
		Directory.SetCurrentDirectory(dir);
		// Every walker animation is one frame, with death not looping.
		write("data/common/cb/walker/new.txt", "named <cname> body\nbody_size <cname> 20 40\n" +
			"body_animg <cname> still " + art + "body_animg <cname> run " + art + "body_animg <cname> fall " + art +
			"body_animg <cname> dead *noloop;data/img/player.png:5\n");
		return new game();
	}
	public const string art = "data/img/player.png:1\n";
	// the player's start above a floor that spans the background
	public const string floor = "player_start 100 300\nline 0 0 400 1200 400\n";
	// the game started on a level0 of the test's own (the shared player setup, a background, the text)
	public static game level(string text, int ticks = 30) {
		return make().play(text, ticks);
	}
	public game play(string text, int ticks = 30) {
		write("data/levels/level0.txt", "load_file data/loads/normal.txt\nbgimg data/img/bg.png\n" + text);
		start();
		run(ticks);
		return this;
	}
	public static void write(string path, string text) {
		Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
		File.WriteAllText(path, text);
	}
	public void start() {
		// Runs the form's load without showing it.
		OnLoad(EventArgs.Empty);
	}
	public void run(int ticks) {
		for (int i = 0; i < ticks; i++)
			tick();
	}
	public void down(Keys k) {
		OnKeyDown(new KeyEventArgs(k));
	}
	public void up(Keys k) {
		OnKeyUp(new KeyEventArgs(k));
	}
	public void click(int x, int y) {
		OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
	}
	public console con() {
		// The field is private. After the console closes, this returns the new one.
		return (console)typeof(MainForm).GetField("con", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this);
	}
	public string s(string name) {
		// Null for a name never set.
		return strings.ContainsKey(name) ? strings[name] : null;
	}
}
