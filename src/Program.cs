/*
 * Starts the editor: enables visual styles, then runs the main form's message loop until it
 * closes.
 */
namespace DoaEditor
{
	using System;
	using System.Windows.Forms;

	sealed class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
				Application.EnableVisualStyles();
				// Must run before any form is created, otherwise this call throws.
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Run(new MainForm()); //Run the MainWindow
		}
	}
}
