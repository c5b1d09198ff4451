/*
 * Starts the Windows Forms message loop with visual styles, showing MainForm as the main window.
 */
using System;
using System.Windows.Forms;

namespace DoaEditor
{
    class MainApp
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.DoEvents();
            Application.Run(new MainForm());
        }
    }
}
