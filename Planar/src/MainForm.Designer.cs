namespace Planar {
	partial class MainForm
	{
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Vom Windows Form-Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// timer1
			// 
			this.timer1.Interval = 10;
			this.timer1.Tick += new System.EventHandler(this.Timer1Tick);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Black;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.ClientSize = new System.Drawing.Size(600, 400);
			this.DoubleBuffered = true;
			this.Name = "MainForm";
			this.Text = "Planar";
			this.Load += new System.EventHandler(this.MainFormLoad);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MainFormPaint);
			this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.MainFormMouseClick);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainFormKeyUp);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFormFormClosing);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainFormKeyDown);
			this.ResumeLayout(false);
		}
		#endregion
		
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		public body player;
		public System.Collections.Generic.List<obj> objs = new System.Collections.Generic.List<MainForm.obj>();
		public System.Collections.Generic.List<Boundry> boundries = new System.Collections.Generic.List<MainForm.Boundry>();
		public System.Collections.Generic.List<dust> dusts = new System.Collections.Generic.List<MainForm.dust>();
		public System.Collections.Generic.List<fire> fires = new System.Collections.Generic.List<MainForm.fire>();
		public System.Collections.Generic.List<fluid> fluids = new System.Collections.Generic.List<MainForm.fluid>();
		public System.Collections.Generic.List<script> scripts = new System.Collections.Generic.List<MainForm.script>();
		public System.Collections.Generic.List<body> bodies = new System.Collections.Generic.List<MainForm.body>();
		public System.Collections.Generic.Dictionary<string, System.Drawing.PointF> points = new System.Collections.Generic.Dictionary<string, System.Drawing.PointF>();
		public System.Collections.Generic.Dictionary<string, string> strings = new System.Collections.Generic.Dictionary<string, string>();
		public System.Collections.Generic.Dictionary<string, animg> animgs = new System.Collections.Generic.Dictionary<string, MainForm.animg>();
		public int colls = 0;
		public System.Collections.Generic.List<Boundry> ignoreLines = new System.Collections.Generic.List<MainForm.Boundry>();
		public System.Collections.Generic.Dictionary<string, System.Media.SoundPlayer> sounds = new System.Collections.Generic.Dictionary<string, System.Media.SoundPlayer>();
		public bool sound = true;
		public System.Drawing.Image bgImg;
		public int mouses = 0;
		string curLevel;
		string nextLevel;
		public bool editorMode;
		public string commonName = "player";
		public string curBody = "player";
		public System.Drawing.PointF mouse;
		public System.Drawing.Bitmap img;
		public System.Drawing.Graphics g;
		public bool canRotate = false;
		public System.Collections.Generic.Dictionary<string, string> keyMaps = new System.Collections.Generic.Dictionary<string, string>();
		public System.Collections.Generic.Dictionary<string, uint[]> renders = new System.Collections.Generic.Dictionary<string, uint[]>();
		private System.Windows.Forms.Timer timer1;
		public float planeAngle = 0;
		public float warningGlow = 1;
		public bool warning = false;
		public System.Drawing.Color PlanarBlue = System.Drawing.Color.FromArgb(255, 75, 130, 180);
		public System.Random rnd = new System.Random();
		VNumParser vn = new VNumParser();
		public bool useGL = true;
		public bool gdiPaintOverride = true;
		public int textGlow = 0;
		System.Drawing.Font font1 = new System.Drawing.Font("Tahoma", 50);
		public System.Diagnostics.Stopwatch fpsWatch = new System.Diagnostics.Stopwatch();
		public int frameCount = 0;
		public bool debugDraws;
		public bool noBGDraw;
		public bool[] keysDown;
		public System.Drawing.PointF planeOffset;
		public bool noDraw;
		public float envGravity = 0.6f;
		public float envDrag = 0.01f;
		public	int brightness;
		console con;
		Plugs plugs;
		public bool showMenu;
		public bool loading;
		public float envShake;
	}
}
