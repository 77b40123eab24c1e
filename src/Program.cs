using System;
using System.Windows.Forms;

namespace launcher
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			// The launcher's own arguments are handed on to the game at launch.
			Application.Run(new LauncherForm(args));
		}
	}
}
