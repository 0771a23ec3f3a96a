/*
 * Entry point: enables visual styles and runs the version-check form, whose Shown handler does all
 * the work and then ends the application.
 */
using System;
using System.Windows.Forms;

namespace FENVITO_Client_Update
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FENVITO_ClientUpdate());
        }
    }
}
