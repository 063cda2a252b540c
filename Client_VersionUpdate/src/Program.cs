/*
 * Starts the updater: it sets Windows Forms rendering options, then runs the start form until it
 * closes.
 */
using System;
using System.Windows.Forms;

namespace Client_VersionUpdate
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This must run before any window is created, so it comes before Application.Run.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new HTKK.Forms.frmFormStart());
        }
    }
}
