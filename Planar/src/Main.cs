/*
 * Starts the Windows Forms application on an STA thread and runs MainForm until that form closes.
 */
using System;
using System.Windows.Forms;

namespace Planar
{
    internal sealed class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
