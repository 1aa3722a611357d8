using System;
using System.Windows.Forms;

namespace Planar {
	/// <summary>
	/// The game's console: its history, and a line whose command runs through MainForm.exec.
	/// </summary>
	public partial class console : Form {
		MainForm main;
		public console(MainForm mainN) {
			InitializeComponent();
			main = mainN;
		}
		public void addHistory(string s) {
			history.AppendText(s + Environment.NewLine);
		}
		/// <summary>
		/// Only Return acts. The line is cleared and echoed before it runs, so a command that
		/// throws leaves itself and then its message in the history.
		/// </summary>
		void InputKeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode != Keys.Return)
				return;
			// Keeps the Return from reaching the input box.
			e.SuppressKeyPress = true;
			string s = input.Text;
			input.Clear();
			addHistory(s);
			try {
				main.exec(s);
			}
			catch (Exception ex) {
				addHistory(ex.Message);
			}
		}
	}
}
