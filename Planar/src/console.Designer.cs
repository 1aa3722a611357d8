namespace Planar {
	partial class console
	{
		private void InitializeComponent()
		{
			this.history = new System.Windows.Forms.TextBox();
			this.input = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// history
			// 
			this.history.Dock = System.Windows.Forms.DockStyle.Fill;
			this.history.Multiline = true;
			this.history.ReadOnly = true;
			this.history.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.history.Name = "history";
			// 
			// input
			// 
			this.input.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.input.Name = "input";
			this.input.KeyDown += new System.Windows.Forms.KeyEventHandler(this.InputKeyDown);
			// 
			// console
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(400, 300);
			this.Controls.Add(this.history);
			this.Controls.Add(this.input);
			this.Name = "console";
			this.Text = "Planar Console";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		public System.Windows.Forms.TextBox history;
		public System.Windows.Forms.TextBox input;
	}
}
