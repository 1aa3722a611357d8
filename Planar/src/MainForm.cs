/*
 * Runs a 2D platform game inside a Windows Form. Level and command text files are read line by
 * line, expanded by varify, and turned into boundary lines, image objects, bodies, scripts, sounds
 * and particles, all held in the form's shared lists. A timer calls tick, which advances
 * particles, scripts and non-player bodies, then moves the player using keyboard input, gravity
 * and collision against typed line segments, and then draws. Every collision, trigger and hazard
 * query comes down to checkContact segment-intersection tests between boundary lines and probe
 * segments built from a body's box or its per-state rectangles. Drawing goes through OpenGL in a
 * GLUT window or through GDI+, with the camera centred on the player, and touching planar lines or
 * pressing the rotation keys turns the whole level around the player.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Media;
using System.Windows.Forms;
using Tao.FreeGlut;
using Tao.OpenGl;
using Graphics = System.Drawing.Graphics;
using Image = System.Drawing.Image;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;

namespace Planar {
	/// <summary>
	/// Description of MainForm.
	/// </summary>
	public partial class MainForm : Form {
		/// <summary>
		/// plugs must exist before init runs, because init executes startup.txt and its commands
		/// may use load_plug or call.
		/// </summary>
		public MainForm() {
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			plugs = new Plugs(this);
			init();
		}
		/// <summary>
		/// Runs startup.txt first so its commands can set flags such as useGL or gdiPaintOverride,
		/// which the rest of this method reads. Those commands therefore run before keysDown and
		/// the console exist. The editor_mode command calls this method again, which re-runs
		/// startup.txt, reallocates keysDown and resets curLevel to the first level.
		/// </summary>
		public void init() {
			execFile("startup.txt");
			keysDown = new bool[256];
			curLevel = "data/levels/level0.txt";
			con = new console(this);
			// With OpenGL off and the paint override off, frames go to an offscreen 600x400 bitmap
			// shown as the form's background. With the override on, gdiDraw instead receives the
			// Graphics of each Paint event.
			if (useGL) {
				initGL();
			} else {
				if (!gdiPaintOverride) {
					img = new Bitmap(600, 400);
					this.BackgroundImage = img;
					g = Graphics.FromImage(img);
					g.SetClip(new Rectangle(0, 0, 600, 400));
				}
			}
		}
		/// <summary>
		/// Opens a separate double-buffered GLUT window and sets up a 600x400 pixel coordinate
		/// system for all GL drawing. It then pre-renders the fixed overlay words into textures.
		/// </summary>
		public void initGL() {
			Glut.glutInit();
			Glut.glutInitDisplayMode(Glut.GLUT_RGBA | Glut.GLUT_DOUBLE);

			//Use our default settings
			Glut.glutInitWindowSize(600, 400);

			//Create the window
			Glut.glutCreateWindow("Planar Glut");
			
			Glut.glutMouseFunc(mouseFunc);
			Gl.glEnable(Gl.GL_TEXTURE_2D);

			//We want to use the alpha channels of the bitmaps
			Gl.glEnable(Gl.GL_BLEND);
			// Uses standard alpha blending, so image alpha and the translucent overlay quads in
			// GLDraw blend over whatever is already drawn.
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

			Gl.glClearColor(0.0f, 0.0f, 0.0f, 0.0f);

			//Setup the viewport
			Gl.glViewport(0, 0, 600, 400);
			// The projection puts top at 0 and bottom at 400, flipping the GL y axis so that
			// coordinates match window pixels with y growing downward, as in the level files.
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glLoadIdentity();

			//Use ortho projection
			Gl.glOrtho(0, 600, 400, 0, 0, 1);
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glLoadIdentity();

			Gl.glEnable(Gl.GL_LINE_SMOOTH);
			Gl.glPointSize(2);

			Gl.glLoadIdentity();
			// Each renders value is a uint array whose first element GLDraw binds as a texture.
			// These four keys must exist because GLDraw indexes them without checking.
			renders.Add("title", funcs.renderGLText("Planar", font1, PlanarBlue));
			renders.Add("loading", funcs.renderGLText("Loading...", font1, PlanarBlue));
			renders.Add("warning", funcs.renderGLText("Warning", font1, Color.Red));
			renders.Add("injury", funcs.renderGLText("Injury", font1, Color.Red));
		}
		/// <summary>
		/// Converts degrees to radians; 90 gives π/2.
		/// </summary>
		public float degRad(float degrees) {
			return degrees / 180 * (float)Math.PI;
		}
		/// <summary>
		/// Rotates point about origin by angle degrees. Because y grows downward on screen, a
		/// positive angle turns clockwise as seen: rotate(90, (0,0), (10,0)) gives about (0,10),
		/// straight below the origin.
		/// </summary>
		public PointF rotate(float angle, PointF origin, PointF point) {
			return new PointF() { X = origin.X + (point.X - origin.X) * (float)Math.Cos(degRad(angle)) - (point.Y - origin.Y) * (float)Math.Sin(degRad(angle)), Y = origin.Y + (point.Y - origin.Y) * (float)Math.Cos(degRad(angle)) + (point.X - origin.X) * (float)Math.Sin(degRad(angle)) };
		}
		/// <summary>
		/// Turns the level's geometry about origin by one step: lines, object corners, every body
		/// except the player, dust and named points. The player stays in place because callers
		/// rotate about its centre and the camera follows it. Fires and fluids are not moved. Lines
		/// attached to bodies are also in boundries and turn here, but offsetLoop puts them back
		/// relative to their body's loc on the next tick.
		/// </summary>
		public void subRotatePlane(float angle, PointF origin) {
			foreach (Boundry b in boundries) {
				b.p1 = rotate(angle, origin, b.p1);
				b.p2 = rotate(angle, origin, b.p2);
			}
			foreach (obj o in objs) {
				for (int i = 0; i < 4; i++) {
					o.points[i] = rotate(angle, origin, o.points[i]);
				}
			}
			foreach (body b in bodies) {
				if (b.name != player.name) {
					b.loc = rotate(angle, origin, b.loc);
				}
			}
			foreach (dust d in dusts)
				d.loc = rotate(angle, origin, d.loc);
			// The keys are copied first because assigning through the indexer while enumerating
			// the dictionary's own key collection would invalidate that enumeration.
			List<string> keys = new List<string>(points.Keys);
			for (int i = 0; i < points.Count; i++)
				points[keys[i]] = rotate(angle, origin, points[keys[i]]);
		}
		/// <summary>
		/// Animates a turn one degree per frame: a 90 degree turn draws 90 frames, each followed by
		/// a one-degree subRotatePlane in the sign of angle. planeAngle is updated up front, so
		/// tick's planar comparison sees the new value at once.
		/// </summary>
		public void rotatePlane(float angle, PointF origin) {
			planeOffset = rotate(planeAngle, origin, planeOffset);
			planeAngle += angle;
			for (int n = 0; n < Math.Abs(angle); n++) {
				// Brightness rises by 6 per frame while it is at or below 100, peaking at 106, so
				// the white overlay brightens during the turn. It ends on a 150 flash that the
				// draw methods fade by 5 per frame.
				if (brightness <= 100)
					brightness += 6;
				draw();
				subRotatePlane(Math.Sign(angle), origin);
			}
			brightness = 150;
			draw();
		}
		/// <summary>
		/// Drops a cached text texture so a new one can be added under the same key without
		/// Dictionary.Add throwing on a duplicate.
		/// </summary>
		public void emptyRender(string renderKey) {
			if (renders.ContainsKey(renderKey)) {
				renders.Remove(renderKey);
			}
		}
		/// <summary>
		/// Records alias::path in levels.txt only once; an exact duplicate line is not appended
		/// again. levels.txt must already exist because it is read first.
		/// </summary>
		public void addToLevelList(string levelAlias, string levelPath) {
			string[] inp = File.ReadAllLines("levels.txt");
			if (Array.IndexOf(inp, levelAlias + "::" + levelPath) == -1) {
				StreamWriter sw = File.AppendText("levels.txt");
				sw.Write("\n" + levelAlias + "::" + levelPath);
				sw.Close();
				sw.Dispose();
			}
		}
		/// <summary>
		/// Stops the timer so no tick runs on half-built state, draws one frame with the loading
		/// overlay when a player already exists, then clears the level collections and builds a
		/// fresh player before reading the file. Dust, fire and fluid particles are not cleared
		/// here; tick clears them itself when a level is won. The timing counters are reset so the
		/// fps readout covers only this level.
		/// </summary>
		public void loadLevel(string filename) {
			timer1.Stop();
			loading = true;
			// On the very first load player is still null, and draw needs it to place the camera.
			if (player != null)
				draw();
			bodies.Clear();
			objs.Clear();
			boundries.Clear();
			scripts.Clear();
			emptyRender("alias");
			planeAngle = 0;
			planeOffset = new PointF(0, 0);
			brightness = 150;
			// The player is added to bodies under the name player, so getBody, name comparisons
			// and level commands can reach it like any other body.
			player = new body("player");
			player.state = "still";
			bodies.Add(player);
			player.animgs.Clear();
			envGravity = 0.6f;
			animgs.Clear();
			points.Clear();
			strings.Clear();
			// Each sound is disposed before the dictionary is cleared, which releases the previous
			// level's players.
			foreach (string key in sounds.Keys)
				sounds[key].Dispose();
			sounds.Clear();
			loadFile(filename);
			frameCount = 0;
			fpsWatch.Reset();
			fpsWatch.Start();
			loading = false;
			timer1.Start();
		}
		/// <summary>
		/// Each line goes through loadLine, which varifies it first, so level files can use the
		/// same placeholders as commands.
		/// </summary>
		public void loadFile(string filename) {
			using (StreamReader sr = new StreamReader(filename)) {
				while (!sr.EndOfStream) {
					loadLine(sr.ReadLine());
				}
			}
		}
		/// <summary>
		/// Expands placeholders in a fixed order: &lt;cname&gt; and &lt;cbody&gt;, then
		/// &lt;tbody&gt;, then &lt;rnd&gt;, then p[..], s[..] and b[..] lookups, then {..}
		/// expressions via VNumParser, and last the # markers. An empty result means the line could
		/// not be expanded; loadLine and exec then see an empty first word and do nothing.
		/// </summary>
		public string varify(string s) {
			s = s.Replace("<cname>", commonName).Replace("<cbody>", curBody);
			// <tbody> becomes the nearest other body at roughly the player's height: vertical
			// distance under 20 and horizontal distance under 100. A body 30 to the left beats one
			// 60 to the right. If none is in range, the whole line becomes empty.
			if (s.Contains("<tbody>")) {
				float dist = 100;
				int indDist = -1;
				for (int i = 0; i < bodies.Count; i++) {
					if (bodies[i].name != player.name) {
						if (Math.Abs(player.loc.Y - bodies[i].loc.Y) < 20) {
							if (Math.Abs(player.loc.X - bodies[i].loc.X) < dist) {
								indDist = i;
								dist = Math.Abs(player.loc.X - bodies[i].loc.X);
							}
						}
					}
				}
				if (indDist != -1)
					s = s.Replace("<tbody>", bodies[indDist].name);
				else
					return "";
			}
			// Each <rnd> is replaced separately, so two occurrences get two different random
			// numbers in [0, 1).
			while (s.Contains("<rnd>"))
				s = s.Substring(0, s.IndexOf("<rnd>")) + rnd.NextDouble().ToString() + s.Substring(s.IndexOf("<rnd>") + 5);
			// These lookups run only when a '[' appears. p[name] becomes "x y", while p[name.x]
			// and p[name.y] become single coordinates. b[body] does the same with a body's loc,
			// and s[name] inserts a stored string.
			if (s.Contains("[")) {
				foreach (string key in points.Keys) {
					s = s.Replace("p[" + key + "]", points[key].X + " " + points[key].Y).Replace("p[" + key + ".x]", points[key].X + "").Replace("p[" + key + ".y]", points[key].Y + "");
				}
				foreach (string key in strings.Keys) {
					s = s.Replace("s[" + key + "]", strings[key]);
				}
				foreach (body b in bodies)
					s = s.Replace("b[" + b.name + "]", b.loc.X + " " + b.loc.Y).Replace("b[" + b.name + ".x]", b.loc.X + "").Replace("b[" + b.name + ".y]", b.loc.Y + "");
			}
			// Each pass takes the text between the first '{' and the first '}', evaluates it with
			// vn.tryParse, and replaces every copy of that exact braced text. A result of FAILED!
			// discards the whole line.
			while (s.Contains("{")) {
				string subS = s.Substring(s.IndexOf('{') + 1, s.IndexOf('}') - s.IndexOf('{') - 1);
				string newV = vn.tryParse(subS, false, false);
				if (newV == "FAILED!")
					return "";
				s = s.Replace("{" + subS + "}", newV);
			}
			// A single # is deleted, and any run of # after it is kept minus one. So "a#b" becomes
			// "ab" and "a##b" becomes "a#b": # can join tokens, and ## writes a literal #.
			if (s.Contains("#")) {
				for (int i = 0; i < s.Length; i++) {
					if (s.Substring(i, 1) == "#")
						s = s.Remove(i, 1);
					while (i < s.Length && s.Substring(i, 1) == "#")
						i++;
				}
			}

			return s;
		}
		/// <summary>
		/// Handles one level-file line, where the first word selects what to build. Geometry
		/// commands append Boundry lines whose first number is the line type, and type 3 lines take
		/// an extra angle word. Words are split on single spaces, so any extra space shifts the
		/// argument positions.
		/// </summary>
		public void loadLine(string s) {
			s = varify(s);
			string[] line = s.Split(' ');
			if (line.Length == 0)
				return;
			// Comments are recognised only after varify, so placeholders inside a comment are
			// still expanded.
			if (s.StartsWith("//"))
				return;
			switch (line[0]) {
				// Handles "named NAME rest": the rest goes to loadLineNamed, which attaches NAME
				// to whatever it creates.
				case "named":
					loadLineNamed(s.Substring(line[0].Length + line[1].Length + 2), line[1]);
					break;
				case "line":
					boundries.Add(new Boundry(int.Parse(line[1]), new PointF(float.Parse(line[2]), float.Parse(line[3])), new PointF(float.Parse(line[4]), float.Parse(line[5]))));
					if (line[1] == "3")
						boundries[boundries.Count - 1].angle = float.Parse(line[6]);
					break;
				// Adds a line that moves with body line[1]; its coordinates are offsets from the
				// body's loc. The same Boundry object goes into both the body's list and
				// boundries, so collision code finds it and containsLine can exclude it for its
				// owner.
				case "line_attached":
					body bdy = getBody(line[1]);
					bdy.addLine(int.Parse(line[2]), new PointF(float.Parse(line[3]), float.Parse(line[4])), new PointF(float.Parse(line[5]), float.Parse(line[6])));
					if (line[2] == "3")
						bdy.lines[bdy.lines.Count - 1].line.angle = float.Parse(line[7]);
					boundries.Add(bdy.lines[bdy.lines.Count - 1].line);
					break;
				// rect type x1 y1 x2 y2 adds four separate lines along x = x1, y = y2, x = x2 and
				// y = y1.
				case "rect":
					boundries.Add(new Boundry(int.Parse(line[1]), new PointF(float.Parse(line[2]), float.Parse(line[3])), new PointF(float.Parse(line[2]), float.Parse(line[5]))));
					boundries.Add(new Boundry(int.Parse(line[1]), new PointF(float.Parse(line[4]), float.Parse(line[5])), new PointF(float.Parse(line[2]), float.Parse(line[5]))));
					boundries.Add(new Boundry(int.Parse(line[1]), new PointF(float.Parse(line[4]), float.Parse(line[5])), new PointF(float.Parse(line[4]), float.Parse(line[3]))));
					boundries.Add(new Boundry(int.Parse(line[1]), new PointF(float.Parse(line[2]), float.Parse(line[3])), new PointF(float.Parse(line[4]), float.Parse(line[3]))));
					break;
				// circle type radius detail cx cy approximates a circle with detail chords,
				// starting at the top point and stepping 360/detail degrees. Detail 4 gives a
				// diamond with corners above, right of, below and left of the centre.
				case "circle":
					int ln = int.Parse(line[1]);
					float rad = float.Parse(line[2]);
					int detail = int.Parse(line[3]);
					PointF middle = new PointF(float.Parse(line[4]), float.Parse(line[5]));
					for (int i = 0; i < detail; i++)
						boundries.Add(new Boundry(ln, rotate(360f / detail * i, middle, new PointF(middle.X, middle.Y - rad)), rotate(360f / detail * (i + 1), middle, new PointF(middle.X, middle.Y - rad))));
					break;
				// poly type x0 y0 x1 y1 ... joins consecutive points: six words (two points) give
				// one segment and eight words give two. poly_closed also adds a segment from the
				// first point to the last.
				case "poly":
					for (int i = 0; i < (line.Length - 4) / 2; i++)
						boundries.Add(new Boundry(int.Parse(line[1]), new PointF(float.Parse(line[2 + i * 2]), float.Parse(line[3 + i * 2])), new PointF(float.Parse(line[4 + i * 2]), float.Parse(line[5 + i * 2]))));
					break;
				case "poly_closed":
					for (int i = 0; i < (line.Length - 4) / 2; i++)
						boundries.Add(new Boundry(int.Parse(line[1]), new PointF(float.Parse(line[2 + i * 2]), float.Parse(line[3 + i * 2])), new PointF(float.Parse(line[4 + i * 2]), float.Parse(line[5 + i * 2]))));
					boundries.Add(new Boundry(int.Parse(line[1]), new PointF(float.Parse(line[2]), float.Parse(line[3])), new PointF(float.Parse(line[line.Length - 2]), float.Parse(line[line.Length - 1]))));
					break;
				// bgimg path keeps the image in bgImg for add_std_off_board_killers. It also adds
				// the image as a background object named BG with one frame of delay 1, which
				// noBGDraw can skip.
				case "bgimg":
					bgImg = Image.FromFile(s.Substring(line[0].Length + 1));
					objs.Add(new obj(new PointF(0, 0), s.Substring(line[0].Length + 1) + ":1", false));
					objs[objs.Count - 1].name = "BG";
					break;
				// player_animg STATE spec registers the animation for that state. tick reads the
				// win and dead animations every step, and setBodyState needs one for every state
				// it switches to, so those must be defined.
				case "player_animg":
					player.animgs.Add(line[1], newAnimg(s.Substring(line[0].Length + line[1].Length + 2)));
					break;
				// Rectangles in an area are relative to the body's loc. They replace the size box
				// in collision tests whenever the body's current state has an entry.
				case "player_rects":
					player.areas.Add(line[1], new area(s.Substring(line[0].Length + line[1].Length + 2)));
					break;
				case "player_start":
					player.loc = new PointF(float.Parse(line[1]), float.Parse(line[2]));
					break;
				case "player_size":
					player.size = new SizeF(float.Parse(line[1]), float.Parse(line[2]));
					break;
				case "player_max_speed":
					player.maxSpeed = float.Parse(line[1]);
					break;
				case "player_death_speed":
					player.deathSpeed = float.Parse(line[1]);
					break;
				case "player_accel":
					player.accel = float.Parse(line[1]);
					break;
				case "player_mass":
					player.mass = float.Parse(line[1]);
					break;
				case "next_level":
					nextLevel = s.Substring(line[0].Length + 1);
					break;
				// The alias text is recorded in levels.txt with the current level path and
				// rendered into the alias texture that the menu shows.
				case "level_alias":
					addToLevelList(s.Substring(12), curLevel);
					emptyRender("alias");
					renders.Add("alias", funcs.renderGLText(s.Substring(12), font1, PlanarBlue));
					break;
				case "add_std_off_board_killers":
					boundries.Add(new Boundry(1, new PointF(-200, -200), new PointF(-200, bgImg.Height + 200)));
					boundries.Add(new Boundry(1, new PointF(-200, -200), new PointF(bgImg.Width + 200, -200)));
					boundries.Add(new Boundry(1, new PointF(bgImg.Width + 200, bgImg.Height + 200), new PointF(-200, bgImg.Height + 200)));
					boundries.Add(new Boundry(1, new PointF(bgImg.Width + 200, bgImg.Height + 200), new PointF(bgImg.Width + 200, -200)));
					break;
				// b_obj x y spec adds a background object sized to its first frame; f_obj adds a
				// foreground object drawn over bodies. The a_ variants take an explicit width and
				// height.
				case "b_obj":
					objs.Add(new obj(new PointF(float.Parse(line[1]), float.Parse(line[2])), s.Substring(line[0].Length + line[1].Length + line[2].Length + 3), false));
					break;
				case "f_obj":
					objs.Add(new obj(new PointF(float.Parse(line[1]), float.Parse(line[2])), s.Substring(line[0].Length + line[1].Length + line[2].Length + 3), true));
					break;
				case "a_b_obj":
					objs.Add(new obj(new PointF(float.Parse(line[1]), float.Parse(line[2])), new SizeF(float.Parse(line[3]), float.Parse(line[4])), s.Substring(line[0].Length + line[1].Length + line[2].Length + line[3].Length + line[4].Length + 5), false));
					break;
				case "a_f_obj":
					objs.Add(new obj(new PointF(float.Parse(line[1]), float.Parse(line[2])), new SizeF(float.Parse(line[3]), float.Parse(line[4])), s.Substring(line[0].Length + line[1].Length + line[2].Length + line[3].Length + line[4].Length + 5), true));
					break;
				// The exec text is passed to exec, which varifies it again. exec_file and
				// load_file read whole files of commands or level lines.
				case "exec":
					exec(s.Substring(5));
					break;
				case "exec_file":
					execFile(s.Substring(10));
					break;
				case "load_file":
					loadFile(s.Substring(10));
					break;
				case "can_rotate":
					canRotate = funcs.boolParse(s.Substring(11));
					break;
				// body_ commands address a body by name through getBody, which returns null for an
				// unknown name, so the body must be created before these lines.
				case "body_animg":
					getBody(line[1]).animgs.Add(line[2], newAnimg(s.Substring(line[0].Length + line[1].Length + line[2].Length + 3)));
					break;
				case "body_rects":
					getBody(line[1]).areas.Add(line[2], new area(s.Substring(line[0].Length + line[1].Length + line[2].Length + 3)));
					break;
				// body_sound NAME KEY path: KEY is a state name, or -state and +state for one-shot
				// sounds on leaving and entering that state, as setBodyState uses them.
				case "body_sound":
					body b = getBody(line[1]);
					b.sounds.Add(line[2], new SoundPlayer(s.Substring(line[0].Length + line[1].Length + line[2].Length + 3)));
					b.sounds[line[2]].Load();
					break;
				case "body_start":
					getBody(line[1]).loc = new PointF(float.Parse(line[2]), float.Parse(line[3]));
					break;
				case "body_size":
					getBody(line[1]).size = new SizeF(float.Parse(line[2]), float.Parse(line[3]));
					break;
				case "body_max_speed":
					getBody(line[1]).maxSpeed = float.Parse(line[2]);
					break;
				case "body_death_speed":
					getBody(line[1]).deathSpeed = float.Parse(line[2]);
					break;
				case "body_accel":
					getBody(line[1]).accel = float.Parse(line[2]);
					break;
				case "body_mass":
					getBody(line[1]).mass = float.Parse(line[2]);
					break;
				case "body_jump":
					getBody(line[1]).jump = float.Parse(line[2]);
					break;
				case "body_area":
					getBody(line[1]).area = float.Parse(line[2]);
					break;
				case "body_can_die":
					getBody(line[1]).canDie = funcs.boolParse(line[2]);
					break;
				// The offset 13 plus the name length skips "body_burned NAME ". The rest is a
				// command that runs when a fire particle is inside the body. body_killed likewise
				// stores a command that runs when the death animation ends.
				case "body_burned":
					getBody(line[1]).burned = s.Substring(line[1].Length + 13);
					break;
				case "body_killed":
					getBody(line[1]).killed = s.Substring(line[1].Length + 13);
					break;
				// The offsets 17 and 16 skip the command word, its space, the body name and the
				// following space.
				case "body_leg_length":
					getBody(line[1]).legLength = float.Parse(s.Substring(line[1].Length + 17));
					break;
				case "body_leg_inset":
					getBody(line[1]).legInset = float.Parse(s.Substring(line[1].Length + 16));
					break;
			}
		}
		/// <summary>
		/// Follows the same pattern as loadLine for items that carry a name. Later commands such as
		/// rem_line, set_obj_loc or stop_script find them with getBoundry, getObj or getScript,
		/// each of which returns the first match.
		/// </summary>
		public void loadLineNamed(string s, string name) {
			s = varify(s);
			string[] line = s.Split(' ');
			if (line.Length == 0)
				return;
			if (s.StartsWith("//"))
				return;
			switch (line[0]) {
				case "line":
					boundries.Add(new Boundry(int.Parse(line[1]), new PointF(float.Parse(line[2]), float.Parse(line[3])), new PointF(float.Parse(line[4]), float.Parse(line[5]))));
					if (line[1] == "3")
						boundries[boundries.Count - 1].angle = float.Parse(line[6]);
					boundries[boundries.Count - 1].name = name;
					break;
				case "b_obj":
					objs.Add(new obj(new PointF(float.Parse(line[1]), float.Parse(line[2])), s.Substring(line[0].Length + line[1].Length + line[2].Length + 3), false));
					objs[objs.Count - 1].name = name;
					break;
				case "f_obj":
					objs.Add(new obj(new PointF(float.Parse(line[1]), float.Parse(line[2])), s.Substring(line[0].Length + line[1].Length + line[2].Length + 3), true));
					objs[objs.Count - 1].name = name;
					break;
				case "a_b_obj":
					objs.Add(new obj(new PointF(float.Parse(line[1]), float.Parse(line[2])), new SizeF(float.Parse(line[3]), float.Parse(line[4])), s.Substring(line[0].Length + line[1].Length + line[2].Length + line[3].Length + line[4].Length + 5), false));
					objs[objs.Count - 1].name = name;
					break;
				case "a_f_obj":
					objs.Add(new obj(new PointF(float.Parse(line[1]), float.Parse(line[2])), new SizeF(float.Parse(line[3]), float.Parse(line[4])), s.Substring(line[0].Length + line[1].Length + line[2].Length + line[3].Length + line[4].Length + 5), true));
					objs[objs.Count - 1].name = name;
					break;
				// obj_clone x y w h SOURCE places a copy of SOURCE at x y with SOURCE's size; the
				// fourth and fifth words are not read. The image is a semiClone, so frames and
				// textures are shared but the copy animates independently.
				case "obj_clone":
					obj o = getObj(line[5]);
					objs.Add(new obj(o.calcSize));
					objs[objs.Count - 1].name = name;
					objs[objs.Count - 1].moveTo(new PointF(float.Parse(line[1]), float.Parse(line[2])));
					objs[objs.Count - 1].img = getObj(line[5]).img.semiClone();
					objs[objs.Count - 1].foreGround = getObj(line[5]).foreGround;
					break;
				// script path loads the file's lines as a script whose line index starts at 0, so
				// it runs from the next tick. <cname> is fixed now to the current commonName.
				case "script":
					scripts.Add(new script(name, s.Substring(7)));
					scripts[scripts.Count - 1].replace("<cname>", commonName);
					break;
				case "body":
					bodies.Add(new body(name));
					break;
				case "animg":
					animgs.Add(name, new animg(s.Substring(6)));
					break;
				// Loads a stock body definition from data/common/cb/TYPE/new.txt. commonName is
				// set first so that file can refer to the new body as <cname>.
				case "common_body":
					commonName = name;
					loadFile("data/common/cb/" + line[1] + "/new.txt");
					break;
				case "common_body_at":
					commonName = name;
					loadFile("data/common/cb/" + line[1] + "/new.txt");
					getBody(commonName).loc = new PointF(float.Parse(line[2]), float.Parse(line[3]));
					break;
				// Named sounds are loaded now and played later by sound_play and related commands.
				case "sound":
					sounds.Add(name, new SoundPlayer(s.Substring(6)));
					sounds[name].Load();
					break;
			}
		}
		/// <summary>
		/// Runs each line of the file as an exec command.
		/// </summary>
		public void execFile(string filename) {
			using (StreamReader sr = new StreamReader(filename)) {
				while (!sr.EndOfStream) {
					exec(sr.ReadLine());
				}
			}
		}
		/// <summary>
		/// Runs one command. Lines starting with for are loop forms and are not varified here; each
		/// generated line goes back to exec and is varified then, after &lt;num&gt; or &lt;body&gt;
		/// has been filled in. Other lines are varified unless they are prefixed with no_varify. An
		/// unknown first word does nothing.
		/// </summary>
		public void exec(string s) {
			string[] line;
			if (s.StartsWith("for")) {
				line = s.Split(' ');
				switch (line[0]) {
					// for N cmd runs cmd N times with <num> set to 0 through N-1, so "for 3
					// x<num>" runs x0, x1 and x2. The offset 5 plus the length of N skips "for N
					// ".
					case "for":
						for (int i = 0; i < int.Parse(line[1]); i++)
							exec(s.Substring(5 + line[1].Length).Replace("<num>", i + ""));
						break;
					case "for_all_bodies":
						foreach (body bdy in bodies)
							exec(s.Substring(15).Replace("<body>", bdy.name));
						break;
					// for_other_bodies NAME cmd runs cmd for every body except NAME. The offset 18
					// covers "for_other_bodies " and the space after NAME.
					case "for_other_bodies":
						foreach (body bdy in bodies)
							if (bdy.name != line[1])
								exec(s.Substring(18 + line[1].Length).Replace("<body>", bdy.name));
						break;
				}
			} else {
				// no_varify cmd runs cmd exactly as written, so placeholders in it reach the
				// receiving command unexpanded.
				if (s.StartsWith("no_varify")) {
					line = (s = s.Substring(10)).Split(' ');
				}
				else {
					s = varify(s);
					line = s.Split(' ');
				}
				switch (line[0]) {
					case "load":
						loadLine(s.Substring(5));
						break;
					case "load_file":
						loadFile(s.Substring(10));
						break;
					case "exec_file":
						execFile(s.Substring(10));
						break;
					case "load_plug":
						plugs.loadPlug(line[1], line[2]);
						break;
					case "call":
						call(s.Substring(5));
						break;
					case "req":
						req(s.Substring(4));
						break;
					// if_rnd P cmd runs cmd with probability P; with P = 0.25 it runs about once
					// in four calls.
					case "if_rnd":
						if (rnd.NextDouble() <= double.Parse(line[1]))
							exec(s.Substring(8 + line[1].Length));
						break;
					// The distance is Euclidean between the two bodies' loc points, which are the
					// top-left corners of their boxes, not their centres. Both bodies must exist.
					case "if_body_dist_lt":
						body bdy1 = getBody(line[1]), bdy2 = getBody(line[2]);
						if (Math.Sqrt(Math.Pow(bdy1.loc.X - bdy2.loc.X, 2) + Math.Pow(bdy1.loc.Y - bdy2.loc.Y, 2)) < double.Parse(line[3]))
							exec(s.Substring(19 + line[1].Length + line[2].Length + line[3].Length));
						break;
					case "if_body_dist_le":
						body bdy3 = getBody(line[1]), bdy4 = getBody(line[2]);
						if (Math.Sqrt(Math.Pow(bdy3.loc.X - bdy4.loc.X, 2) + Math.Pow(bdy3.loc.Y - bdy4.loc.Y, 2)) <= double.Parse(line[3]))
							exec(s.Substring(19 + line[1].Length + line[2].Length + line[3].Length));
						break;
					// Key names follow the Keys enum, as in if_key_down Space cmd. The key state
					// comes from keysDown, which the form's key events fill in.
					case "if_key_down":
						if (keysDown[(int)Enum.Parse(typeof(Keys), line[1])])
							exec(s.Substring(13 + line[1].Length));
						break;
					case "die":
						die(player);
						break;
					case "win":
						win();
						break;
					// A * keeps that velocity component, so set_player_vel * -5 changes only the
					// vertical speed.
					case "set_player_vel":
						player.vel = new PointF(line[1] == "*" ? player.vel.X : float.Parse(line[1]), line[2] == "*" ? player.vel.Y : float.Parse(line[2]));
						break;
					case "rem_player_animg":
						player.animgs.Remove(line[1]);
						break;
					// The rem_ commands remove only the first item with the given name.
					case "rem_line":
						for (int i = 0; i < boundries.Count; i++) {
							if (boundries[i].name == line[1]) {
								boundries.RemoveAt(i);
								break;
							}
						}
						break;
					case "rem_obj":
						for (int i = 0; i < objs.Count; i++) {
							if (objs[i].name == line[1]) {
								objs.RemoveAt(i);
								break;
							}
						}
						break;
					// Trigger text runs as a command when the player or another body touches the
					// line. Plain triggers fire on every tick of contact; invoked ones fire only
					// when Space is pressed.
					case "set_line_trigger":
						for (int i = 0; i < boundries.Count; i++) {
							if (boundries[i].name == line[1]) {
								boundries[i].trigger = s.Substring(line[0].Length + line[1].Length + 2);
								break;
							}
						}
						break;
					case "set_line_invoked_trigger":
						for (int i = 0; i < boundries.Count; i++) {
							if (boundries[i].name == line[1]) {
								boundries[i].trigger = s.Substring(line[0].Length + line[1].Length + 2);
								boundries[i].invoked = true;
								break;
							}
						}
						break;
					// move_line NAME dx dy shifts the line and carries bodies standing on a solid
					// line with it. set_line_loc below places a line without moving any bodies.
					case "move_line":
						moveBoundry(getBoundry(line[1]), float.Parse(line[2]), float.Parse(line[3]));
						break;
					case "set_line_loc":
						Boundry boun = getBoundry(line[1]);
						boun.p1 = new PointF(float.Parse(line[2]), float.Parse(line[3]));
						boun.p2 = new PointF(float.Parse(line[4]), float.Parse(line[5]));
						break;
					case "set_line_type":
						getBoundry(line[1]).type = int.Parse(line[2]);
						break;
					case "set_line_angle":
						getBoundry(line[1]).angle = float.Parse(line[2]);
						break;
					case "set_line_name":
						getBoundry(line[1]).name = line[2];
						break;
					// Moves the whole line v units per axis toward making p1 equal the target, one
					// step per call, so a script line repeated every tick gives steady motion. An
					// axis that already matches does not move.
					case "line_move_p1_to":
						Boundry b = getBoundry(line[1]);
						float x = float.Parse(line[3]), y = float.Parse(line[4]), v = float.Parse(line[2]);
						if (b.p1.X > x)
							x = -v;
						else if (b.p1.X < x)
							x = v;
						else
							x = 0;
						if (b.p1.Y > y)
							y = -v;
						else if (b.p1.Y < y)
							y = v;
						else
							y = 0;
						moveBoundry(b, x, y);
						break;
					case "line_move_p2_to":
						Boundry ba = getBoundry(line[1]);
						float x2 = float.Parse(line[3]), y2 = float.Parse(line[4]), v2 = float.Parse(line[2]);
						if (ba.p2.X > x2)
							x2 = -v2;
						else if (ba.p2.X < x2)
							x2 = v2;
						else
							x2 = 0;
						if (ba.p2.Y > y2)
							y2 = -v2;
						else if (ba.p2.Y < y2)
							y2 = v2;
						else
							y2 = 0;
						moveBoundry(ba, x2, y2);
						break;
					// Replaces a named object's animation; a spec starting with *preloaded; reuses
					// a shared animg.
					case "set_obj_animg":
						for (int i = 0; i < objs.Count; i++) {
							if (objs[i].name == line[1]) {
								objs[i].img = newAnimg(s.Substring(line[0].Length + line[1].Length + 2));
								break;
							}
						}
						break;
					// Rebuilds the object's corners at the new top-left position using its stored
					// calcSize.
					case "set_obj_loc":
						obj o = getObj(line[1]);
						o.points = o.getPoints(new PointF(float.Parse(line[2]), float.Parse(line[3])), o.calcSize);
						break;
					case "set_cname":
						commonName = line[1];
						break;
					// obj_move_to NAME v x y steps the object's first corner v units toward x and
					// y; a * skips that axis.
					case "obj_move_to":
						obj o2 = getObj(line[1]);
						if (line[3] != "*") {
							if (o2.points[0].X > float.Parse(line[3]))
								o2.movePoints(-float.Parse(line[2]), 0);
							else if (o2.points[0].X < float.Parse(line[3]))
								o2.movePoints(float.Parse(line[2]), 0);
						}
						if (line[4] != "*") {
							if (o2.points[0].Y > float.Parse(line[4]))
								o2.movePoints(0, -float.Parse(line[2]));
							else if (o2.points[0].Y < float.Parse(line[4]))
								o2.movePoints(0, float.Parse(line[2]));
						}
						break;
					case "stop_script":
						getScript(line[1]).stop();
						break;
					case "start_script":
						getScript(line[1]).start();
						break;
					case "script_replace":
						getScript(line[1]).replace(line[2], line[3]);
						break;
					// script_replacex NAME D old D new replaces multi-word text; see
					// script.replacex.
					case "script_replacex":
						getScript(line[1]).replacex(s.Substring(17 + line[1].Length));
						break;
					// Expands placeholders in every stored script line now, which fixes values
					// such as positions as they are at this moment.
					case "script_varify":
						script sc = getScript(line[1]);
						for (int i = 0; i < sc.lines.Length; i++)
							sc.lines[i] = varify(sc.lines[i]);
						break;
					// set_body_vel NAME vx vy, where * keeps the current component.
					case "set_body_vel":
						body b2 = getBody(line[1]);
						b2.vel = new PointF(line[2] == "*" ? b2.vel.X : float.Parse(line[2]), line[3] == "*" ? b2.vel.Y : float.Parse(line[3]));
						break;
					case "set_body_loc":
						getBody(line[1]).loc = new PointF(float.Parse(line[2]), float.Parse(line[3]));
						break;
					case "set_body_name":
						getBody(line[1]).name = line[2];
						break;
					case "set_body_state":
						getBody(line[1]).state = line[2];
						break;
					case "set_body_burning":
						getBody(line[1]).burning = funcs.boolParse(line[2]);
						break;
					// Body sounds are not stopped here, and setBodyState makes no sound calls
					// while sound is false.
					case "sound_off":
						sound = false;
						foreach (string key in sounds.Keys)
							sounds[key].Stop();
						break;
					case "sound_on":
						sound = true;
						break;
					// bodyGo reads the go flags on every tick, so these commands set a direction
					// that lasts until it is changed.
					case "body_go_left":
						body bd = getBody(line[1]);
						bd.goLeft = true;
						bd.goRight = false;
						break;
					case "body_go_right":
						body bd2 = getBody(line[1]);
						bd2.goLeft = false;
						bd2.goRight = true;
						break;
					case "body_go_up":
						getBody(line[1]).goUp = true;
						break;
					case "body_go_up_off":
						getBody(line[1]).goUp = false;
						break;
					case "body_go_off":
						getBody(line[1]).goLeft = false;
						getBody(line[1]).goRight = false;
						getBody(line[1]).goUp = false;
						break;
					case "body_die":
						die(getBody(line[1]));
						break;
					case "body_revive":
						revive(getBody(line[1]));
						break;
					// body_move_to NAME x only sets a direction; when the body is exactly at x,
					// its flags stay as they were.
					case "body_move_to":
						body b3 = getBody(line[1]);
						if (b3.loc.X > float.Parse(line[2])) {
							b3.goLeft = true;
							b3.goRight = false;
						}
						if (b3.loc.X < float.Parse(line[2])) {
							b3.goLeft = false;
							b3.goRight = true;
						}
						break;
					// body_follow A B moves A toward B until their horizontal gap is at most A's
					// speed plus both widths; with widths 20 and 20 and speed 2, A stops within
					// 42. A jumps whenever B is more than 3 units higher. Missing bodies are
					// ignored.
					case "body_follow":
						body b4 = getBody(line[1]), b5 = getBody(line[2]);
						if (b4 == null || b5 == null)
							break;
						if (Math.Abs(b4.loc.X - b5.loc.X) > Math.Abs(b4.vel.X) + b5.size.Width + b4.size.Width) {
							if (b4.loc.X > b5.loc.X) {
								b4.goLeft = true;
								b4.goRight = false;
							}
							else if (b4.loc.X < b5.loc.X) {
								b4.goLeft = false;
								b4.goRight = true;
							}
						} else {
							b4.goLeft = false;
							b4.goRight = false;
						}
						if (b4.loc.Y > b5.loc.Y + 3)
							b4.goUp = true;
						else
							b4.goUp = false;
						break;
					// body_flee A B sets A to move horizontally away from B. Missing bodies are
					// ignored.
					case "body_flee":
						body b6 = getBody(line[1]), b7 = getBody(line[2]);
						if (b6 == null || b7 == null)
							break;
						if (b6.loc.X < b7.loc.X) {
							b6.goLeft = true;
							b6.goRight = false;
						}
						if (b6.loc.X > b7.loc.X) {
							b6.goLeft = false;
							b6.goRight = true;
						}
						break;
					case "rem_body_animg":
						getBody(line[1]).animgs.Remove(line[2]);
						break;
					// Removes the body and every boundary it owns. The inner loop runs backwards
					// so RemoveAt does not skip lines.
					case "rem_body":
						for (int i = 0; i < bodies.Count; i++) {
							if (bodies[i].name == line[1]) {
								body bdy = bodies[i];
								for (int j = boundries.Count - 1; j >= 0; j--)
									if (bdy.containsLine(boundries[j]))
										boundries.RemoveAt(j);
								bodies.RemoveAt(i);
								break;
							}
						}
						break;
					case "timer_stop":
						timer1.Stop();
						break;
					case "timer_start":
						timer1.Start();
						break;
					// Sets the tick interval in milliseconds; the designer default is 10.
					case "set_timer_interval":
						timer1.Interval = int.Parse(line[1]);
						break;
					case "set_env_gravity":
						envGravity = float.Parse(line[1]);
						break;
					case "set_env_shake":
						envShake = float.Parse(line[1]);
						break;
					case "set_env_drag":
						envDrag = float.Parse(line[1]);
						break;
					// env_add_sparks x y count speed r g b adds dust particles that fly out from
					// one point in all directions.
					case "env_add_sparks":
						addSparks(new PointF(float.Parse(line[1]), float.Parse(line[2])), int.Parse(line[3]), float.Parse(line[4]), Color.FromArgb(int.Parse(line[5]), int.Parse(line[6]), int.Parse(line[7])));
						break;
					// env_add_fire x y count adds fire particles with a random horizontal speed in
					// [-3, 3) and a downward speed in [0, 3).
					case "env_add_fire":
						int am = int.Parse(line[3]);
						for (int i = 0; i < am; i++)
							fires.Add(new fire(new PointF(float.Parse(line[1]), float.Parse(line[2])), new PointF((float)rnd.NextDouble() * 6 - 3, (float)rnd.NextDouble() * 3)));
						break;
					// env_add_fluid x y count vx vy r g b adds count droplets at one point, all
					// with the same velocity. The flamable variant makes droplets that nearby
					// fires can ignite in fluidLoop.
					case "env_add_fluid":
						int flam = int.Parse(line[3]);
						for (int i = 0; i < flam; i++)
							fluids.Add(new fluid(new PointF(float.Parse(line[1]), float.Parse(line[2])), new PointF(float.Parse(line[4]), float.Parse(line[5])), Color.FromArgb(int.Parse(line[6]), int.Parse(line[7]), int.Parse(line[8])), false));
						break;
					case "env_add_flamable_fluid":
						int flam2 = int.Parse(line[3]);
						for (int i = 0; i < flam2; i++)
							fluids.Add(new fluid(new PointF(float.Parse(line[1]), float.Parse(line[2])), new PointF(float.Parse(line[4]), float.Parse(line[5])), Color.FromArgb(int.Parse(line[6]), int.Parse(line[7]), int.Parse(line[8])), true));
						break;
					case "set_no_draw":
						noDraw = funcs.boolParse(line[1]);
						break;
					case "set_512mode":
						funcs.use512textureLimit = funcs.boolParse(line[1]);
						break;
					case "set_16bitmode":
						funcs.use16bitTextureLimit = funcs.boolParse(line[1]);
						break;
					case "set_no_bg":
						noBGDraw = funcs.boolParse(line[1]);
						break;
					case "set_show_menu":
						showMenu = funcs.boolParse(line[1]);
						break;
					case "set_debug_draws":
						debugDraws = funcs.boolParse(line[1]);
						break;
					case "set_use_opengl":
						useGL = funcs.boolParse(line[1]);
						break;
					// map_key KEY cmd binds a key name such as F1 to a command that
					// MainFormKeyDown runs. Unless this line began with no_varify, placeholders in
					// cmd have already been expanded.
					case "map_key":
						if (keyMaps.ContainsKey(line[1]))
							keyMaps[line[1]] = s.Substring(9 + line[1].Length);
						else
							keyMaps.Add(line[1], s.Substring(9 + line[1].Length));
						break;
					case "unmap_key":
						if (keyMaps.ContainsKey(line[1]))
							keyMaps.Remove(line[1]);
						break;
					// Turning editor mode on switches to GDI drawing, re-runs init, removes
					// gravity and shows boundary lines so mouse clicks can draw new ones. Turning
					// it off restores gravity 0.6 but leaves the drawing mode unchanged.
					case "editor_mode":
						if (funcs.boolParse(line[1])) {
							useGL = false;
							init();
							envGravity = 0;
							editorMode = true;
							debugDraws = true;
						} else {
							envGravity = 0.6f;
							editorMode = false;
							debugDraws = false;
						}
						break;
					// Writes every boundary as a line command after a load_file header. Names,
					// angles and triggers are not written.
					case "save_lines":
						StreamWriter sw = new StreamWriter(line[1]);
						sw.WriteLine("load_file data/loads/normal.txt");
						sw.WriteLine("// lines");
						foreach (Boundry bo in boundries)
							sw.WriteLine("line " + bo.type + " " + bo.p1.X + " " + bo.p1.Y + " " + bo.p2.X + " " + bo.p2.Y);
						sw.Close();
						sw.Dispose();
						break;
					// Named points and strings become available to varify as p[name] and s[name].
					case "set_point":
						if (points.ContainsKey(line[1]))
							points[line[1]] = new PointF(float.Parse(line[2]), float.Parse(line[3]));
						else
							points.Add(line[1], new PointF(float.Parse(line[2]), float.Parse(line[3])));
						break;
					case "set_string":
						if (strings.ContainsKey(line[1]))
							strings[line[1]] = s.Substring(12 + line[1].Length);
						else
							strings.Add(line[1], s.Substring(12 + line[1].Length));
						break;
					case "close":
						Close();
						break;
					// The sound names must exist. Play commands are skipped while sound is off.
					case "sound_play":
						if (sound)
							sounds[line[1]].Play();
						break;
					case "sound_play_loop":
						if (sound)
							sounds[line[1]].PlayLooping();
						break;
					case "sound_stop":
						sounds[line[1]].Stop();
						break;
					case "rem_sound":
						sounds.Remove(line[1]);
						break;
					case "set_sound_loc":
						sounds[line[1]].SoundLocation = s.Substring(15 + line[1].Length);
						break;
				}
			}
		}
		/// <summary>
		/// Splits at the first space and passes the first word and the remainder to plugs.exec, so
		/// the text must contain a space.
		/// </summary>
		public void call(string s) {
			plugs.exec(s.Substring(0, s.IndexOf(' ')), s.Substring(s.IndexOf(' ') + 1));
		}
		/// <summary>
		/// Answers queries by printing lines into the console history.
		/// </summary>
		public void req(string s) {
			string[] line = s.Split(' ');
			switch (line[0]) {
				case "body_info":
					con.addHistory("body " + line[1] + " at " + getBody(line[1]).loc.ToString());
					break;
				case "body_list":
					foreach (body b in bodies)
						if (b.name != "")
							con.addHistory(b.name);
					break;
				case "obj_info":
					con.addHistory("obj " + line[1] + " Point0 at " + getObj(line[1]).points[0].ToString());
					break;
				case "obj_list":
					foreach (obj o in objs)
						if (o.name != "")
							con.addHistory(o.name);
					break;
				case "script_lines":
					string[] lines = getScript(line[1]).lines;
					for (int i = 0; i < lines.Length; i++) {
						con.addHistory(lines[i]);
					}
					break;
			}
		}
		/// <summary>
		/// Shifts a line by the given offset. For a solid line (type 0) it first carries every body
		/// whose two foot probes both touch the line, moving the body as well unless the moved
		/// position would collide. Bodies are tested against the line before it moves; with state
		/// rectangles, the probes already include the offset.
		/// </summary>
		public void moveBoundry(Boundry b, float offsetX, float offsetY) {
			if (b.type == 0) {
				foreach (body bdy in bodies) {
					bool right = false, left = false;
					// Without state rectangles, each foot probe is a vertical segment placed
					// legInset in from a side, running from 2 below the box bottom up to legLength
					// above it.
					if (!bdy.areas.ContainsKey(bdy.state)) {
						if (checkContact(b.p1, b.p2, new PointF(bdy.loc.X + bdy.legInset, bdy.loc.Y + bdy.size.Height + 2), new PointF(bdy.loc.X + bdy.legInset, bdy.loc.Y + bdy.size.Height - bdy.legLength)))
							left = true;
						if (checkContact(b.p1, b.p2, new PointF(bdy.loc.X + bdy.size.Width - bdy.legInset, bdy.loc.Y + bdy.size.Height + 2), new PointF(bdy.loc.X + bdy.size.Width - bdy.legInset, bdy.loc.Y + bdy.size.Height - bdy.legLength)))
							right = true;
					}
					else {
						RectangleF r = bdy.areas[bdy.state].rects[0];
						if (checkContact(b.p1, b.p2, new PointF(bdy.loc.X + r.X + offsetX, bdy.loc.Y + r.Y + r.Height + offsetY - bdy.legLength), new PointF(bdy.loc.X + r.X + offsetX, bdy.loc.Y + r.Y + r.Height + offsetY + 2)))
							left = true;
						if (checkContact(b.p1, b.p2, new PointF(bdy.loc.X + r.X + r.Width + offsetX, bdy.loc.Y + r.Y + r.Height + offsetY - bdy.legLength), new PointF(bdy.loc.X + r.X + r.Width + offsetX, bdy.loc.Y + r.Y + r.Height + offsetY + 2)))
							right = true;
					}
					if (left && right) {
						if (!bodyCollides(bdy, offsetX, offsetY)) {
							bdy.loc.X += offsetX;
							bdy.loc.Y += offsetY;
						}
					}
				}
			}
			b.p1.X += offsetX;
			b.p1.Y += offsetY;
			b.p2.X += offsetX;
			b.p2.Y += offsetY;
		}
		/// <summary>
		/// Linear search that returns the first body with that name, or null.
		/// </summary>
		public body getBody(string name) {
			for (int i = 0; i < bodies.Count; i++) {
				if (bodies[i].name == name) { 
					return bodies[i];
				}
			}
			return null;
		}
		/// <summary>
		/// The same first-match search as getBody, for objects.
		/// </summary>
		public obj getObj(string name) {
			for (int i = 0; i < objs.Count; i++) { 
				if (objs[i].name == name) { 
					return objs[i];
				}
			}
			return null;
		}
		public Boundry getBoundry(string name) {
			for (int i = 0; i < boundries.Count; i++) { 
				if (boundries[i].name == name) { 
					return boundries[i];
				}
			}
			return null;		
		}
		public script getScript(string name) {
			for (int i = 0; i < scripts.Count; i++) {
				if (scripts[i].name == name)
					return scripts[i];
			}
			return null;
		}
		/// <summary>
		/// *preloaded;NAME returns the animg registered by a named animg line. It is the same
		/// instance, so all its users share one runTime. Any other spec builds a new animation.
		/// </summary>
		public animg newAnimg(string s) {
			if (s.StartsWith("*preloaded;"))
				return animgs[s.Substring(11)];
			else
				return new animg(s);
		}
		/// <summary>
		/// Advances every object's animation and each body's current animation by one tick. Each
		/// body needs an animg for its fullState, or the lookup throws.
		/// </summary>
		public void incAll() {
			foreach (obj o in objs)
				o.img.inc();
			foreach (body b in bodies)
				b.animgs[b.fullState()].inc();
		}
		/// <summary>
		/// Draws one frame in layers: background objects, bodies, foreground objects, particles as
		/// points, optional debug lines, then screen-space overlays. Each world layer resets the
		/// modelview and translates so the player's centre lands at (300, 200), the middle of the
		/// 600x400 view.
		/// </summary>
		public void GLDraw() {
			//Clear the screen before (re)drawing
			this.Text = colls.ToString();
			colls = 0;
			float envX = 0, envY = 0;
			// envX and envY form one random shake offset in [-envShake/2, envShake/2), shared by
			// the bodies, the foreground and the particles.
			if (envShake > 0) {
				envX = (envShake * ((float)rnd.NextDouble() - 0.5f));
				envY = (envShake * ((float)rnd.NextDouble() - 0.5f));
			}
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			
			Gl.glMatrixMode(Gl.GL_MODELVIEW);	
			Gl.glLoadIdentity();
			
			Gl.glTranslatef(300 - player.size.Width / 2 - player.loc.X, 200 - player.size.Height / 2 - player.loc.Y, 0);
			// The background layer draws its own fresh random offset, so it jitters independently
			// of the other layers.
			if (envShake > 0)
				Gl.glTranslatef(envShake * ((float)rnd.NextDouble() - 0.5f), envShake * ((float)rnd.NextDouble() - 0.5f), 0);
			foreach (obj o in objs) {
				if (!o.foreGround) {
					if (noBGDraw && o.name == "BG") {
						continue;
					}
					// Corners are sent in the order getPoints builds them (top-left, top-right,
					// bottom-right, bottom-left), so a rotated object's quad keeps its image
					// mapping.
					Gl.glBindTexture(Gl.GL_TEXTURE_2D, o.img.curImgGL()[0]);

					//Draw a textured quad
					Gl.glBegin(Gl.GL_QUADS);
					PointF[] points = o.points;
					Gl.glColor4f(1, 1, 1, 1);
					Gl.glTexCoord2f(0, 0); Gl.glVertex2f(points[0].X, points[0].Y);
					Gl.glTexCoord2f(1, 0); Gl.glVertex2f(points[1].X, points[1].Y);
					Gl.glTexCoord2f(1, 1); Gl.glVertex2f(points[2].X, points[2].Y);
					Gl.glTexCoord2f(0, 1); Gl.glVertex2f(points[3].X, points[3].Y);
					Gl.glEnd();
				}
			}
			Gl.glLoadIdentity();
			
			Gl.glTranslatef(300 - player.size.Width / 2 - player.loc.X, 200 - player.size.Height / 2 - player.loc.Y, 0);
			if (envShake > 0)
				Gl.glTranslatef(envX, envY, 0);
			foreach (body b in bodies) {
				if (b.disabled)
					continue;

				Gl.glBindTexture(Gl.GL_TEXTURE_2D, b.animgs[b.fullState()].curImgGL()[0]);

				Gl.glBegin(Gl.GL_QUADS);
				// flipImg changes only when the horizontal speed is non-zero, so a body that has
				// stopped keeps facing its last direction.
				if (b.vel.X < 0)
					b.flipImg = true;
				else if (b.vel.X > 0)
					b.flipImg = false;
				// Each frame is centred on the body's box: a 40-wide frame on a 20-wide body is
				// drawn from loc.X - 10.
				PointF bLoc = new PointF(b.loc.X - (b.animgs[b.fullState()].curImg().Width - b.size.Width) / 2, b.loc.Y - (b.animgs[b.fullState()].curImg().Height - b.size.Height) / 2);
				float texLeft, texRight;
				// Flipping swaps the left and right texture coordinates instead of altering the
				// image.
				if (b.flipImg) {
					texLeft = 1;
					texRight = 0;
				}
				else{
					
					texLeft = 0;
					texRight = 1;
				}

				//Draw a textured quad
				Gl.glColor4f(1, 1, 1, 1);
				Gl.glTexCoord2f(texLeft, 0); Gl.glVertex2f(bLoc.X, bLoc.Y);
				Gl.glTexCoord2f(texRight, 0); Gl.glVertex2f(bLoc.X + b.animgs[b.fullState()].curImg().Width, bLoc.Y);
				Gl.glTexCoord2f(texRight, 1); Gl.glVertex2f(bLoc.X + b.animgs[b.fullState()].curImg().Width, bLoc.Y + b.animgs[b.fullState()].curImg().Height);
				Gl.glTexCoord2f(texLeft, 1); Gl.glVertex2f(bLoc.X, bLoc.Y + b.animgs[b.fullState()].curImg().Height);
				Gl.glEnd();
			}
			Gl.glLoadIdentity();
			Gl.glTranslatef(300 - player.size.Width / 2 - player.loc.X, 200 - player.size.Height / 2 - player.loc.Y, 0);
			if (envShake > 0)
				Gl.glTranslatef(envX, envY, 0);
			foreach (obj o in objs) {
				if (o.foreGround) {
					Gl.glBindTexture(Gl.GL_TEXTURE_2D, o.img.curImgGL()[0]);

					//Draw a textured quad
					Gl.glBegin(Gl.GL_QUADS);
					PointF[] points = o.points;
					Gl.glColor4f(1, 1, 1, 1);
					Gl.glTexCoord2f(0, 0); Gl.glVertex2f(points[0].X, points[0].Y);
					Gl.glTexCoord2f(1, 0); Gl.glVertex2f(points[1].X, points[1].Y);
					Gl.glTexCoord2f(1, 1); Gl.glVertex2f(points[2].X, points[2].Y);
					Gl.glTexCoord2f(0, 1); Gl.glVertex2f(points[3].X, points[3].Y);
					Gl.glEnd();
				}
			}
			// Texturing is turned off for the particle points so their own colours show.
			Gl.glDisable(Gl.GL_TEXTURE_2D);
			Gl.glBegin(Gl.GL_POINTS);
			foreach (dust d in dusts) {
				Gl.glColor4f(d.colour.R / 255f, d.colour.G / 255f, d.colour.B / 255f, d.colour.A / 255f);
				Gl.glVertex2f(d.loc.X, d.loc.Y);
			}
			
			foreach (fire f in fires) {
				Gl.glColor4f(f.colour.R / 255f, f.colour.G / 255f, f.colour.B / 255f, f.colour.A / 255f);
				Gl.glVertex2f(f.loc.X, f.loc.Y);
			}
			foreach (fluid f in fluids) {
				Gl.glColor4f(f.colour.R / 255f, f.colour.G / 255f, f.colour.B / 255f, f.colour.A / 255f);
				Gl.glVertex2f(f.loc.X, f.loc.Y);
			}
			Gl.glEnd();
			// The debug view colours lines by type: 0 solid yellow, 1 deadly red, 2 goal green, 3
			// planar cyan, and anything else magenta. The player's two foot probes are drawn as
			// well.
			if (debugDraws) {
				Gl.glBegin(Gl.GL_LINES);
				Gl.glLineWidth(1);

				foreach (Boundry b in boundries) {
					if (b.type == 0)
						Gl.glColor3f(1, 1, 0);
					else if (b.type == 1)
						Gl.glColor3f(1, 0, 0);
					else if (b.type == 2)
						Gl.glColor3f(0, 1, 0);
					else if (b.type == 3)
						Gl.glColor3f(0, 1, 1);
					else
						Gl.glColor3f(1, 0, 1);
					Gl.glVertex2f(b.p1.X, b.p1.Y);
					Gl.glVertex2f(b.p2.X, b.p2.Y);
				}
				Gl.glVertex2d(player.loc.X + player.size.Width, player.loc.Y + player.size.Height + 2);
				Gl.glVertex2d(player.loc.X + player.size.Width, player.loc.Y + player.size.Height - player.legLength);
				Gl.glVertex2d(player.loc.X, player.loc.Y + player.size.Height + 2);
				Gl.glVertex2d(player.loc.X, player.loc.Y + player.size.Height - player.legLength);
				Gl.glEnd();
				if (player.onGround)
					this.Text = "On Ground";
				else
					this.Text = "!On Ground";
				// Divides frames by whole seconds plus one: 600 frames after 9.5 s gives 600 / 10
				// = 60.
				this.Text += " [" + player.vel.X + " " + player.vel.Y + "] at " + (frameCount / (fpsWatch.ElapsedMilliseconds / 1000 + 1)) + " fps";
			}
			// A screen-space white overlay whose alpha drops by 5 on each drawn frame, so 150
			// fades out in 30 frames.
			if (brightness > 0) {
				Gl.glLoadIdentity();
				Gl.glBegin(Gl.GL_QUADS);
				Gl.glColor4f(1, 1, 1, brightness / 255f);

				Gl.glVertex2f(0, 0);
				Gl.glVertex2f(0, 400);
				Gl.glVertex2f(600, 400);
				Gl.glVertex2f(600, 0);
				Gl.glEnd();	
				brightness -= 5;
			}
			// Adds a translucent red wash while the player is dead.
			if (player.dead) {
				Gl.glLoadIdentity();
				Gl.glBegin(Gl.GL_QUADS);
				Gl.glColor4f(1, 0, 0, 0.2f);

				Gl.glVertex2f(0, 0);
				Gl.glVertex2f(0, 400);
				Gl.glVertex2f(600, 400);
				Gl.glVertex2f(600, 0);
				Gl.glEnd();	
			}
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			
			if (showMenu) {
				Gl.glLoadIdentity();
				Gl.glBindTexture(Gl.GL_TEXTURE_2D, renders["title"][0]);
				
				//Draw a textured quad
				Gl.glBegin(Gl.GL_QUADS);
				Gl.glColor4f(1, 1, 1, 1);
				Gl.glTexCoord2f(0, 0); Gl.glVertex2f(100, 50);
				Gl.glTexCoord2f(1, 0); Gl.glVertex2f(500, 50);
				Gl.glTexCoord2f(1, 1); Gl.glVertex2f(500, 150);
				Gl.glTexCoord2f(0, 1); Gl.glVertex2f(100, 150);
				Gl.glEnd();
			}
			// The alias texture exists only after a level_alias line has run.
			if (showMenu && renders.ContainsKey("alias")) {
				Gl.glBindTexture(Gl.GL_TEXTURE_2D, renders["alias"][0]);
				Gl.glLoadIdentity();
				
				//Draw a textured quad
				Gl.glBegin(Gl.GL_QUADS);
				Gl.glColor4f(1, 1, 1, 1);
				Gl.glTexCoord2f(0, 0); Gl.glVertex2f(150, 200);
				Gl.glTexCoord2f(1, 0); Gl.glVertex2f(450, 200);
				Gl.glTexCoord2f(1, 1); Gl.glVertex2f(450, 250);
				Gl.glTexCoord2f(0, 1); Gl.glVertex2f(150, 250);
				Gl.glEnd();
			}
			if (loading) {
				Gl.glLoadIdentity();
				Gl.glBindTexture(Gl.GL_TEXTURE_2D, renders["loading"][0]);
				
				//Draw a textured quad
				Gl.glBegin(Gl.GL_QUADS);
				Gl.glColor4f(1, 1, 1, 1);
				Gl.glTexCoord2f(0, 0); Gl.glVertex2f(420, 320);
				Gl.glTexCoord2f(1, 0); Gl.glVertex2f(420 + 100, 320);
				Gl.glTexCoord2f(1, 1); Gl.glVertex2f(520, 350);
				Gl.glTexCoord2f(0, 1); Gl.glVertex2f(420, 350);
				Gl.glEnd();
			}
			// The injury label takes the place of the warning label. Both pulse with warningGlow,
			// which tick sets.
			if (player.dead) {
				Gl.glLoadIdentity();
				Gl.glBindTexture(Gl.GL_TEXTURE_2D, renders["injury"][0]);
				
				//Draw a textured quad
				Gl.glBegin(Gl.GL_QUADS);
				Gl.glColor4f(1, 1, 1, warningGlow);
				Gl.glTexCoord2f(0, 0); Gl.glVertex2f(80, 320);
				Gl.glTexCoord2f(1, 0); Gl.glVertex2f(180, 320);
				Gl.glTexCoord2f(1, 1); Gl.glVertex2f(180, 350);
				Gl.glTexCoord2f(0, 1); Gl.glVertex2f(80, 350);
				Gl.glEnd();
			}
			else if (warning || envShake > 2 || player.burning) {
				// The warning label shows for a fast fall, a shake stronger than 2, or a burning
				// player.
				Gl.glLoadIdentity();
				Gl.glBindTexture(Gl.GL_TEXTURE_2D, renders["warning"][0]);
				
				//Draw a textured quad
				Gl.glBegin(Gl.GL_QUADS);
				Gl.glColor4f(1, 1, 1, warningGlow);
				Gl.glTexCoord2f(0, 0); Gl.glVertex2f(80, 320);
				Gl.glTexCoord2f(1, 0); Gl.glVertex2f(180, 320);
				Gl.glTexCoord2f(1, 1); Gl.glVertex2f(180, 350);
				Gl.glTexCoord2f(0, 1); Gl.glVertex2f(80, 350);
				Gl.glEnd();
			}
			Gl.glDisable(Gl.GL_TEXTURE_2D);
			// Swaps the double-buffered GLUT window so the finished frame appears.
			Glut.glutPostRedisplay();
			Glut.glutSwapBuffers();
		}
		/// <summary>
		/// frameCount is counted on every call, even when noDraw skips drawing, so the fps readout
		/// counts ticks. With GDI and the paint override on, Refresh raises Paint, and
		/// MainFormPaint calls gdiDraw with the event's Graphics.
		/// </summary>
		public void draw() {
			frameCount++;
			if (noDraw)
				return;
			if (useGL)
				GLDraw();
			else {
				if (gdiPaintOverride)
					this.Refresh();
				else
					gdiDraw();
            }
		}
		/// <summary>
		/// A GDI+ version of the same layers, drawing to g, which is either the offscreen bitmap or
		/// the Paint event's Graphics. It draws no menu, loading or warning text.
		/// </summary>
		public void gdiDraw() {
			float envX = 0, envY = 0;
			if (envShake > 0) {
				envX = (((float)rnd.NextDouble() - 0.5f) * envShake);
				envY = (((float)rnd.NextDouble() - 0.5f) * envShake);
			}
			g.Clear(Color.Black);
			g.TranslateTransform(300 - player.size.Width / 2 - player.loc.X, 200 - player.size.Height / 2 - player.loc.Y);
			if (envShake > 0)
				g.TranslateTransform(envX, envY);
			// DrawImage with three points maps the image's top-left, top-right and bottom-left
			// corners to those points, so rotated objects draw as parallelograms that match their
			// quads.
			foreach (obj obj in objs) {
				if (!obj.foreGround)
					if (!noBGDraw || !(obj.name == "BG"))
						g.DrawImage(obj.img.curImg(), new PointF[]{
							            obj.points[0],
							            obj.points[1],
							            obj.points[3]});
			}
			g.ResetTransform();
			g.TranslateTransform(300 - player.size.Width / 2 - player.loc.X, 200 - player.size.Height / 2 - player.loc.Y);
			if (envShake > 0)
				g.TranslateTransform(envX, envY);
			foreach (body b in bodies) {
				// The frame is cloned so that flipping does not alter the shared animation image;
				// the clone is disposed after drawing.
				Image i = (Image)b.animgs[b.fullState()].curImg().Clone();
				if (b.vel.X < 0)
					b.flipImg = true;
				else if (b.vel.X > 0)
					b.flipImg = false;
				if (b.flipImg)
					i.RotateFlip(RotateFlipType.RotateNoneFlipX);
				PointF loc = new PointF(b.loc.X - (i.Width - b.size.Width) / 2, b.loc.Y - (i.Height - b.size.Height) / 2);
				g.DrawImage(i, loc);
				i.Dispose();
			}
			if (debugDraws) {
				foreach (Boundry b in boundries) {
					if (b.type == 0)
						g.DrawLine(Pens.Yellow, b.p1, b.p2);
					else if (b.type == 1)
						g.DrawLine(Pens.Red, b.p1, b.p2);
					else if (b.type == 2)
						g.DrawLine(Pens.Green, b.p1, b.p2);
					else if (b.type == 3)
						g.DrawLine(Pens.Aqua, b.p1, b.p2);
					else if (b.type == 4)
						g.DrawLine(Pens.Purple, b.p1, b.p2);
				}
				if (player.onGround)
					this.Text = "On Ground";
				else
					this.Text = "!On Ground";
				this.Text += " [" + player.vel.X + " " + player.vel.Y + "] at " + (frameCount / (fpsWatch.ElapsedMilliseconds / 1000 + 1)) + " fps";
			}
			g.ResetTransform();
			g.TranslateTransform(300 - player.size.Width / 2 - player.loc.X, 200 - player.size.Height / 2 - player.loc.Y);
			if (envShake > 0)
				g.TranslateTransform(envX, envY);
			foreach (obj obj in objs) {
				if (obj.foreGround)
					g.DrawImage(obj.img.curImg(), new PointF[]{
							            obj.points[0],
							            obj.points[1],
							            obj.points[3]});
			}
			g.ResetTransform();
			g.TranslateTransform(300 - player.size.Width / 2 - player.loc.X, 200 - player.size.Height / 2 - player.loc.Y);
			if (envShake > 0)
				g.TranslateTransform(envX, envY);
			// Each particle is a 2x2 ellipse centred on its location.
			foreach (dust d in dusts)
				using (SolidBrush brush = new SolidBrush(d.colour))
					g.FillEllipse(brush, d.loc.X - 1, d.loc.Y - 1, 2, 2);
			foreach (fire f in fires)
				using (SolidBrush brush = new SolidBrush(f.colour))
					g.FillEllipse(brush, f.loc.X - 1, f.loc.Y - 1, 2, 2);
			foreach (fluid f in fluids)
				using (SolidBrush brush = new SolidBrush(f.colour))
					g.FillEllipse(brush, f.loc.X - 1, f.loc.Y - 1, 2, 2);
			g.ResetTransform();
			if (player.dead)
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(100, 255, 0, 0)))
					g.FillRectangle(brush, 0, 0, 600, 400);
			if (brightness > 0) {
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(brightness, 255, 255, 255)))
					g.FillRectangle(brush, 0, 0, 600, 400);
				brightness -= 5;
			}
			// Without the paint override the frame sits in the background bitmap, and Refresh
			// makes the form show it.
			if (!gdiPaintOverride)
				this.Refresh();
		}
		/// <summary>
		/// Sets the slope sub-state from which foot probes touch solid ground. If only the right
		/// foot touches, a body facing left (moving left, or standing still with flipImg set) gets
		/// leftslope, and otherwise rightslope; the left-foot case is mirrored. Both feet or
		/// neither gives an empty sub-state, and fullState then falls back to the plain state.
		/// </summary>
		public void figureSubState(body b, float offsetX, float offsetY) {
			bool closeLeft = false, closeRight = false;
			if (!b.areas.ContainsKey(b.state)) {
				foreach (Boundry bd in boundries) {
					if (bd.type == 0) {
						if (checkContact(bd.p1, bd.p2, new PointF(b.loc.X + b.legInset, b.loc.Y + b.size.Height + 2), new PointF(b.loc.X + b.legInset, b.loc.Y + b.size.Height - b.legLength))) {
							closeLeft = true;
							// The scan stops as soon as both feet have found ground.
							if (closeRight)
								break;
						}
						if (checkContact(bd.p1, bd.p2, new PointF(b.loc.X + b.size.Width - b.legInset, b.loc.Y + b.size.Height + 2), new PointF(b.loc.X + b.size.Width - b.legInset, b.loc.Y + b.size.Height - b.legLength))) {
							closeRight = true;
							if (closeLeft)
								break;
						}
					}
				}
			}
			else {
				// With state rectangles, the feet are the bottom corners of the first rectangle,
				// and each probe runs from legLength above to 2 below that corner.
				RectangleF r = b.areas[b.state].rects[0];
				foreach (Boundry bd in boundries) {
					if (bd.type == 0) {
						if (checkContact(bd.p1, bd.p2, new PointF(b.loc.X + r.X + offsetX, b.loc.Y + r.Y + r.Height + offsetY - b.legLength), new PointF(b.loc.X + r.X + offsetX, b.loc.Y + r.Y + r.Height + offsetY + 2))) {
							closeLeft = true;
							if (closeRight)
								break;
						}
						if (checkContact(bd.p1, bd.p2, new PointF(b.loc.X + r.X + r.Width + offsetX, b.loc.Y + r.Y + r.Height + offsetY - b.legLength), new PointF(b.loc.X + r.X + r.Width + offsetX, b.loc.Y + r.Y + r.Height + offsetY + 2))) {
							closeRight = true;
							if (closeLeft)
								break;
						}
					}
				}
			}
			if (!closeLeft && closeRight) {
				if (b.vel.X < 0 || (b.vel.X == 0 && b.flipImg))
					b.subState = "leftslope";
				else
					b.subState = "rightslope";
			}
			else if (closeLeft && !closeRight) {
				if (b.vel.X < 0 || (b.vel.X == 0 && b.flipImg))
					b.subState = "rightslope";
				else
					b.subState = "leftslope";
			}
			else
				b.subState = "";
		}
		/// <summary>
		/// Fills ignoreLines with the solid lines, other than the body's own, that already cut the
		/// body's outline at loc, and always returns false. The outline is the same seven segments
		/// that collides tests, so a line listed here is skipped by collides and bodyCollides until
		/// the list is rebuilt.
		/// </summary>
		public bool ignores(PointF loc, SizeF size, float legLength, body bdy) {
			foreach (Boundry b in boundries) {
				if (b.type == 0 && !bdy.containsLine(b)) {
					if (checkContact(b.p1, b.p2, loc, new PointF(loc.X, loc.Y + size.Height - legLength)))
						ignoreLines.Add(b);
					else if (checkContact(b.p1, b.p2, loc, new PointF(loc.X + size.Width, loc.Y)))
						ignoreLines.Add(b);
					else if (checkContact(b.p1, b.p2, new PointF(loc.X + size.Width / 2, loc.Y + size.Height), new PointF(loc.X, loc.Y + size.Height - legLength)))
						ignoreLines.Add(b);
					else if (checkContact(b.p1, b.p2, new PointF(loc.X + size.Width / 2, loc.Y + size.Height), new PointF(loc.X + size.Width, loc.Y + size.Height - legLength)))
						ignoreLines.Add(b);
					else if (checkContact(b.p1, b.p2, new PointF(loc.X + size.Width, loc.Y + size.Height - legLength), new PointF(loc.X + size.Width, loc.Y)))
						ignoreLines.Add(b);
					else if (checkContact(b.p1, b.p2, new PointF(loc.X, loc.Y), new PointF(loc.X + size.Width, loc.Y + size.Height - legLength)))
						ignoreLines.Add(b);
					else if (checkContact(b.p1, b.p2, new PointF(loc.X + size.Width, loc.Y), new PointF(loc.X, loc.Y + size.Height - legLength)))
						ignoreLines.Add(b);
				}
			}
			return false;
		}
		/// <summary>
		/// Clears and rebuilds the shared ignoreLines for one body at its position plus the offset.
		/// Because the list is shared, each bodyGo call replaces it for its own body, and tick
		/// calls this again for the player after bodyLoop.
		/// </summary>
		public bool bodyIgnores(body bdy, float offsetX, float offsetY) {
			ignoreLines.Clear();
			if (bdy.areas.ContainsKey(bdy.state)) {
				foreach (Boundry b in boundries) {
					if (b.type == 0 && !bdy.containsLine(b)) {
						foreach (RectangleF r in bdy.areas[bdy.state].rects) {
							PointF topLeft = new PointF(bdy.loc.X + r.X + offsetX, bdy.loc.Y + r.Y + offsetY);
							PointF topRight = new PointF(bdy.loc.X + r.X + r.Width + offsetX, bdy.loc.Y + r.Y + offsetY);
							PointF bottomRight = new PointF(bdy.loc.X + r.X + r.Width + offsetX, bdy.loc.Y + r.Y + r.Height + offsetY - bdy.legLength);
							PointF bottomLeft = new PointF(bdy.loc.X + r.X + offsetX, bdy.loc.Y + r.Y + r.Height + offsetY - bdy.legLength);
							PointF bottom = new PointF(bdy.loc.X + r.X + offsetX + (r.Width / 2), bdy.loc.Y + r.Y + r.Height + offsetY);
							if (checkContact(b.p1, b.p2, topLeft, bottomLeft))
								ignoreLines.Add(b);
							else if (checkContact(b.p1, b.p2, topLeft, topRight))
								ignoreLines.Add(b);
							else if (checkContact(b.p1, b.p2, bottomLeft, bottom))
								ignoreLines.Add(b);
							else if (checkContact(b.p1, b.p2, bottom, bottomRight))
								ignoreLines.Add(b);
							else if (checkContact(b.p1, b.p2, topRight, bottomRight))
								ignoreLines.Add(b);
							else if (checkContact(b.p1, b.p2, topLeft, bottomRight))
								ignoreLines.Add(b);
							else if (checkContact(b.p1, b.p2, topRight, bottomLeft))
								ignoreLines.Add(b);
						}
					}
				}
				return false;
			}
			else
				return ignores(new PointF(bdy.loc.X + offsetX, bdy.loc.Y + offsetY), bdy.size, bdy.legLength, bdy);
		}
		/// <summary>
		/// Returns true when any solid line that the body does not own and that is not in
		/// ignoreLines cuts the outline. The outline has left and right sides and a full-width top
		/// edge, with the sides ending legLength above the bottom; two diagonals meeting at the
		/// bottom centre form a V foot; and two cross diagonals catch lines lying inside the box.
		/// With legLength 0 the V spans the full bottom width; with legLength 5 its ends sit 5
		/// above the bottom corners.
		/// </summary>
		public bool collides(PointF loc, SizeF size, float legLength, body bdy) {
			foreach (Boundry b in boundries) {
				if (b.type == 0 && !bdy.containsLine(b) && !ignoreLines.Contains(b)) {
					if (checkContact(b.p1, b.p2, loc, new PointF(loc.X, loc.Y + size.Height - legLength)))
						return true;
					else if (checkContact(b.p1, b.p2, loc, new PointF(loc.X + size.Width, loc.Y)))
						return true;
					else if (checkContact(b.p1, b.p2, new PointF(loc.X + size.Width / 2, loc.Y + size.Height), new PointF(loc.X, loc.Y + size.Height - legLength)))
						return true;
					else if (checkContact(b.p1, b.p2, new PointF(loc.X + size.Width / 2, loc.Y + size.Height), new PointF(loc.X + size.Width, loc.Y + size.Height - legLength)))
						return true;
					else if (checkContact(b.p1, b.p2, new PointF(loc.X + size.Width, loc.Y + size.Height - legLength), new PointF(loc.X + size.Width, loc.Y)))
						return true;
					else if (checkContact(b.p1, b.p2, new PointF(loc.X, loc.Y), new PointF(loc.X + size.Width, loc.Y + size.Height - legLength)))
						return true;
					else if (checkContact(b.p1, b.p2, new PointF(loc.X + size.Width, loc.Y), new PointF(loc.X, loc.Y + size.Height - legLength)))
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// When the current state has an entry in areas, each of its rectangles, moved by loc plus
		/// the offset, gets the same seven-segment outline; otherwise the size box is used. Callers
		/// pass an offset to ask whether a move would collide before they make it.
		/// </summary>
		public bool bodyCollides(body bdy, float offsetX, float offsetY) {
			if (bdy.areas.ContainsKey(bdy.state)) {
				foreach (Boundry b in boundries) {
					if (b.type == 0 && !bdy.containsLine(b) && !ignoreLines.Contains(b)) {
						foreach (RectangleF r in bdy.areas[bdy.state].rects) {
							PointF topLeft = new PointF(bdy.loc.X + r.X + offsetX, bdy.loc.Y + r.Y + offsetY);
							PointF topRight = new PointF(bdy.loc.X + r.X + r.Width + offsetX, bdy.loc.Y + r.Y + offsetY);
							PointF bottomRight = new PointF(bdy.loc.X + r.X + r.Width + offsetX, bdy.loc.Y + r.Y + r.Height + offsetY - bdy.legLength);
							PointF bottomLeft = new PointF(bdy.loc.X + r.X + offsetX, bdy.loc.Y + r.Y + r.Height + offsetY - bdy.legLength);
							PointF bottom = new PointF(bdy.loc.X + r.X + offsetX + (r.Width / 2), bdy.loc.Y + r.Y + r.Height + offsetY);
							if (checkContact(b.p1, b.p2, topLeft, bottomLeft))
								return true;
							else if (checkContact(b.p1, b.p2, topLeft, topRight))
								return true;
							else if (checkContact(b.p1, b.p2, bottomLeft, bottom))
								return true;
							else if (checkContact(b.p1, b.p2, bottom, bottomRight))
								return true;
							else if (checkContact(b.p1, b.p2, topRight, bottomRight))
								return true;
							else if (checkContact(b.p1, b.p2, topLeft, bottomRight))
								return true;
							else if (checkContact(b.p1, b.p2, topRight, bottomLeft))
								return true;
						}
					}
				}
				return false;
			}
			else
				return collides(new PointF(bdy.loc.X + offsetX, bdy.loc.Y + offsetY), bdy.size, bdy.legLength, bdy);
		}
		/// <summary>
		/// Returns the type of the first deadly (1) or goal (2) line that cuts the full box, tested
		/// with four sides and both diagonals and no leg inset, or -1 if none does. dieOnly limits
		/// the search to type 1.
		/// </summary>
		public int other(PointF loc, SizeF size, bool dieOnly, body bdy) {
			foreach (Boundry b in boundries) {
				if ((b.type == 1 || (!dieOnly && b.type == 2)) && !bdy.containsLine(b)) {
					if (checkContact(b.p1, b.p2, loc, new PointF(loc.X, loc.Y + size.Height)))
						return b.type;
					else if (checkContact(b.p1, b.p2, loc, new PointF(loc.X + size.Width, loc.Y)))
						return b.type;
					else if (checkContact(b.p1, b.p2, new PointF(loc.X + size.Width, loc.Y + size.Height), new PointF(loc.X, loc.Y + size.Height)))
						return b.type;
					else if (checkContact(b.p1, b.p2, new PointF(loc.X + size.Width, loc.Y + size.Height), new PointF(loc.X + size.Width, loc.Y)))
						return b.type;
					else if (checkContact(b.p1, b.p2, new PointF(loc.X, loc.Y), new PointF(loc.X + size.Width, loc.Y + size.Height)))
						return b.type;
					else if (checkContact(b.p1, b.p2, new PointF(loc.X + size.Width, loc.Y), new PointF(loc.X, loc.Y + size.Height)))
						return b.type;
				}
			}
			return -1;
		}
		/// <summary>
		/// The rectangle version of other. The first touching line in boundries order wins,
		/// whichever rectangle it touches.
		/// </summary>
		public int bodyOther(body bdy, float offsetX, float offsetY, bool dieOnly) {
			if (bdy.areas.ContainsKey(bdy.state)) {
				foreach (Boundry b in boundries) {
					if ((b.type == 1 || (!dieOnly && b.type == 2)) && !bdy.containsLine(b)) {
						foreach (RectangleF r in bdy.areas[bdy.state].rects) {
							PointF topLeft = new PointF(bdy.loc.X + r.X + offsetX, bdy.loc.Y + r.Y + offsetY);
							PointF topRight = new PointF(bdy.loc.X + r.X + r.Width + offsetX, bdy.loc.Y + r.Y + offsetY);
							PointF bottomRight = new PointF(bdy.loc.X + r.X + r.Width + offsetX, bdy.loc.Y + r.Y + r.Height + offsetY);
							PointF bottomLeft = new PointF(bdy.loc.X + r.X + offsetX, bdy.loc.Y + r.Y + r.Height + offsetY);
							if (checkContact(b.p1, b.p2, topLeft, bottomLeft))
								return b.type;
							else if (checkContact(b.p1, b.p2, topLeft, topRight))
								return b.type;
							else if (checkContact(b.p1, b.p2, bottomLeft, bottomRight))
								return b.type;
							else if (checkContact(b.p1, b.p2, topRight, bottomRight))
								return b.type;
							else if (checkContact(b.p1, b.p2, topLeft, bottomRight))
								return b.type;
							else if (checkContact(b.p1, b.p2, topRight, bottomLeft))
								return b.type;
						}
					}
				}
				return -1;
			}
			else
				return other(new PointF(bdy.loc.X + offsetX, bdy.loc.Y + offsetY), bdy.size, dieOnly, bdy);
		}
		/// <summary>
		/// Collects the trigger commands of touching lines whose invoked flag matches, scanning
		/// from the newest line back. The commands run after the scan, so commands that add or
		/// remove lines do not disturb the loop.
		/// </summary>
		public void trigger(PointF loc, SizeF size, bool invoked, body bdy) {
			List<string> scriptsToInvoke = new List<string>();
			for (int i = boundries.Count - 1; i >= 0; i--) {
				Boundry b = boundries[i];
				if (b.trigger != "" && b.invoked == invoked && !bdy.containsLine(b)) {
					if (checkContact(b.p1, b.p2, loc, new PointF(loc.X, loc.Y + size.Height)))
						scriptsToInvoke.Add(b.trigger);
					else if (checkContact(b.p1, b.p2, loc, new PointF(loc.X + size.Width, loc.Y)))
						scriptsToInvoke.Add(b.trigger);
					else if (checkContact(b.p1, b.p2, new PointF(loc.X + size.Width, loc.Y + size.Height), new PointF(loc.X, loc.Y + size.Height)))
						scriptsToInvoke.Add(b.trigger);
					else if (checkContact(b.p1, b.p2, new PointF(loc.X + size.Width, loc.Y + size.Height), new PointF(loc.X + size.Width, loc.Y)))
						scriptsToInvoke.Add(b.trigger);
					else if (checkContact(b.p1, b.p2, new PointF(loc.X, loc.Y), new PointF(loc.X + size.Width, loc.Y + size.Height)))
						scriptsToInvoke.Add(b.trigger);
					else if (checkContact(b.p1, b.p2, new PointF(loc.X + size.Width, loc.Y), new PointF(loc.X, loc.Y + size.Height)))
						scriptsToInvoke.Add(b.trigger);
				}
			}
			for (int i = 0; i < scriptsToInvoke.Count; i++)
				exec(scriptsToInvoke[i]);
		}
		/// <summary>
		/// The rectangle version of trigger. A line that touches two rectangles is listed once per
		/// rectangle, so its command runs twice.
		/// </summary>
		public void bodyTrigger(body bdy, float offsetX, float offsetY, bool invoked) {
			if (bdy.areas.ContainsKey(bdy.state)) {
				List<string> scriptsToInvoke = new List<string>();
				for (int i = boundries.Count - 1; i >= 0; i--) {
					Boundry b = boundries[i];
					if (b.trigger != "" && b.invoked == invoked && !bdy.containsLine(b)) {
						foreach (RectangleF r in bdy.areas[bdy.state].rects) {
							PointF topLeft = new PointF(bdy.loc.X + r.X + offsetX, bdy.loc.Y + r.Y + offsetY);
							PointF topRight = new PointF(bdy.loc.X + r.X + r.Width + offsetX, bdy.loc.Y + r.Y + offsetY);
							PointF bottomRight = new PointF(bdy.loc.X + r.X + r.Width + offsetX, bdy.loc.Y + r.Y + r.Height + offsetY);
							PointF bottomLeft = new PointF(bdy.loc.X + r.X + offsetX, bdy.loc.Y + r.Y + r.Height + offsetY);
							if (checkContact(b.p1, b.p2, topLeft, bottomLeft))
								scriptsToInvoke.Add(b.trigger);
							else if (checkContact(b.p1, b.p2, topLeft, topRight))
								scriptsToInvoke.Add(b.trigger);
							else if (checkContact(b.p1, b.p2, bottomLeft, bottomRight))
								scriptsToInvoke.Add(b.trigger);
							else if (checkContact(b.p1, b.p2, topRight, bottomRight))
								scriptsToInvoke.Add(b.trigger);
							else if (checkContact(b.p1, b.p2, topLeft, bottomRight))
								scriptsToInvoke.Add(b.trigger);
							else if (checkContact(b.p1, b.p2, topRight, bottomLeft))
								scriptsToInvoke.Add(b.trigger);
						}
					}
				}
				for (int i = 0; i < scriptsToInvoke.Count; i++)
					exec(scriptsToInvoke[i]);
			}
			else
				trigger(new PointF(bdy.loc.X + offsetX, bdy.loc.Y + offsetY), bdy.size, invoked, bdy);
		}
		/// <summary>
		/// Returns the angle of the first type 3 line the box touches, or the current planeAngle
		/// when none does, so tick rotates only when the value differs.
		/// </summary>
		public float planar(PointF loc, SizeF size, body bdy) {
			foreach (Boundry b in boundries) {
				if (b.type == 3 && !bdy.containsLine(b)) {
					if (checkContact(b.p1, b.p2, loc, new PointF(loc.X, loc.Y + size.Height)))
						return b.angle;
					else if (checkContact(b.p1, b.p2, loc, new PointF(loc.X + size.Width, loc.Y)))
						return b.angle;
					else if (checkContact(b.p1, b.p2, new PointF(loc.X + size.Width, loc.Y + size.Height), new PointF(loc.X, loc.Y + size.Height)))
						return b.angle;
					else if (checkContact(b.p1, b.p2, new PointF(loc.X + size.Width, loc.Y + size.Height), new PointF(loc.X + size.Width, loc.Y)))
						return b.angle;
					else if (checkContact(b.p1, b.p2, new PointF(loc.X, loc.Y), new PointF(loc.X + size.Width, loc.Y + size.Height)))
						return b.angle;
					else if (checkContact(b.p1, b.p2, new PointF(loc.X + size.Width, loc.Y), new PointF(loc.X, loc.Y + size.Height)))
						return b.angle;
				}
			}
			return planeAngle;
		}
		public float bodyPlanar(body bdy, float offsetX, float offsetY) {
			if (bdy.areas.ContainsKey(bdy.state)) {
				foreach (Boundry b in boundries) {
					if (b.type == 3 && !bdy.containsLine(b) && !ignoreLines.Contains(b)) {
						foreach (RectangleF r in bdy.areas[bdy.state].rects) {
							PointF topLeft = new PointF(bdy.loc.X + r.X + offsetX, bdy.loc.Y + r.Y + offsetY);
							PointF topRight = new PointF(bdy.loc.X + r.X + r.Width + offsetX, bdy.loc.Y + r.Y + offsetY);
							PointF bottomRight = new PointF(bdy.loc.X + r.X + r.Width + offsetX, bdy.loc.Y + r.Y + r.Height + offsetY);
							PointF bottomLeft = new PointF(bdy.loc.X + r.X + offsetX, bdy.loc.Y + r.Y + r.Height + offsetY);
							if (checkContact(b.p1, b.p2, topLeft, bottomLeft))
								return b.angle;
							else if (checkContact(b.p1, b.p2, topLeft, topRight))
								return b.angle;
							else if (checkContact(b.p1, b.p2, bottomLeft, bottomRight))
								return b.angle;
							else if (checkContact(b.p1, b.p2, topRight, bottomRight))
								return b.angle;
							else if (checkContact(b.p1, b.p2, topLeft, bottomRight))
								return b.angle;
							else if (checkContact(b.p1, b.p2, topRight, bottomLeft))
								return b.angle;
						}
					}
				}
				return planeAngle;
			}
			else
				return planar(new PointF(bdy.loc.X + offsetX, bdy.loc.Y + offsetY), bdy.size, bdy);
		}
		/// <summary>
		/// Returns the direction from a to b in degrees in screen coordinates, where 90 points
		/// down. Vertical and horizontal pairs are answered directly, which avoids dividing by
		/// zero.
		/// </summary>
		public double getAngle(PointF a, PointF b) {
			if (a.X == b.X) {
				if (a.Y < b.Y)
					return 90;
				return 270;
			}
			if (a.Y == b.Y) {
				if (a.X < b.X)
					return 0;
				return 180;
			}
			// For a = (0,0) and b = (-1,1), atan(1 / -1) is -45 and a.X >= b.X adds 180, giving
			// 135. Results lie between -90 and 270, so up-and-right gives -45 rather than 315.
			double retVal = Math.Atan((b.Y - a.Y) / (b.X - a.X)) / Math.PI * 180;
			if (a.X >= b.X)
				retVal += 180;
			if (retVal > 360)
				retVal -= 360;
			return retVal;
		}
		/// <summary>
		/// Tests whether segments a1-a2 and b1-b2 intersect by crossing their lines in
		/// slope-intercept form and checking that the point lies within both segments' x and y
		/// ranges. Every call increments colls for the title readout. For (0,0)-(10,10) against
		/// (0,10)-(10,0): m is 1, e is 0, b is -1 and i is 10, giving x = 5 and y = 5, which is
		/// inside both, so the result is true.
		/// </summary>
		public bool checkContact(PointF a1, PointF a2, PointF b1, PointF b2) {
			colls++;
			float m = 0, b = 0, e = 0, i = 0;
			float x = 0, y = 0;
			// Two vertical segments touch only when they share the same x and one of b's ends lies
			// between a's ends, which shows up as a sign change in the differences.
			if (a1.X == a2.X && b1.X == b2.X) {
				if (a1.X == b1.X) {
					if (Math.Sign(a1.Y - b1.Y) != Math.Sign(a2.Y - b1.Y) || Math.Sign(a1.Y - b2.Y) != Math.Sign(a2.Y - b2.Y))
						return true;
					return false;
				}
			}
			else if (a1.X == a2.X) {
				// When a is vertical, the crossing lies at a's x on b's line.
				b = (b1.Y - b2.Y) / (b1.X - b2.X);
				i = b1.Y - (b * b1.X);
				x = a1.X;
				y = (b * x) + i;
			}
			else if (b1.X == b2.X) {
				// When b is vertical, the crossing lies at b's x on a's line.
				m = (a1.Y - a2.Y) / (a1.X - a2.X);
				e = a1.Y - m * a1.X;
				x = b1.X;
				y = (m * x) + e;
			}
			else {
				m = (a1.Y - a2.Y) / (a1.X - a2.X);
				e = a1.Y - m * a1.X;
				b = (b1.Y - b2.Y) / (b1.X - b2.X);
				i = b1.Y - b * b1.X;
				// In the general case x = (i - e) / (m - b). Parallel non-vertical lines give a
				// non-finite point, which fails the range checks below.
				x = (i - e) / (m - b);
				y = (b * e - m * i) / (b - m);
			}
			// The point must lie within the x and y ranges of both segments. The comparisons
			// include the ends, so a crossing exactly at an end point counts.
			if (((a1.X >= x && a2.X <= x) || (a1.X <= x && a2.X >= x)) &&
				((a1.Y <= y && a2.Y >= y) || (a1.Y >= y && a2.Y <= y)) &&
				((b1.X >= x && b2.X <= x) || (b1.X <= x && b2.X >= x)) &&
				(((b1.Y <= y && b2.Y >= y) || (b1.Y >= y && b2.Y <= y))))
				if (b1.Y <= y && b2.Y >= y || b1.Y >= y && b2.Y <= y)
					return true;
			return false;
		}
		/// <summary>
		/// Changes a body's state and its sounds. A dead body accepts only dead, and a winning body
		/// only win. Setting the current state again does nothing, so the animation is not
		/// restarted on every tick. With sound on, the old state's loop stops, the new state's loop
		/// starts, and the -old and +new one-shots play. The new state's animation restarts at 0,
		/// so the body needs an animg under exactly that name.
		/// </summary>
		public void setBodyState(body b, string state) {
			if (state != b.state)
				if (!b.dead || state == "dead")
					if (!b.win || state == "win") {
						if (sound) {
							if (b.sounds.ContainsKey(b.state))
								b.sounds[b.state].Stop();
							if (b.sounds.ContainsKey(state))
								b.sounds[state].PlayLooping();
							if (b.sounds.ContainsKey("-" + b.state))
								b.sounds["-" + b.state].Play();
							if (b.sounds.ContainsKey("+" + state))
								b.sounds["+" + state].Play();
						}
						b.state = state;
						b.animgs[state].runTime = 0;
					}
		}
		void Timer1Tick(object sender, EventArgs e) {
			tick();
		}
		/// <summary>
		/// One game step, where order matters. Particles, scripts and other bodies update first;
		/// ignoreLines is then rebuilt for the player before the player's own physics, followed by
		/// drawing and any rotation. The player's horizontal and vertical moves are resolved
		/// separately, each shrinking the velocity in 0.5 steps until the move is free.
		/// </summary>
		public void tick() {
			// While any warning applies, warningGlow drops by 0.04 per tick and jumps back to 1
			// once it reaches 0.05, a pulse of about 24 ticks. With no warning it stays at 1.
			if (!warning && !player.dead && envShake <= 2 && !player.burning || warningGlow <= .05f)
				warningGlow = 1;
			else
				warningGlow -= .04f;
			// A downward speed above 45.5 raises the warning.
			if (player.vel.Y > 45.5f)
				warning = true;
			else
				warning = false;
			// Ganzer Teil ist für Update-Aufrufe gedacht
			
			offsetLoop();
			dustLoop();
			fireLoop();
			fluidLoop();
			scriptLoop();
			bodyLoop();
			// bodyLoop left ignoreLines holding the last body's entries, so it is rebuilt for the
			// player here.
			bodyIgnores(player, 0, 0);
			// A burning player sheds 10 fires per tick from random points in each state rectangle,
			// or in its box if the state has none.
			if (player.burning) {
				if (player.areas.ContainsKey(player.state)) {
					foreach (RectangleF r in player.areas[player.state].rects) {
						for (int i = 0; i < 10; i++)
							fires.Add(new fire(new PointF(player.loc.X + r.X + (float)rnd.NextDouble() * r.Width, player.loc.Y + r.Y + (float)rnd.NextDouble() * r.Height), new PointF((float)rnd.NextDouble() * 6 - 3, (float)rnd.NextDouble() * 3)));
					}
				} else {
					for (int i = 0; i < 10; i++)
						fires.Add(new fire(new PointF(player.loc.X + (float)rnd.NextDouble() * player.size.Width, player.loc.Y + (float)rnd.NextDouble() * player.size.Height), new PointF((float)rnd.NextDouble() * 6 - 3, (float)rnd.NextDouble() * 3)));
				}
			}
			else if (player.burned != "") {
				// When the player is not burning, the burned command runs at most once per tick if
				// any fire lies strictly inside the player's box.
				foreach (fire f in fires) {
					if (f.loc.X > player.loc.X && f.loc.X < player.loc.X + player.size.Width && f.loc.Y > player.loc.Y && f.loc.Y < player.loc.Y + player.size.Height) {
						exec(player.burned);
						break;
					}
				}
			}
			// Shake fades by 0.2 per tick, so a shake of 3 drops to the warning level of 2 after
			// about 5 ticks.
			if (envShake > 0)
				envShake -= 0.2f;
			// curBody names the body being updated, so <cbody> in commands run from here refers to
			// the player.
			curBody = player.name;
			// Applies drag: with envDrag 0.01 and area 1, the velocity keeps 99% of its value each
			// tick.
			player.vel.X -= player.vel.X * envDrag * player.area;
			player.vel.Y -= player.vel.Y * envDrag * player.area;
			// On the last tick of the win animation, curLevel (which win set to the next level) is
			// reloaded. On the last tick of the dead animation, the killed command runs once and
			// the same level reloads. The player must have both animations.
			if (player.animgs["win"].runTime == player.animgs["win"].maxRunTime - 1) {
				fluids.Clear();
				fires.Clear();
				dusts.Clear();
				loadLevel(curLevel);
				return;
			}
			else if (player.animgs["dead"].runTime == player.animgs["dead"].maxRunTime - 1) {
				if (player.killed != "")
					exec(player.killed);
				player.killed = "";
				loadLevel(curLevel);
				return;
			}
			// A dead player stuck inside a solid line is only animated and drawn; physics is
			// skipped.
			if (player.dead || player.state == "dead") {
				if (bodyCollides(player, 0, 0)) {
					incAll();
					draw();
					return;
				}
			}
			// The timer stays off until the end of this step, and no code below returns early.
			timer1.Stop();
			bool steppedUp = false;
			if (player.win)
				setBodyState(player, "win");
			incAll();
			draw();
			if (!player.dead) {
				// The arrow keys, WASD or IJKL steer the player.
				if (keysDown[(int)Keys.Right] || keysDown[(int)Keys.D] || keysDown[(int)Keys.L]) {
					// Acceleration applies while the speed is below maxSpeed, so with maxSpeed 5
					// and accel 1, a speed of 4.5 becomes 5.5.
					if (player.vel.X < player.maxSpeed)
						player.vel.X += player.accel;
					if (player.onGround)
						setBodyState(player, "run");
				}
				else if (keysDown[(int)Keys.Left] || keysDown[(int)Keys.A] || keysDown[(int)Keys.J]) {
					if (player.vel.X > -player.maxSpeed)
						player.vel.X -= player.accel;
					if (player.onGround)
						setBodyState(player, "run");
				}
				else {
					if (player.onGround) {
						setBodyState(player, "still");
						// Without input on the ground, the speed drops by 0.5 per tick. Together
						// with the snap below 0.3, this takes 1.2 to 0.7, then 0.2, then 0.
						player.vel.X -= Math.Sign(player.vel.X) / 2f;
					}
				}

				if (player.onGround)
					// up
					if (keysDown[(int)Keys.Up] || keysDown[(int)Keys.W] || keysDown[(int)Keys.I]) {
						// The jump speed is jump divided by mass, which is -10 with the defaults.
						player.vel.Y = -player.jump / player.mass;
						player.onGround = false;
					}
			}
			if (Math.Abs(player.vel.X) < 0.3f)
				player.vel.X = 0;
			// Step-up: when the horizontal move is blocked, lifts of 0.5, 1, 1.5 and so on below
			// the speed are tried, so at speed 3 the largest lift tried is 2.5. The first free
			// lift raises the body and keeps it on the ground.
			if (bodyCollides(player, player.vel.X, 0)) {
				for (float y = 0.5f; y < Math.Abs(player.vel.X); y += 0.5f) {
					if (!bodyCollides(player, player.vel.X, -y)) {
                        steppedUp = true;
						player.loc.Y -= y;
						player.vel.Y -= y;
						player.onGround = true;
						break;
					}
				}
				if (!steppedUp) {
					// Otherwise the horizontal speed shrinks by 0.5 at a time until the move is
					// free; the remainder is applied and the speed set to zero. A non-zero
					// leftover under 0.01 becomes a one-unit push the other way.
					while (player.vel.X != 0 && bodyCollides(player, player.vel.X, 0)) {
						player.vel.X -= Math.Sign(player.vel.X) * Math.Min(Math.Abs(player.vel.X), 0.5f);
						if (Math.Abs(player.vel.X) < 0.01)
							player.vel.X = -Math.Sign(player.vel.X);
					}
					player.loc.X += player.vel.X;
					player.vel.X = 0;
				}
			}
			// A blocked fall or jump is shortened the same way. Hitting ground faster than
			// deathSpeed kills. The dust count is the whole part of the speed times 40, so 3.7
			// gives 120, and hitting a ceiling gives a negative count and therefore no dust.
			if (bodyCollides(player, 0, player.vel.Y)) {
                float wasVel = player.vel.Y;
                bool dies = false;
                if (wasVel > player.deathSpeed)
                    dies = true;
				while (player.vel.Y != 0 && bodyCollides(player, 0, player.vel.Y)) {
					player.vel.Y -= Math.Sign(player.vel.Y) * Math.Min(Math.Abs(player.vel.Y), 0.5f);
				}
				player.loc.Y += player.vel.Y;
                player.vel.Y = 0;
                addDusts(player, new PointF(player.loc.X + player.size.Width / 2, player.loc.Y + player.size.Height), (int)wasVel * 40, wasVel, Color.FromArgb(25, 140, 140, 140));
                if (dies) {
                    addDusts(player, new PointF(player.loc.X + player.size.Width / 2, player.loc.Y + player.size.Height), (int)wasVel * 40, 20, Color.FromArgb(255, 200, 50, 50));
                    die(player);
                }
			}
			// Gravity applies only when the space 0.5 below is free and no step-up happened this
			// tick.
			if (!bodyCollides(player, 0, 0.5f) && !steppedUp) {
				player.vel.Y += envGravity;
				player.onGround = false;
				setBodyState(player, "fall");
			}
			else {
				player.onGround = true;
			}
			// A wall half a unit ahead in the direction of motion stops horizontal movement before
			// the final move.
			if (bodyCollides(player, (float)(Math.Sign(player.vel.X) * 0.5), 0)) {
                player.vel.X = 0;
			}
			player.loc.X += player.vel.X;
			player.loc.Y += player.vel.Y;
			// If the final position still overlaps a solid line, the move is undone and the body
			// stopped.
			if (bodyCollides(player, 0, 0)) {
				player.loc.X -= player.vel.X;
				player.loc.Y -= player.vel.Y;
				player.vel.X = 0;
				player.vel.Y = 0;
			}
			// Type 1 lines kill, and type 2 lines win unless the player is already dead.
			int other = bodyOther(player, 0, 0, false);
			if (other == 1) //red
				die(player);
			else if (other == 2) //green
			{
				if (!player.dead)
					win();
			}
			// Touching a planar line rotates the level about the player's centre by the
			// difference, so going from 0 to 90 plays a 90-frame turn inside this tick.
			float planar = bodyPlanar(player, 0, 0);
			if (planar != planeAngle) {
				rotatePlane(planar - planeAngle, new PointF(player.loc.X + (player.size.Width / 2), player.loc.Y + (player.size.Height / 2)));
			}
			// Plain triggers run on every tick the player touches them.
			bodyTrigger(player, 0, 0, false);
			figureSubState(player, 0, 0);
			if (player.dead)
				setBodyState(player, "dead");
			else if (player.win)
				setBodyState(player, "win");
			timer1.Start();
		}
		/// <summary>
		/// One physics step for a non-player body, steered by its go flags instead of keys. It
		/// mirrors the player's step in tick, with these differences: a body found inside a solid
		/// line at the start is removed from bodies, the killed command runs without reloading the
		/// level, and only deadly lines matter, and only when canDie is set.
		/// </summary>
		public void bodyGo(body b) {
			bodyIgnores(b, 0, 0);
			// <cbody> in this body's burned, killed and trigger commands names this body.
			curBody = b.name;
            if (b.burning) {
				if (b.areas.ContainsKey(b.state)) {
					foreach (RectangleF r in b.areas[b.state].rects) {
						for (int i = 0; i < 10; i++)
							fires.Add(new fire(new PointF(b.loc.X + r.X + (float)rnd.NextDouble() * r.Width, b.loc.Y + r.Y + (float)rnd.NextDouble() * r.Height), new PointF((float)rnd.NextDouble() * 6 - 3, (float)rnd.NextDouble() * 3)));
					}
				} else {
					for (int i = 0; i < 10; i++)
						fires.Add(new fire(new PointF(b.loc.X + (float)rnd.NextDouble() * b.size.Width, b.loc.Y + (float)rnd.NextDouble() * b.size.Height), new PointF((float)rnd.NextDouble() * 6 - 3, (float)rnd.NextDouble() * 3)));
				}
			}
			else if (b.burned != "") {
				foreach (fire f in fires) {
					if (f.loc.X > b.loc.X && f.loc.X < b.loc.X + b.size.Width && f.loc.Y > b.loc.Y && f.loc.Y < b.loc.Y + b.size.Height) {
						exec(b.burned);
						break;
					}
				}
			}
			b.vel.X -= b.vel.X * envDrag * b.area;
			b.vel.Y -= b.vel.Y * envDrag * b.area;
			if (b.animgs["dead"].runTime == b.animgs["dead"].maxRunTime - 1) {
				if (b.killed != "") {
					exec(b.killed);
					b.killed = "";
				}
			}
			// Removing the body here is safe because bodyLoop walks bodies from the end.
			if (bodyCollides(b, 0, 0)) {
				bodies.Remove(b);
				return;
			}
			bool steppedUp = false;
			if (!b.dead) {
				if (b.goRight) {
					if (b.vel.X < b.maxSpeed)
						b.vel.X += b.accel;
					if (b.onGround)
						setBodyState(b, "run");
				}
				else if (b.goLeft) {
					if (b.vel.X > -b.maxSpeed)
						b.vel.X -= b.accel;
					if (b.onGround)
						setBodyState(b, "run");
				}
				else {
					if (b.onGround) {
						setBodyState(b, "still");
						b.vel.X -= Math.Sign(b.vel.X) / 2f;
					}
				}
				if (b.onGround)
					if (b.goUp) {
						b.vel.Y = -b.jump / b.mass;
						b.onGround = false;
					}
			}
			if (Math.Abs(b.vel.X) < 0.3f)
				b.vel.X = 0;
			if (bodyCollides(b, b.vel.X, 0)) {
				for (float y = 0.5f; y < Math.Abs(b.vel.X); y += 0.5f) {
					if (!bodyCollides(b, b.vel.X, -y)) {
                        steppedUp = true;
						b.loc.Y -= y;
						b.vel.Y -= y;
						b.onGround = true;
						break;
					}
				}
				if (!steppedUp) {
					while (b.vel.X != 0 && bodyCollides(b, b.vel.X, 0)) {
						b.vel.X -= Math.Sign(b.vel.X) * Math.Min(Math.Abs(b.vel.X), 0.5f);
					}
					b.loc.X += b.vel.X;
					b.vel.X = 0;
				}
			}
			if (bodyCollides(b, 0, b.vel.Y)) {
                float wasVel = b.vel.Y;
                bool dies = false;
                if (wasVel > b.deathSpeed)
                    dies = true;
                while (b.vel.Y != 0 && bodyCollides(b, 0, b.vel.Y)) {
					b.vel.Y -= Math.Sign(b.vel.Y) * Math.Min(Math.Abs(b.vel.Y), 0.5f);
				}
				b.loc.Y += b.vel.Y;
                b.vel.Y = 0;
                addDusts(b, new PointF(b.loc.X + b.size.Width / 2, b.loc.Y + b.size.Height), (int)wasVel * 40, wasVel, Color.FromArgb(25, 140, 140, 140));
                if (dies) {
                    addDusts(b, new PointF(b.loc.X + b.size.Width / 2, b.loc.Y + b.size.Height), (int)wasVel * 40, 20, Color.FromArgb(255, 200, 50, 50));
                    die(b);
                }
			}
			if (!bodyCollides(b, 0, 0.5f) && !steppedUp) {
				b.vel.Y += envGravity;
				b.onGround = false;
				setBodyState(b, "fall");
			}
			else {
				b.onGround = true;
			}
			if (bodyCollides(b, (float)(Math.Sign(b.vel.X) * 0.5), 0)) {
                b.vel.X = 0;
			}
			b.loc.X += b.vel.X;
			b.loc.Y += b.vel.Y;
			if (bodyCollides(b, 0, 0)) {
				b.loc.X -= b.vel.X;
				b.loc.Y -= b.vel.Y;
				b.vel.X = 0;
				b.vel.Y = 0;
				this.BackColor = Color.Orange;
			}
			if (b.canDie) {
				int other = bodyOther(b, 0, 0, true);
				if (other == 1) //red
					die(b);
			}
			bodyTrigger(b, 0, 0, false);
			figureSubState(b, 0, 0);
			if (b.dead)
				setBodyState(b, "dead");
			// The window title shows the state of the last body updated.
			this.Text = b.state;
		}
		/// <summary>
		/// Adds num particles spread across the body's width at loc's height. Each particle's
		/// horizontal speed is random within speed/2 either way plus the body's own; its vertical
		/// speed runs from -0.8 times speed to 0.2 times speed, so most fly upward.
		/// </summary>
		public void addDusts(body b, PointF loc, int num, float speed, Color colour) {
			for (int i = 0; i < num; i++) {
				dusts.Add(new dust(
                    new PointF(loc.X + ((float)rnd.NextDouble() * b.size.Width - b.size.Width / 2), loc.Y),
                    new PointF(((float)rnd.NextDouble() - 0.5f) * speed + b.vel.X, ((float)rnd.NextDouble() - 0.8f) * speed),
					colour));
			}
		}
		/// <summary>
		/// Adds num particles at one point, with each speed component in [-speed/2, speed/2).
		/// </summary>
		public void addSparks(PointF loc, int num, float speed, Color colour) {
			for (int i = 0; i < num; i++) {
				dusts.Add(new dust(
                    new PointF(loc.X, loc.Y),
					new PointF(((float)rnd.NextDouble() - 0.5f) * speed, ((float)rnd.NextDouble() - 0.5f) * speed),
					colour));
			}
		}
		/// <summary>
		/// Puts every body's attached lines back relative to its current loc before anything is
		/// tested against them this tick.
		/// </summary>
		public void offsetLoop() {
			foreach (body b in bodies)
				b.offsetLines();
		}
		/// <summary>
		/// Runs bodyGo for every body that is neither the player nor disabled, walking from the end
		/// so bodyGo can remove the body it is given.
		/// </summary>
		public void bodyLoop() {
			for (int i = bodies.Count - 1; i >= 0; i--) {
				if (bodies[i].name != player.name && !bodies[i].disabled) {
					bodyGo(bodies[i]);
				}
			}
		}
		/// <summary>
		/// Each particle has a 1 in 10 chance per tick of vanishing; otherwise its velocity keeps
		/// 90% and it moves. The loop runs backwards so RemoveAt does not skip items.
		/// </summary>
		public void dustLoop() {
			for (int i = dusts.Count - 1; i >= 0; i--) {
				if (rnd.Next(10) == 1)
					dusts.RemoveAt(i);
				else {
					dust d = dusts[i];
					d.loc.X += (d.vel.X *= 0.9f);
					d.loc.Y += (d.vel.Y *= 0.9f);
				}
			}
		}
		/// <summary>
		/// Fire particles lose 1 red and gain 1 blue per tick and are removed once red reaches 150,
		/// at most 106 updates after starting at red 255. Each also has a 1 in 20 chance per tick
		/// of vanishing, and it dies on meeting a solid line.
		/// </summary>
		public void fireLoop() {
			fire f;
			bool removed;
			for (int i = fires.Count - 1; i >= 0; i--) {
				if (rnd.Next(20) == 1)
					fires.RemoveAt(i);
				else {
					removed = false;
					f = fires[i];
					if (f.colour.R > 150)
						f.colour = Color.FromArgb(f.colour.R - 1, f.colour.G, f.colour.B + 1);
					else {
						fires.RemoveAt(i);
						continue;
					}
					// Fires rise: upward speed grows by 0.3 per tick until the vertical speed
					// passes -1, plus a constant 0.1, while x creeps 1 unit per tick toward xAim.
					if (f.vel.Y > -1)
						f.vel.Y -= 0.3f;
					if (f.loc.X > f.xAim)
						f.loc.X -= 1;
                    else if (f.loc.X < f.xAim)
						f.loc.X += 1;
					f.vel.X *= 0.9f;
					f.vel.Y -= 0.1f;
					foreach (Boundry b in boundries) {
						if (b.type == 0) {
							if (checkContact(b.p1, b.p2, f.loc, new PointF(f.loc.X + f.vel.X, f.loc.Y + f.vel.Y))) {
								fires.RemoveAt(i);
								removed = true;
								break;
							}
						}
					}
					if (!removed) {
						f.loc.X += f.vel.X;
						f.loc.Y += f.vel.Y;
					}
				}
			}
		}
		/// <summary>
		/// Droplets fall under gravity and drag with vel.Y += envGravity - vel.Y * envDrag, which
		/// levels off where the two cancel: 0.6 / 0.01 = 60 with the defaults. A droplet is removed
		/// when it hits a solid line. On a 1 in 3 chance per tick, a flamable droplet turns into a
		/// fire when a fire is within Manhattan distance 4.
		/// </summary>
		public void fluidLoop() {
			fluid f;
			bool removed;
			for (int i = fluids.Count - 1; i >= 0; i--) {
				removed = false;
				f = fluids[i];
				if (f.vel.Y > 2000) {
					fluids.RemoveAt(i);
					removed = true;
					continue;
				}
				if (f.flamable) {
					if (rnd.Next(3) == 1) {
						foreach (fire fi in fires) {
							if (Math.Abs(fi.loc.X - f.loc.X) + Math.Abs(fi.loc.Y - f.loc.Y) < 4) {
								// The break right after Add leaves the foreach over fires before
								// it could notice that the list changed.
								fires.Add(new fire(f.loc, new PointF(f.vel.X / 2, f.vel.Y / 2)));
								fluids.RemoveAt(i);
								removed = true;
								break;
							}
						}
						if (removed)
							continue;
					}
				}
				f.vel.X *= 0.9f;
				f.vel.Y += envGravity - f.vel.Y * envDrag;
				foreach (Boundry b in boundries) {
					if (b.type == 0) {
						if (checkContact(b.p1, b.p2, f.loc, new PointF(f.loc.X + f.vel.X, f.loc.Y + f.vel.Y))) {
							fluids.RemoveAt(i);
							removed = true;
							break;
						}
					}
				}
				if (!removed) {
					f.loc.X += f.vel.X;
					f.loc.Y += f.vel.Y;
				}
			}
		}
		/// <summary>
		/// Runs each script's current line once per tick and then advances it; see script.inc for
		/// how waits work.
		/// </summary>
		public void scriptLoop() {
			foreach (script s in scripts) {
				exec(s.curLine());
				s.inc();
			}
		}
		/// <summary>
		/// Marks the win and switches to the win animation. tick reloads curLevel, now the next
		/// level, when that animation ends.
		/// </summary>
		public void win() {
			curLevel = nextLevel;
			player.win = true;
			setBodyState(player, "win");
		}
		/// <summary>
		/// Bodies with canDie set to false ignore death.
		/// </summary>
		public void die(body b) {
            if (!b.canDie)
                return;
			b.dead = true;
			b.win = false;
			setBodyState(b, "dead");
		}
		public void revive(body b) {
			b.dead = false;
			setBodyState(b, "still");
		}
		/// <summary>
		/// Loads the first level and hides the form; with OpenGL, the GLUT window opened in initGL
		/// shows the game.
		/// </summary>
		void MainFormLoad(object sender, EventArgs e) {
			loadLevel(curLevel);
			timer1.Start();
			this.Hide();
		}
		/// <summary>
		/// Return toggles pause and the menu together. While the menu is shown, every other key is
		/// ignored, including the keysDown update.
		/// </summary>
		void MainFormKeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Return) {
				timer1.Enabled = !timer1.Enabled;
				showMenu = !showMenu;
				if (showMenu)
					draw();
				return;
			}
			if (showMenu)
				return;
			this.Text = e.KeyCode.ToString();
			// Mapped keys are looked up by their Keys name, such as F1. A failing command is
			// reported in the console instead of escaping the event handler.
			if (keyMaps.ContainsKey(e.KeyCode.ToString())) {
				try {
					exec(keyMaps[e.KeyCode.ToString()]);
				}
				catch (Exception ex) {
					con.addHistory(ex.Message);
				}
			}
			// Space runs the invoked triggers the player touches, with curBody set to the player
			// while they run.
			if (e.KeyCode == Keys.Space) {
				string oldName = curBody;
				curBody = player.name;
				bodyTrigger(player, 0, 0, true);
				curBody = oldName;
			}
			if (e.KeyCode == Keys.Escape) {
				if (con.IsDisposed)
					con = new console(this);
				con.Show();
			}
			else if (canRotate) {
				// When rotation is allowed, Q or E turns the level 90 degrees about the player; U
				// or O also count if they are already held.
				if (e.KeyCode == Keys.Q || keysDown[(int)Keys.U])
					rotatePlane(-90, new PointF(player.loc.X + player.size.Width / 2, player.loc.Y + player.size.Height / 2));
				else if (e.KeyCode == Keys.E || keysDown[(int)Keys.O])
					rotatePlane(90, new PointF(player.loc.X + player.size.Width / 2, player.loc.Y + player.size.Height / 2));
			}
			// In editor mode, the digit keys set the type of the newest boundary, which is the
			// line just drawn with the mouse after a click pair.
			if (editorMode) {
                if (e.KeyCode == Keys.D0)
					boundries[boundries.Count - 1].type = 0;
                if (e.KeyCode == Keys.D1)
					boundries[boundries.Count - 1].type = 1;
                if (e.KeyCode == Keys.D2)
					boundries[boundries.Count - 1].type = 2;
                if (e.KeyCode == Keys.D3)
					boundries[boundries.Count - 1].type = 3;
                if (e.KeyCode == Keys.D4)
					boundries[boundries.Count - 1].type = 4;
			}
			// KeyCode carries no modifier bits, so it fits the 256-entry array.
			keysDown[(int)e.KeyCode] = true;
		}
		void MainFormKeyUp(object sender, KeyEventArgs e) {
			keysDown[(int)e.KeyCode] = false;
		}
		void MainFormFormClosing(object sender, FormClosingEventArgs e) {
			foreach (string key in player.animgs.Keys)
				player.animgs[key].empty();
			player.animgs.Clear();
		}
		/// <summary>
		/// In editor mode, two clicks make a type 4 line. Screen points become level coordinates by
		/// undoing the camera shift: x + player.loc.X - 300 + width / 2.
		/// </summary>
		void MainFormMouseClick(object sender, MouseEventArgs e) {
			if (editorMode) {
				if (mouses == 0) {
					Console.Beep(2000, 100);
					mouse = new PointF(e.X + this.player.loc.X - 300 + this.player.size.Width / 2, e.Y + this.player.loc.Y - 200 + this.player.size.Height / 2);
					mouses = 1;
				}
				else {
					Console.Beep(5000, 100);
					boundries.Add(new Boundry(4, mouse, new PointF(e.X + this.player.loc.X - 300 + this.player.size.Width / 2, e.Y + this.player.loc.Y - 200 + this.player.size.Height / 2)));
					mouses = 0;
				}
			}
		}
		public void keyPressFunc(int key, int x, int y) {
		}
		public void keyReleseFunc(int key, int x, int y) {
		}
		public void mouseFunc(int button, int state, int x, int y) {
			if (showMenu) {
				if (state == Glut.GLUT_DOWN && button == Glut.GLUT_LEFT_BUTTON) {
				}
			}
		}
		void MainFormPaint(object sender, PaintEventArgs e) {
			if (!useGL && gdiPaintOverride) {
				g = e.Graphics;
				gdiDraw();
			}
		}
		/// <summary>
		/// An animation made of frames with per-frame delays in ticks, plus their GL textures.
		/// runTime counts ticks from 0 to maxRunTime - 1, where maxRunTime is the sum of all
		/// delays.
		/// </summary>
		public class animg {
			public Image[] imgs;
			public uint[][] imgsGL;
			public int[] delays;
			public int runTime;
			public int maxRunTime;
			public string stringEq;
			public int repeat = 0;
			public bool loopBack = true;
			public animg source; // what a semiClone shares its images with: kept alive while the clone draws them
			/// <summary>
			/// On the last tick a looping animation jumps back to repeat, while a *noloop;
			/// animation stays on its last tick. tick relies on that last-tick value to notice the
			/// end of win and dead.
			/// </summary>
			public void inc() {
				if (loopBack && runTime == maxRunTime - 1)
					runTime = repeat;
				else if (runTime < maxRunTime - 1)
					runTime++;
			}
			/// <summary>
			/// Picks the frame whose running total of delays first exceeds runTime: with delays 3
			/// and 2, frame 0 shows at runTime 0 to 2 and frame 1 at 3 to 4.
			/// </summary>
			public Image curImg() {
				int curDelay = 0;
				for (int i = 0; i < delays.Length; i++) {
					curDelay += delays[i];
					if (curDelay > runTime) {
						return imgs[i];
					}
				}
				return imgs[0];
			}
			public uint[] curImgGL() {
				int curDelay = 0;
				for (int i = 0; i < delays.Length; i++) {
					curDelay += delays[i];
					if (curDelay > runTime) {
						return imgsGL[i];
					}
				}
				return imgsGL[0];
			}
			/// <summary>
			/// Reloads from the original spec, giving fresh images and textures.
			/// </summary>
			public animg clone() {
				return new animg(stringEq);
			}
			/// <summary>
			/// Shares frames, textures and delays with this animg but keeps its own runTime. Its
			/// finalizer is suppressed, so collecting the clone cannot dispose images this animg
			/// still uses.
			/// </summary>
			public animg semiClone() {
				animg retVal = new animg();
				retVal.imgs = imgs;
				retVal.imgsGL = imgsGL;
				retVal.delays = delays;
				retVal.loopBack = loopBack;
				retVal.maxRunTime = maxRunTime;
				retVal.repeat = repeat;
				retVal.source = this;
				GC.SuppressFinalize(retVal);
				return retVal;
			}
			public animg() {
				
			}
			/// <summary>
			/// Parses path:delay:path:delay..., optionally prefixed with *noloop;. A frame path
			/// prefixed with *repeat; sets where looping resumes; after earlier frames totalling 5
			/// ticks, repeat becomes 6.
			/// </summary>
			public animg(string s) {
				repeat = 0;
				stringEq = s;
				if (s.StartsWith("*noloop;")) {
					loopBack = false;
					s = s.Remove(0, 8);
				}
				string[] line = s.Split(':');
				imgs = new Image[(line.Length / 2)];
				delays = new int[(line.Length / 2)];
				imgsGL = new uint[(line.Length / 2)][];
				int am = 0;
				for (int i = 0; i < line.Length; i += 2) {
					if (line[i].StartsWith("*repeat;")) {
						line[i] = line[i].Substring(8);
						repeat = am + 1;
					}
					delays[i / 2] = int.Parse(line[i + 1]);
					am += delays[i / 2];
					imgs[i / 2] = Bitmap.FromFile(line[i]);
					imgsGL[i / 2] = funcs.getTexture(imgs[i / 2]);
				}
				maxRunTime = am;
			}
			/// <summary>
			/// Disposes the frame images; the GL textures are not released here.
			/// </summary>
			public void empty() {
				for (int i = imgsGL.Length - 1; i >= 0; i--) {
					if (imgs[i] != null)
						imgs[i].Dispose();
				}
			}
			~animg() {
				empty();
			}
		}
		/// <summary>
		/// A drawn image placed by four corner points (top-left, top-right, bottom-right,
		/// bottom-left), stored as points so the level can rotate it. calcSize keeps the unrotated
		/// size for moveTo.
		/// </summary>
		public class obj {
			public animg img;
			public bool foreGround;
			public PointF[] points;
			public SizeF calcSize;
			public string name;
			public PointF[] getPoints(PointF loc, SizeF size) {
				PointF[] retVal = new PointF[4];
				retVal[0] = loc;
				retVal[1] = new PointF(loc.X + size.Width, loc.Y);
				retVal[2] = new PointF(loc.X + size.Width, loc.Y + size.Height);
				retVal[3] = new PointF(loc.X, loc.Y + size.Height);
				return retVal;
			}
			public obj() {
			}
			/// <summary>
			/// Used by obj_clone, which fills in points and img afterwards.
			/// </summary>
			public obj(SizeF sizeN) {
				calcSize = sizeN;
			}
			public obj(PointF locN, string imgStr, bool foreGroundN) {
				img = new animg(imgStr);
				// The object is sized to its first frame's image.
				points = getPoints(locN, img.curImg().Size);
				calcSize = img.curImg().Size;
				foreGround = foreGroundN;
				name = "";
			}
			public obj(PointF locN, SizeF sizeN, string imgStr, bool foreGroundN) {
				img = new animg(imgStr);
				points = getPoints(locN, sizeN);
				calcSize = sizeN;
				foreGround = foreGroundN;
				name = "";
			}
			public void movePoints(float x, float y) {
				for (int i = 0; i < points.Length; i++) {
					points[i].X += x;
					points[i].Y += y;
				}
			}
			public void moveTo(PointF locN) {
				points = getPoints(locN, calcSize);
			}
		}
		/// <summary>
		/// Parses x,y,w,h rectangles separated by colons, relative to the body's loc, for example
		/// 0,0,20,30:5,30,10,10.
		/// </summary>
		public class area {
			public List<RectangleF> rects = new List<RectangleF>();
			public area(string str) {
				string[] rs = str.Split(':');
				foreach (string rct in rs) {
					string[] rect = rct.Split(',');
					rects.Add(new RectangleF(float.Parse(rect[0]), float.Parse(rect[1]), float.Parse(rect[2]), float.Parse(rect[3])));
				}
			}
		}
		/// <summary>
		/// A moving character or item. Physics reads loc and size, or the current state's areas,
		/// and lines holds boundaries that move with the body.
		/// </summary>
		public class body {
			public Dictionary<string, animg> animgs = new Dictionary<string, animg>();
			public Dictionary<string, area> areas = new Dictionary<string, area>();
			public List<oBoundry> lines = new List<oBoundry>();
			public Dictionary<string, SoundPlayer> sounds = new Dictionary<string, SoundPlayer>();
			public PointF loc;
			public PointF vel;
      
			public float legLength;
            public float legInset;
			public string state;
			public string subState;
			public SizeF size;
			public float mass = 1;
			public float area = 1;
			public float jump = 10;
			public float maxSpeed = 5;
			public float deathSpeed = 50;
			public float accel = 1;
			public string killed = "";
			public string burned = "";
            public bool canDie = true;
			public bool burning = false;
			public bool onGround;
			public bool dead;
			public bool win;
			public bool flipImg;
			public string name;
			public bool goLeft;
			public bool goRight;
			public bool goUp;
			public bool disabled;
			public body(string nameN) {
				name = nameN;
				state = "fall";
				// subState starts as slope; figureSubState overwrites it on the body's first
				// physics step.
				subState = "slope";
				legLength = 0;
			}
			/// <summary>
			/// Prefers a combined animation such as run-leftslope when one exists, and otherwise
			/// uses the plain state.
			/// </summary>
			public string fullState() {
				if (animgs.ContainsKey(state + "-" + subState))
					return state + "-" + subState;
				return state;
			}
			/// <summary>
			/// Stores the offsets and creates the line at the body's current position.
			/// </summary>
			public void addLine(int type, PointF o1, PointF o2) {
				lines.Add(new oBoundry(type, new PointF(o1.X + loc.X, o1.Y + loc.Y), new PointF(o2.X + loc.X, o2.Y + loc.Y), o1, o2));
			}
			public void offsetLines() {
				foreach (oBoundry b in lines) {
					b.line.p1 = new PointF(b.o1.X + loc.X, b.o1.Y + loc.Y);
					b.line.p2 = new PointF(b.o2.X + loc.X, b.o2.Y + loc.Y);
				}
			}
			/// <summary>
			/// Compares references, so only this body's own Boundry objects match.
			/// </summary>
			public bool containsLine(Boundry b) {
				foreach (oBoundry o in lines) {
					if (o.line == b)
						return true;
				}
				return false;
			}
			~body() {
				win = false;
			}
		}
		/// <summary>
		/// A line segment whose type sets its role: 0 solid, 1 deadly, 2 goal, 3 planar with an
		/// angle. name and trigger let commands find the line and run commands on contact.
		/// </summary>
		public class Boundry {
			public int type;
			public PointF p1;
			public PointF p2;
			public float angle;
			public string name;
			public string trigger;
			public bool invoked;
			public Boundry() {
			}
			public Boundry(int typeN, PointF p1N, PointF p2N) {
				type = typeN;
				p1 = p1N;
				p2 = p2N;
				name = "";
				trigger = "";
			}
		}
		/// <summary>
		/// Pairs a Boundry with its offsets from the owning body.
		/// </summary>
		public class oBoundry {
			public PointF o1;
			public PointF o2;
			public Boundry line;
			public oBoundry(int typeN, PointF p1N, PointF p2N, PointF o1N, PointF o2N) {
				o1 = o1N;
				o2 = o2N;
				line = new Boundry(typeN, p1N, p2N);
			}
		}
		public class dust {
			public PointF loc;
			public PointF vel;
			public Color colour;
			public dust(PointF locN, PointF velN, Color colourN) {
				loc = locN;
				vel = velN;
				colour = colourN;
			}
		}
		public class fire {
            public PointF loc;
			public PointF vel;
			public Color colour;
			public float xAim;
			public fire(PointF locN, PointF velN, float xAimN) {
				loc = locN;
				vel = velN;
				colour = Color.FromArgb(255, 100, 0);
				xAim = xAimN;
			}
			/// <summary>
			/// xAim lies a third of the starting horizontal speed away, and the fire drifts toward
			/// it.
			/// </summary>
			public fire(PointF locN, PointF velN) {
				loc = locN;
				vel = velN;
				colour = Color.FromArgb(255, 100, 0);
				xAim = loc.X + vel.X / 3;
			}
		}
		public class fluid {
            public PointF loc;
			public PointF vel;
			public Color colour;
			public bool flamable;
			public fluid(PointF locN, PointF velN, Color colourN, bool flamableN) {
				loc = locN;
				vel = velN;
				colour = colourN;
				flamable = flamableN;
			}
		}
		/// <summary>
		/// A list of command lines run one per tick. line is the current index, or -1 when the
		/// script is stopped.
		/// </summary>
		public class script {
			public string name;
			public string[] lines;
			public int line;
			public int wait = -1;
			public script(string nameN, string[] linesN) {
				name = nameN;
				lines = linesN;
			}
			/// <summary>
			/// Carriage returns are removed so CRLF files split cleanly on newlines.
			/// </summary>
			public script(string nameN, string path) {
				name = nameN;
				StreamReader sr = new StreamReader(path);
				lines = sr.ReadToEnd().Replace("\r", "").Split('\n');
				sr.Close();
				sr.Dispose();
			}
			public string curLine() {
				if (line != -1)
					return lines[line];
				return "";
			}
			public void stop() {
				line = -1;
			}
			public void start() {
				line = 0;
			}
			public void inc() {
				if (wait > 0) {
					wait--;
					return;
				}
				wait = -1;
				while (true) {
					if (line == -1)
						return;
					line++;
					if (line >= lines.Length || (line == lines.Length - 1 && lines[line] == "") || lines[line].ToLower().StartsWith("ret")) {
						line = 0;
						return;
					}
					if (!lines[line].StartsWith("wait ")) {
						if (line >= lines.Length)
							line = -1;
						return;
					}
					wait = int.Parse(lines[line].Substring(5));
					break;
				}
				wait--;
			}
			public void replace(string oldStr, string newStr) {
				for (int i = 0; i < lines.Length; i++) {
					lines[i] = lines[i].Replace(oldStr, newStr);
				}
			}
			/// <summary>
			/// The first word is a delimiter, so "| a b | c d" replaces "a b" with "c d" in every
			/// line.
			/// </summary>
			public void replacex(string str) {
				string[] line = str.Split(' ');
				str = str.Substring(line[0].Length + 1);
				int len = str.IndexOf(line[0]);
				replace(str.Substring(0, len - 1), str.Substring(len + line[0].Length + 1));
			}
		}
	}
}
