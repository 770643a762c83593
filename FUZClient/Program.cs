using System;
using System.Windows.Forms;

namespace FUZClient
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Styles are enabled before any window exists, so the main window's controls pick them
            // up.
            Application.EnableVisualStyles();
            // This must run before the first window is created.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmMain());
        }
    }
}
