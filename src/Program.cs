using System;
using System.Windows.Forms;

namespace VeltaLix {
	static class Program {
		/// <summary>
		/// The main entry point. The first argument may be an IPv4 address, which MainForm then
		/// connects to at once.
		/// </summary>
		[STAThread]
		static void Main(string[] args) {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm(args));
		}
	}
}
